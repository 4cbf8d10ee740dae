using System;

namespace Genie.Pipes
{
	/// <summary>
	/// Thrown when a PipeServer is made for a name that another server owns.
	/// </summary>
	public class DuplicateServerException : Exception
	{
		public DuplicateServerException( string name ) : base( "A server already owns the pipe " + name + "." )
		{
		}
	}

	/// <summary>
	/// Thrown when a PipeClient sends without being connected.
	/// </summary>
	public class NotConnectedException : Exception
	{
		public NotConnectedException( string name ) : base( "Not connected to the pipe " + name + "." )
		{
		}
	}

	/// <summary>
	/// Thrown when the server of a PipeClient's pipe has gone away.
	/// </summary>
	public class ServerDisconnectedException : Exception
	{
		public ServerDisconnectedException( string name, Exception inner ) : base( "The server of the pipe " + name + " disconnected.", inner )
		{
		}
	}
}
