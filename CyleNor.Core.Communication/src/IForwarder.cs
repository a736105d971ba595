/*
 * Declares how a CMessage is turned into bytes and sent, or raw data delivered, to a named
 * destination, synchronously or asynchronously.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.Communication
{
  public interface IForwarder
  {

    byte[] Marshal(CMessage p_Message);

    void Deliver(string p_Destination, byte[] p_Data);

    void SendMsg(string p_Destination, CMessage p_Message);

    SyncObject AsyncSendMsg(string p_Destination, CMessage p_Message);

    void Abort();
  }
}
