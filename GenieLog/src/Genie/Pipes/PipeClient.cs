using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Genie.Pipes
{
	public enum MessageDeliveryOption { None }

	/// <summary>
	/// The sending end of a named message pipe: it connects to the PipeServer of the same name
	/// and hands it messages.
	/// </summary>
	public class PipeClient : IDisposable
	{
		const int ConnectTimeout = 1000;

		string name;
		NamedPipeClientStream stream;
		BinaryWriter writer;
		readonly object sendLock = new object( );

		public PipeClient( string name )
		{
			this.name = name;
		}

		/// <summary>
		/// Connects to the server of the name; false when none answers.
		/// </summary>
		public bool Connect( )
		{
			lock( sendLock )
			{
				Close( );

				NamedPipeClientStream pipe = new NamedPipeClientStream( ".", name, PipeDirection.InOut );
				try
				{
					pipe.Connect( ConnectTimeout );
				}
				catch( Exception )
				{
					pipe.Dispose( );
					return false;
				}

				stream = pipe;
				writer = new BinaryWriter( pipe, Encoding.UTF8 );
				return true;
			}
		}

		/// <summary>
		/// Sends the message and returns once the server has handled it.
		/// </summary>
		public void SendMessage( string message, MessageDeliveryOption option )
		{
			lock( sendLock )
			{
				if( stream == null )
					throw new NotConnectedException( name );

				try
				{
					writer.Write( message );
					writer.Flush( );
					if( stream.ReadByte( ) < 0 )
						throw new IOException( "The server closed the pipe." );
				}
				catch( Exception ex )
				{
					Close( );
					throw new ServerDisconnectedException( name, ex );
				}
			}
		}

		public void Dispose( )
		{
			lock( sendLock )
			{
				Close( );
			}
		}

		void Close( )
		{
			if( stream != null )
				stream.Dispose( );
			stream = null;
			writer = null;
		}
	}
}
