using System;
using System.Threading;

using System.Net;
using System.Net.Sockets;
using System.Collections;

using log4net;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
	/// <summary>
	/// Sends events to the sent across TCP.
	/// </summary>
	public class CSimEventGenerator : ThreadWork, IEventGenerator, IListener, IConnectionManager, IDisposable
	{
		private readonly ILog _logger = LogManager.GetLogger(Enum.GetName(
			typeof(EPackages), EPackages.SimSensorInterface));

		private const char TERMINATE	        = 't';
		private const char SUSPEND            = 's';
		private readonly object _thisLock     = new object();
		private DataRecvHandler _OnDataReceived;
		private DataSendHandler _OnDataSend;
		private Socket _eventChannel          = null;
		private bool _checkReadble            = false;
		private bool _checkWritable           = false;
		private Socket _internalServerChannel = null;
		private Socket _internalClientEndPoint = null;
		private Socket _internalServerEndPoint = null;
		private readonly CTcpForwarder _forwarder;

		// Indicate whether the object has been disposed
		private bool _disposed = false;

		/// <summary>
		/// Receiving of data event
		/// </summary>
		public event DataRecvHandler DataRecv
		{
			add
			{
				DataRecvHandler newEventHandler;
				DataRecvHandler currentEventHandler = this._OnDataReceived;
				do
				{
					newEventHandler = currentEventHandler;
					DataRecvHandler theValue = (DataRecvHandler)Delegate.Combine(newEventHandler, value);
					currentEventHandler = Interlocked.CompareExchange<DataRecvHandler>(ref this._OnDataReceived, theValue, newEventHandler);
				} while (currentEventHandler != newEventHandler);
			}
			remove
			{
				DataRecvHandler newEventHandler;
				DataRecvHandler currentEventHandler = this._OnDataReceived;
				do
				{
					newEventHandler = currentEventHandler;
					DataRecvHandler theValue = (DataRecvHandler)Delegate.Remove(newEventHandler, value);
					currentEventHandler = Interlocked.CompareExchange<DataRecvHandler>(ref this._OnDataReceived, theValue, newEventHandler);
				} while (currentEventHandler != newEventHandler);
			}
		}

		/// <summary>
		/// Sending of data event
		/// </summary>
		public event DataSendHandler DataSend
		{
			add
			{
				DataSendHandler newEventHandler;
				DataSendHandler currentEventHandler = this._OnDataSend;
				do
				{
					newEventHandler = currentEventHandler;
					DataSendHandler theValue = (DataSendHandler)Delegate.Combine(newEventHandler, value);
					currentEventHandler = Interlocked.CompareExchange<DataSendHandler>(ref this._OnDataSend, theValue, newEventHandler);
				} while (currentEventHandler != newEventHandler);
			}
			remove
			{
				DataSendHandler newEventHandler;
				DataSendHandler currentEventHandler = this._OnDataSend;
				do
				{
					newEventHandler = currentEventHandler;
					DataSendHandler theValue = (DataSendHandler)Delegate.Remove(newEventHandler, value);
					currentEventHandler = Interlocked.CompareExchange<DataSendHandler>(ref this._OnDataSend, theValue, newEventHandler);
				} while (currentEventHandler != newEventHandler);
			}
		}


		/// <summary>
		/// Returns the socket used for event reception connection.
		/// </summary>
		///<exception cref="CExceptionCommunication">
		///15005 ERR_EVENTCHANNELNOTEXITS If the event connection is null.
		///</exception >
		public Socket EventChannel
		{//p EventChannel
			get
			{
				lock(_thisLock)
				{
					if( _eventChannel != null )
						return _eventChannel;

					throw new CExceptionCommunication(ID.IdeSocketDisposed);
				}
			}
		}//p EventChannel


		/// <summary>
		/// Specify whether the socket shall be checked for data pending for read.
		/// </summary>
		public bool CheckReadble
		{//p CheckReadble
			get { return _checkReadble; }
			set { _checkReadble = value; }
		}//p CheckReadble


		/// <summary>
		/// Specify whether the socket shall be checked for data pending for write.
		/// </summary>
		public bool CheckWritable
		{//p CheckWritable
			get { return _checkWritable; }
			set { _checkWritable = value; }
		}//p CheckWritable


		/// <summary>
		/// Gets the local ports of all connections (currently max 1).
		/// </summary>
		public int[] Ports
		{//p Ports
			get
			{
				lock(_thisLock)
				{
					if( _eventChannel != null )
					{
						int port = this.GetPort(_eventChannel);
						return new int[] { port };
					}
					else if ( _internalServerChannel != null )
					{
						int port = this.GetPort(_internalServerChannel);
						return new int[] { port };
					}
				}

				return new int[] {};
			}
		}//p Ports


		private int GetPort(Socket socket)
		{//m GetPort
			string localEndPoint = socket.LocalEndPoint.ToString();
			int IP_PORT_SEP = localEndPoint.IndexOf(":");
			int port = int.Parse(localEndPoint.Substring(IP_PORT_SEP + 1));
			return port;
		}//m GetPort


		/// <summary>
		/// Opens a socket for communicating with a motor device.
		/// </summary>
		/// <param name="threadName">
		/// The thread name.
		/// </param>
		/// <param name="eventChannel">
		/// A socket to use as communication line between the test object and the motor device.
		/// </param>
		public CSimEventGenerator(string threadName, Socket eventChannel) : base(threadName)
		{//c CSimEventGenerator
			_eventChannel = eventChannel;
			_checkReadble = true;
			_checkWritable = false;

			_internalServerChannel = this._CreateServerSocket(IPAddress.Parse("127.0.0.1"), _GetInternalPort());

			this._forwarder = new CTcpForwarder(_logger, this);

			_logger.Info("created simulated event generator using channel " + _eventChannel.LocalEndPoint);
		}//c CSimEventGenerator


		/// <summary>
		/// The suspended thread starts its function and runs until it is terminated.
		/// </summary>
		protected override void ThreadMain()
		{
			_logger.Info("started simulated event generator for " + _eventChannel.RemoteEndPoint);

			bool terminated = false;
			do
			{//x
				terminated = this.Listen();
			}//x
			while(! terminated );

			_logger.Info("terminated simulated event generator");
			this._Cleanup();
		}


		private void _Cleanup()
		{
			this._DisposeSocket( ref this._internalServerEndPoint );
			this._DisposeSocket( ref this._internalServerChannel );
			this._DisposeSocket( ref this._eventChannel );
		}


		private void _HandleReadableServerSocket(Socket readableServerSocket)
		{
			Socket serverEndPoint = readableServerSocket.Accept();

			IPEndPoint remoteEndPoint = (IPEndPoint)serverEndPoint.RemoteEndPoint;

			this._logger.Info("accepted connection from: "
				+ remoteEndPoint);

			if( remoteEndPoint.Address.ToString().Equals( "127.0.0.1") ) // internal comm.
			{
				this._internalServerEndPoint = serverEndPoint;

				IPEndPoint localEndPoint = (IPEndPoint)serverEndPoint.LocalEndPoint;

				this._logger.Debug(
					String.Format("internal communication channel established: {0} <-> {1}",
					remoteEndPoint, localEndPoint
					)
					);
			}
		}


		/// <summary>
		/// Handles signals via internal client socket
		/// </summary>
		/// <param name="readableClientSocket"></param>
		/// <returns>a value indicating whether or not to terminate the thread</returns>
		private bool _HandleReadableClientSocket(ref Socket readableClientSocket)
		{
			bool terminate = false;

			IPEndPoint remoteEndPoint = (IPEndPoint)readableClientSocket.RemoteEndPoint;

			if( readableClientSocket == this._internalServerEndPoint ) // internal comm.
			{//
				if( readableClientSocket.Available > 0) // there is something to receive from a simulated sensor!
				{
					byte[] SignalBuffer = new byte[10];
					int receivedBytes = readableClientSocket.Receive(SignalBuffer);
					if( receivedBytes > 0 )
					{
						if( receivedBytes == 2 ) //applies for terminate or suspend
						{
							terminate = SignalBuffer[0] == TERMINATE &&
										SignalBuffer[1] == 0x0d;

							_checkReadble =   SignalBuffer[0] == SUSPEND &&
											SignalBuffer[1] == 0x0d ? false : true;
						}

						//return message
						readableClientSocket.Send(new byte[1] {(byte)13});
					}
				}
				else
				{
					this._DisposeSocket( ref readableClientSocket );
				}
			}
			else if( readableClientSocket.Available > 0 ) // there is something to receive from a simulated sensor!
			{
				if( this._OnDataReceived != null )
					this._OnDataReceived(this, readableClientSocket);
			}
			else lock(this._thisLock) { this._DisposeSocket( ref readableClientSocket ); } // the remote host closed the socket

			return terminate;
		}


		private void _HandleWritableSocket(Socket writableSocket)
		{
			if( this._OnDataSend != null )
				this._OnDataSend(this, writableSocket);
		}


		private void _DisposeSocket(ref Socket socket)
		{//
			if( socket != null)
			{
				int error = (int)socket.GetSocketOption(
					SocketOptionLevel.Socket, SocketOptionName.Error);

				string localEP =  socket.LocalEndPoint.ToString();

				this._CloseSocket(ref socket);

				this._logger.Debug(
					String.Format( "closed socket {0} with error-code {1}",
					localEP, error)
					);
			}
		}//


		private void _CloseSocket(ref Socket socket)
		{//m _CloseSocket
			socket.Close();
			socket = null;
		}//m _CloseSocket


		/// <summary>
		/// Dispose object to free connections.
		/// </summary>
		public void Dispose()
		{//m Dispose
			//Dispose of unmanaged resources.
			this._Dispose(true);
			GC.SuppressFinalize(this);
		}//m Dispose


		private void _Dispose(bool disposing)
		{//m _Dispose
			// Check to see if Dispose has already been called.
			//
			// If this is a call to Dispose,
			//   dispose all managed resources.
			if (! this._disposed)
			{//x disposing
				if (disposing)
				{//
					lock(this._thisLock)
					{
						if ( this._internalClientEndPoint != null )
							this._DisposeSocket(ref this._internalClientEndPoint);
					}
				}//
			}//x disposing

			// Indicate that the instance has been disposed.
			_disposed = true;
		}//m _Dispose


		#region | IConnectionManager |
		/// <summary>
		/// Checks whether or not a connection exists
		/// </summary>
		/// <param name="connection"></param>
		/// <returns>true, if connection exists</returns>
		public bool HasConnection(string connection)
		{//m HasConnection
			bool hasConnection = false;

			lock(this._thisLock)
			{
				string destination = CTcpListener.Key(_eventChannel);
				if (connection.Equals(destination))
				{
					hasConnection = _eventChannel.Connected;

					if ( ! hasConnection )
						this._logger.Warn(
							String.Format(
							"CConnector contains a *not* connected socket for {0}",
							connection ) );
				}
			}

			return hasConnection;
		}


		/// <summary>
		/// Returns read-only socket reference for given connection
		/// </summary>
		/// <param name="destination"></param>
		/// <returns></returns>
		public Socket GetConnection(string destination)
		{
			Socket socket = null;

			lock(this._thisLock)
			{
				string evgConnection = CTcpListener.Key(_eventChannel);
				if (destination.Equals(evgConnection))
					socket = _eventChannel;
			}

			return socket;
		}


		/// <summary>
		/// Removes a connection from the current network connection pool.
		/// </summary>
		/// <param name="destination">A network address.</param>
		public void RemoveConnection(string destination)
		{//m RemoveConnection
			lock(this._thisLock)
			{
				if( CTcpListener.Key(this._eventChannel) == destination)
				{
					this._logger.Info("removing event channel server side");
					this._DisposeSocket(ref this._eventChannel);
				}
			}
		}//m RemoveConnection


		/// <summary>
		/// Claims a connection from the connection pool.
		/// </summary>
		/// <param name="connection">A network address.</param>
		/// <returns>A socket reference.</returns>
		public Socket ClaimConnection(string connection)
		{//m ClaimConnection
			return this.GetConnection(connection);
		}//m ClaimConnection


		/// <summary>
		/// Releases a claim to a connection from the connection pool.
		/// </summary>
		/// <param name="destination">A network address.</param>
		public void ReleaseConnection(string destination)
		{//m ReleaseConnection
		}//m ReleaseConnection
		#endregion | IConnectionManager |

		/// <summary>
		/// Waits for socket activity and handles readable and writable sockets.
		/// </summary>
		/// <returns>a value indicating whether or not to terminate the thread</returns>
		public bool Listen()
		{//m Listen
			bool retValue = false; //don't terminate
			ArrayList readList = new ArrayList();
			ArrayList writeList = new ArrayList();
			lock(_thisLock)
			{
				if( this._checkReadble && this._eventChannel != null )
					readList.Add(this._eventChannel);
				if( this._checkWritable && this._eventChannel != null )
					writeList.Add(this._eventChannel);
			}

			readList.Add(this._internalServerChannel);
			if( this._internalServerEndPoint != null)
				readList.Add(this._internalServerEndPoint);

			// block until there are sockets to listen on
			Socket.Select(readList, writeList, null, Int32.MaxValue);

			for(int i = 0; i < readList.Count; i++)
			{
				Socket readableSocket = (Socket)readList[i];

				if( readableSocket == _internalServerChannel )
				{//
					this._HandleReadableServerSocket(readableSocket);
				}//
				else if( readableSocket == this._eventChannel ) // recv channel
				{
					this._HandleReadableClientSocket(ref this._eventChannel);
				}
				else // _internalServerEndPoint
				{
					retValue = this._HandleReadableClientSocket(ref this._internalServerEndPoint);
				}
			}


			for(int i = 0; i < writeList.Count; i++)
			{
				Socket writableSocket = (Socket)writeList[i];
				this._HandleWritableSocket(writableSocket);
			}

			return retValue;
		}//m Listen


		/// <summary>
		/// sync. send
		/// </summary>
		/// <param name="sendEvent"></param>
		internal SyncObject SendEvent(string sendEvent)
		{//m SendEvent
			this._Suspend();
			return this._SendEvent(sendEvent);
		}//m SendEvent


		private SyncObject _SendEvent(string sendEvent)
		{//m _SendEvent
			string destination;
			lock(this._thisLock)
			{
				if( this._eventChannel != null )
					destination = CTcpListener.Key(this._eventChannel);
				else
					throw new CExceptionCommunication(ID.IdeSocketDisposed);
			}

			return _forwarder.AsyncSendMsg(destination, new CMessage(sendEvent, "EventGenerator"));
		}//m _SendEvent


		private void _Suspend()
		{//m _Suspend
			this._Signal((byte)SUSPEND);
		}//m _Suspend


		private Socket _CreateClientSocket(IPAddress address, int port)
		{//m _CreateClientSocket
			Socket client =	new Socket(AddressFamily.InterNetwork,
				SocketType.Stream, ProtocolType.Tcp );

			client.Connect(new IPEndPoint(address, port ));

			this._logger.Info("connected socket to: "
				+ client.RemoteEndPoint);

			return client;
		}//m _CreateClientSocket


		private Socket _CreateServerSocket(IPAddress address, int port)
		{//m _CreateSocket
			Socket server =	new Socket(AddressFamily.InterNetwork,
				SocketType.Stream, ProtocolType.Tcp );

			server.Bind(new IPEndPoint(address, port));
			server.Listen(5);

			this._logger.Info("listening socket on: "
				+ server.LocalEndPoint);

			return server;
		}//m _CreateSocket

		private int _GetInternalPort()
		{//m _GetInternalPort
			int port = -1;
			int[] ports = this.Ports;
			for(int i = 0; i < ports.Length; i++)
				port = Math.Max(port, ports[i]);

			this._logger.Debug(
				"Sim event generator is using port " + port +
				" for internal loopback communication channel");
			return port;
		}//m _GetInternalPort


		///<summary>
		///Cancels sending events.
		///</summary>
		///<remarks>
		///Send EVG terminate signal by using the loopback interface 127.0.0.1
		/// </remarks>
		public override void Terminate()
		{//m Terminate
			this._Signal((byte)TERMINATE);

			lock(this._thisLock)
			{
				this._DisposeSocket(ref this._internalClientEndPoint);
			}

			base.Terminate();

			this._logger.Debug("event generator stopped");
		}//m Terminate


		private void _Signal(byte toSend)
		{//m _Signal
			Socket signalSocket;

			lock(this._thisLock)
			{
				if( this._internalClientEndPoint == null )
					this._internalClientEndPoint =
						this._CreateClientSocket(
						IPAddress.Parse("127.0.0.1"),
						this.GetPort(this._internalServerChannel) );

				signalSocket = this._internalClientEndPoint;
			}

			this._SendInternal(signalSocket, toSend);
		}//m _Signal


		private void _SendInternal(Socket sd, byte toSend)
		{//m _SendInternal
			// send event synchronously

			byte [] SignalBuffer = new byte[2] {toSend, 0x0d};
			byte [] rcv;

			sd.Send(SignalBuffer);

			// wait for OK
			rcv = new byte[10];
			sd.Receive(rcv);
		}//m _SendInternal
	}
}
