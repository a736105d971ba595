/*
 * Gives each worker a dedicated thread with a fixed apartment state, name and priority, a culture
 * shared by all threads, and a manual-reset termination event. Start launches Run, which applies
 * the culture and calls the subclass's ThreadMain, writing any exception that escapes to the
 * console. Terminate sets the event and joins, so ThreadMain must watch that event in order to
 * return. The static MsgWaitAny and MsgWaitAll call the user32 message-aware wait, so a thread can
 * wake either on one of its handles or when a message arrives. ThreadGui and ThreadWork fix the
 * apartment to STA and MTA respectively.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Collections;
using log4net;
using CyleNor.Core.ExceptionManagement;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace CyleNor.Core.AsyncSubsystem
{
	public abstract class ThreadCore
	{
		public enum WaitExpired{
			MsgReceived,
			TimeoutExpired,
			HandleSignalled
		};

		protected ManualResetEvent _TerminationEvent;
		protected Thread _Thread;

		/// <summary>
		/// Passed to the native wait whenever no positive timeout is given.
		/// </summary>
		private const uint InfiniteTimeoutValue = 0xFFFFFFFF;

        /// <summary>
        /// Static and shared by every thread; the setter only affects threads whose Run starts
        /// after it is called, because Run reads it once at start.
        /// </summary>
        private static CultureInfo systemCultureInfo = CultureInfo.InvariantCulture;


        public static CultureInfo SystemCulture
        {
            set
            {
                systemCultureInfo = value;
            }
        }


		protected ThreadCore(string name)
			: this(name, ApartmentState.MTA, ThreadPriority.Normal)
		{
		}


		protected ThreadCore(string name, ApartmentState apartmentState, ThreadPriority priority)
		{			
			_TerminationEvent = new ManualResetEvent(false);
			// The thread is created here but not started, so Start must be called; apartment state
			// can only be set before that point.
			ThreadStart entry = new ThreadStart(Run);
			_Thread = new Thread(entry);
			_Thread.SetApartmentState(apartmentState);			
			_Thread.Name = name;
			_Thread.Priority = priority;			
		}


		public string Name
		{
			get { return _Thread.Name;}
		}

		public bool IsBackground
		{
			get { return _Thread.IsBackground;}
			set { _Thread.IsBackground = value;}
		}

		public ThreadPriority Priority
		{
			get { return _Thread.Priority;}
			set { _Thread.Priority = value;}
		}

		private void Run()
		{
					
			_Thread.CurrentCulture = systemCultureInfo;
			_Thread.CurrentUICulture = systemCultureInfo;	
            System.Diagnostics.Trace.WriteLine("Thread '" + _Thread.Name + "', culture '" + systemCultureInfo.Name + "' started...");                        
			try
			{
				// An exception escaping ThreadMain is printed and swallowed, so the thread ends
				// quietly instead of taking down the process.
				this.ThreadMain();
			}	
			catch (Exception e)
			{				
				Console.WriteLine("[E] in Thread '" + _Thread.Name + "' :" + e.Message);
				Console.WriteLine("[E] ***************** Stack Trace *********************");
			    Console.Write(e.StackTrace);
                Console.WriteLine("[I]    Thread '" + _Thread.Name + "' terminates...");				
			}
		}
		
		protected abstract void ThreadMain();
		
		public virtual void Terminate()
		{			
			// Blocks the caller until ThreadMain returns; it must not be called from this thread
			// itself, since Join would then wait on itself.
			this._TerminationEvent.Set();
			_Thread.Join();
		}

		public virtual void Start()
		{
			_Thread.Start();
		}
 
		/// MsgWaitForMultipleObjectsEx:  return value : the zero-based index of the lpHandles array on signalled object
        /// MessageWait methods - wait for one - return wakeup reason instead of signaled object index
		[DllImport("user32.dll", SetLastError = true)]
		private static extern unsafe uint MsgWaitForMultipleObjects(uint nCount, int* pHandles, bool bWaitAll, uint dwMilliseconds, uint dwWakeMask);

 		[DllImport("user32.dll", SetLastError = true)]
		private static extern unsafe uint MsgWaitForMultipleObjectsEx(uint nCount, int* pHandles, uint dwMilliseconds, uint dwWakeMask, uint dwFlags);


		public static WaitExpired MsgWaitAny(WaitHandle[] waitHandles, out int signalledIndex)
		{
			// A timeout of 0 is turned into an infinite wait further down, so this overload waits
			// without limit.
			return MsgWaitAny(waitHandles, 0, out signalledIndex);
		}

		// Win32 Issue!!!
		// apparently some events are sent to the thread and normally it should give the control back to the thread for processing the events.
		// EVEN if no events are sent to the thread, if you make some calls that produce event messages in the queue of the "monitored" thread 
		// (for example calling ShowWindow()), the control is given back to the thread even before the message gets acutally handled. 
		// Therefore you might have many spurious messages. We dont care about that now.
        public static WaitExpired MsgWaitAny(WaitHandle[] waitHandles, uint timeout, out int signalledIndex)
		{
			return MsgWaitAnyUnsafe(waitHandles, timeout, out signalledIndex);
		}

		/// <summary>
		/// Handles are copied into a plain array and pinned with fixed so the native call gets a
		/// stable pointer; the result is either the index of a signalled handle, the handle count
		/// when a message is waiting, or a timeout code.
		/// </summary>
		private static unsafe WaitExpired MsgWaitAnyUnsafe(WaitHandle[] waitHandles, uint timeout, out int signalledIndex)
		{
			int returnValue = 0;
			IntPtr[] handleArray = new IntPtr[waitHandles.Length];
			for(int i = 0; i < waitHandles.Length; i++)
				handleArray[i] = waitHandles[i].SafeWaitHandle.DangerousGetHandle();
			fixed (IntPtr* MsgPtr = handleArray)
			{								
                uint msgTimeout = InfiniteTimeoutValue;
                // Here 0 means wait forever, unlike WaitHandle, where 0 means poll.
                if (timeout > 0)
                {
                    msgTimeout = timeout;
                }
                returnValue = (int)MsgWaitForMultipleObjects((uint)handleArray.Length, (int*)MsgPtr, false, msgTimeout, 1535u);
			}
			if (returnValue == 258)
			{
				// timeout expired
				signalledIndex = -1;
				return WaitExpired.TimeoutExpired;
			}
			else if (returnValue == handleArray.Length)
			{
				// msg
				signalledIndex = -1;
				// A return value equal to the handle count means input arrived in the thread's
				// message queue rather than a handle firing.
				return WaitExpired.MsgReceived;
			}
			else if (returnValue >= 0x80 && returnValue < 0x80 + handleArray.Length)
			{
				// abandoned mutex: ownership is still granted to this thread
				signalledIndex = returnValue - 0x80;
				return WaitExpired.HandleSignalled;
			}
			else if (returnValue < 0 || returnValue >= handleArray.Length)
			{
				throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
			}
			else
			{
				// Any other value is taken as the zero-based index of the handle that fired.
				signalledIndex = returnValue;
				// dispatch thread function
				return WaitExpired.HandleSignalled;
			}
		}

		public static WaitExpired MsgWaitAll(WaitHandle[] waitHandles, out int signalledIndex)
		{			
			return MsgWaitAll(waitHandles, 0, out signalledIndex);			
		}

		
		public static WaitExpired MsgWaitAll(WaitHandle[] waitHandles, uint timeout, out int signalledIndex)
		{			
		    return MsgWaitAllUnsafe(waitHandles, timeout, out signalledIndex);			
		}

				
	    /// <summary>
	    /// Uses the same handle marshalling and result decoding as MsgWaitAnyUnsafe, but calls
	    /// MsgWaitForMultipleObjectsEx with its own flags argument.
	    /// </summary>
	    private static unsafe WaitExpired MsgWaitAllUnsafe(WaitHandle[] waitHandles, uint timeout, out int signalledIndex)
		{			
			int returnValue = 0;
			IntPtr[] handleArray = new IntPtr[waitHandles.Length];
		    for(int i = 0; i < waitHandles.Length; i++)
				handleArray[i] = waitHandles[i].SafeWaitHandle.DangerousGetHandle();
			fixed (IntPtr* MsgPtr = handleArray)
			{					                             
                uint msgTimeout = InfiniteTimeoutValue;
                if (timeout > 0)
                {
                    msgTimeout = timeout;
                }				
                returnValue = (int)MsgWaitForMultipleObjectsEx((uint)handleArray.Length, (int*)MsgPtr, msgTimeout, 1535u, 5u);
                }                
			if (returnValue == 258)
			{
				// timeout expired
				signalledIndex = -1;
				return WaitExpired.TimeoutExpired;
			}
			else if (returnValue == handleArray.Length)
			{
				// msg
				signalledIndex = -1;
				return WaitExpired.MsgReceived;
			}
			else if (returnValue >= 0x80 && returnValue < 0x80 + handleArray.Length)
			{
				// abandoned mutex: ownership is still granted to this thread
				signalledIndex = returnValue - 0x80;
				return WaitExpired.HandleSignalled;
			}
			else if (returnValue < 0 || returnValue >= handleArray.Length)
			{
				throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
			}
			else
			{
				signalledIndex = returnValue;
				// dispatch thread function
				return WaitExpired.HandleSignalled;
			}
		}
	}

	/// <summary>
	/// Combination of ThreadCore and GUI
	///
	/// requirements: 
	///  - STAThread.Main()
	/// </summary>
	public abstract class ThreadGui : ThreadCore
	{
		protected ThreadGui(string name)
			: this(name, ThreadPriority.Normal)
		{
		}

		/// <summary>
		/// Always creates the thread in a single-threaded apartment.
		/// </summary>
		protected ThreadGui(string name, ThreadPriority priority)
			: base(name, ApartmentState.STA, priority)
		{
		}
	}


	/// <summary>
	/// Combination of ThreadCore and Work
	///
	/// requirements: 
	///  - MTAThread.Main()
	/// </summary>
	public abstract class ThreadWork : ThreadCore
	{		
		protected ThreadWork(string name)
			: this(name, ThreadPriority.Normal)
		{
		}


		/// <summary>
		/// Always creates the thread in a multithreaded apartment.
		/// </summary>
		protected ThreadWork(string name, ThreadPriority priority)
			: base(name, ApartmentState.MTA, priority)
		{
		}
	}
}
