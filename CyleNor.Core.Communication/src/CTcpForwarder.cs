/*
 * Sends CMessage payloads over TCP sockets obtained from an IConnectionManager, either blocking or
 * asynchronously. Marshal turns the payload into ASCII bytes followed by a carriage return, and
 * Deliver or BeginSend writes them to the socket claimed for the destination. Each asynchronous
 * send returns its own SyncObject; the latest is held as pending, and earlier ones still
 * unfinished move to an overwritten list so each callback can signal the object of the send that
 * started it. AsyncSendMsg, Abort and the callback share this state under a lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using CyleNor.Core.AsyncSubsystem;

using log4net;

namespace CyleNor.Core.Communication
{
    /// <summary>
    /// Provides methods to send text characters (a CMessage) using TCP
    /// </summary>
    /// <remarks>
    /// See [CyleNor.Core.Communication_Spec.doc][3.2.2.2.8] V2.9x
    /// </remarks>
    public class CTcpForwarder : IForwarder
    {
        /// <summary>
        /// Sync object of the latest asynchronous send; null once that send has completed, failed
        /// or been aborted.
        /// </summary>
        private SyncObject _SyncObjPending;
        /// <summary>
        /// Sync objects displaced by a newer AsyncSendMsg before their callback ran; each stays
        /// here until its own callback removes and signals it.
        /// </summary>
        private readonly List<SyncObject> _SyncObjsOverwritten = new List<SyncObject>();
        private string _Destination;
        private readonly IConnectionManager _ConnectionManager;
        private readonly ILog _Logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="CTcpForwarder"/> class.
        /// </summary>
        public CTcpForwarder(ILog p_Logger, IConnectionManager p_ConnectionManager)
        {
            _Logger = p_Logger;
            _ConnectionManager = p_ConnectionManager;
        }

        #region IForwarder interface
        public void Deliver(string p_Destination, byte[] p_Data)
        {
            Socket _Socket = _ConnectionManager.ClaimConnection(p_Destination);

            // Send may write fewer bytes than requested; a short count is treated as a failure,
            // not retried.
            int _Size = _Socket.Send(p_Data);
            if (_Size < p_Data.Length)
            {
                _Logger.Error(string.Format("the number of actual bytes sent {0} was smaller than the desired size {1}", _Size, p_Data.Length));
                throw new CExceptionCommunication(10202);
            }
        }
        #endregion

        /// <summary>
        /// Marshals/converts a CMessage into a byte array
        /// </summary>
        public byte[] Marshal(CMessage p_Message)
        {
            ASCIIEncoding _AsciiEcoding = new ASCIIEncoding();
            string _PayloadString = p_Message.Payload;
            // One extra byte holds the terminator, e.g. payload "AB" gives the 3 bytes 'A', 'B',
            // '\r'.
            Byte[] _ByteMessage = new Byte[(_PayloadString.Length + 1)];
            _AsciiEcoding.GetBytes(_PayloadString, 0, _PayloadString.Length, _ByteMessage, 0);
            _ByteMessage[_PayloadString.Length] = Convert.ToByte('\r');
            return _ByteMessage;
        }

        /// <summary>
        /// Synchronous send of a message
        /// </summary>
        public void SendMsg(string p_Destination, CMessage p_Message)
        {
            Deliver(p_Destination, Marshal(p_Message));
            // Logged only after Deliver returns, so a failed send throws before anything is
            // logged.
            _Logger.Info(string.Format("sync send[{0}]: {1}",p_Message.ChannelName,  p_Message.Payload));
        }

        /// <summary>
        /// Asynchronous send of a message
        /// </summary>
        /// <remarks>
        /// Signals the returned synchronisation object on completion (callback)
        /// </remarks>
        public SyncObject AsyncSendMsg(string p_Destination, CMessage p_Message)
        {
            SyncObject _SyncObj;

            lock (this)
            {
                // create a synchronisation object
                _SyncObj = new SyncObject();

                // save the synchronisation object as a property of the forwarder
                if (_SyncObjPending != null)
                {
                    // The previous send has not completed yet; keeping its object lets its
                    // callback still signal it.
                    _SyncObjsOverwritten.Add(_SyncObjPending);
                }
                _SyncObjPending = _SyncObj;

                Socket _Socket = _ConnectionManager.ClaimConnection(p_Destination);
                byte[] _Data = Marshal(p_Message);

                _Destination = p_Destination;
                // The state carries both the sync object and the socket, so the callback can tell
                // which send finished and call EndSend on that same socket.
                _Socket.BeginSend(_Data, 0, _Data.Length, SocketFlags.None, new AsyncCallback(CbSent), new object[] { _SyncObj, _Socket });

                _Logger.Info(string.Format("async send[{0}]: {1}",p_Message.ChannelName,  p_Message.Payload));
            }

            return _SyncObj;
        }

        /// <summary>
        /// Stop communication and release all resources
        /// </summary>
        /// <remarks>
        /// Release the synchroniation object in case of an ongoing Send(...)
        /// </remarks>
        public void Abort()
        {
            lock (this)
            {
                if (_SyncObjPending != null)
                {
                    // Signals the pending object as completed; when its callback later runs, the
                    // object is neither pending nor overwritten, so the callback does nothing.
                    CompleteAsncSendMsg();

                    _Logger.Warn("tcp forwarder aborted before callback completed");
                }
                else
                {
                    _Logger.Warn("tcp forwarder aborted after callback completed");
                }
            }
        }

        #region private methods

        private void CbSent(IAsyncResult p_AsyncResult)
        {
            // When invoked on a thread that is not a thread-pool thread, the callback re-queues
            // itself through delegate BeginInvoke and returns, so the work below runs on a pool
            // thread.
            if (!Thread.CurrentThread.IsThreadPoolThread)
            {
                AsyncCallback _Callback = new AsyncCallback(CbSent);
                _Callback.BeginInvoke(p_AsyncResult, null, null);
                return;
            }

            lock (this)
            {
                object[] _State = (object[])p_AsyncResult.AsyncState;
                SyncObject _SyncObj = (SyncObject)_State[0];
                // Remove both tests membership and drops the entry, so an overwritten object is
                // signalled at most once.
                bool _Overwritten = _SyncObjsOverwritten.Remove(_SyncObj);
                // A send whose object is neither overwritten nor pending was aborted, and its
                // result is ignored.
                if (_Overwritten || (_SyncObjPending != null && _SyncObjPending == _SyncObj))
                {
                    try
                    {
                        Socket _Socket = (Socket)_State[1];
                        _Socket.EndSend(p_AsyncResult);

                        // Overwritten objects are signalled directly; the pending one goes through
                        // CompleteAsncSendMsg, which also clears _SyncObjPending.
                        if (_Overwritten) _SyncObj.SignalCompletion(); else CompleteAsncSendMsg();
                    }
                    catch (Exception _E)
                    {
                        _Logger.Error("error in _cbSent callback!", _E);
                        // The error is attached to the sync object for the waiting caller instead
                        // of being rethrown on the pool thread.
                        if (_Overwritten) _SyncObj.AttachException(_E); else CompleteAsncSendMsg(_E);
                    }
                }
            }
        }

        private void CompleteAsncSendMsg()
        {
            // Clearing the field after signalling makes a second call, such as Abort after the
            // callback, do nothing.
            if (_SyncObjPending != null)
            {
                _SyncObjPending.SignalCompletion();
                _SyncObjPending = null;
            }
        }

        private void CompleteAsncSendMsg(Exception p_Error)
        {
            if (_SyncObjPending != null)
            {
                _SyncObjPending.AttachException(p_Error);
                _SyncObjPending = null;
            }
        }

        #endregion
    }
}
