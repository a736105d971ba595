using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace CyleNor.Core.Communication
{
	using AsyncSubsystem;
	using Configuration;
	using ExceptionManagement;
	using log4net;
	

	/// <summary>
	/// the connector class which manages all connections to several servers
	/// </summary>
	public class CConnector: IConnectionManager, IDisposable
	{
		#region fields
		/// <summary>
		/// the guard to synchronize access
		/// </summary>
		private readonly object _Guard = new object();

		/// <summary>
		/// the collection of managed connections
		/// </summary>
		private Dictionary<string, Socket> _Connections;

		/// <summary>
		/// the collection of claimed flags
		/// </summary>
		private Dictionary<string, bool> _Claimed;

		/// <summary>
		/// the logger instance this class writes information to
		/// </summary>
		private readonly ILog _Logger = LogManager.GetLogger( Enum.GetName( typeof( EPackages ), EPackages.Communication ) );

		/// <summary>
		/// the object to sync connect or disconnect
		/// </summary>
		private SyncObject _SyncObjPending;

		/// <summary>
		/// the handle to the pending asynchronous operation
		/// </summary>
		private IAsyncResult _AsyncResult;

		/// <summary>
		/// The connection monitor for read detection
		/// </summary>
		private CConnectionMonitor _Monitor;
		#endregion
		#region events
		/// <summary>
		/// implements the event handling for closed connections
		/// </summary>
		private ConnectionClosedHandler _ConnectionClosed;

		/// <summary>
		/// implements the event handling for received data
		/// </summary>
		private DataReceivedHandler _DataReceived;
		#endregion
		#region constructor
		/// <summary>
		/// contructs the connector instance
		/// </summary>
		public CConnector()
		{
			_AsyncResult = null;
			_SyncObjPending = null;
			_Connections = new Dictionary<string, Socket>();
			_Claimed = new Dictionary<string,bool>();
		}
		#endregion
		#region public methods
		#region properties
		/// <summary>
		/// gets or sets the handler for closed connections
		/// </summary>
		public event ConnectionClosedHandler ConnectionClosed
		{
			add { _ConnectionClosed += value; }
			remove { _ConnectionClosed -= value; }
		}

		/// <summary>
		/// gets or sets the handler for received data
		/// </summary>
		public event DataReceivedHandler DataReceived
		{
			add { _DataReceived += value; }
			remove { _DataReceived -= value; }
		}
		#endregion
		#region HasConnection
		/// <summary>
		/// returns true, if the given connection is managed, the associated socket is not null and is connected
		/// </summary>
		/// <param name="p_Connection"></param>
		/// <returns></returns>
		public bool HasConnection( string p_Connection )
		{
			bool rv = false;
			
			lock (_Guard)
			{
				if( _Connections.ContainsKey( p_Connection ) )
				{
					Socket sd = _Connections[p_Connection];

					rv = sd.Connected;
					if( !rv )
					{
						_Logger.Warn( String.Format( "CConnector contains a *not* connected socket for {0}", p_Connection ) );
					}
				}
			}
			
			return rv;
		}
		#endregion
		#region GetConnection
		/// <summary>
		/// returns the connection socket identified by the given key or null if no socket exists.
		/// </summary>
		/// <param name="p_Destination"></param>
		/// <returns></returns>
		public Socket GetConnection( string p_Destination )
		{
			Socket rv = null;
			
			lock (_Guard)
			{
				if( _Connections.ContainsKey( p_Destination ) )
				{
					rv = _Connections[ p_Destination ];
				}
			}
			
			return rv;
		}
		#endregion
		#region RemoveConnection
		/// <summary>
		/// removes the connection from management and destory the connection
		/// </summary>
		/// <param name="p_Destination"></param>
		public void RemoveConnection( string p_Destination )
		{
			lock (_Guard)
			{
				if( _Connections.ContainsKey( p_Destination ) )
				{
					if (_Monitor!=null)
					{
						_Monitor.RemoveConnection(p_Destination);
					}
					RemoveConnection( p_Destination, true );
				}
			}
		}
		#endregion
		#region AsyncRemoveConnection
		/// <summary>
		/// removes the connection from management and destory the connection asynchronously.
		/// </summary>
		/// <param name="p_Destination"></param>
		public SyncObject AsyncRemoveConnection( string p_Destination )
		{
			SyncObject rv = new SyncObject();
			
			lock (_Guard)
			{
				if( _Connections.ContainsKey( p_Destination ) )
				{
					Socket sd = _Connections[ p_Destination ];
					
					// sd.LocalEndPoint.ToString throws ObjectDisposedException if socket was already disposed outside the disconnect action
					string endPointName = sd.LocalEndPoint.ToString();
					if (_Monitor!=null)
					{
						_Monitor.RemoveConnection(p_Destination);
					}
					try
					{
						_SyncObjPending = rv;
						_AsyncResult = sd.BeginDisconnect( true, new AsyncCallback( DisconnectedCallback ), p_Destination );
						
						_Logger.Debug( String.Format( "begin of async disconnect {0} of {1}", p_Destination, endPointName ) );
					}
					catch( Exception e )
					{
						_Logger.Error( String.Format( "begin of async disconnect {0} of {1} failed", p_Destination, endPointName ), e );
						
						_SyncObjPending = null;
						_AsyncResult = null;
						
						RemoveConnection( p_Destination, false );
						
						// attach exception to sync object
						rv.AttachException( e );
					}
				}
			}
			
			return rv;
		}
		#endregion
		#region RemoveConnection
		private void RemoveConnection( string p_Destination, bool p_GracefulShutdown )
		{
			if( _Connections.ContainsKey( p_Destination ) )
			{
				try
				{
					Socket sd = _Connections[ p_Destination ];
					if (_Monitor!=null)
					{
						_Monitor.Suspend(sd);
					}
					DisposeSocket( ref sd, p_GracefulShutdown );
				}
				finally
				{
					_Connections.Remove( p_Destination );
					_Claimed.Remove(p_Destination);
				}
			}
		}
		#endregion
		#region CreateConnection
		/// <summary>
		/// creates a connection to the given destination
		/// </summary>
		/// <param name="p_Destination"></param>
		/// <param name="p_AddressFamily"></param>
		/// <param name="p_SocketType"></param>
		/// <param name="p_ProtocolType"></param>
		/// <param name="p_IpAddress"></param>
		/// <param name="p_Port"></param>
		/// <returns></returns>
		public SyncObject CreateConnection( string p_Destination, AddressFamily p_AddressFamily, SocketType p_SocketType, ProtocolType p_ProtocolType, string p_IpAddress, int p_Port )
		{
			SyncObject rv = new SyncObject();
			
			_Logger.Info("Create connection to " + p_IpAddress);
			
			lock (_Guard)
			{
				Socket socket = null;
				try
				{
					socket = new Socket( p_AddressFamily, p_SocketType, p_ProtocolType );
					SetRecvBufferSize( socket, 131072 );

					IPAddress ipadd = IPAddress.Parse( p_IpAddress ) ;
					
					_Connections.Add( p_Destination, socket );
					_Claimed.Add(p_Destination,false);
					
					_SyncObjPending = rv;
					_AsyncResult = socket.BeginConnect( new IPEndPoint( ipadd, p_Port ), new AsyncCallback( ConnectedCallback ), p_Destination );
					
					_Logger.Debug( String.Format( "begin of async connect to {0} port {1}", p_IpAddress, p_Port ) );
				}
				catch( Exception e )
				{
					_Logger.Error( String.Format( "failed to async connect to {0} port {1}", p_IpAddress, p_Port ), e );
					
					_SyncObjPending = null;
					_AsyncResult = null;
					
					// a connection already managed under this key stays, the new socket is closed
					Socket managed;
					if( _Connections.TryGetValue( p_Destination, out managed ) && managed == socket )
					{
						RemoveConnection( p_Destination, false );
					}
					else
					{
						DisposeSocket( ref socket, false );
					}
					
					// attach exception to sync object
					rv.AttachException( e );
				}
			}
			
			return rv;
		}
		#endregion
		#region SetRecvBufferSize
		private void SetRecvBufferSize( Socket p_Sd, int p_NewSize )
		{
			int size = (int) p_Sd.GetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer );
			if( size != p_NewSize )
			{
				p_Sd.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, p_NewSize );
				size = (int) p_Sd.GetSocketOption( SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer );
			}
			
			_Logger.Debug( String.Format( "TCP recv buffer size={0}", size ) );
		}
		#endregion
		#region EnableKeepAlive
		/// <summary>
		/// enables the keep-alive timer with the given interval for the given connection
		/// </summary>
		/// <param name="p_Destination"></param>
		/// <param name="p_KeepaliveIntervalMs">interval to send acknoledge expected packages.</param>
		public void EnableKeepAlive( string p_Destination, uint p_KeepaliveTimeMs, uint p_KeepaliveIntervalMs )
		{
			lock (_Guard)
			{
				if( _Connections.ContainsKey( p_Destination ) )
				{
					Socket sd = _Connections[ p_Destination ];
					
					SetTcpKeepAlive( sd, p_KeepaliveTimeMs, p_KeepaliveIntervalMs );
				}
			}
		}
		#endregion
		#region SetTcpKeepAlive
		private void SetTcpKeepAlive( Socket p_Socket, uint p_KeepaliveTimeMs, uint p_KeepaliveIntervalMs )
		{
			if( null != Type.GetType( "Mono.Runtime" ) )
			{
				try
				{
					p_Socket.SetSocketOption( SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1 );
					
					_Logger.Info( string.Format( "enabled KeepAlive on {0}", p_Socket.LocalEndPoint ) );
				}
				catch( Exception e )
				{
					_Logger.Error( string.Format( "failed to enable KeepAlive on socket {0}", p_Socket.LocalEndPoint ), e );
				}
			}
			else
			{
				try
				{
					byte[] keepAliveValues = new byte[ Marshal.SizeOf( (uint) 0 ) * 3 ];
					BitConverter.GetBytes( p_KeepaliveTimeMs ).CopyTo( keepAliveValues, 0 );
					BitConverter.GetBytes( p_KeepaliveTimeMs ).CopyTo( keepAliveValues, Marshal.SizeOf( (uint) 0 ) );
					BitConverter.GetBytes( p_KeepaliveIntervalMs ).CopyTo( keepAliveValues, Marshal.SizeOf( (uint) 0 ) * 2 );
					p_Socket.IOControl( IOControlCode.KeepAliveValues, keepAliveValues, null );
					
					_Logger.Info( string.Format( "enabled KeepAlive options time={0} interval={1} on socket {2}",  p_KeepaliveTimeMs, p_KeepaliveIntervalMs, p_Socket.LocalEndPoint ) );
				}
				catch( Exception e )
				{
					_Logger.Error( string.Format( "failed to set KeepAlive options time={0} interval={1} on socket {2}",  p_KeepaliveTimeMs, p_KeepaliveIntervalMs, p_Socket.LocalEndPoint ), e );
				}
			}
		}
		#endregion
		#region AbortConnect
		/// <summary>
		/// aborts the async connect of the given connection
		/// </summary>
		/// <param name="p_Destination"></param>
		/// <returns></returns>
		public bool AbortConnect( string p_Destination )
		{
			bool abort = false;
			
			lock (_Guard)
			{
				// abort connect if there is one pending and the connection exists
				if( null != _SyncObjPending && null != _AsyncResult && _Connections.ContainsKey( p_Destination ) )
				{
					try
					{
						_Logger.Debug( string.Format( "try to abort async connect {0} of {1}", p_Destination, "unconnected socket" ) );
						
						RemoveConnection( p_Destination, false );
						
						_Logger.Debug( string.Format( "abort async connect {0} of {1} succeeded", p_Destination, "unconnected socket" ) );
						
						// signal completion
						_SyncObjPending.SignalCompletion();
					}
					catch( Exception e )
					{
						_Logger.Error( string.Format( "abort async connect {0} of {1} failed", p_Destination, "unconnected socket" ), e );
						
						RemoveConnection( p_Destination, false );
						
						// attach exception to sync object
						_SyncObjPending.AttachException( e );
					}
					finally
					{
						_SyncObjPending = null;
						_AsyncResult = null;
						abort = true;
					}
				}
			}
			
			return abort;
		}
		#endregion
		#region AbortDisconnect
		/// <summary>
		/// aborts the async disconnect the given connection
		/// </summary>
		/// <param name="p_Destination"></param>
		/// <returns></returns>
		public bool AbortDisconnect( string p_Destination )
		{
			bool abort = false;
			
			lock (_Guard)
			{
				// abort disconnect only, if there is one pending and the connection exists
				if( null != _SyncObjPending && null != _AsyncResult && _Connections.ContainsKey( p_Destination ) )
				{
					Socket sd = _Connections[ p_Destination ];
					
					// sd.LocalEndPoint throws an exception is socket is not connected or was disposed
					string endPointName = GetEndPointName( sd );
					try
					{
						_Logger.Debug( string.Format( "try to abort async disconnect of {0} from {1}", p_Destination, endPointName ) );
						
						RemoveConnection( p_Destination, false );
						
						_Logger.Debug( string.Format( "abort async disconnect of {0} from {1} succeeded", p_Destination, endPointName ) );
						
						// signal completion
						_SyncObjPending.SignalCompletion();
					}
					catch( Exception e )
					{
						_Logger.Error( string.Format( "abort async disconnect of {0} from {1} failed", p_Destination, endPointName ), e );
						
						RemoveConnection( p_Destination, false );
						
						// attach exception to sync object
						_SyncObjPending.AttachException( e );
					}
					finally
					{
						_SyncObjPending = null;
						_AsyncResult = null;
						abort = true;
					}
				}
			}
			
			return abort;
		}
		#endregion
		#region GetEndPointName
		private string GetEndPointName( Socket p_Sd )
		{
			string name;
			
			if( p_Sd.Connected )
			{
				name = p_Sd.RemoteEndPoint.ToString();
			}
			else
			{
				name = string.Format( "{0} - not connected", p_Sd.LocalEndPoint );
			}
			
			return name;
		}
		#endregion
		#region MonitorConnections
		/// <summary>
		/// starts monitoring of all connections
		/// </summary>
		public void MonitorConnections()
		{
			if (!IsMonitoring)
			{
				_Monitor = new CConnectionMonitor(this,"CyleNor.Core.Communication.CConnector.CConnectionMonitor");
				_Monitor.SocketClosed += new SocketClosedHandler(SocketClosedCallback);
				_Monitor.DataRecv += new DataRecvHandler(DataRecvCallback);
				_Monitor.Start();
			}
		}
		#endregion
		#region UnmonitorConnections
		/// <summary>
		/// stops monitoring of all connections
		/// </summary>
		public void UnmonitorConnections()
		{
			if (IsMonitoring)
			{
				_Monitor.Terminate();
				_Monitor.SocketClosed -= new SocketClosedHandler(SocketClosedCallback);
				_Monitor.DataRecv -= new DataRecvHandler(DataRecvCallback);
				_Monitor.Dispose();
				_Monitor = null;
			}
		}
		#endregion
		#region property IsMonitoring
		/// <summary>
		/// true, if connections are monitored
		/// </summary>
		public bool IsMonitoring
		{
			get {return (null != _Monitor);}
		}
		#endregion
		#region ClaimConnection
		/// <summary>
		/// claims the connection, which means that the callbacks for closed connection and received data are not invoked.
		/// The connection remains in the monitored connection list.
		/// </summary>
		/// <param name="p_Destination"></param>
		/// <returns></returns>
		public Socket ClaimConnection( string p_Destination )
		{
			Socket rv = GetConnection( p_Destination );
			
			lock( rv )
			{
				_Claimed[p_Destination] = true;
				
				if( null != _Monitor )
				{
					_Monitor.ClaimConnection( p_Destination );
				}
			}
			
			return rv;
		}
		#endregion
		#region ReleaseConnection
		/// <summary>
		/// releases a claimed connection, which means that the callback for closed connection and received data are invoked in module mode.
		/// </summary>
		/// <param name="p_Destination"></param>
		public void ReleaseConnection( string p_Destination )
		{
			Socket sd = GetConnection( p_Destination );
			
			lock( sd )
			{
				if( null != _Monitor )
				{
					_Monitor.ReleaseConnection( p_Destination );
				}
				_Claimed[p_Destination] = false;
			}
		}
		#endregion
		#region GetConnections
		/// <summary>
		/// provide a collection of all Sockets managed by this class
		/// </summary>
		/// <returns></returns>
		public List<Socket> GetConnections()
		{
			List<Socket> rv = new List<Socket>();
			
			lock (_Guard)
			{
				foreach (Socket sd in _Connections.Values)
				{
					rv.Add( sd );
				}
			}
			
			return rv;
		}
		#endregion
		#endregion
		#region private methods
		#region AsyncConnect
		private void ConnectedCallback( IAsyncResult p_AsyncResult )
		{
			if( ! Thread.CurrentThread.IsThreadPoolThread )
			{
				AsyncCallback cb = new AsyncCallback( ConnectedCallback );
				cb.BeginInvoke( p_AsyncResult, null, null );
				return;
			}
			
			string dest = p_AsyncResult.AsyncState as string;

			lock (_Guard)
			{
				if( null != _SyncObjPending && null != _AsyncResult && _Connections.ContainsKey( dest ) )
				{
					Socket sd = _Connections[ dest ];
					
					// get end point name before EndConnect because socket may be disposed within EndConnect !
					// sd.LocalEndPoint throws an exception if socket was disposed
					string endPointName = Convert.ToString( sd.LocalEndPoint );
					try
					{
						_Logger.Debug( string.Format( "try to end async connect {0}", dest ) );
						
						sd.EndConnect( _AsyncResult );
						
						_Logger.Debug( string.Format( "end async connect {0} of {1} succeeded", dest, endPointName ) );
						
						// signal completion
						_SyncObjPending.SignalCompletion();
					}
					catch( Exception e )
					{
						_Logger.Error( string.Format( "end async connect {0} of {1} failed", dest, endPointName ), e );
						
						RemoveConnection( dest, false );
						
						// attach exception to sync object
						_SyncObjPending.AttachException( e );
					}
					finally
					{
						_SyncObjPending = null;
						_AsyncResult = null;
					}
				}
			}
		}
		#endregion
		#region AsyncDisconnect
		private void DisconnectedCallback( IAsyncResult p_AsyncResult )
		{
			if( ! Thread.CurrentThread.IsThreadPoolThread )
			{
				AsyncCallback cb = new AsyncCallback( DisconnectedCallback );
				cb.BeginInvoke( p_AsyncResult, null, null );
				return;
			}
			
			string dest = p_AsyncResult.AsyncState as string;

			lock (_Guard)
			{
				if( null != _SyncObjPending && null != _AsyncResult && _Connections.ContainsKey( dest ) )
				{
					Socket sd = _Connections[ dest ];
					
					string endPointName = "undefined";
					try
					{
						// sd.LocalEndPoint throws exception if the socket is not connected or was disposed
						endPointName = sd.LocalEndPoint.ToString();
						_Logger.Debug( string.Format( "try to end async disconnect {0}", dest ) );
						
						sd.EndDisconnect( _AsyncResult );
						
						RemoveConnection( dest, true );
						
						_Logger.Debug( string.Format( "end async disconnect {0} of {1} succeeded", dest, endPointName ) );
						
						// signal completion
						_SyncObjPending.SignalCompletion();
					}
					catch( Exception e )
					{
						_Logger.Error( string.Format( "end async disconnect {0} of {1} failed", dest, endPointName ), e );
						
						RemoveConnection( dest, false );
						
						// attach exception to sync object
						_SyncObjPending.AttachException( e );
					}
					finally
					{
						_SyncObjPending = null;
						_AsyncResult = null;
					}
				}
			}
		}
		#endregion
		#region DisposeSocket
		private void DisposeSocket( ref Socket p_Socket, bool p_GracefulShutdown )
		{
			if( null != p_Socket )
			{
				try
				{
					if( p_GracefulShutdown && p_Socket.Connected )
					{
						p_Socket.Shutdown( SocketShutdown.Both );
					}
					p_Socket.Close();
				}
				catch( Exception e )
				{
					_Logger.Error( "Failed to dispose socket", e );
				}
				p_Socket = null;
			}
		}
		#endregion
		#region SocketClosedCallback
		/// <summary>
		/// is invoked by connection monitor if socket was closed 
		/// </summary>
		/// <param name="p_Listener"></param>
		/// <param name="p_ConnSocket"></param>
		/// <returns></returns>
		private bool SocketClosedCallback( IListener p_Listener, Socket p_ConnSocket)
		{
			bool rv = false;
			lock (p_ConnSocket)
			{
				if (_ConnectionClosed!=null)
				{
					string connection = GetConnection( p_ConnSocket );
					rv = _ConnectionClosed( this, connection );
				}
			}
			return rv;
		}
		#endregion
		#region DataRecvCallback
		/// <summary>
		/// is invoked by connection monitor if data is received 
		/// </summary>
		/// <param name="p_Listener"></param>
		/// <param name="p_ConnSocket"></param>
		/// <returns></returns>
		private bool DataRecvCallback( IListener p_Listener, Socket p_ConnSocket)
		{
			bool rv = false;
			lock (p_ConnSocket)
			{
				if (_DataReceived!=null)
				{
					string connection = GetConnection( p_ConnSocket );
					_Claimed[connection] = true;
					rv = _DataReceived( this, connection );
				}
			}
			return rv;
		}
		#endregion
		#region GetConnection
		private string GetConnection( Socket p_ConnSocket )
		{
			string rv = string.Empty;
			foreach (KeyValuePair<string,Socket> item in _Connections)
			{
				if (item.Value == p_ConnSocket)
				{
					rv = item.Key;
					break;
				}
			}
			return rv;
		}
		#endregion
				#endregion

		#region IDisposable
		/// <summary>
		/// flag is true, if dispose was already called
		/// </summary>
		private bool _Disposed;
		
		/// <summary>
		/// disposes all managed connections
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}
		
		/// <summary>
		/// disposes all managed resources
		/// </summary>
		/// <param name="p_Disposing"></param>
		private void Dispose( bool p_Disposing )
		{
			if( ! _Disposed )
			{
				if( p_Disposing )
				{
					UnmonitorConnections();
					lock (_Guard)
					{
						_Claimed.Clear();
						_Claimed = null;
						foreach( KeyValuePair<string,Socket> item in _Connections )
						{
							Socket p_Socket = item.Value;
							DisposeSocket( ref p_Socket, false );
						}
						_Connections.Clear();
						_Connections = null;
					}
				}
				_Disposed = true;
			}
		}
		#endregion
	}
}
