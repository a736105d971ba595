using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using log4net;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.Communication
{
  /// <summary>
  /// implements a connection monitor that listens if there are incoming data from a callers destination.
  /// </summary>
  internal class CConnectionMonitor : ThreadWork, IListener, IConnectionManager, IDisposable
  {
    private const char _Terminate = 't';
    private const char _Wakeup = 'w';
    private readonly CConnector _Connector;
    private DataRecvHandler _DataRecvEvent;
    private SocketClosedHandler _SocketClosedEvent;
    private Socket _InternalServerChannel;
    private Socket _InternalClientEndPoint;
    private Socket _InternalServerEndPoint;
    private List<Socket> _MonitoredConnections;
    private readonly ILog _Logger;
    private bool _Disposed;
    private readonly object _ThisLock = new object();

    /// <summary>
    /// returns an array of the monitored ports
    /// </summary>
    public int[] Ports
    {
      get
      {
        int[] ports;
        lock (_MonitoredConnections)
        {
          ports = new int[_MonitoredConnections.Count];
          for (var i = 0; i < _MonitoredConnections.Count; i++)
          {
            var sock = _MonitoredConnections[i];
            var endpoint = (IPEndPoint)sock.LocalEndPoint;
            ports[i] = endpoint.Port;
          }
        }
        return ports;
      }
    }

    public event DataRecvHandler DataRecv
    {
      add { _DataRecvEvent += value; }
      remove { _DataRecvEvent -= value; }
    }

    public event SocketClosedHandler SocketClosed
    {
      add { _SocketClosedEvent += value; }
      remove { _SocketClosedEvent -= value; }
    }

    public CConnectionMonitor(CConnector p_Connector, string p_ThreadName)
      : base(p_ThreadName)
    {
      _Connector = p_Connector;
      _Logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.Communication));
      CreateInternalServerChannel(IPAddress.Parse("127.0.0.1"), _GetInternalPort());
      _MonitoredConnections = new List<Socket>();
    }

    /// <summary>
    /// Performs the actual clean up of the object
    /// </summary>
    /// <param name="p_Disposing">Specifies whether <see cref="Dispose(bool)"/> is disposing or cleaning up.</param>
    /// <remarks>When <see Cref="Dispose(bool)"/> is cleaning up (this means the <see cref="GC"/> has called it),
    /// it only has to release unmanaged resources, any managed references are already
    /// removed by the <see Cref="GC"/></remarks>
    private void Dispose(bool p_Disposing)
    {
      if (_Disposed)
        return;

      if (p_Disposing)
      {
        lock (_ThisLock)
        {
          if (_InternalClientEndPoint != null)
          {
            DisposeSocket(ref _InternalClientEndPoint, false);
          }
        }
        Cleanup();
        lock (_MonitoredConnections)
        {
          _MonitoredConnections.Clear();
          _MonitoredConnections = null;
        }
      }
      _Disposed = true;
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #region IConnectionManager Members

    /// <summary>
    /// returns if the object knows a connection to a given destination
    /// </summary>
    /// <param name="p_Connection">the destination in daeamons specific format</param>
    /// <returns>true if the connection is known, otherwise false</returns>
    public bool HasConnection(string p_Connection)
    {
      var retval = false;
      lock (_MonitoredConnections)
      {
        foreach (var socket in _MonitoredConnections)
        {
          var dest = CTcpListener.Key(socket);
          if (p_Connection == dest)
          {
            retval = socket.Connected;
            if (retval)
            {
              break;
            }
            _Logger.Warn(string.Format("CConnectionMonitor contains a *not* connected socket for {0}", p_Connection));
            break;
          }
        }
      }
      return retval;
    }

    /// <summary>
    /// returns the connection to a given socket
    /// </summary>
    /// <param name="p_Destination">the destination of the connection</param>
    /// <returns>the socket for the specified destination, if no connection could be found null is returned</returns>
    public Socket GetConnection(string p_Destination)
    {
      Socket sock = null;
      lock (_MonitoredConnections)
      {
        foreach (var socket in _MonitoredConnections)
        {
          var dest = CTcpListener.Key(socket);
          if (p_Destination == dest)
          {
            sock = socket;
            break;
          }
        }
      }
      return sock;
    }

    #endregion

    #region IListener Members

    /// <summary>
    /// notifies the monior to listen for data
    /// </summary>
    /// <returns><b>true</b> upon a terminate command</returns>
    public bool Listen()
    {
      return _Listen();
    }

    #endregion

    #region IConnectionManager Members

    /// <summary>
    /// removes a connection from the monitor
    /// </summary>
    /// <param name="p_Destination">the destination the socket is connected to</param>
    public void RemoveConnection(string p_Destination)
    {
      lock (_MonitoredConnections)
      {
        foreach (var socket in _MonitoredConnections)
        {
          var destination = CTcpListener.Key(socket);
          if (p_Destination == destination)
          {
            Suspend(socket);
            break;
          }
        }
      }
    }

    /// <summary>
    /// claims ownership of a given connection, so I/O operation can take place without
    /// notification of the connection monitor
    /// </summary>
    /// <param name="p_Destination">the destination of the connection to claim</param>
    /// <returns>the socket that has been claimed</returns>
    public Socket ClaimConnection(string p_Destination)
    {
      _Logger.Debug(string.Format("claiming connection {0}", p_Destination));
      var socket = _Connector.GetConnection(p_Destination);
      if (!_Thread.Equals(Thread.CurrentThread))
      {
        Suspend(socket);
      }
      _Logger.Debug(string.Format("connection {0} claimed", p_Destination));
      return socket;
    }


    /// <summary>
    /// releases a connection, so it can be monitored again for incoming data
    /// </summary>
    /// <param name="p_Destination">the destination of the connection to release</param>
    public void ReleaseConnection(string p_Destination)
    {
      _Logger.Debug(string.Format("releasing connection {0}", p_Destination));
      if (!_Thread.Equals(Thread.CurrentThread))
      {
        var socket = _Connector.GetConnection(p_Destination);
        Resume(socket);
      }
      _Logger.Debug(string.Format("connection {0} released", p_Destination));
    }

    #endregion

    private void AddConnections(List<Socket> p_Connections)
    {
      _MonitoredConnections.InsertRange(0, p_Connections);
    }

    private void RemoveConnections(List<Socket> p_Sockets)
    {
      lock (_MonitoredConnections)
      {
        foreach (var socket in p_Sockets)
        {
          if (_MonitoredConnections.Contains(socket))
          {
            _MonitoredConnections.Remove(socket);
          }
        }
      }
    }

    /// <summary>
    /// resumes a given socket to be monitored again for incoming data
    /// </summary>
    /// <param name="p_Socket"></param>
    public void Resume(Socket p_Socket)
    {
      AddSocket(p_Socket);
      Signal((byte)_Wakeup);
    }

    private void AddSocket(Socket p_Socket)
    {
      lock (_MonitoredConnections)
      {
        if (!(_MonitoredConnections.Contains(p_Socket)))
        {
          _MonitoredConnections.Add(p_Socket);
        }
      }
    }

    /// <summary>
    /// suspends a given socket from incoming data monitoring
    /// </summary>
    /// <param name="p_Socket"></param>
    public void Suspend(Socket p_Socket)
    {
      RemoveSocket(p_Socket);
      Signal((byte)_Wakeup);
    }

    private void Signal(byte p_ToSend)
    {
      Socket sd;
      lock (_ThisLock)
      {
        if (_InternalClientEndPoint == null)
        {
          _InternalClientEndPoint = CreateClientSocket(IPAddress.Parse("127.0.0.1"), _GetInternalPort());
        }
        sd = _InternalClientEndPoint;
        _SendInternal(sd, p_ToSend);
      }
    }

    private void RemoveSocket(Socket p_Socket)
    {
      lock (_MonitoredConnections)
      {
        if (_MonitoredConnections.Contains(p_Socket))
        {
          _MonitoredConnections.Remove(p_Socket);
        }
      }
    }

    public override void Start()
    {
      lock (_MonitoredConnections)
      {
        AddConnections(_Connector.GetConnections());
        base.Start();
        _Logger.Debug("connection monitor started with monitoring " + _MonitoredConnections.Count + " connections");
      }
    }

    public override void Terminate()
    {
      RemoveConnections(_Connector.GetConnections());
      Signal((byte)_Terminate);
      lock (_ThisLock)
      {
        DisposeSocket(ref _InternalClientEndPoint, true);
      }
      base.Terminate();
      _Logger.Debug("connection monitor stopped");
    }

    private void _SendInternal(Socket p_Sd, byte p_ToSend)
    {
      var signal = new[] {
                                p_ToSend,
                                (byte)13
                              };
      p_Sd.Send(signal);
      
      var irecv = new byte[10];
      p_Sd.Receive(irecv);
    }

    protected override void ThreadMain()
    {
      // so we are in the thread loop to monitor data transfer on the registered sockets
      while (!_Listen()) {}
      Cleanup();
    }

    private void Cleanup()
    {
      DisposeSocket(ref _InternalServerEndPoint, true);
      DisposeSocket(ref _InternalServerChannel, true);
    }

    private Socket CreateClientSocket(IPAddress p_Addr, int p_Port)
    {
      var newsock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      
      newsock.Connect(new IPEndPoint(p_Addr, p_Port));

      _Logger.Debug("connected socket to: " + newsock.RemoteEndPoint);
      return newsock;
    }

    private Socket CreateServerSocket(IPAddress p_Addr, int p_Port)
    {
      var newsock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      // Bind the socket to the port and start listening for incoming connections.
      newsock.Bind(new IPEndPoint(p_Addr, p_Port));
      newsock.Listen(5);
      var endpoint = (IPEndPoint)newsock.LocalEndPoint;
      _Logger.Debug("listening socket on: " + endpoint);
      return newsock;
    }

    private void CreateInternalServerChannel(IPAddress p_Addr, int p_Port)
    {
      if (p_Addr.AddressFamily != AddressFamily.InterNetworkV6)
      {
        _InternalServerChannel = CreateServerSocket(p_Addr, p_Port);
      }
    }

    private void DisposeSocket(ref Socket p_Socket, bool p_GracefulShutdown)
    {
      if (p_Socket != null)
      {
        var socketError = (int)p_Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);
        var localEndPoint = p_Socket.LocalEndPoint.ToString();
        if ((p_GracefulShutdown) && p_Socket.Connected)
        {
          p_Socket.Shutdown(SocketShutdown.Both);
        }
        p_Socket.Close();
        p_Socket = null;
        _Logger.Debug(string.Format("closed socket {0} with error-code: {1}", localEndPoint, socketError));
      }
    }

    private static int _GetInternalPort()
    {
      return Configuration.CConfiguration.Instance.SystemSettings.TcpCmdPort + 2;
    }

    private bool HandleReadableClientSocket(ref Socket p_ReadableClientSocket)
    {
      var ret = false;
      var ep = (IPEndPoint)p_ReadableClientSocket.RemoteEndPoint;
      if (p_ReadableClientSocket == _InternalServerEndPoint)
      { // now handle the received data on the connection
        if (p_ReadableClientSocket.Available > 0)
        {
          var bytes = new byte[10];
          var recCount = p_ReadableClientSocket.Receive(bytes);
          if (recCount > 0)
          {
            if (recCount == 2)
              ret = bytes[0] == _Terminate && bytes[1] == 13;
            else
              _Logger.Warn("unknown internal command received");
            p_ReadableClientSocket.Send(new byte[]{13});
          }
        }
        else
        { //  no data available anymore, but read is flagged for this socket and no exception happened
          // close socket
          DisposeSocket(ref _InternalServerEndPoint, false);
        }
      }
      else if (p_ReadableClientSocket.Available > 0)
      {
        if (_DataRecvEvent != null)
        {
          _DataRecvEvent(this, p_ReadableClientSocket);
        }
      }
      else
      {
        NotifySocketClosed(ref p_ReadableClientSocket);
      }
      return ret;
    }

    private bool NotifySocketClosed(ref Socket p_ReadableClientSocket)
    {
      var retval = false;
      if (_SocketClosedEvent != null)
      {
        retval = _SocketClosedEvent(this, p_ReadableClientSocket);
      }
      RemoveSocket(p_ReadableClientSocket);
      if (!retval)
      {
        retval = true;
      }
      return retval;
    }

    private bool _Listen()
    {
      var ret = false;
      var sockswithdata = new ArrayList {
                                          _InternalServerChannel
                                        };
      if (_InternalServerEndPoint != null)
      {
        sockswithdata.Add(_InternalServerEndPoint);
      }
      lock (_MonitoredConnections)
      {
        foreach (var sock in _MonitoredConnections)
        {
          sockswithdata.Add(sock);
        }
      }
      // wait till any socket has something to be done
      Socket.Select(sockswithdata, null, null, int.MaxValue);
      {
        for (var i = 0;i < sockswithdata.Count; i++)
        {
          var socket = (Socket)sockswithdata[i];
          if (socket == _InternalServerChannel)
          {
            HandleReadableServerSocket(_InternalServerChannel);
          }
          else
          {
            ret = HandleReadableClientSocket(ref socket) || ret;
          }
        }
      }
      return ret;
    }

    private void HandleReadableServerSocket(Socket p_ReadableServerSocket)
    {
      var acceptedSocket = p_ReadableServerSocket.Accept();
      var acceptedEp = (IPEndPoint)acceptedSocket.RemoteEndPoint;
      _Logger.Info("accepted connection from: " + acceptedEp);
      if (acceptedEp.Address.ToString().Equals("127.0.0.1"))
      {
        _InternalServerEndPoint = acceptedSocket;
      }
      else
      { // not accpted
        _Logger.Warn("not handling connection: " + acceptedEp);
        acceptedSocket.Close();
      }
    }
  }
}
