using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Timers;
using System.Security.AccessControl;
using Genie;
using System.Security.Cryptography;
using Genie.Pipes;


namespace GenieLog
{
	/// <summary>
	/// Represents the desired log designation of the log entry.
	/// The connectors name the designations in their own words; each name has a value of its
	/// own, so a log line shows the word its caller used.
	/// </summary>
	public enum LogActionStatus { Begin, End, None, Error,
		Blank, Completed,
		BEG, END, ERR,
		request, success, failure }

	/// <summary>
	/// Represents the severity of the entry to be logged.
	/// The connectors name the same severities in their own words; each is another name for the
	/// value of the same meaning, so the short name and the MinLogLevel filter hold for them too.
	/// </summary>
	public enum LogActionType { Debug, Info, Warning, Error, Exception,
		Blank = Info, ErrorOccurred = Error,
		CONSOLE = Info, ERROR_MESSAGE = Error,
		transaction = Info, connection = Error }

	/// <summary>
	/// Represents the three letter identifier of the log entry.
	/// Note: This order must coincide with the order of LogActionType.
	/// </summary>
	public enum LogActionShortName { DBUG, INFO, WARN, ERRR, EXCP }

	public class Logger : IDisposable
	{
		// Flag: Has Dispose already been called?
		bool _disposed = false;
		StreamWriter _loggerWriter;
		Mutex _writeMutex;

		LogSettings _settings;

		PipeClient pipeClient;
		PipeServer pipeServer;

		System.Timers.Timer oFlushTimer;

		public bool isCorrectlyInitialized = true;

		/// <summary>
		/// Constructor receives the component name and the log settings.
		/// </summary>
		/// <param name="componentName"></param>
		/// <param name="settings"></param>
		public Logger( String componentName, LogSettings settings )
		{
			try
			{
				this._settings = settings;
				if ( !this._settings.LoggingEnabled || String.IsNullOrEmpty( this._settings.FilePath ) )
				{
					return;
				}

				// Generate MD5 hash for the current file path - this is to prevent any
				// path issues and start to make this log file automatically "unique"...
				MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider( );
				md5Hasher.ComputeHash( Encoding.UTF8.GetBytes( settings.FilePath ) );
				string strLogFileMD5 = BitConverter.ToString( md5Hasher.Hash );

				// Create security descriptor
				var sec = new MutexSecurity( );
				sec.AddAccessRule( new MutexAccessRule( "Everyone", MutexRights.FullControl, AccessControlType.Allow ) );
				bool bIsMutexCreated;
				this._writeMutex = new Mutex( false, "Global\\" + strLogFileMD5, out bIsMutexCreated, sec );

				// Open the File in Append mode with read and write shared that anyone can read it regardless
				// of the status of the caller
				if( !_settings.bIsServerLog )
					this._loggerWriter = new StreamWriter( new FileStream( settings.FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite ) );
			
				if( !_settings.bForceFlush )
				{
					this.oFlushTimer = new System.Timers.Timer( );
					this.oFlushTimer.Interval = 15000;
					this.oFlushTimer.Elapsed += new System.Timers.ElapsedEventHandler( oTimer_Elapsed );
					this.oFlushTimer.Start( );
				}

				if( !_settings.bIsServerLog )
				{
					pipeClient = new PipeClient( strLogFileMD5 + "_logPipe" );

					for( int i = 0; i < 25; i++ )
					{
						try{
							pipeServer = new global::Genie.Pipes.PipeServer( strLogFileMD5 + "_logPipe" );
							pipeServer.MessageReceived += new PipeServer.MessageReceivedDelegate( _server_MessageReceived );
							pipeServer.Start( );

							if( !pipeClient.Connect( ) )
							{
								if( i == 24 )
									return;
							}
							else
							{
								try
								{
									this.LogToFile( "Component initialized", LogActionStatus.Begin, LogActionType.Info );
								      	break;
								}
								catch( ServerDisconnectedException )
								{
									pipeServer.Dispose( );	
									continue;	
								}
								catch( NotConnectedException )
								{
									pipeServer.Dispose( );
									continue;
								}
							}
						}
						catch( DuplicateServerException ex )
						{
							if( !pipeClient.Connect( ) )
							{
								if( i == 24 )
									return;
							}
							else
							{
								try
								{
									this.LogToFile( "Component initialized", LogActionStatus.Begin, LogActionType.Info );
								    	break;
								}
								catch( ServerDisconnectedException )
								{
									pipeServer.Dispose( );	
									continue;	
								}
								catch( NotConnectedException )
								{
									pipeServer.Dispose( );
									continue;
								}
							}
						}
					}
				}


				isCorrectlyInitialized = true;
			}
			catch ( Exception )
			{
				isCorrectlyInitialized = false;

				// Dispose skips a logger that did not initialize, so what was made so far is released here.
				if ( this._loggerWriter != null )
					this._loggerWriter.Close( );
				if ( this.oFlushTimer != null )
					this.oFlushTimer.Dispose( );
				if ( this._writeMutex != null )
					this._writeMutex.Close( );
			}
		}

		/// <summary>
		/// Flushes _loggerWriter - automatic callback from oTimer Elapsed Event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void oTimer_Elapsed( object sender, ElapsedEventArgs e )
		{
			if( this._settings.MultiInstance )
				this._writeMutex.WaitOne( );
			else
				Monitor.Enter( this );

			try
			{
				if( this._loggerWriter != null )
					this._loggerWriter.Flush( );
			}
			finally
			{
				if( this._settings.MultiInstance )
					this._writeMutex.ReleaseMutex( );
				else
					Monitor.Exit( this );
			}
		}

		void _server_MessageReceived( PipeServer.Client client, string message )
		{
			if( this._settings.MultiInstance )
			{
				this._writeMutex.WaitOne( );
			}
			else
			{
				Monitor.Enter( this );
			}

			try
			{
				this._loggerWriter.Write( message );

				if( this._settings.bForceFlush )
					this._loggerWriter.Flush( );
			}
			catch ( Exception )
			{
				return;
			}
			finally
			{
				if ( this._settings.MultiInstance )
				{
					this._writeMutex.ReleaseMutex( );
				}
				else
				{
					Monitor.Exit( this );
				}
			}
		}


		// Public implementation of Dispose pattern callable by consumers.
		public void Dispose( )
		{
			if( !this._disposed && this.isCorrectlyInitialized )
			{
				this.LogToFile( "Component destroyed", LogActionStatus.End, LogActionType.Info );
	
				_disposed = true;

				if( !_settings.bIsServerLog )
				{
					if ( this._loggerWriter != null )
					{
						this._loggerWriter.Flush( );
						this._loggerWriter.Close( );
					}

					if ( this.oFlushTimer != null )
					{
						this.oFlushTimer.Enabled = false;
						this.oFlushTimer.Stop( );
						this.oFlushTimer.Dispose( );
					}

					if ( !this._settings.LoggingEnabled || String.IsNullOrEmpty( this._settings.FilePath ) )
					{
						return;
					}

					if( this.pipeClient != null )
						this.pipeClient.Dispose( );

					if( this.pipeServer != null )
						this.pipeServer.Dispose( );
				}
				else if ( this.oFlushTimer != null )
				{
					this.oFlushTimer.Dispose( );
				}

				this._writeMutex.Close( );
			}
		

		}

		/// <summary>
		/// Writes to the log output stream in a synchronized or unsynchronized manner
		/// depending on the configured setting.
		/// </summary>
		/// <param name="text"></param>
		void WriteText( string text )
		{
			if( !_settings.bIsServerLog )
			{
				try
				{
					pipeClient.SendMessage( text, MessageDeliveryOption.None );

				}
				catch( ServerDisconnectedException )
				{
					return;
				}
				catch( NotConnectedException )
				{
					return;
				}
			}
			else
			{
				if ( this._settings.MultiInstance )
				{
          try{
					  this._writeMutex.WaitOne( );
          }
          catch( AbandonedMutexException )
          {
          }
				}
				else
				{
					Monitor.Enter( this );
				}

				try
				{
					this._loggerWriter = new StreamWriter (new FileStream( this._settings.FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite, 1024, FileOptions.WriteThrough ) );
					this._loggerWriter.Write( text );
        
					if( this._settings.bForceFlush )
						this._loggerWriter.Flush( );

					this._loggerWriter.Close( );
				}
				catch ( Exception )
				{
					// A failed write still closes the file opened for it.
					try
					{
						this._loggerWriter.Close( );
					}
					catch ( Exception )
					{
					}
					return;
				}
				finally
				{
					if ( this._settings.MultiInstance )
					{
						this._writeMutex.ReleaseMutex( );
					}
					else
					{
						Monitor.Exit( this );
					}
				}
			}
		}

		/// <summary>
		/// Logs a message to the configured log file when logging is enabled and
		/// the entry's severity is not below the configured minimum log level.
		/// </summary>
		/// <param name="logMessage"></param>
		public void LogToFile( string logMessage, LogActionStatus actionStatus, LogActionType actionType )
		{
			if( !this.isCorrectlyInitialized )
				return;

			if ( !this._settings.LoggingEnabled )
			{
				return;
			}

			if ( this._settings.MinLogLevel > actionType )
			{
				return;
			}

			string strRoutineName = "";
			string strParentRoutineName = "";
			string strReferee = "";

			try
			{
				WriteText( String.Format( "{0} {1}\t{2}\t{3}\t{4}\t{5}\t{6}\r\n", DateTime.Now.ToString( "dd/MM/yyyy hh:mm:ss.fff tt" ),
					  ( LogActionShortName )actionType, actionStatus, strReferee, strParentRoutineName, strRoutineName, logMessage ) );
			}
			catch( ServerDisconnectedException )
			{
			}
		}
	}
}
