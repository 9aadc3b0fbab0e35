/*
 * Runs two background threads over named pipes. The server thread waits for a peer, sends a hello
 * line, then drains a bounded outgoing queue. The client thread connects to the other pipe name
 * and queues each non-empty read, also raising a callback. Mode sets which name a side serves and
 * which it dials, so a service and an agent pair up crosswise. Each thread follows an integer
 * state: 1 running, 2 stop requested, 3 exited, 0 stopped. A stop sets 2, waits up to a second for
 * 3, then aborts the thread.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.IO.Pipes;

namespace Ups_Service
{
	public class PipeThread
	{
		private	const	string servicePipeName = "ups_service_service";
		private	const	string agentPipeName = "ups_service_agent";

		private NamedPipeServerStream	_serverStream = null;
		private NamedPipeClientStream	_clientStream = null;
		private Thread _serverThread = null;
		private Thread _clientThread = null;

		public	enum		Mode { service, agent };
		private	Mode		_mode = Mode.service;

		public	delegate void onMessageReceived(String msg);
		public	onMessageReceived whenMessageReceived;

		private	Queue<String>	_messagesToSend = new Queue<String>();
		private	Queue<String>	_receivedMessages = new Queue<String>();

		private	int				_messagesToSendLimit = 10;

		/// <summary>
		/// The bytes of each Read are decoded and queued as one entry, whatever message boundaries
		/// they span.
		/// </summary>
		private	byte[]			_clientBuffer = new byte[1024*16];

		private	int _serverState = 0;
		private	int _clientState = 0;


		public PipeThread()
		{
		}

		public void Start( Mode mode_)
		{
			_mode = mode_;
			StartServerThread();
			StartClientThread();
		}

		// Server thread for pipes, can serve ony one connection at same time

		private void ServerThread()
		{
			while( true)
			{
				if( _serverState != 1) return;
				try
				{
					switch( _mode)
					{
					case Mode.service :
						// A limit of one instance allows a single peer per pipe name at a time;
						// each connection cycle creates a fresh server stream.
						_serverStream = new NamedPipeServerStream( servicePipeName, PipeDirection.InOut, 1);
						break;
					case Mode.agent :
						_serverStream = new NamedPipeServerStream( agentPipeName, PipeDirection.InOut, 1);
						break;
					default :
						return;
					}
					if( Log.LogLevel > 0) Log.logError( "Waiting for client");
					// The state flag is not checked while this call blocks, so a stop request ends
					// the wait only through StopServerThread's Abort after its one-second grace.
					_serverStream.WaitForConnection();
					if( Log.LogLevel > 0) Log.logError( "Client connected");
				}
				catch( ThreadAbortException ) {}
				catch( Exception e)
				{
					// A failed create or wait disposes the partly built stream and retries after
					// one second instead of ending the thread.
					if( Log.LogLevel > 0) Log.logError( e, "Wait for connections failed");
					try
					{
						_serverStream.Dispose();
					}
					catch{}
					Thread.Sleep( 1000);
					continue;
				}
				try
				{
					// If WaitForPipeDrain throws after the hello, later sends replace the drain
					// wait with a 10 ms pause.
					bool pipeDrainOk = false;
					if( _serverState == 1)
					{
						// The hello line is the first thing written on every new connection and
						// ends with a newline, like queued messages.
						Byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(MainThread.getHelloMessage()+"\n");
						_serverStream.Write( sendBytes, 0, sendBytes.Length);
						if( Log.LogLevel > 0) Log.logError( "Hello message writen");
						try
						{
							_serverStream.WaitForPipeDrain();
							pipeDrainOk = true;
						}
						catch
						{
							pipeDrainOk = false;
							Thread.Sleep( 10);
						}
					}
					while( _serverState == 1)
					{
						int cnt;
						// The count is read under the lock, and each item is dequeued under its
						// own lock, so AddMessageToSend can add items while this loop sends.
						lock( _messagesToSend)
						{
							cnt = _messagesToSend.Count;
						}

						while( cnt > 0)
						{
							String outMsg = null;

							lock( _messagesToSend)
							{
								if( _messagesToSend.Count > 0)
									outMsg = _messagesToSend.Dequeue();
							}

							Byte[] sendBytes = System.Text.Encoding.UTF8.GetBytes(outMsg);

							// LogLevel above 1 also logs each outgoing message and cycle
							// exceptions; level 1 logs only connection events.
							if( Log.LogLevel > 1) Log.logError( "Pipe sending:" + outMsg);

							_serverStream.Write( sendBytes, 0, sendBytes.Length);
							if( pipeDrainOk)
								_serverStream.WaitForPipeDrain();
							else
								Thread.Sleep( 10);

							Thread.Sleep( 10);

							lock( _messagesToSend)
							{
								cnt = _messagesToSend.Count;
							}
						}

						// The queue is polled every 100 ms while connected; any write exception
						// reaches the catch below, which closes the stream and starts a new
						// connection cycle.
						Thread.Sleep(100);
					}
				}
				catch( ThreadAbortException ) {}
				catch ( Exception e)
				{
					try {
						_serverStream.Close ( );
						_serverStream.Dispose( );
					}
					catch { }
					if( Log.LogLevel > 1) Log.logError( e, "Server cycle exception");
					Thread.Sleep( 100);
					continue;
				}
				// Reached only when the state leaves 1 without an exception; state 3 then tells
				// the stopping thread that the loop has finished.
				break;
			}
			_serverState = 3;
		}

		public void StartServerThread()
		{
			_serverThread = new Thread( new ThreadStart( ServerThread));
			_serverThread.IsBackground = true;
			_serverState = 1;
			_serverThread.Start();
		}

		public void StopServerThread()
		{
			if( _serverState != 1) return;
			_serverState = 2;
			// Ten polls of 100 ms give the thread about one second to notice state 2 and set 3
			// before Abort is used.
			int	itr = 10;
			while( itr > 0 && _serverState == 2)
			{
				Thread.Sleep( 100);
				itr--;
			}
			if( _serverState == 2)
			{
				_serverThread.Abort();
				Thread.Sleep( 100);
			}
			_serverState = 0;
			// Exceptions are ignored because the stream may be null or already disposed by the
			// thread's own error path.
			try
			{
				_serverStream.Close();
				_serverStream.Dispose();
			}
			catch{}
		}

		public	void	AddMessageToSend( String msg)
		{
			lock( _messagesToSend)
			{
				// With the limit at 10, a queue of 11 loses its oldest entry before the new one is
				// added, so the queue peaks at 11.
				if( _messagesToSendLimit > 0 && _messagesToSend.Count > _messagesToSendLimit)
				{
					_messagesToSend.Dequeue();
				}
				_messagesToSend.Enqueue( msg + '\n');
			}
		}

		public	String	getMessage()
		{
			lock( _receivedMessages)
			{
				// An empty queue returns null, not an empty string.
				if( _receivedMessages.Count == 0) return null;
				return _receivedMessages.Dequeue();
			}
		}

		public void Stop()
		{
			// The client is stopped before the server; each stop can take about a second.
			StopCliendThread();
			StopServerThread();
		}

		// Pipe client

		public void ClientThread()
		{
			while( true)
			{
				if( _clientState != 1) break;
				try
				{
					switch( _mode)
					{
					case Mode.service :
						_clientStream = new NamedPipeClientStream( agentPipeName);
						break;
					case Mode.agent :
						_clientStream = new NamedPipeClientStream( servicePipeName);
						break;
					default :
						return;
					}
					if( Log.LogLevel > 0) Log.logError( "Pipe client connecting");
					// Connect with no timeout blocks until the peer has created its server pipe.
					_clientStream.Connect();
					if( Log.LogLevel > 0) Log.logError( "Pipe client connected");
				}
				catch( ThreadAbortException ) {}
				catch( Exception e)
				{
					if( Log.LogLevel > 0) Log.logError( e, "Can't connect application pipe");
					try
					{
						_clientStream.Dispose();
					}
					catch{}
					Thread.Sleep( 1000);
					continue;
				}

				try
				{
					int	errors = 0;
					// Three zero-byte reads in a row, 100 ms apart, count as a lost peer: the
					// stream is closed and the outer loop reconnects; any data read resets the
					// count.
					while( _clientState == 1 && errors < 3)
					{

						int bytesRead = _clientStream.Read( _clientBuffer, 0, _clientBuffer.Length);

						if( bytesRead > 0)
						{
							String	recvText = System.Text.Encoding.UTF8.GetString( _clientBuffer, 0, bytesRead);
							lock( _receivedMessages)
							{
								_receivedMessages.Enqueue( recvText);
							}
							// The callback runs on this background thread, after the text has been
							// queued.
							if( whenMessageReceived != null) whenMessageReceived( recvText);
							if( errors > 0) errors = 0;
							Thread.Sleep( 10);
						}
						else
						{
							errors++;
							Thread.Sleep( 100);
						}
					}
					if( errors >= 3)
					{
						_clientStream.Close();
						_clientStream.Dispose();
						Thread.Sleep( 100);
						continue;
					}
				}
				catch( ThreadAbortException ) {}
				catch ( Exception )
				{
					try
					{
						_clientStream.Close();
						_clientStream.Dispose();
					}
					catch{}
					Thread.Sleep( 100);
					continue;
				}
				break;
			}
			_clientState = 3;
		}

		public void StartClientThread()
		{
			_clientThread = new Thread( new ThreadStart( ClientThread));
			_clientThread.IsBackground = true;
			_clientState = 1;
			_clientThread.Start();
		}

		public void StopCliendThread()
		{
			// Mirrors StopServerThread: only a running client (state 1) is stopped, with about a
			// second of grace before Abort.
			if( _clientState != 1) return;
			_clientState = 2;
			int	itr = 10;
			while( itr > 0 && _clientState == 2)
			{
				Thread.Sleep( 100);
				itr--;
			}
			if( _clientState == 2)
			{
				_clientThread.Abort();
				Thread.Sleep( 100);
			}
			_clientState = 0;
			try
			{
				_clientStream.Close();
				_clientStream.Dispose();
			}
			catch{}
		}

	}
}
