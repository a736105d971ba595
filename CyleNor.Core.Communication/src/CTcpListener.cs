using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using log4net;

using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Communication
{
    /// <summary>
    /// CTcpListener is an implementation of IListener.
    /// 
    /// Threaded TCP listener, using blocking sockets.
    /// Services the instance owner with events regarding new connections and recieved (application level) data.
    /// </summary>
    /// <remarks>
    /// This listener does *not* support IP6 yet.
    /// </remarks>
    public class CTcpListener : ThreadWork, IListener, IConnectionManager, IDisposable
    {
        private const char _Terminate = 't';

        #region properties

        public static String Key(Socket p_Socket)
        {
            return p_Socket.RemoteEndPoint.ToString();
        }

        /// <summary>
        /// Property that exposes a new connection accept event.
        /// </summary>
        /// <value>Is being used by clients to receive events asynchronous on new connections.</value>
        public event ConnectionAcceptHandler ConnectionAccept
        {
            add { this._ConnectionAccept += value; }
            remove { this._ConnectionAccept -= value; }
        }

        /// <summary>
        /// Property that exposes a connection closed event.
        /// </summary>
        /// <value>Is being used by clients to receive events asynchronous on closing of existing connections.</value>
        public event SocketClosedHandler ConnectionClosed
        {
            add { this._ConnectionClosed += value; }
            remove { this._ConnectionClosed -= value; }
        }

        /// <summary>
        /// Property that exposes an event for signalling recept of application level data on a newly established connection.
        /// </summary>
        /// <value>Is being used by clients to receive events asynchronous on recepit of application level data.</value>
        public event DataRecvHandler DataRecv
        {
            add { this._DataRecv += value; }
            remove { this._DataRecv -= value; }
        }

        /// <summary>
        /// Property of ports the listener is listening to.
        /// </summary>
        /// <value>Is assigned to the listener at construction time.</value>
        public int[] Ports
        {
            get { return this._Ports; }
        }

        public ILog Logger
        {
            get { return this._Logger; }
        }

        #endregion //properties

        #region class members and methods

        private readonly object _Guard = new object();

        private ConnectionAcceptHandler _ConnectionAccept;
        private SocketClosedHandler _ConnectionClosed;
        private DataRecvHandler _DataRecv;

        private readonly Dictionary<string, Socket> _ClientSockets;
        private readonly IList<Socket> _ServerSockets;
        private readonly int[] _Ports;
        private readonly ILog _Logger;

        /// <summary>
        /// Constructor for TCP listener - builds up the listening socket.
        /// </summary>
        /// <param name="p_ThreadName">Name of executing thread.</param>
        /// <param name="p_Ports">Ports to listen on.</param>
        public CTcpListener(string p_ThreadName, int[] p_Ports, ILog p_Logger)
            : base(p_ThreadName)
        {
            _Logger = p_Logger;
            _Ports = p_Ports;
            _ClientSockets = new Dictionary<string, Socket>();
            _ServerSockets = new List<Socket>();
            IPAddress[] _HostIPs = Dns.GetHostAddresses(string.Empty);

            if (_HostIPs.Length <= 0)
            {
                throw new CExceptionCommunication(10201);
            }

            AddServerSocket(IPAddress.Parse("127.0.0.1"), GetInternalPort());

            for (int i = 0; i < _Ports.Length; i++)
            {
                int _Port = _Ports[i];
                foreach (IPAddress _IP in _HostIPs)
                {
                    AddServerSocket(_IP, _Port);
                }
            }
        }


        private int GetInternalPort()
        {
            int _IntPort = -1;
            for (int i = 0; i < _Ports.Length; i++)
            {
                if (_IntPort < 0)
                {
                    _IntPort = Math.Max(_IntPort, _Ports[i]);
                }
                else
                {
                    _IntPort = Math.Min(_IntPort, _Ports[i]);
                }
            }

            _Logger.Debug(string.Format("TCP listener is using port {0} for internal loopback communication channel", _IntPort));

            return _IntPort;
        }


        ///<summary>
        ///Adds a server socket and sets it up to listen for connection requests
        ///</summary>
        ///<param name="p_Addr">The address to bind the new socket to</param>
        ///<param name="p_Port">The port to bind the new socket to</param> 
        private void AddServerSocket(IPAddress p_Addr, int p_Port)
        {
            if (p_Addr.AddressFamily != AddressFamily.InterNetworkV6)
            {
                _ServerSockets.Add(CreateServerSocket(p_Addr, p_Port));
            }
        }

        ///<summary>
        ///Creates a server socket and sets it up to listen for connection requests
        ///</summary>
        ///<param name="p_Addr">The address to bind the server socket to</param>
        ///<param name="p_Port">The port to bind the server socket to</param> 
        private Socket CreateServerSocket(IPAddress p_Addr, int p_Port)
        {
            Socket _SrvSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _SrvSocket.Bind(new IPEndPoint(p_Addr, p_Port));
            _SrvSocket.Listen(5);
            _Logger.Info("listening socket on: " + _SrvSocket.LocalEndPoint);
            return _SrvSocket;
        }

        ///<summary>
        ///Creates a client socket and connects to a specified address/port
        ///</summary>
        ///<param name="p_Addr">The address to connect to</param>
        ///<param name="p_Port">The port to connect to</param>
        private Socket CreateClientSocket(IPAddress p_Addr, int p_Port)
        {
            Socket _CltSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _CltSocket.Connect(new IPEndPoint(p_Addr, p_Port));
            _Logger.Info("connected socket to: " + _CltSocket.RemoteEndPoint);
            return _CltSocket;
        }

        ///<summary>
        ///Destroys this instance of CTcpListener.
        ///</summary>
        ~CTcpListener()
        {
        }

        #endregion

        #region IDisposable methods

        /// <summary>
        /// Destroys this instance of CTcpListener.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region IListener methots

        #region public methots

        /// <summary>
        /// Listen for incoming connections.
        /// </summary>
        /// <remarks>
        /// This function implements a pseudo-select blocking call on all server sockets and any connected client sockets.
        /// The reason that we cannot rely on the built-in select method is that due to the need to dynamically accept new connections
        /// while listening on existing sockets.
        /// This is of course a single-thread oriented listener and the most suitable size of Ports to listen on is a small one,
        /// hopefully the handling of the data being received on the intercepted connection should not block too long.
        /// A timeout may be a good idea.
        /// The application triggers and cleanup is being done through a connection from an internal (localhost) source.
        /// </remarks>
        /// <returns>
        /// True if it received an internal terminate every - false otherwise (timeout may be added and used as well).
        /// </returns>
        public bool Listen()
        {
            bool _Terminate = false;

            // collect the socket descriptions
            ArrayList _MonitoringSockets = new ArrayList();
            foreach (Socket _ServerSocket in _ServerSockets)
            {
                _MonitoringSockets.Add(_ServerSocket);
            }
            lock (_Guard)
            {
                foreach (Socket _ClientSocket in _ClientSockets.Values)
                {
                    _MonitoringSockets.Add(_ClientSocket);
                }
            }

            // wait for network events (connection reqeusts, incoming data)
            Socket.Select(_MonitoringSockets, null, null, Int32.MaxValue);

            // iterate over _MonitoringSockets to evaluate which ones are readable
            for (int i = 0; i < _MonitoringSockets.Count; i++)
            {
                Socket _ReadableSocket = (Socket)_MonitoringSockets[i];

                // handle ServerSocket actions
                if (_ServerSockets.Contains(_ReadableSocket))
                {
                    // a new connection request received
                    HandleReadableServerSocket(_ReadableSocket);
                }
                else
                {
                    // data received on accepted port        
                    _Terminate |= HandleReadableClientSocket(_ReadableSocket);
                }
            }

            return _Terminate;
        }

        /// <summary>
        /// Handle a new connection request.
        /// </summary>
        /// <remarks>
        /// This function ensures that only non-internal conections are yielded to the external world via the CAdminAPI,
        /// in other words, any usage of the localhost (127.0.0.1) is dissregarded and used for internal loopback 
        /// communication by this library.
        /// </remarks>
        /// <param name="p_ReadableServerSocket">The socket on which a connection request arrived.</param>
        private void HandleReadableServerSocket(Socket p_ReadableServerSocket)
        {
            Socket _AcceptedSocket = p_ReadableServerSocket.Accept();
            IPEndPoint _Recipient = (IPEndPoint)_AcceptedSocket.RemoteEndPoint;

            _Logger.Info("accepted connection from: " + _Recipient);

            if (_Recipient.Address.ToString().Equals("127.0.0.1"))
            {
                _Logger.Debug("handling internal connection: " + _Recipient);
                AddConnection(_AcceptedSocket);
            }
            else
            {
                _Logger.Debug("handling external connection: " + _Recipient);
                NotifyConnectionAccept(_AcceptedSocket);
            }
        }

        /// <summary>
        /// Notify the event subscriber about a new connection.
        /// </summary>
        /// <remarks>
        /// The subscriber may acceptor reject the connection by returning true/false on the connection accept event.
        /// If no one is listening, and thus no subscriber is the listener nevertheless treated as a client receiving
        /// events on new connections, the connection itself is rejected (closed)
        /// </remarks>
        /// <param name="p_NewSocket">Socket to be added to the list of sockets to observe.</param>
        private void NotifyConnectionAccept(Socket p_NewSocket)
        {
            if (_ConnectionAccept != null)
            {
                bool _AcceptConnection = _ConnectionAccept(this, p_NewSocket);
                if (_AcceptConnection)
                {
                    _Logger.Info(string.Format("listening on connection from: {0}", p_NewSocket.RemoteEndPoint));
                    AddConnection(p_NewSocket);
                }
                else
                {
                    _Logger.Info(string.Format("not listening on connection from: {0}", p_NewSocket.RemoteEndPoint));
                }
            }
            else
            {
                string _Warning = "no handler for new connections installed - rejected connection from: " + p_NewSocket.RemoteEndPoint;
                _Logger.Warn(_Warning);
                DisposeSocket(ref p_NewSocket);
            }
        }

        /// <summary>
        /// Handle received data from an already accepted connection.
        /// </summary>
        /// <remarks>
        /// When data is received on a closed connection this will cause an immediate data available event due to the 
        /// selects semantics (so be sure to guard against this situation).
        /// </remarks>
        /// <param name="p_ReadableClientSocket">Socket on which the system received data.</param>
        /// <returns>True if special loopback communication is received - otherwise false.</returns>
        private bool HandleReadableClientSocket(Socket p_ReadableClientSocket)
        {
            bool _TerminateReceived = false;
            IPEndPoint _Recipient = (IPEndPoint)p_ReadableClientSocket.RemoteEndPoint;

            if (_Recipient.Address.ToString().Equals("127.0.0.1"))
            {
                // check for indication of disconnect
                if (p_ReadableClientSocket.Available > 0)
                {
                    // got data - internal communication (localhost)
                    byte[] _LocalCommData = new byte[10];
                    int _BytesReceived = p_ReadableClientSocket.Receive(_LocalCommData);
                    if (_BytesReceived > 0)
                    {
                        // make sure the client returns from its receive method
                        if (_BytesReceived == 2)
                        {
                            // additionally signal internal command if the client sent it
                            _TerminateReceived = (_LocalCommData[0] == _Terminate) && (_LocalCommData[1] == '\r');
                        }
                        p_ReadableClientSocket.Send(new byte[] { (byte)'\r' });
                    }
                }
                else
                {
                    DisposeSocket(ref p_ReadableClientSocket);
                }
            }
            else
            {
                // check for indication of disconnect
                if (p_ReadableClientSocket.Available > 0)
                {
                    if (_DataRecv != null)
                    {
                        _DataRecv(this, p_ReadableClientSocket);
                    }
                    else
                    {
                        // no data handler installed - discard the pending data
                        byte[] _Discard = new byte[p_ReadableClientSocket.Available];
                        p_ReadableClientSocket.Receive(_Discard);
                    }
                }
                else
                {
                    // signal disconnect
                    DisposeSocket(ref p_ReadableClientSocket);
                }
            }
            return _TerminateReceived;
        }

        private void DisposeSocket(ref Socket p_Socket)
        {
            int _Error = (int)p_Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);
            string _LocalEndPoint = p_Socket.LocalEndPoint.ToString();

            string _Endpoint = CTcpListener.Key(p_Socket);
            lock (_Guard)
            {
                if (_ClientSockets.ContainsKey(_Endpoint))
                {
                    _ClientSockets.Remove(_Endpoint);
                }
            }

            CloseSocket(ref p_Socket);

            _Logger.Debug(string.Format("closed socket {0} with error-code: {1}", _LocalEndPoint, _Error));
        }

        /// <summary>
        /// Receive incoming connections.
        /// </summary>
        /// <remarks>Starts the listener and continue listening for new connections
        /// and data from already accepted connections for as long as the listener has any 
        /// sockets that it needs to observce (client or server).</remarks>
        protected override void ThreadMain()
        {
            bool _StopThread = false;

            try
            {
                while (!_StopThread)
                {
                    _StopThread = Listen();
                }
            }
            finally
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Terminate all clients and shut down.
        /// </summary>
        public override void Terminate()
        {
            Socket _ClientSocket = CreateClientSocket(IPAddress.Parse("127.0.0.1"), GetInternalPort());
            byte[] _TerminateSignal = new byte[] { (byte)_Terminate, (byte)'\r' };
            _ClientSocket.Send(_TerminateSignal);
            byte[] _Buffer = new byte[10];
            _ClientSocket.Receive(_Buffer); // wait for the acknowledgement
            _ClientSocket.Close();
            base.Terminate();
        }

        /// <summary>
        /// Close down this listener and release all sockets.
        /// </summary>
        private void Cleanup()
        {
            foreach (String _Key in _ClientSockets.Keys)
            {
                Socket _ClientSocket = _ClientSockets[_Key];
                CloseSocket(ref _ClientSocket);
            }

            _ClientSockets.Clear();

            foreach (Socket _ServerSocket in _ServerSockets)
            {
                _ServerSocket.Close();
            }

            _ServerSockets.Clear();
        }

        /// <summary>
        /// Checks whether a connected socket exists for the given connection.
        /// </summary>
        /// <param name="p_Connection">identifier (ip-address:port)</param>
        public bool HasConnection(string p_Connection)
        {
            bool _IsConnected = false;
            lock (_Guard)
            {
                if (_ClientSockets.ContainsKey(p_Connection))
                {
                    Socket _Socket = _ClientSockets[p_Connection];
                    _IsConnected = _Socket.Connected;

                    if (!_IsConnected)
                    {
                        _Logger.Warn(string.Format("CTcpListener contains *not* connected socket for {0}", p_Connection));
                    }
                }
            }

            return _IsConnected;
        }


        public Socket GetConnection(string p_Destination)
        {
            Socket _Connection = null;

            lock (_Guard)
            {
                if (_ClientSockets.ContainsKey(p_Destination))
                {
                    _Connection = _ClientSockets[p_Destination];
                }
            }

            return _Connection;
        }

        public Socket ClaimConnection(string p_Connection)
        {
            return GetConnection(p_Connection);
        }

        public void ReleaseConnection(string p_Connection)
        {
        }

        public void RemoveConnection(string p_Destination)
        {
            lock (_Guard)
            {
                if (_ClientSockets.ContainsKey(p_Destination))
                {
                    Socket _Connection = _ClientSockets[p_Destination];
                    DisposeSocket(ref _Connection);

                    _ClientSockets.Remove(p_Destination);
                }
            }
        }

        #endregion // public methods

        #region private methods

        private void CloseSocket(ref Socket p_Socket)
        {
            SocketClosed(p_Socket);
            p_Socket.Close();
            p_Socket = null;
        }

        /// <summary>
        /// Adds a new accepted connection to the list of observed connections.
        /// </summary>
        /// <param name="p_Socket">Socket to be added to the list of sockets to observe.</param>
        private void AddConnection(Socket p_Socket)
        {
            String _Key = CTcpListener.Key(p_Socket);
            lock (_Guard)
            {
                if (!_ClientSockets.ContainsKey(_Key))
                    _ClientSockets.Add(_Key, p_Socket);
            }
        }

        /// <summary>
        /// On failure, attempt to notify communication partner to disconnect and perfrom cleanup
        /// using an event delegate.
        /// </summary>
        /// <param name="p_Socket">Connected remote host.</param>
        private void SocketClosed(Socket p_Socket)
        {
            IPEndPoint _Recipient = (IPEndPoint)p_Socket.RemoteEndPoint;
            if (!_Recipient.Address.ToString().Equals("127.0.0.1") && (_ConnectionClosed != null))
            {
                _ConnectionClosed(this, p_Socket);
            }
        }

        #endregion // private methods

        #endregion // IListener methods
    }
}
