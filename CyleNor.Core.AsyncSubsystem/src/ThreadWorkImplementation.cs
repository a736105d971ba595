/*
 * Runs the worker thread that executes commands for a SubsystemImplementation context. Other
 * threads add commands to one of several priority queues. ThreadMain waits on the termination
 * event and the queue events, and WaitForEvent takes one command from whichever queue fired and
 * hands it to the context. A System.Timers.Timer posts a CommandTimer to the above-normal queue on
 * each tick until stopped. WaitOnActionDone lets code on the worker wait for sync objects while
 * still serving high and above-normal commands, returning early according to a wake-up mask.
 */
using System;
using System.Collections;
using System.Threading;
using System.Timers;
using log4net;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.AsyncSubsystem
{
	internal class ThreadWorkImplementation : ThreadWork
	{
		#region definitions

		private static readonly ILog _Logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.AsyncSubsystem));

		private bool _TimerStopped = false;
		private System.Timers.Timer _Timer;

		private SubsystemImplementation _Context;

		private CommandQueue[] _CommandQueues;
		

		/// <summary>
		/// Occupies the fourth slot in WaitOnActionDone so that sync objects start at index 4,
		/// matching the offset WaitForEvent subtracts; nothing in this class ever sets it.
		/// </summary>
		private ManualResetEvent _DummyEvent; // used to wait for nothing

		#endregion
		

		public int TimerInterval
		{
			get
			{
				int temp; 
				lock (this)
				{
					temp = (int)_Timer.Interval;
				}
				return temp;
			}
		}


		public ThreadWorkImplementation(SubsystemImplementation context, string name)
			: base(name)
		{
			_Context = context;
			_DummyEvent = new ManualResetEvent(false);

			// Creates one queue per EAsyncCallQueue value, stored at the index equal to that
			// value, so casting a queue enum to int selects its queue.
			_CommandQueues = new CommandQueue[(int)EAsyncCallQueue.QueueLastItem];
			for(int i = 0; i < (int)EAsyncCallQueue.QueueLastItem; i++)
			{
				_CommandQueues[i] = new CommandQueue((EAsyncCallQueue)i);
			}

			_Timer = new System.Timers.Timer();
			// Elapsed fires on a thread-pool thread, not on the worker, so OnTimedEvent only
			// enqueues work.
			_Timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);						
		}


		public void AddCommand(Command command, EAsyncCallQueue priority, bool uniqCommand)
		{
			// Queue the command	
			if (this._Thread.Equals(Thread.CurrentThread))
			{
				// On the worker itself the command runs at once, skipping the queue, its priority
				// and the uniqCommand flag, and any ExceptionCore is attached to it before
				// AddCommand returns.
				DispatchCommand(command);
			}
			else
			{
				// Queued for the worker, with uniqCommand passed on to AddTail.
				_CommandQueues[(int)priority].AddTail(command, uniqCommand);
			}
		}


		public void SuspendCommandQueue(EAsyncCallQueue queue)
		{
			_CommandQueues[(int)queue].Suspend();
		}
		public void ResumeCommandQueue(EAsyncCallQueue queue)
		{
			_CommandQueues[(int)queue].Resume();
		}
		public void FlushCommandQueue(EAsyncCallQueue queue)
		{
			_CommandQueues[(int)queue].Flush();
		}

		// returns EInterruptReason
		// wakeUpMask = combination of EAsyncThreadWakeUpReason
		// signalledIndex is set to number of wait handle signalled (index in syncArray)
        public EInterruptReason WaitOnActionDone(SyncObjArray syncArray, uint wakeUpMask, int timeout, out int signalledIndex)
		{
			int waitIndex;
			int internalNumberOfHandles;
			EInterruptReason returnValue = EInterruptReason.ActionsDone;
			ArrayList localSyncArray = new ArrayList();

			// With nothing to wait on, the call returns ActionsDone immediately with
			// signalledIndex set to -1.
			if (syncArray.Count == 0)
			{
				signalledIndex = -1;
				return EInterruptReason.ActionsDone;
			}
			signalledIndex = 0;

			// wait for termination event
			localSyncArray.Add(this._TerminationEvent);
			// wait for high priority queue
			localSyncArray.Add(_CommandQueues[(int)EAsyncCallQueue.QueueHigh].GetEvent());
			// wait for above normal priority queue
			localSyncArray.Add(_CommandQueues[(int)EAsyncCallQueue.QueueAboveNormal].GetEvent());
			// add dummy event
            localSyncArray.Add(_DummyEvent);

			// Four internal handles come before the sync objects, so the sync object at syncArray
			// index i sits at i + 4 here.
			internalNumberOfHandles = localSyncArray.Count;
			// add sync objects
			for (int i=0; i<syncArray.Count; i++)
			{
				localSyncArray.Add((WaitHandle)syncArray[i]);
			}			

			bool cont = true;
			while (cont)
			{
				// The handle array is rebuilt on each pass because signalled sync objects are
				// removed from localSyncArray below.
				WaitHandle[] newHandles = new WaitHandle[localSyncArray.Count];
				localSyncArray.CopyTo(newHandles);
				// WaitForEvent already dispatches one command when a queue event fires, so the
				// cases below only decide whether to keep waiting.
				EAsyncThreadWakeUpReason wakeupReason = WaitForEvent(newHandles, timeout, out waitIndex);
				
				switch(wakeupReason)
				{
				case EAsyncThreadWakeUpReason.WakeUpCommandHigh:
					returnValue = EInterruptReason.CommandHigh;
					// A set bit in wakeUpMask means keep waiting after serving the command, while
					// a clear bit returns CommandHigh to the caller.
					cont = ((wakeUpMask & (uint)EAsyncThreadWakeUpReason.WakeUpCommandHigh) == 0);
					break;
				case EAsyncThreadWakeUpReason.WakeUpTerminateThread:
					// Termination is reported as CommandHigh and always ends the wait.
					returnValue = EInterruptReason.CommandHigh;
					cont = false;
					break;

				case EAsyncThreadWakeUpReason.WakeUpCommandAboveNormal:
					returnValue = EInterruptReason.CommandAboveNormal;
					cont = ((wakeUpMask & (uint)EAsyncThreadWakeUpReason.WakeUpCommandAboveNormal) == 0);
					break;

				case EAsyncThreadWakeUpReason.WakeUpImplEvent:
					returnValue = EInterruptReason.ActionsDone;
					// For sync objects the mask works the other way: a clear bit returns on the
					// first one with its index, and a set bit keeps waiting until all are
					// signalled.
					if ((wakeUpMask & (uint)EAsyncThreadWakeUpReason.WakeUpImplEvent) == 0)
					{
						// exit loop
						cont = false;
						signalledIndex = waitIndex;
					}
					break;

				case EAsyncThreadWakeUpReason.WakeUpTimeout:
					returnValue = EInterruptReason.Timeout;
					cont = false;
					break;

				case EAsyncThreadWakeUpReason.WakeUpCommandNormal:
					// if these occurs, it is impossible to the user of WaitOnActionDone to know that he has
					// to act somehow
					_Logger.Warn(String.Format("unhandeled WakeUp event: reason={0}", wakeupReason.ToString()));
					break;

				default:
					_Logger.Warn(String.Format("unknown WakeUp event: reason={0}", wakeupReason.ToString()));
					break;
				}
				
				// rethrow exceptions posted to the synchronization objects
				syncArray.HasException();

				// remove synchronization objects
				if (cont && (returnValue == EInterruptReason.ActionsDone))
				{
					// Example with two sync objects: the list holds six handles; if the second
					// fires, WaitForEvent gives waitIndex 1 and RemoveAt(5) leaves five, and when
					// the first fires too only the four internal handles remain and the loop ends.
					localSyncArray.RemoveAt(waitIndex + internalNumberOfHandles);
					if (localSyncArray.Count == internalNumberOfHandles)
					{
						cont = false;
					}
				}
				newHandles = null;
			}
			return returnValue;
		}


		public void StartTimer(double period)
		{
			lock (this)
			{
				// A timer that is already running keeps its period, so StopTimer must be called
				// first to change it.
				if (!_Timer.Enabled)
				{
					_Timer.Interval = period;
					_Timer.Start();
					_TimerStopped = false;
				}				
			}
		}


		public void StopTimer()
		{
			lock (this)
			{
				// The flag is set under the same lock that OnTimedEvent takes, so a tick already
				// in progress either finishes enqueuing before this point or sees the flag and
				// does nothing.
				_Timer.Stop();
				_TimerStopped = true;
				// A CommandTimer that is already queued but has not yet run is passed to
				// SkipCommand on the above-normal queue.
				_CommandQueues[(int)EAsyncCallQueue.QueueAboveNormal].SkipCommand(typeof(CommandTimer));
			}
		}

		#region protected

		// returns the termination event followed by the command queue events
		protected WaitHandle[] BuildStandardSyncArray()
		{
			WaitHandle[] handles = new WaitHandle[4];

			// terminate event
			handles[0] = this._TerminationEvent;

			// command event
			for(int i = 0; i < (int)EAsyncCallQueue.QueueLastItem; i++)
			{
				// Queue i's event sits at index i + 1, which WaitForEvent relies on when it maps
				// an index back to a queue.
				handles[i + 1] = this._CommandQueues[i].GetEvent();
			}
			return handles;
		}


		protected EAsyncThreadWakeUpReason WaitForEvent(WaitHandle[] syncArray)
		{
			int waitIndex;
			return WaitForEvent(syncArray, 0, out waitIndex);
		}


		protected EAsyncThreadWakeUpReason WaitForEvent(WaitHandle[] syncArray, int timeout, out int signalledIndex)
		{
			EAsyncThreadWakeUpReason returnValue = EAsyncThreadWakeUpReason.WakeUpTerminateThread;
			signalledIndex = 0;

			// wait on the arbitrary number of wait-handles 
			int index;
			// A timeout of 0 or less waits without limit.
			if (timeout > 0)
			{
				// wait with timeout
				index = WaitHandle.WaitAny(syncArray, timeout, false);
			}
			else
			{
				// wait without timeout
				index = WaitHandle.WaitAny(syncArray);
			}

			switch(index)
			{
				case 0:// Object signaled index for terminate event
					returnValue = EAsyncThreadWakeUpReason.WakeUpTerminateThread;
					break;

				case 1 + (int)EAsyncCallQueue.QueueNormal:
					returnValue = EAsyncThreadWakeUpReason.WakeUpCommandNormal;
					DispatchCommand(EAsyncCallQueue.QueueNormal);
					break;
									
				case 1 + (int)EAsyncCallQueue.QueueAboveNormal:
					returnValue = EAsyncThreadWakeUpReason.WakeUpCommandAboveNormal;
					DispatchCommand(EAsyncCallQueue.QueueAboveNormal);
					break;

				case 1 + (int)EAsyncCallQueue.QueueHigh:
					returnValue = EAsyncThreadWakeUpReason.WakeUpCommandHigh;
					DispatchCommand(EAsyncCallQueue.QueueHigh);
					break;

				case WaitHandle.WaitTimeout:
					returnValue = EAsyncThreadWakeUpReason.WakeUpTimeout;
					break;

				default:
					returnValue = EAsyncThreadWakeUpReason.WakeUpImplEvent;
					// Turns the position in the wait array into an index in the caller's sync
					// object list; for example, 6 becomes 2.
					index -= 4; // 4 internal events, see BuildStandardSyncArray
					// An index past the end is logged, and signalledIndex is left at 0.
					if ((index > syncArray.GetLength(0) - 1))
					{			
						// log every time this occurs
						_Logger.Warn(String.Format("unknown synchronization object index signalled: index={0}", index));
					}
					else
						signalledIndex = index;
					break;
			}

			return returnValue;
		}


		protected override void ThreadMain()
		{
			bool ShouldContinue = true;

			while(ShouldContinue)
			{
				WaitHandle [] tempArray = this.BuildStandardSyncArray();
				// WaitForEvent dispatches the command itself, so only termination needs handling
				// here; the handle array is rebuilt on every pass.
				EAsyncThreadWakeUpReason wakeUpReason = this.WaitForEvent(tempArray); // register termination event, command queues
				switch(wakeUpReason)
				{
				case EAsyncThreadWakeUpReason.WakeUpTerminateThread:
					ShouldContinue = false;
					break;
				}
			}
		}


		protected void DispatchCommand(EAsyncCallQueue commandQueue)
		{
			// dequeue async call
			Command cmd = null;
			// RemoveHead can return null, in which case nothing is dispatched.
			cmd = _CommandQueues[(int)commandQueue].RemoveHead();

			// dispatch the call
			if (cmd != null)
				DispatchCommand(cmd);
		}		

		protected void DispatchCommand(Command command)
		{
			try
			{
				_Context.DispatchCommand(command);
			}
			catch (ExceptionCore e)
			{
				// An ExceptionCore is handed to the command through AttachException instead of
				// escaping, so the worker loop keeps running.
				command.AttachException(e);
			}
			catch (Exception e)
			{
				// Any other exception is only logged and then dropped.
				_Logger.Warn("unhandled exception!", e);
			}
		}
		#endregion


		#region private
				
		/// <summary>
		/// Called if timer expires!
		/// </summary>
		private void OnTimedEvent(Object source, ElapsedEventArgs e)
		{
			// check, if stop was called inbetween		
			lock (this)
			{
				if (!_TimerStopped)
				{
					// Enqueued above normal with uniqCommand set; because this runs on a
					// thread-pool thread, AddCommand always takes the queue path.
					AddCommand(new CommandTimer(_Context), EAsyncCallQueue.QueueAboveNormal, true);
				}
			}
		}
		#endregion
	}
}
