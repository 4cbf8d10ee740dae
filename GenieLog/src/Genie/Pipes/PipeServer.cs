using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace Genie.Pipes
{
	/// <summary>
	/// The owning end of a named message pipe. It takes any number of PipeClients of the same
	/// name, in this process or in others, and raises MessageReceived for each message they send.
	/// One server owns a name at a time; a second one for a name that is taken throws
	/// DuplicateServerException.
	/// </summary>
	public class PipeServer : IDisposable
	{
		public delegate void MessageReceivedDelegate( PipeServer.Client client, string message );

		public event MessageReceivedDelegate MessageReceived;

		/// <summary>
		/// A PipeClient connected to this server.
		/// </summary>
		public class Client
		{
			internal NamedPipeServerStream Stream;

			internal Client( NamedPipeServerStream stream )
			{
				this.Stream = stream;
			}
		}

		// Names owned by the servers of this process
		static readonly List<string> ownedNames = new List<string>( );

		string name;
		NamedPipeServerStream listener;
		readonly List<Client> clients = new List<Client>( );
		bool disposed;

		public PipeServer( string name )
		{
			lock( ownedNames )
			{
				if( ownedNames.Contains( name ) || IsServed( name ) )
					throw new DuplicateServerException( name );

				this.listener = NewInstance( name );
				this.name = name;
				ownedNames.Add( name );
			}
		}

		/// <summary>
		/// Starts taking clients on a background thread.
		/// </summary>
		public void Start( )
		{
			Thread listenThread = new Thread( Listen );
			listenThread.IsBackground = true;
			listenThread.Start( );
		}

		public void Dispose( )
		{
			lock( clients )
			{
				if( disposed )
					return;
				disposed = true;

				listener.Dispose( );
				foreach( Client client in clients )
					client.Stream.Dispose( );
				clients.Clear( );
			}

			lock( ownedNames )
			{
				ownedNames.Remove( name );
			}
		}

		static NamedPipeServerStream NewInstance( string name )
		{
			return new NamedPipeServerStream( name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
				PipeTransmissionMode.Byte, PipeOptions.None );
		}

		/// <summary>
		/// Tells whether a server of another process answers on the name.
		/// </summary>
		static bool IsServed( string name )
		{
			using( NamedPipeClientStream probe = new NamedPipeClientStream( ".", name, PipeDirection.InOut ) )
			{
				try
				{
					probe.Connect( 0 );
					return true;
				}
				catch( Exception )
				{
					return false;
				}
			}
		}

		void Listen( )
		{
			while( true )
			{
				NamedPipeServerStream stream;
				lock( clients )
				{
					if( disposed )
						return;
					stream = listener;
				}

				try
				{
					stream.WaitForConnection( );
				}
				catch( Exception )
				{
					// The server was disposed
					return;
				}

				Client client = new Client( stream );
				lock( clients )
				{
					if( disposed )
					{
						stream.Dispose( );
						return;
					}
					clients.Add( client );
					listener = NewInstance( name );
				}

				Thread clientThread = new Thread( ( ) => Serve( client ) );
				clientThread.IsBackground = true;
				clientThread.Start( );
			}
		}

		/// <summary>
		/// Reads the client's messages, each a length-prefixed string, and answers each one with
		/// a byte once MessageReceived has handled it, so that a sent message is handled before
		/// SendMessage returns.
		/// </summary>
		void Serve( Client client )
		{
			BinaryReader reader = new BinaryReader( client.Stream, Encoding.UTF8 );
			try
			{
				while( true )
				{
					string message = reader.ReadString( );

					MessageReceivedDelegate handler = MessageReceived;
					if( handler != null )
					{
						try
						{
							handler( client, message );
						}
						catch( Exception )
						{
						}
					}

					client.Stream.WriteByte( 1 );
					client.Stream.Flush( );
				}
			}
			catch( Exception )
			{
				// The client went away or the server was disposed
			}

			lock( clients )
			{
				clients.Remove( client );
			}
			client.Stream.Dispose( );
		}
	}
}
