/*
 * Runs UDP socket polling on a worker thread in one of two modes. In client mode there is one
 * loopback control socket and one data socket on an OS-chosen port; in server mode there is a
 * loopback control socket plus one socket for each pair of configured port and local non-IPv6
 * address. ThreadMain calls Listen repeatedly, and Listen selects over the sockets and passes
 * ready data sockets to the DataRecv and DataSend handlers. Terminate stops the loop by sending a
 * two-byte kill datagram to the loopback socket and waiting for its ack, and sockets are closed
 * when the loop ends or on Dispose.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Collections.Generic;

using log4net;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.Communication
{
  public class CUdpListener : ThreadWork, IListener
  {
    /// <summary>
    /// Handlers are kept in a private multicast delegate, so with several attached, the return
    /// value of the last one counts; true ends the listener loop.
    /// </summary>
    public event DataRecvHandler DataRecv
    {
      add { _DataReceivedEvent += value; }
      remove { _DataReceivedEvent -= value; }
    }

    /// <summary>
    /// The handler's return value becomes the client's wait flag: true makes the next Listen watch
    /// the data socket for a reply instead of for writability.
    /// </summary>
    public event DataSendHandler DataSend
    {
      add { _DataSendEvent += value; }
      remove { _DataSendEvent -= value; }
    }

    /// <summary>
    /// Control datagrams are two bytes, this character followed by '\r'; the kill pair ends the
    /// loop, and every loopback datagram gets the ack pair back.
    /// </summary>
    const char _Kill = 'k';
    const char _Ack = 'a';    
    DataSendHandler _DataSendEvent;
    DataRecvHandler _DataReceivedEvent;
    readonly int[] _Ports;
    readonly string _IPAddress;
    readonly bool _Server;
    /// <summary>
    /// Index 0 is the loopback control socket in both modes; in client mode index 1 is the data
    /// socket, which Listen addresses directly.
    /// </summary>
    readonly IList<Socket> _Sockets;
    /// <summary>
    /// Client-only: false selects the data socket for writing, true selects it for reading until a
    /// reply arrives.
    /// </summary>
    bool _WaitForResponse;
    bool _Disposed;
    readonly ILog _Logger;

    /// <summary>
    /// Combines the client-mode address with the port at the given index; in server mode the
    /// address is empty, so Parse fails.
    /// </summary>
    public EndPoint RemoteEndPoint(int p_PortIndex)
    {
      IPAddress addr = IPAddress.Parse(_IPAddress);
      return new IPEndPoint(addr, _Ports[p_PortIndex]);
    }

    public int[] Ports { get { return _Ports; } }

    private CUdpListener(bool p_Server, string p_ThreadName, int[] p_Ports, string p_LoggerName) :
      base(p_ThreadName)
    {
      _Logger = LogManager.GetLogger(p_LoggerName);
      _Server = p_Server;
      _Ports = p_Ports;
      _Sockets = new List<Socket>();
    }

    private String Key(Socket p_Socket)
    {
      return p_Socket.LocalEndPoint.ToString();
    }

    /// <summary>
    /// Used from the client to send and receive udp datagrams.
    /// </summary>
    /// <param name="p_IPAddress">remote end point</param>
    /// <param name="p_Ports">remote end point</param>
    public CUdpListener(string p_ThreadName, string p_IPAddress, int[] p_Ports, string p_LoggerName) :
      this(false, p_ThreadName, p_Ports, p_LoggerName)
    {
      _IPAddress = p_IPAddress;
      _WaitForResponse = false;

      // for ping messager
      this.AddUdpSocket(IPAddress.Parse("127.0.0.1"), this.GetInternalClientPort());      

      // set up udp sockets for receiving data
      this.AddUdpSocket(IPAddress.Any, 0);
    }

    /// <summary>
    /// One above the largest configured port, e.g. ports {5000, 5002} give 5003, so the client
    /// control port lies outside the configured ports.
    /// </summary>
    private int GetInternalClientPort()
    {
      int port = GetInternalPort();
      port++;
      return port;

    }

    private int GetInternalServerPort()
    {
      return _Ports[0];
    }

    /// <summary>
    /// Yields -1 for an empty array, which makes the client control port 0.
    /// </summary>
    private int GetInternalPort()
    {
      int port = -1;
      for (int i = 0; i < _Ports.Length; i++)
      {
        port = Math.Max(port, _Ports[i]);
      }
      return port;
    }

    /// <summary>
    /// Used from a server to receive udp datagrams.
    /// </summary>
    /// <param name="p_Ports">local end point</param>
    public CUdpListener(string p_Name, int[] p_Ports, string p_LoggerName) :
      this(true, p_Name, p_Ports, p_LoggerName)
    {
      // should not be used in server mode.
      _IPAddress = string.Empty;
      // set up listener on the given IPAddresse(s).
      IPAddress[] hostAddresses = Dns.GetHostAddresses(String.Empty);

      // An empty host name makes GetHostAddresses return the local machine's addresses; without
      // any, there is nothing to bind the external sockets to.
      if (hostAddresses.Length <= 0)
      {
        throw new CExceptionCommunication(ID.IdeNoNetworkInterface);
      }

      // Internal use for shutdown
      AddUdpSocket(IPAddress.Parse("127.0.0.1"), _Ports[0]);

      // external
      for (int i = 0; i < _Ports.Length; ++i)
      {
        int port = _Ports[i];

        foreach (IPAddress hostAddress in hostAddresses)
        {
          // IPv6 addresses are skipped by AddUdpSocket, and a bind failure closes every socket
          // bound so far before rethrowing.
          AddUdpSocket(hostAddress, port);
        }
      }
    }

    /// <summary>
    /// On a bind failure every socket already in the list is closed first, so a throwing
    /// constructor leaves no sockets open.
    /// </summary>
    private void AddUdpSocket(IPAddress p_Addr, int p_Port)
    {
      // as far as windows allows:
      // only bind to interfaces, not ip6 addresses!
      if (p_Addr.AddressFamily != AddressFamily.InterNetworkV6)
      {
        Socket udpSocket;
        try
        {
          udpSocket = this.BindUdpSocket(p_Addr, p_Port);
        }
        catch
        {
          Cleanup();
          throw;
        }

        _Sockets.Add(udpSocket);
      }
    }

    /// <summary>
    /// Always creates an IPv4 socket, which is why AddUdpSocket filters out IPv6 addresses; the
    /// socket is closed again if Bind throws.
    /// </summary>
    private Socket BindUdpSocket(IPAddress p_Addr, int p_Port)
    {
      Socket udpSocket = new Socket(
        AddressFamily.InterNetwork,
        SocketType.Dgram,
        ProtocolType.Udp);

      try
      {
        udpSocket.Bind(new IPEndPoint(p_Addr, p_Port));
      }
      catch
      {
        udpSocket.Close();
        throw;
      }
      this._Logger.Info("bind Udp socket to: " + this.Key(udpSocket));

      return udpSocket;
    }

    #region IListener Members

    /// <summary>
    /// Returns false both when no socket has this key and when the matching socket reports not
    /// connected; only the second case logs a warning.
    /// </summary>
    public bool HasConnection(string p_Connection)
    {
      bool res = false;
      string socketKey;

      lock (this)
      {
        foreach (Socket socket in _Sockets)
        {
          socketKey = this.Key(socket);

          if (socketKey.Equals(p_Connection))
          {
            res = socket.Connected;

            if (res == true)
            {
              break;
            }
            else
            {
              _Logger.Warn(string.Format("CUdpListener contains a *not* connected socket for {0}", p_Connection));
              break;
            }
          }
        }
      }

      return res;
    }

    /// <summary>
    /// Linear search by local endpoint key; returns null if nothing matches.
    /// </summary>
    public Socket GetConnection(string p_Destination)
    {
      Socket output = null;
      string socketKey;

      lock (this)
      {
        foreach (Socket socket in _Sockets)
        {
          socketKey = this.Key(socket);

          if (socketKey.Equals(p_Destination))
          {
            output = socket;
            break;
          }
        }
      }

      return output;
    }

    /// <summary>
    /// No reservation happens; this is the same lookup as GetConnection, and ReleaseConnection does
    /// nothing.
    /// </summary>
    public Socket ClaimConnection(string p_Connection)
    {
      return this.GetConnection(p_Connection);
    }

    public void ReleaseConnection(string p_Connection)
    {
      // nothing to do. Connections cannot be closed.
    }
    #endregion



    /// <summary>
    /// listen to the socket
    /// </summary>
    public bool Listen()
    {
      // Its final value is what ThreadMain treats as an exit request: true if any readable
      // socket's handling asked to stop.
      bool dataProcessed = false;
      ArrayList readableSockets = new ArrayList();
      ArrayList writableSockets = new ArrayList();

      // Server mode reads on every socket; client mode reads on the control socket and watches the
      // data socket either for writing or, while awaiting a reply, for reading.
      if (_Server)
      {
        foreach (Socket socket in _Sockets)
        {
          readableSockets.Add(socket);
        }
      }
      else
      {
        // internal 
        readableSockets.Add(this._Sockets[0]);
        // udpClient trigger
        if (!_WaitForResponse)
        {
          writableSockets.Add(this._Sockets[1]); // set to writable
        }
        else
        {
          readableSockets.Add(this._Sockets[1]);
        }
      }

      // Select strips the sockets that are not ready from both lists, so the loops below see only
      // ready ones; after Int32.MaxValue microseconds (about 36 minutes) both lists come back
      // empty and Listen returns false.
      Socket.Select(readableSockets, writableSockets, null, Int32.MaxValue);

      // dispatch readable udp sockets
      for (int i = 0; i < readableSockets.Count; i++)
      {
        Socket socket = (Socket)readableSockets[i];

        dataProcessed |= this.HandleReadableSocket(
          socket
        );
      }

      // dispatch writable udp sockets (clients, only)
      for (int i = 0; i < writableSockets.Count; i++)
      {
        Socket socket = (Socket)writableSockets[i];

        // Only the client's data socket can be here; the result (true when no handler is attached)
        // sets the wait flag for the next round.
        _WaitForResponse = this.HandleWritableSocket(
          socket
        );
      }

      return dataProcessed;
    }

    private bool HandleWritableSocket(Socket p_Socket)
    {
      // assume more data to send
      bool dataToSend = true;
      // check for registered event
      if (this._DataSendEvent != null)
      {
        dataToSend = this._DataSendEvent(this, p_Socket);
      }
      return dataToSend;
    }

    /// <summary>
    /// A socket bound to loopback carries control traffic: up to two bytes are read, exit is true
    /// only for the kill pair, and an ack goes back to the sender either way. Other sockets are
    /// handed to DataRecv, whose handler receives the socket to read from.
    /// </summary>
    private bool HandleReadableSocket(Socket p_Socket)
    {
      // assume internal dgram
      bool exit = false;
      IPEndPoint localEndPoint = (IPEndPoint)p_Socket.LocalEndPoint;

      // check for internal
      if (localEndPoint.Address.ToString().Equals("127.0.0.1"))
      {
        // kill
        byte[] data = new byte[2];
        EndPoint remoteEp = new IPEndPoint(IPAddress.Any, 0);
        int read = p_Socket.ReceiveFrom(data, ref remoteEp);

        if (read == 2)
        {
          exit = (data[0] == _Kill && data[1] == '\r');
        }

        // ack
        byte[] ack = { (byte)_Ack, (byte)'\r' };
        // Sent for every control datagram; this is the reply that Terminate's ReceiveFrom blocks
        // on.
        p_Socket.SendTo(ack, remoteEp);
      }
      else // external
      {
        // check for registered event
        if (this._DataReceivedEvent != null)
        {
          exit = this._DataReceivedEvent(this, p_Socket);
        }
        // A received reply ends the client's wait, so the next Listen offers the data socket for
        // writing again.
        _WaitForResponse = false;
      }
      return exit;
    }

    public void RemoveConnection(string p_Destination)
    {
      // nothing to do. Connections cannot be closed.
    }

    /// <summary>
    /// Sends the kill pair from a temporary socket to this mode's loopback control port and blocks
    /// until the ack arrives; the temporary socket is closed even if sending or receiving throws.
    /// </summary>
    public override void Terminate()
    {
      Socket udpClient = BindUdpSocket(IPAddress.Any, 0);

      IPAddress internalClientAddr = IPAddress.Parse("127.0.0.1");
      EndPoint remoteEp = new IPEndPoint(internalClientAddr, _Server ? GetInternalServerPort() : GetInternalClientPort());

      // send kill signal
      byte[] ack, kill = { (byte)_Kill, (byte)'\r' };
      try
      {
        udpClient.SendTo(kill, remoteEp);
        // recv ack
        ack = new byte[2];
        udpClient.ReceiveFrom(ack, ref remoteEp);

        // Reached only after the ack, meaning the listener thread has read the kill datagram and
        // its Listen call is returning true.
        base.Terminate();
      }
      finally
      {
        this.DisposeSocket(ref udpClient);
      }
    }

    /// <summary>
    /// Calls the base Terminate without sending a kill datagram, so the listener loop is not asked
    /// to stop.
    /// </summary>
    public void Join()
    {
      base.Terminate();
    }

    /// <summary>
    /// Loops until Listen reports an exit request from a kill datagram or a DataRecv handler, then
    /// closes all sockets.
    /// </summary>
    protected override void ThreadMain()
    {
      bool exit = false;

      while ((exit = Listen()) == false)
      {
        // listen and act
      }

      _Logger.Info("UdpListener terminates");

      Cleanup();
    }

    // Implement IDisposable.
    public void Dispose()
    {
      Dispose(true);
      // Take yourself off the Finalization queue 
      // to prevent finalization code for this object
      // from executing a second time.
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool p_Disposing)
    {
      // Check to see if Dispose has already been called.
      if (!_Disposed)
      {
        if (p_Disposing)
        {
          Cleanup();
        }
        _Disposed = true;
      }
    }

    /// <summary>
    /// Empties the list after closing, so a second call, e.g. Dispose after ThreadMain has ended,
    /// closes nothing.
    /// </summary>
    private void Cleanup()
    {
      foreach (Socket socket in _Sockets)
      {
        // A foreach variable cannot be passed by ref; nulling the copy leaves the list untouched,
        // and the list is cleared afterwards.
        Socket tmpSocket = socket;
        this.DisposeSocket(ref tmpSocket);
      }

      _Sockets.Clear();
    }

    private void DisposeSocket(ref Socket p_Socket)
    {
      if (p_Socket != null)
      {
        this._CloseSocket(ref p_Socket);
      }
    }

    private void _CloseSocket(ref Socket p_Socket)
    {
      p_Socket.Close();
      p_Socket = null;
    }

  }
}
