/*
 * Polls a remote UDP endpoint for live image data on its own worker thread. Each cycle sends a
 * one-byte request, starts an asynchronous receive, and waits for the reply, the termination event
 * or a timeout. A received datagram goes first to DatagramReceived subscribers and then into the
 * observed live image. The socket, the pending receive's SyncObject and the byte count are shared
 * by the worker thread, the socket callback and Terminate, so each access holds _Lock. Consecutive
 * timeouts stretch the wait up to 10 s, while any other failure ends the thread and raises
 * UnexpectedTerminate.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using log4net;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CUdpSender : ThreadWork
	{
		public event ErrorHandler UnexpectedTerminate;
		public event DatagramReceivedHandler DatagramReceived;
		/// <summary>
		/// RecvFailed is raised on the worker thread for every receive timeout or failure.
		/// UnexpectedTerminate is raised only once, when a non-timeout error ends the loop.
		/// </summary>
		public event ErrorHandler RecvFailed;

		//-------------------------------------------------------------------
		// Attributes
		//-------------------------------------------------------------------

		private readonly Object _Lock = new Object();
		private	Socket			_Sock;	// Attention: Callback-Handling is possible, so use lock
		private readonly EndPoint	_RemoteEp;
		private readonly Int32 	_PeriodMs;
		private readonly Int32	_DefaultTimeoutMs;
		private Int32 			_TimeoutMs;
		/// <summary>
		/// Starting at 1 makes the first request go out after about 1 ms instead of a full period.
		/// </summary>
		private Int32 			_TimeIdleMs = 1;
		private readonly Byte[]	_RecvBuffer;
		private Int32			_BytesReceived;
		/// <summary>
		/// This is the pending receive. OnDataRecv acts only while its async state is this object,
		/// so clearing it makes any later callback for that receive a no-op.
		/// </summary>
		private SyncObject		_SyncObj;
		private readonly ILog	_Logger;

		private readonly ILiveImage _ObservedImage;

		//-------------------------------------------------------------------
		// Constructors
		//-------------------------------------------------------------------

		public CUdpSender(String p_ThreadName, ILog p_Logger, ILiveImage p_ObservedImage, String p_RemoteIPAddress, Int32 p_RemotePort, Int32 p_PeriodMs, Int32 p_TimeoutMs)
			: base(p_ThreadName)
		{
			_Logger					= p_Logger;
			_ObservedImage			= p_ObservedImage;
			_PeriodMs 				= p_PeriodMs;
			_DefaultTimeoutMs		= p_TimeoutMs;
			_TimeoutMs				= _DefaultTimeoutMs;

			_RemoteEp 				= new IPEndPoint(IPAddress.Parse(p_RemoteIPAddress), p_RemotePort);
			// Binding to port 0 lets the OS choose the local port; requests leave from it and the
			// receive listens on it.
			_Sock 					= CreateUdpSocket(IPAddress.Any, 0);
			// 64 KiB holds the largest possible UDP payload. The buffer is reused by every
			// request, so subscribers see its contents only until the next receive.
			_RecvBuffer				= new Byte[0x10000];
		}

		//-------------------------------------------------------------------
		// Methods
		//-------------------------------------------------------------------

		//-------------------------------------------------
		// Override base class member
		//-------------------------------------------------

		public override void Terminate()
		{
			_Logger.Info("UdpSender being terminated ...");

			// first set terminate event
			base.Terminate();

			// clean up our own resources
			lock (_Lock)
			{
				try 
				{
					// Closing the socket and nulling _Sock under the lock makes a pending
					// OnDataRecv ignore its completion.
					DisposeSocket(ref _Sock);                    
				}
				catch (Exception e) 
				{
					_Logger.Error("UdpSender failed to close socket in UdpSender.Terminate!", e);
				}
			}

			_Logger.Info("... UdpSender terminated");
		}


		//-------------------------------------------------------------------
		// Methods
		//-------------------------------------------------------------------


		//-------------------------------------------------------------------

		private Boolean RequestDatagram(out Exception p_Exception)
		{
			// result is true only when the termination event was seen. A normal receive, a timeout
			// and a failure all return false.
			Boolean result			= false;
			p_Exception              = null;
			DateTime startDateTime 	= DateTime.UtcNow;

			try
			{
				// send datagram request
				SyncSendImageRequest();
			}
			catch (Exception e)
			{
				_Logger.Error("UdpSender failed to send image request", e);
				p_Exception = e;
				return false;
			}

			SyncObject syncObj = AsyncRecv();

			SyncObjArray syncObjLst = new SyncObjArray();
			syncObjLst.Add(syncObj);

			try
			{
				// Waits on the receive's SyncObject and the termination event for at most
				// _TimeoutMs; the check below tells which one ended the wait.
				syncObjLst.Synchronize(_TerminationEvent, _TimeoutMs);
				if (!_TerminationEvent.WaitOne(0))
				{
					// notify datagram received
					NotifyDatagramReceived(_RecvBuffer, _BytesReceived);

					try
					{
						// An unmarshalling failure is only logged, so one malformed packet neither
						// ends the loop nor counts as a loss; ThreadMain still resets the timeout.
						_ObservedImage.Set(_RecvBuffer, _BytesReceived);
					}
					catch (Exception e)
					{
						_Logger.Error(String.Format("UdpSender failed to unmarshal UDP packet of size={0} and assign it to image data", _BytesReceived), e);
					}
				}
				else
				{
					_Logger.Debug("UdpSender received terminate event");
					// The receive may still be pending at termination. Signalling its SyncObject
					// here and clearing _SyncObj means its later callback, if any, is ignored.
					lock (_Lock)
					{
						if (_SyncObj != null)
						{
							_SyncObj.SignalCompletion();
							_SyncObj.Synchronize();	// Just wait for completion
							_SyncObj = null;
						}
					}
					result = true;
				}
			}
			catch (ExceptionTimeout e)
			{
				_Logger.Warn("UdpSender async-recv timed out", e);

				// Notify timeout
				NotifyRecvFailed(e);

				// Make sure not asynchronously hanging
				CheckException(out p_Exception, syncObj);

				// Whatever CheckException stored, ThreadMain sees the caught exception, so a
				// timeout keeps the loop going.
				p_Exception = e;
			}
			catch (Exception e)
			{
				_Logger.Warn("UdpSender async-recv callback failed", e);

				// Notify failure
				NotifyRecvFailed(e);

				// Make sure not asynchronously hanging
				CheckException(out p_Exception, syncObj);

				p_Exception = e;
			}
			finally
			{
				DateTime stopDateTime = DateTime.UtcNow;
				// Runs for every cycle that got past the send, so the next idle time shrinks by
				// however long this one took, including any timeout wait.
				SetIdleTime(stopDateTime, startDateTime);
			}

			return result;
		}


		//-------------------------------------------------------------------

		private void CheckException(out Exception p_Exception, SyncObject p_SyncObj)
		{
			lock (_Lock)
			{
				// _SyncObj is null when OnDataRecv already ran, since it clears it in finally, or
				// when BeginReceiveFrom failed; the outcome is then awaited for 10 ms.
				if (_SyncObj == null)
				{
					_Logger.Warn("UdpSender async-recv OnDataRecv callback invoked anyway after timeout");
					try
					{
						p_SyncObj.Synchronize(10);
						p_Exception = null;
					}
					catch (Exception e1)
					{
						_Logger.Warn("UdpSender delayed OnDataRecv callback generated exception", e1);
						p_Exception = e1;
					}
				}
				else
				{
					// The receive is still pending here. With _SyncObj cleared, OnDataRecv skips
					// it even when closing the socket completes it.
					_SyncObj = null;
					p_Exception = null;
					// cancel the outstanding receive: a late datagram must not complete the next request
					DisposeSocket(ref _Sock);
					_Sock = CreateUdpSocket(IPAddress.Any, 0);
				}
			}
		}


		//-------------------------------------------------------------------

		private void NotifyUnexpectedTerminate(Exception p_Error)
		{
			if (UnexpectedTerminate != null)
			{
				UnexpectedTerminate(this, p_Error);						
			}
		}


		//-------------------------------------------------------------------

		private void NotifyDatagramReceived(Byte[] p_Datagram, Int32 p_Size)
		{
			if (DatagramReceived != null)
			{				
				try
				{
					DatagramReceived(this, p_Datagram, p_Size);
				}
				catch (Exception e)
				{
					_Logger.Warn("Failed to notify DatagramReceived", e);
				}
			}
		}


		//-------------------------------------------------------------------

		private void NotifyRecvFailed(Exception p_Error)
		{
			if (RecvFailed != null)
			{				
				RecvFailed(this, p_Error);						
			}
		}


		//-------------------------------------------------------------------

		private void SyncSendImageRequest()
		{
			Byte[] reqDatagram = new Byte[] { (Byte)'I' };

			lock (_Lock)
			{
				// Holds _Lock because CheckException and Terminate close or replace _Sock under
				// the same lock.
				_Sock.SendTo(reqDatagram, SocketFlags.None, _RemoteEp);
			}
		}


		//-------------------------------------------------------------------

		private void SetIdleTime(DateTime p_StopTime, DateTime p_StartTime)
		{
			// Calculate remaining idle time
			Int32 timeWaitedMs 	= (Int32)(p_StopTime - p_StartTime).TotalMilliseconds;
			// Example: with _PeriodMs 200, a request taking 50 ms leaves a 150 ms wait. A 260 ms
			// request gives -60, which ThreadMain raises to 1 ms.
			_TimeIdleMs 		= _PeriodMs - timeWaitedMs;	// note forbidden negative value will be catched in Max() upon utilization
		}


		//-------------------------------------------------------------------
		// Override base class virtual method
		//-------------------------------------------------------------------

		protected override void ThreadMain()
		{
			Boolean finished;
			Int32 lostDgram = 0;

			_Logger.Info("UdpSender started");

			do
			{
				// Terminate requested?
				WaitHandle[] progress 	= { _TerminationEvent };
				// WaitAny returns 0 only for the termination event. On timeout it returns
				// WaitHandle.WaitTimeout, which takes the else branch and sends the next request.
				Int32 triggerIndex 		= WaitHandle.WaitAny( progress, Math.Max(_TimeIdleMs, 1) );	// guard for minimum of 1ms
				if (triggerIndex == 0)
				{
					finished = false;
					_Logger.Info("UdpSender thread terminates upon request...");
					break;
				}
				else
				{
					// idled or signalled to proceed
					Exception receiveException;
					// finished is the loop's keep-going flag. RequestDatagram returns true only on
					// termination, so the flag turns false then and stays true otherwise.
					finished = !RequestDatagram(out receiveException);
					if (receiveException is ExceptionTimeout)
					{
						// Timeout? Just try it again until terminated
						_Logger.Warn(String.Format("UDP packets lost: {0}", lostDgram));
						lostDgram++;					
						// Example: with a default of 500 ms, successive losses give 500, 1000,
						// 1500 ms and so on, capped at 10000 ms. One successful receive restores
						// the default.
						_TimeoutMs = Math.Min(_DefaultTimeoutMs * lostDgram, 10000);
					}
					else
					if (receiveException != null)
					{
						_Logger.Error("UdpSender unknown exception caught!", receiveException);
						finished = false;
						_Logger.Error("UdpSender terminates due to error!");
						NotifyUnexpectedTerminate(receiveException);						
						break;
					}
					else
					{
						// Reset timeout
						_TimeoutMs = _DefaultTimeoutMs;
						lostDgram = 0;
					}						
				}
			}
			while (finished);	// until terminated


			_Logger.Info("UdpSender thread exiting");
		}


		//-------------------------------------------------------------------
		// Async Receive Handling
		//-------------------------------------------------------------------

		private SyncObject AsyncRecv()
		{
			SyncObject syncObj 	= new SyncObject(false);
			EndPoint emptyRemoteEp 	= new IPEndPoint(IPAddress.Any, 0);

			lock (_Lock)
			{
				// Cleared before BeginReceiveFrom, so if that call throws, no stale SyncObject
				// remains for OnDataRecv or CheckException.
				_SyncObj = null;
				_BytesReceived = 0;
				try
				{
					_Sock.BeginReceiveFrom(_RecvBuffer, 0, _RecvBuffer.Length, SocketFlags.None, ref emptyRemoteEp, new AsyncCallback(OnDataRecv), syncObj);
					// Assigned only after BeginReceiveFrom returns. A callback on another thread
					// blocks on _Lock until then and so finds its own state here.
					_SyncObj = syncObj;
				}
				catch (Exception e)
				{
					_Logger.Error("UDP live image client is unable to receive UDP packet!", e);
					syncObj.AttachException(e);
				}
			}

			// Async Callback will terminate on error or signal on success instead
			return syncObj;
		}


		//-------------------------------------------------------------------

		private void OnDataRecv(IAsyncResult p_AsyncResult)
		{
			EndPoint dgramEp = new IPEndPoint(IPAddress.Any, 0);
			lock (_Lock)
			{
				if (_Sock != null)
				{
					// Each AsyncRecv passes a new SyncObject as state, so a completion from an
					// abandoned receive no longer matches and is ignored.
					if (_SyncObj == p_AsyncResult.AsyncState)
					{
						try
						{
							_BytesReceived = _Sock.EndReceiveFrom(p_AsyncResult, ref dgramEp);
							_Logger.Debug(String.Format("UDP datagram received of size={0} from {1}", _BytesReceived, dgramEp));
							_SyncObj.SignalCompletion();
						}
						catch (Exception e)
						{
							_Logger.Error("UDP live image client failed to receive UDP packet", e);
							_SyncObj.AttachException(e);
						}
						finally {
							// Clearing it in every case tells CheckException that this receive has
							// finished.
							_SyncObj = null;
						}
					}
				}
			}
		}


		//-------------------------------------------------------------------

		private Socket CreateUdpSocket(IPAddress p_Addr, Int32 p_Port)
		{
			// Get address family for local host
			AddressFamily addressFam = p_Addr.AddressFamily;

			Socket sock = null;
			// For an IPv6 address no socket is made and null is returned; both callers pass
			// IPAddress.Any, which is IPv4.
			if (addressFam != AddressFamily.InterNetworkV6)
			{
				// IP-4
				sock = BindUdpSocket(p_Addr, p_Port);
			}

			return sock;
		}


		//-------------------------------------------------------------------

		private Socket BindUdpSocket(IPAddress p_Addr, Int32 p_Port)
		{
			// Most of the params are default values
			Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

			// Increase recv buffer size
			SetRecvBufferSize(sock, 128 * 1024);

			// Bind to local address assigned to interface
			sock.Bind(new IPEndPoint(p_Addr, p_Port));

			_Logger.Info(String.Format("UDP new socket bound to: {0}", sock.LocalEndPoint));

			return sock;
		}


		//-------------------------------------------------------------------

		private void DisposeSocket(ref Socket p_Socket)
		{
			// Null input does nothing, so disposing twice is a no-op. SO_ERROR and LocalEndPoint
			// are read before Close because a closed Socket throws ObjectDisposedException on
			// them.
			if (p_Socket != null)
			{
				// Get error code
				Int32 sockError = (Int32)p_Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);

				// Remember local address
				String localAddr = p_Socket.LocalEndPoint.ToString();

				// Close socket
				p_Socket.Close();
				p_Socket = null;

				_Logger.Info(String.Format("UDP closed socket {0} with error-code {1}", localAddr, sockError));
			}
		}


		//-------------------------------------------------------------------

		private void SetRecvBufferSize(Socket p_Sd, Int32 p_NewSize)
		{
			Int32 oldBufferSize = (Int32)p_Sd.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);

			if (oldBufferSize != p_NewSize)
			{
				p_Sd.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, p_NewSize);
				// Read back because the OS may adjust the requested size, so the logged value is
				// the one actually in effect.
				oldBufferSize = (Int32)p_Sd.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
			}
			_Logger.Debug(String.Format("UDP recv buffer size={0}", oldBufferSize));
		}
	}
}
