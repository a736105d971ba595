using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using log4net;

using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Communication
{
    /// <summary>
    /// Provides methods to receive text characters (a CMessage) using TCP
    /// </summary>
    /// <remarks>
    /// See [CyleNor.Core.Communication_Spec.doc][3.2.3.2.5] V2.9x
    /// </remarks>
    public class CTcpReceiver : IReceiver, IDisposable
    {
        private readonly string _ConnectionName;
        private byte[] _Buffer;
        private SyncObject<CMessage> _SyncObjPending;
        private CMessage _MessagePending;

        /// <summary>
        /// Initializes a new instance of the <see cref="CTcpReceiver"/> class.
        /// </summary>
        /// <param p_Logger="p_Logger">The logging holder</param>
        /// <param p_ConnectionName="p_ConnectionName">The name of the address/port pair on which the we will be receiving</param>
        private CTcpReceiver(ILog p_Logger, string p_ConnectionName)
        {
            _Logger = p_Logger;
            _ConnectionName = p_ConnectionName;
            _Buffer = new byte[_BufferSize];
        }

        public event MessageReceivedHandler MessageReceived
        {
            add { this._MessageReceivedEvent += value; }
            remove { this._MessageReceivedEvent -= value; }
        }

        private MessageReceivedHandler _MessageReceivedEvent;
        private readonly IConnectionManager _ConnectionManager;
        private readonly ILog _Logger;

        /// <summary>
        /// Initializes a new client instance of the <see cref="CTcpReceiver"/> class.
        /// </summary>
        /// <param p_Logger="p_Logger">The logging holder</param>
        /// <param p_ConnectionName="p_ConnectionName">The name of the address/port pair on which the we will be receiving</param>
        /// <param p_Connector="p_Connector">The connector to use to receive the messages (essentially a socket)</param>
        public CTcpReceiver(ILog p_Logger, string p_ConnectionName, CConnector p_Connector)
            : this(p_Logger, p_ConnectionName)
        {
            _IsServer = false;
            _ConnectionManager = p_Connector;
        }

        /// <summary>
        /// Initializes a new server instance of the <see cref="CTcpReceiver"/> class.
        /// </summary>
        /// <param p_Logger="p_Logger">The logging holder</param>
        /// <param p_ConnectionName="p_ConnectionName">The name of the address/port pair on which the we will be receiving</param>
        /// <param p_Listener="p_Listener">The listener that will accept connections and act as a connection manager</param>
        public CTcpReceiver(ILog p_Logger, string p_ConnectionName, CTcpListener p_Listener)
            : this(p_Logger, p_ConnectionName)
        {
            _IsServer = true;
            _ConnectionManager = p_Listener;
            p_Listener.DataRecv += OnDataReceived;
        }

        #region IReceiver interface

        /// <summary>
        /// Receives data until a terminator (eg. CMessage) is clocked and ships it back to the called
        /// </summary>
        public byte[] Receive(Socket p_Socket)
        {
            Array.Clear(_Buffer, 0, _Buffer.Length);
            int _BytesReceived = p_Socket.Receive(_Buffer, _Buffer.Length, SocketFlags.None);
            int _FrameSize = Math.Min(GetFrameSize(_Buffer, 0, '\r'), _BytesReceived);
            if (_FrameSize + 1 < _BytesReceived)
            {
                _Logger.Warn("terminator found before the end of the received datagram - discarding received data after the terminator");
                _Logger.Warn(String.Format("bufferLength={0} bytesReceived={1} frameSize={2} - discarded {3} bytes", _Buffer.Length, _BytesReceived, _FrameSize, _BytesReceived - _FrameSize - 1));
            }
            else if (_FrameSize == _BytesReceived)
            {
                _Logger.Warn("no terminator found - receive buffer may be too small");
                _Logger.Warn(String.Format("bufferLength={0} bytesReceived={1}", _Buffer.Length, _BytesReceived));
            }
            byte[] _Data = new byte[_FrameSize];
            Array.Copy(_Buffer, _Data, _FrameSize);

            return _Data;
        }

        public void Receive(Socket p_Socket, out List<byte[]> p_DataFrames)
        {
            p_DataFrames = new List<byte[]>();
            Array.Clear(_Buffer, 0, _Buffer.Length);
            int _BytesReceived = p_Socket.Receive(_Buffer, _Buffer.Length, SocketFlags.None);

            int _StartIndex = 0;
            while (_BytesReceived > _StartIndex)
            {
                // get the size of the current frame
                int _FrameSize = GetFrameSize(_Buffer, _StartIndex, '\r');
                if (_StartIndex + _FrameSize >= _BytesReceived)
                {
                    break;
                }

                // copy the slice from _Buffer to its own byte-array
                byte[] _Frame = new byte[_FrameSize];
                Array.Copy(_Buffer, _StartIndex, _Frame, 0, _FrameSize);

                // add the frame (byte array) to the list of results
                p_DataFrames.Add(_Frame);

                // jump to the beginning of the next frame
                _StartIndex += _FrameSize + 1;
            }

            if (_StartIndex < _BytesReceived)
            {
                _Logger.Warn("terminator found before the end of the received datagram(s) - discarding received data after the terminator");
                _Logger.Warn(string.Format("bufferLength={0} bytesReceived={1} bytesPacked={2} - discarded {3} bytes", _Buffer.Length, _BytesReceived, _StartIndex, _BytesReceived - _StartIndex));
            }
        }

        /// <summary>
        /// Receive text characters (a CMessage) using TCP
        /// </summary>
        public CMessage ReceiveMsg()
        {
            CMessage _Msg;

            try
            {
                byte[] _Buffer = Receive(_ConnectionManager.GetConnection(_ConnectionName));
                _Msg = Unmarshal(_Buffer, 0, _Buffer.Length);
                _Logger.Info(string.Format("sync recv[{0}]: {1}",_Msg.ChannelName, _Msg.Payload));
            }
            finally
            {
                _ConnectionManager.ReleaseConnection(_ConnectionName);
            }

            return _Msg;
        }

        /// <summary>
        /// Receive text characters (a CMessage) using TCP
        /// </summary>
        public CMessage[] ReceiveMsgs()
        {
            List<byte[]> _DataFrames;
            CMessage[] _Msg;
            try
            {
                Receive(_ConnectionManager.GetConnection(_ConnectionName), out _DataFrames);
                _Msg = new CMessage[_DataFrames.Count];
                for (int i = 0; i < _DataFrames.Count; ++i)
                {
                    _Msg[i] = Unmarshal(_DataFrames[i], 0, _DataFrames[i].Length);
                    _Logger.Info(string.Format("sync recv[{0}]: {1}",_Msg[i].ChannelName, _Msg[i].Payload));
                }
            }
            finally
            {
                _ConnectionManager.ReleaseConnection(_ConnectionName);
            }

            return _Msg;
        }

        /// <summary>
        /// Receive text characters (a CMessage) using TCP
        /// </summary>
        /// <remarks>
        /// Fires an event asynchronous on completion (callback)
        /// </remarks>
        public SyncObject<CMessage> AsncReceiveMsg()
        {
            SyncObject<CMessage> _SyncObj = new SyncObject<CMessage>(false);

            lock (this)
            {
                try
                {
                    _SyncObjPending = _SyncObj;
                    _MessagePending = new CMessage(string.Empty, _ConnectionName);

                    Socket _Socket = _ConnectionManager.GetConnection(_ConnectionName);
                    Array.Clear(_Buffer, 0, _Buffer.Length);
                    _Socket.BeginReceive(_Buffer, 0, _Buffer.Length, SocketFlags.None, new AsyncCallback(CbReceive), null);
                }
                catch (SystemException _E)
                {
                    _Logger.Error("AsncReceiveMsg failed!", _E);
                    // handle exception
                    CompleteAsyncReceiveMsg(_E);
                }
            }

            return _SyncObj;
        }

        /// <summary>
        /// Stop communication and release all resources
        /// </summary>
        /// <remarks>
        /// Release the synchroniation object in case of an ongoing Receive(...)
        /// </remarks>
        public void Abort()
        {
            lock (this)
            {
                if (_SyncObjPending != null)
                {
                    CompleteAsncReceiveMsg(false);

                    _Logger.Warn("tcp receiver aborted before callback completed");
                }
                else
                {
                    _Logger.Warn("tcp receiver aborted after callback completed");
                }
            }
        }

        /// <summary>
        /// Unmarshals/converts a byte array into a CMessage
        /// </summary>
        public CMessage Unmarshal(byte[] p_Data, int p_Index, int p_Count)
        {
            ASCIIEncoding _AsciiEcoding = new ASCIIEncoding();
            String _PayloadString = _AsciiEcoding.GetString(p_Data, p_Index, p_Count);
            return new CMessage(_PayloadString, _ConnectionName);
        }

        #endregion

        #region Buffer management

        private int _BufferSize = 0x200;

        public int BufferSize
        {
            get { return _BufferSize; }
            set
            {
                _BufferSize = value;
                _Buffer = new byte[_BufferSize];
            }
        }

        #endregion

        #region private methods

        private void CbReceive(IAsyncResult p_AsyncResult)
        {
            if (!Thread.CurrentThread.IsThreadPoolThread)
            {
                AsyncCallback _Callback = new AsyncCallback(CbReceive);
                _Callback.BeginInvoke(p_AsyncResult, null, null);
                return;
            }

            lock (this)
            {
                if (_SyncObjPending != null)
                {
                    try
                    {
                        Socket _Socket = _ConnectionManager.GetConnection(_ConnectionName);
                        int _BytesReceived = _Socket.EndReceive(p_AsyncResult);
                        if (_BytesReceived > 0)
                        {
                            // received packet is only a chunk of the possible hole message (payload could be longer than chunk)
                            // it is necessary to combine the payloads into one pending message
                            // get the index of the string terminator (char eq. to '\r')
                            int _TermIndex = GetIndex(_Buffer, _BytesReceived, '\r');
                            CMessage _MessageRecvd = Unmarshal(_Buffer, 0, _TermIndex);
                            _MessagePending.Payload += _MessageRecvd.Payload;
                            _Logger.Debug(String.Format("async recv {0} bytes", _BytesReceived));
                            if (_TermIndex < _BytesReceived)
                            {
                                // end of message terminator found
                                _Logger.Debug(String.Format("async recv total of {0} bytes (finished)", _MessagePending.Payload.Length));
                                _Logger.Info(String.Format("async recv[{0}]: {1}", _MessagePending.ChannelName, _MessagePending.Payload));
                                CompleteAsncReceiveMsg(true);
                            }
                            else
                            {
                                // terminator not found in first chunk - issue another receive call
                                _Socket.BeginReceive(_Buffer, 0, _Buffer.Length, SocketFlags.None, new AsyncCallback(CbReceive), null);
                            }
                        }
                        else
                        {
                            CompleteAsncReceiveMsg(true);
                        }
                    }
                    catch (Exception _E)
                    {
                        _Logger.Error("error in _cbReceive callback!", _E);
                        CompleteAsyncReceiveMsg(_E);
                    }
                }
            }
        }

        /// <summary>
        /// Find termination using his char code as sentinel
        /// </summary>

        private int GetIndex(byte[] p_Buffer, int p_BytesReceived, char p_Term)
        {
            int _TermIndex;

            // find termination char
            for (_TermIndex = 0; (_TermIndex < p_BytesReceived) && (_TermIndex < p_Buffer.Length); _TermIndex++)
            {
                if (p_Buffer[_TermIndex] == p_Term)
                {
                    break;
                }
            }

            return _TermIndex;
        }

        private int GetFrameSize(byte[] p_Buffer, int p_Offset, char p_Term)
        {
            int _TermIndex = p_Offset;

            bool _Done = false;
            while (_TermIndex < p_Buffer.Length && !_Done)
            {
                _Done = p_Buffer[_TermIndex] == p_Term;
                if (!_Done)
                {
                    _TermIndex++;
                }
            }

            return _TermIndex - p_Offset;
        }

        private void CompleteAsncReceiveMsg(bool p_FireEvent)
        {
            _ConnectionManager.ReleaseConnection(_ConnectionName);

            if (_SyncObjPending != null)
            {
                _SyncObjPending.SignalCompletion(_MessagePending);
            }

            // fire the MessageReceived event     
            if (p_FireEvent)
            {
                if (_MessageReceivedEvent != null)
                {
                    _MessageReceivedEvent(this, _MessagePending);
                }
            }

            _MessagePending = null;
            _SyncObjPending = null;
        }

        private void CompleteAsyncReceiveMsg(Exception p_Error)
        {
            _ConnectionManager.ReleaseConnection(_ConnectionName);

            if (_SyncObjPending != null)
            {
                _SyncObjPending.AttachException(p_Error);
            }

            _MessagePending = null;
            _SyncObjPending = null;
        }

        /// <summary>
        /// Handle data received event from remote host.
        /// </summary>
        /// <remarks>
        /// It is impotant to realize that there is no guarantee on the scope of data being transferred in each call
        /// leading to an event (hence a client may need to handle network level fragmentation)
        /// </remarks>
        /// <param name="p_Listener">The IListener instance that triggered the invokation.</param>
        /// <param name="p_Socket">The Socket instance on which data has been recevied.</param>
        /// <returns>True</returns>
        public bool OnDataReceived(IListener p_Listener, Socket p_Socket)
        {
            if(_MessageReceivedEvent != null) {
                byte[] _MessageReceived = Receive(p_Socket);
                int _TermIndex = GetIndex(_MessageReceived, _MessageReceived.Length, '\r');
                CMessage _Msg = Unmarshal(_MessageReceived, 0, _TermIndex);
                _MessageReceivedEvent(p_Listener, _Msg);
            }

            return true;
        }

        #endregion // private methods

        #region IDisposable implementation

        /// <summary>
        /// Indiciates if the instance has been disposed already.
        /// </summary>
        private bool _Disposed = false;

        /// <summary>
        /// Indicates if the instance was created on the server-side.
        /// </summary>
        private readonly bool _IsServer;

        /// <summary>
        /// Disposes a TCP instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method does the actual disposing of this instance.
        /// </summary>
        /// <param name="p_Disposing">Indicates explicit disposing (no nevermind).</param>
        private void Dispose(bool p_Disposing)
        {
            if (!this._Disposed)
            {
                if (p_Disposing)
                {
                    if (this._IsServer)
                    {
                        ((IListener)this._ConnectionManager).DataRecv -= this.OnDataReceived;
                    }
                }
                _Disposed = true;
            }
        }

        #endregion // IDisposable implementation

    }
}
