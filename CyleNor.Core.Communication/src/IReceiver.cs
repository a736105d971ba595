/*
 * Declares the receive side: reading raw bytes or frames from a socket, turning bytes into
 * CMessage objects, announcing them through an event, and an OnDataReceived method whose signature
 * matches DataRecvHandler so it can be attached to a listener.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Communication
{
  public delegate void MessageReceivedHandler(Object p_Sender, CMessage p_Message);

  public delegate bool DataRecvHandler(IListener p_Listener, Socket p_ReadableSocket);

  public interface IReceiver : IDisposable
  {

    event MessageReceivedHandler MessageReceived;

    byte[] Receive(Socket p_Socket);
    void Receive(Socket p_Socket, out List<byte[]> p_DataFrames);

    CMessage ReceiveMsg();

    CMessage[] ReceiveMsgs();

    SyncObject<CMessage> AsncReceiveMsg();

    CMessage Unmarshal(byte[] p_Data, int p_Index, int p_Count);

    bool OnDataReceived(IListener p_Listener, Socket p_Socket);

    void Abort();
      }

  public delegate bool SocketClosedHandler(IListener p_Listener, Socket p_ConnSocket);
}
