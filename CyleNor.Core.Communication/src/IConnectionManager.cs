/*
 * Defines lookup and lifetime calls for sockets kept under string keys, plus delegate shapes for
 * connection-closed and data-received notifications.
 */
using System;
using System.Net.Sockets;

namespace CyleNor.Core.Communication
{
  public delegate bool ConnectionClosedHandler(IConnectionManager p_ConnectionManager, string p_Connection);

  public delegate bool DataReceivedHandler(IConnectionManager p_ConnectionManager, string p_Connection);

  public interface IConnectionManager : IDisposable
  {
    bool HasConnection(string p_Connection);

    Socket GetConnection(string p_Destination);

    void RemoveConnection(string p_Destination);

    Socket ClaimConnection(string p_Connection);

    void ReleaseConnection(string p_Connection);
  }
}
