using System.Collections.Generic;
using System.Net.Sockets;

namespace CyleNor.Core.Communication
{
	using AsyncSubsystem;
	using log4net;
	
	/// <summary>
	/// factory class for server session handling
	/// </summary>
	public abstract class CServerSubsystemFactory
	{
		private readonly string _ThreadName;
		
		/// <summary>
		/// the listener ports
		/// </summary>
		private readonly int[] _Ports;
		
		/// <summary>
		/// logger instance
		/// </summary>
		protected readonly ILog Logger;
		
		/// <summary>
		/// the connection listener instance
		/// </summary>
		private CTcpListener _Listener;

		/// <summary>
		/// collection of session handler per connected socket 
		/// </summary>
		private readonly Dictionary<Socket,Subsystem> _Subsystems;
		
		#region abstract methods
		/// <summary>
		/// is invoked by connection listener if new connection is established
		/// </summary>
		/// <returns></returns>
		public abstract bool OnConnectionAccept( CTcpListener p_Listener, Socket p_NewSocket );
		
		/// <summary>
		/// is invoked by connection listener if data is received
		/// </summary>
		/// <param name="p_Listener"></param>
		/// <param name="p_ConnectedSocket"></param>
		/// <returns></returns>
		public abstract bool OnDataReceived( IListener p_Listener, Socket p_ConnectedSocket );

		/// <summary>
		/// is invoked by connection listener if connection is closed
		/// </summary>
		/// <param name="p_Listener"></param>
		/// <param name="p_ConnectedSocket"></param>
		/// <returns></returns>
		public abstract bool OnTerminateSession( IListener p_Listener, Socket p_ConnectedSocket );
		#endregion

		/// <summary>
		/// gets the ports the listener is listening at
		/// </summary>
		public int[] Ports
		{
			get
			{
				if( null != _Listener )
				{
					return _Listener.Ports;
				}
				return _Ports;
			}
		}
		
		#region constructor
		/// <summary>
		/// constructs the instance
		/// </summary>
		protected CServerSubsystemFactory( string p_ThreadName, int[] p_Ports, ILog p_Logger )
		{
			_ThreadName = p_ThreadName;
			_Ports = p_Ports;
			Logger = p_Logger;
			_Subsystems = new Dictionary<Socket, Subsystem>();			
		}
		#endregion
		
		/// <summary>
		/// terminate the factory
		/// </summary>
		/// <returns></returns>
		public int Terminate()
		{
			// terminate listener and release instance
			_Listener.Logger.Info( "Terminating listener..." );
				_Listener.Terminate();
				_Listener.ConnectionAccept -= OnConnectionAccept;
				_Listener.DataRecv -= OnDataReceived;
				_Listener.ConnectionClosed -= OnTerminateSession;
				_Listener.Dispose();
				_Listener = null;
				
			return 0;
		}
		
		#region session handler methods
		/// <summary>
		/// is invoked from implementing class to add a new session handler
		/// </summary>
		protected void AddSessionHandler( Socket p_Key, Subsystem p_Subsystem )
		{
			if( !_Subsystems.ContainsKey( p_Key ) )
			{
				_Subsystems.Add( p_Key, p_Subsystem );
				_Listener.Logger.Info( "new session handler for " + p_Key.RemoteEndPoint );
			}
		}

		/// <summary>
		/// starts the factory
		/// </summary>
		public void Start()
		{
			// start the connection listener
			_Listener = new CTcpListener( _ThreadName, _Ports, Logger );
			_Listener.ConnectionAccept += OnConnectionAccept;
			_Listener.DataRecv += OnDataReceived;
			_Listener.ConnectionClosed += OnTerminateSession;
			_Listener.Start();
		}

		/// <summary>
		/// is invoked from implementing class to get the session handler for the given key (one per connected client)
		/// </summary>
		/// <param name="p_Key"></param>
		/// <returns></returns>
		protected Subsystem GetSessionHandler( Socket p_Key )
		{
			Subsystem ss = null;
			if( _Subsystems.ContainsKey( p_Key ) )
			{
				ss = _Subsystems[ p_Key ];
			}
			return ss;
		}

		/// <summary>
		/// get the corrensponding session handler
		/// </summary>
		/// <param name="p_Socket"></param>
		/// <returns></returns>
		protected Subsystem GetCorrespondingSessionHandler( Socket p_Socket )
		{
			Subsystem ss = null;
			foreach( KeyValuePair<Socket, Subsystem> item in _Subsystems )
			{
				string remote1 = item.Key.RemoteEndPoint.ToString();
				string remote2 = p_Socket.RemoteEndPoint.ToString();
				
				int p1 = remote1.LastIndexOf( ':' );
				int p2 = remote2.LastIndexOf( ':' );
				
				if( p1 >= 0 && p1 == p2 && string.Equals( remote1.Substring( 0, p1 ), remote2.Substring( 0, p2 ) ) )
				{
					ss = item.Value;
				}
			}
			return ss;
		}

		/// <summary>
		/// is invoked from implementing class to remove the session handler for given key
		/// </summary>
		protected Subsystem RemoveSessionHandler( Socket p_Key )
		{
			Subsystem ss;
			if( _Subsystems.TryGetValue( p_Key, out ss ) )
			{
				_Subsystems.Remove( p_Key );
				_Listener.Logger.Info( "removed session handler for " + p_Key.RemoteEndPoint );
			}
			return ss;
		}

		/// <summary>
		/// get all session handlers
		/// </summary>
		/// <returns></returns>
		protected Dictionary<Socket, Subsystem> GetSessionHandlers()
		{
			return _Subsystems;
		}
		#endregion
	}
}
