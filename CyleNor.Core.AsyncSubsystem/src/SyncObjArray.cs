/*
 * Holds a list of SyncObject items and acts on them as a group. It can signal them all, attach one
 * exception to all, rethrow any posted exception, and block until every item is signalled. The
 * implicit conversion to WaitHandle[] yields each item's event in list order. Every Synchronize
 * overload waits on that snapshot and then calls HasException, so an exception from a worker
 * surfaces in the waiting thread. The overload that takes a termination event drops each handle
 * once it fires, because the events are manual-reset and would otherwise wake WaitAny again at
 * once.
 */
using System;
using System.Threading;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.AsyncSubsystem
{
	/// <summary>
	/// Implements an array of SyncObject, containing methods to set several SyncObject to a complete status
	/// </summary>
	[Serializable]
	public class SyncObjArray : System.Collections.ArrayList
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public SyncObjArray()
			: base()
		{
		}

		/// <summary>
		/// Constructor shallow-copying another SyncObjArray object
		/// </summary>
		/// <param name="p_Right">the right operand</param>
		public SyncObjArray(SyncObjArray p_Right)
			: base()
		{
			// Only the references are copied, so both arrays share the same SyncObject instances
			// and a signal on one is seen through the other.
			for (int i=0; i<p_Right.Count; i++)
			{
				Add(p_Right[i]);
			}
		}	


		/// <summary>
		/// Immediate call on an array of sync objects to set it complete/signalled
		/// </summary>
		public virtual void SignalCompletion()
		{
			for (int i=0; i<this.Count; i++)
			{
				// Every element must be a SyncObject; anything else stored through Add makes this
				// cast throw InvalidCastException.
				SyncObject obj = this[i];
				obj.SignalCompletion();
			}
		}


		/// <summary>
		/// Throws the exception attached to one of the sync objects
		/// </summary>
		public virtual void HasException()
		{
			// Each item's HasException throws and clears its own exception, so the first item
			// holding one ends the loop and later items keep theirs for a later call.
			for (int i=0; i<this.Count; i++)
			{
				SyncObject obj = this[i];
				obj.HasException();
			}
		}


		/// <summary>
		/// Attaches an Exception to each of the SyncObject contained into the array
		/// </summary>
		/// <param name="p_Ex">the exception object</param>
		public virtual void AttachException(ExceptionCore p_Ex)
		{
			for (int i=0; i<this.Count; i++)
			{
				SyncObject obj = this[i];
				obj.AttachException(p_Ex);
			}
		}


		/// <summary>
		/// Adds a SyncObject in the array
		/// </summary>
		/// <param name="p_ArrayElement">SyncObject to append in the array</param>
		/// <returns>The array index</returns>
		public override int Add(object p_ArrayElement)
		{
			// Accepts any object, although the casts elsewhere in this class assume a SyncObject.
			return base.Add (p_ArrayElement);
		}


		/// <summary>
		/// Synchronization method waiting without timeout for the completion of 
		/// all the sync objects contained into the array
		/// </summary>
		public virtual void Synchronize()
		{
			// Arrange wait handles to wait on
			WaitHandle[] waitHandles = this;
			// WaitAll blocks until every event is set; since they are manual-reset, items
			// signalled earlier still count.
			WaitHandle.WaitAll(waitHandles);
			this.HasException();
		}


		/// <summary>
		/// Synchronization method bound to an asynchronous process with a limit timeout to get the
		/// completion of all the sync objects contained into the array
		/// </summary>
		/// <param name="p_Timeout">the max. expiration time to wait on</param>
		public virtual void Synchronize(uint p_Timeout)
		{
			WaitHandle[] waitHandles = this;

			// The uint timeout is cast to int, so uint.MaxValue becomes -1, which WaitAll treats
			// as an infinite wait.
			if (WaitHandle.WaitAll(waitHandles, (int)p_Timeout, false))
			{
				this.HasException();
			}				
			else
			{
				throw new ExceptionTimeout("CyleNor.Core.ExceptionManagement", 10102u);
			}
		}


		/// <summary>
		/// Synchronize without timeout
		/// </summary>
		/// <param name="p_TerminateEvent">Terminate event to stop synchronization</param>
		public virtual void Synchronize(ManualResetEvent p_TerminateEvent)
		{
			// Passing -1 makes every WaitAny in the overload below wait without limit.
			Synchronize(p_TerminateEvent, -1);
		}

        /// <summary>
        /// Wait for all events to be signaled.
        /// Stop if termination event is signaled.
        /// Stop if timeout.
        /// </summary>
        /// <param name="p_TerminateEvent">terminate event</param>
        /// <param name="p_TimeoutMs">timeout in ms, not used if &lt; 0</param>
        public virtual void Synchronize(ManualResetEvent p_TerminateEvent, int p_TimeoutMs)
        {
            // wait handles to wait on
            WaitHandle[] waitHandles = this;

            // extend with termination event
            WaitHandle[] extendedWaitHandles = new WaitHandle[Count + 1];
            // The termination event goes last, after the N sync handles; for example, it sits at
            // index 3 when there are three items.
            int index = waitHandles.Length;
            Array.Copy(waitHandles, extendedWaitHandles, waitHandles.Length);
            extendedWaitHandles[index] = p_TerminateEvent;

            // wait until termination event or complete waithandles
            do
            {
                // The timeout applies to each wait separately, not to the whole loop, and -1 waits
                // forever.
                int waitIndex = WaitHandle.WaitAny(extendedWaitHandles, p_TimeoutMs, false);

                // check for timeout
                if (waitIndex == WaitHandle.WaitTimeout)
                {
                    throw new ExceptionTimeout("CyleNor.Core.ExceptionManagement", 10102u);
                }

                // check for exception
                HasException();

                // The handle that fired is removed so the next WaitAny waits on the rest instead
                // of returning the same set event again.
                extendedWaitHandles = RemoveOne(extendedWaitHandles, waitIndex);
            }
            // The loop stops once termination is signalled or once a zero-timeout poll of the
            // original full array finds every item signalled.
            while (!p_TerminateEvent.WaitOne(0, false)
                   && !WaitHandle.WaitAll(waitHandles, 0, false));
        }


        /// <summary>
        /// Returns a copy one element shorter, without the element at p_Index; for example,
        /// removing index 1 from [a,b,c,d] copies a, then shifts c and d down to give [a,c,d].
        /// </summary>
        private WaitHandle[] RemoveOne(WaitHandle[] p_WaitHandles, int p_Index)
        {
            WaitHandle[] newWh = new WaitHandle[p_WaitHandles.Length - 1];
            Array.Copy(p_WaitHandles, newWh, p_Index);
            // When p_Index is the last slot, the prefix copy has already filled the new array.
            if (p_Index < newWh.Length)
            {
                Array.Copy(p_WaitHandles, p_Index + 1, newWh, p_Index, newWh.Length - p_Index);
            }
            return newWh;
        }	


		#region Properties

		/// <summary>
		/// Provides a shortcut oeprator to access SyncObject contained in the array 
		/// </summary>
		public SyncObject this[int p_Index]
		{
			get 
			{
				return (SyncObject)base[p_Index];
			}
			
			set
			{
				base[p_Index] = value;
			}
		}
		#endregion

		#region Operators
		/// <summary>
		/// Provides methods to implicitly cast the SyncObjArray object to an WaitHandle array
		/// </summary>
		public static implicit operator WaitHandle [](SyncObjArray p_Array)
		{
			// The array is a snapshot, so items added later are not in it.
			WaitHandle [] wh = new WaitHandle[p_Array.Count];
			for (int i=0; i<p_Array.Count; i++)
			{
				SyncObject o = p_Array[i];
				// SyncObject's own implicit conversion yields its internal ManualResetEvent.
				wh[i] = o;
			}
			return wh;
		}

		#endregion
	}
}
