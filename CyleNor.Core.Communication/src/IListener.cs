/*
 * Adds polling, termination and port access to connection management, with delegates for accepted
 * connections and writable sockets.
 */
using System.Net.Sockets;

using log4net;

namespace CyleNor.Core.Communication
{
  public delegate bool ConnectionAcceptHandler(CTcpListener p_Listener, Socket p_NewSocket);

  public delegate bool DataSendHandler(IListener p_Listener, Socket p_WritableSocket);

  public interface IListener : IConnectionManager
  {
    event DataRecvHandler DataRecv;

    bool Listen();

    void Terminate();

    int[] Ports
    {
      get;
    }
  }
}
