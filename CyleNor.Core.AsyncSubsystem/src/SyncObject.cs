/*
 * Carries the outcome of an asynchronous job from a worker to a waiting thread: a ManualResetEvent
 * for completion, a result object and an optional exception. The worker calls
 * SignalCompletion(result), or AttachException on failure, and both of these set the event. The
 * waiter calls Synchronize, which blocks on the event, rethrows a posted exception once and
 * returns the result. Field access goes through lock(this), and the Signalled event lets code run
 * on the signalling thread right after the event is set. SyncObject<T> keeps a typed copy of the
 * result alongside the untyped one.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using CyleNor.Core.ExceptionManagement;


namespace CyleNor.Core.AsyncSubsystem
{
	/// <summary>
	/// Helper class for synchronisation
	/// </summary>
    public class SyncObject : MarshalByRefObject
	{
        /// <summary>
        /// delegate for event "Signalled"
        /// </summary>
        /// <param name="p_Sender">sender</param>
        /// <param name="p_Result">result</param>
        /// <param name="p_Exception">exception</param>
        public delegate void SignalledHandler(SyncObject p_Sender, object p_Result, Exception p_Exception);

		/// <summary>
		/// Reference to a possible exception that has occured in another thread
		/// </summary>
		protected Exception _Exception;

		/// <summary>
		/// Reference to a possible concrete result returned by some operation
		/// </summary>
		protected object _ResultObj;

		/// <summary>
		/// The event handle instance bound to this obj
		/// </summary>
		protected ManualResetEvent _Evt;

		/// <summary>
		/// Mirrors current status of the _Evt status
		/// </summary>
		protected bool signalled;

		/// <summary>
		/// Subscribers of the event "Signalled"
		/// </summary>
		protected SignalledHandler signalledEvent;

        /// event after _Evt is set
        /// can be used if you have some code that should be executed in the "worker" thread
        public event SignalledHandler Signalled
        {
            // Handlers are invoked by SignalCompletion on whatever thread signals completion.
            add
            {
                signalledEvent += value;
            }
            remove
            {
                signalledEvent -= value;
            }
        }

        /// <summary>
		/// Default constructor: initializes the Handle object in a non-signalled mode
		/// A handle object used to signal an external party about some action completion
		/// </summary>
		public SyncObject()
			: this(false)
		{}


		/// <summary>
		/// Constructor taking an extra boolean parameter to be signalled or not
		/// </summary>
		/// <param name="p_Signalled"></param>
		public SyncObject(bool p_Signalled)
		{
			// The flag and the event start out in agreement: the event is created unset and is set
			// only when p_Signalled is true.
			this.signalled = p_Signalled;
			_Evt = new ManualResetEvent(false);

			if (p_Signalled)
				_Evt.Set();
		}		


		/// <summary>
		/// Copy constructor
		/// Reference object is deduced by its mirroring status flag object "signalled" in order to 
		/// determine the wait handle status
		/// </summary>
		/// <param name="p_Right">Branch operand</param>
		public  SyncObject(SyncObject p_Right)
		{
			// The copy gets its own new event rather than sharing p_Right's, so a later
			// SignalCompletion or ResetCompletion on one object is not seen by waiters on the
			// other; result, exception and signalled state are taken as they are now.
			_Evt = new ManualResetEvent(false);

			// Once again copy all member variables
			_Exception = p_Right._Exception;
			_ResultObj = p_Right._ResultObj;

			// Deduce the WaitHandle status from the
			// object 'signalled' mirroring status flag
			signalled = p_Right.signalled;

			if (signalled)
			{
				_Evt.Set ();
			}
		}


		/// <summary>
		/// Accessor to the object status mirror flag
		/// </summary>
		public bool IsSignalled
		{
			get
			{
				bool b;
				// Reads under the same lock that SignalCompletion and ResetCompletion take, so a
				// change to the flag that is in progress completes before it is read.
				lock (this)
				{
					b = signalled;
				}
				return b;
            }
        }


        /// <summary>
        /// Signals sync object completion
        /// </summary>
        public virtual void SignalCompletion()
        {
            Exception e; 
            object o;

            // Result and exception are captured under the lock, so handlers get the values that
            // went with this signal even if another thread changes them afterwards.
            lock (this)
            {
                e = _Exception;
                o = _ResultObj;
                signalled = true;
                _Evt.Set();
            }

            // Handlers run on the signalling thread after the event is set, so a waiter may
            // already be running; when reached from AttachException, the lock on this is still
            // held while they run.
            SignalledHandler handler = signalledEvent;
            if (handler != null)
            {
                handler(this, o, e);
            }
        }


        /// <summary>
        /// Signals sync object completion 
        /// </summary>
        /// <param name="p_Result">Concrete result object</param>
        public virtual void SignalCompletion(object p_Result)
		{
            lock (this)
            {
                _ResultObj = p_Result;
            }
            SignalCompletion();
        }


		/// <summary>
		/// Reset sync object 
		/// </summary>
		public virtual void ResetCompletion()
		{
            lock (this)
            {
                // Clears both the flag and the event so the object can be waited on again; any
                // result or exception left from earlier stays in place.
                signalled = false;
                _Evt.Reset();
            }
        }


		/// <summary>
		/// This method is used to throw an Exception by the waiting thread.
		/// </summary>
		public virtual void HasException()
		{
			Exception e;

            lock (this)
            {
                // The exception is cleared before it is thrown, so only the first caller of
                // HasException sees it and later Synchronize calls return the result normally.
                if (_Exception != null)
                {
                    e = _Exception;
                    _Exception = null;
                    throw e;
                }
            }
        }


		/// <summary>
		/// Synchronization method
		/// </summary>
		public virtual object Synchronize()
		{
			// Blocks sync object here until the signalling occurs
			_Evt.WaitOne();

			// check if a Jobs has posted an exception
			HasException();
			
			// Return the internal result or null if the derived object did not
			// do it
			return _ResultObj;
		}


		/// <summary>
		/// Synchronization method with extended parameters
		/// </summary>
		/// <param name="p_TimeoutMs"></param>
		public virtual object Synchronize(int p_TimeoutMs)
		{
			// WaitOne returns false on timeout, which becomes ExceptionTimeout, while -1 waits
			// without limit.
			if (_Evt.WaitOne(p_TimeoutMs, false))
			{
				// No timeout, check if the synchronized routine has thrown an
				// exception during its execution
				HasException();				
			}
			else
			{
				throw new ExceptionTimeout("CyleNor.Core.ExceptionManagement", 10102u);
			}

			// Return the internal result or null if the derived object did not
			// do it
			return _ResultObj;
		}


		/// <summary>
		/// Attaches an Exception object
		/// </summary>
		/// <param name="p_Ex"></param>
		public virtual void AttachException(Exception p_Ex)
		{
            lock (this)
            {
                // Only the first exception is kept; a later AttachException neither replaces it
                // nor signals again.
                if (_Exception == null)
                {
                    _Exception = p_Ex;
                    // Attaching an exception also completes the object, so a waiter wakes and
                    // HasException rethrows it.
                    SignalCompletion();
                }
            }
        }


		#region Access Routines

		/// <summary>
		/// Result accessor object
		/// </summary>
		public object Result
		{
			get 
			{
				object temp;

                lock (this)
                {
                    temp = _ResultObj;
                }
                return temp;

			}
			// Setting the result does not signal completion, so waiters keep blocking until
			// SignalCompletion is called.
			set 
			{
				lock (this)
				{
					_ResultObj = value;
				}

			}
		}


		/// <summary>
		/// Method to set an user result object
		/// </summary>
		/// <param name="p_Result">Concrete result object</param>
		public virtual void SetResult(object p_Result)
		{
			Result = p_Result;
		}


		/// <summary>
		/// Method to get an user result object
		/// </summary>		
		public virtual object GetResult()
		{
			return Result;
		}

		/// <summary>
		/// Method to get an user result object without reset it
		/// </summary>		
		public virtual object GetResultNoReset()
        {
            object temp;

            lock (this)
            {
                temp = _ResultObj;
            }
            return temp;
        }


        /// <summary>
        /// Method to know if a user result object is present
        /// </summary>
        /// <returns>true if a result object is present</returns>
        public virtual bool HasResult()
		{
            bool temp;

            lock (this)
            {
                // A result that was set to null counts as absent.
                temp = _ResultObj != null;
            }
            return temp;
       }
		#endregion

		
		/// <summary>
		/// The implicit conversion operator returns the _Evt object mirroring the event_handle_type
		/// capable to being waited on
		/// </summary>
		/// <param name="p_Right"></param>
		/// <returns></returns>
		public static implicit operator WaitHandle(SyncObject p_Right)
		{
			// <Return _Evt handle on which the thread waits>
			return p_Right._Evt;
		}


		/// <summary>
		/// To string
		/// </summary>
		/// <returns></returns>
		public override string ToString() 
		{
			// Produces the default type name followed by signalled=True or signalled=False.
			System.Text.StringBuilder sb = new System.Text.StringBuilder (base.ToString());
			sb.Append( string.Format(" signalled={0}", signalled) );
			return sb.ToString();
		}
	}



	/// <summary>
	/// Helper class for synchronisation
	/// </summary>
	public class SyncObject<T> : SyncObject
	{
		/// <summary>
		/// Reference to the typed result object
		/// </summary>
		private T _TypedResult;

		/// <summary>
		/// Result accessor object on a strong type
		/// </summary>
		public T Result
		{
			// Hides the base object-typed Result, so through a SyncObject reference the untyped
			// property is used instead.
			get 
			{ 
				T temp;

                lock (this)
                {
                    temp = _TypedResult;
                }
                return temp;
			}
			set 
			{ 
				lock (this)
				{
					// Both fields are written together so that the base Result, HasResult and
					// GetResultNoReset stay in step with the typed value.
					_ResultObj = value;
					_TypedResult = value;
				}
			}
		}


		/// <summary>
		/// Default constructor: initializes the Handle object in a non-signalled mode
		/// A handle object used to signal an external party about some action completion
		/// </summary>
		public SyncObject()
			: this(false)
		{
		}


		/// <summary>
		/// Constructor taking an extra boolean parameter to be signalled or not
		/// </summary>
		/// <param name="p_Signalled"></param>
		public SyncObject(bool p_Signalled)
			: base(p_Signalled)
		{			
		}		


		/// <summary>
		/// Method to get an user result object
		/// </summary>		
		public override object GetResult()
		{
			// Returns the typed field boxed as object; it stays default(T) if only the base
			// Result setter was used, since that does not update it.
			return Result;
		}


		/// <summary>
		/// Method to set an user result object
		/// </summary>
		/// <param name="p_Result">Concrete result object</param>
		public override void SetResult(object p_Result)
		{
			lock (this)
			{
				_ResultObj = p_Result;
				_TypedResult = p_Result is T ? (T) p_Result : default(T);
			}
		}


		/// <summary>
		/// Method to set an user result object
		/// </summary>
		/// <param name="p_Result">Concrete result object</param>
		public override void SignalCompletion(object p_Result)
		{
			lock (this)
			{
				_ResultObj = p_Result;
				// A value that is not a T makes this cast throw after _ResultObj has been assigned
				// and before SignalCompletion runs; null passes only when T is a reference or
				// nullable type.
				_TypedResult = (T) p_Result;
			}
			SignalCompletion();
		}


		/// <summary>
		/// Method to set an user result object
		/// </summary>
		/// <param name="p_Result">Concrete result object</param>
		public virtual void SignalCompletion(T p_Result)
		{
			lock (this)
			{
				_ResultObj = p_Result;
				_TypedResult = (T) p_Result;
			}
			SignalCompletion();
		}
				

		#region Synchronization Routines

		/// <summary>
		/// Synchronization method
		/// </summary>
		public T Synchronize()
		{
			// Blocks sync object here until the signalling occurs			
			_Evt.WaitOne ();

			// check if a Jobs has posted an exception
			HasException ();			
			
			// Return the internal result or null if the derived object did not
			// do it
			return _TypedResult;
		}


		/// <summary>
		/// Synchronization method with extended parameters
		/// </summary>
		/// <param name="p_TimeoutMs"></param>
		public T Synchronize(int p_TimeoutMs)
		{		                        
			// These Synchronize methods hide the base overloads, so which one runs depends on the
			// static type of the reference; through a SyncObject reference the base version
			// returns _ResultObj instead of the typed field.
			if (_Evt.WaitOne (p_TimeoutMs, false))			
			{
				// No timeout, check if the synchronized routine has thrown an
				// exception during its execution
				HasException();				
			}				
			else
			{				
				throw new ExceptionTimeout("CyleNor.Core.ExceptionManagement", 10102u);
			}

			// Return the internal result or null if the derived object did not
			// do it
			return _TypedResult;
		}
		#endregion
	}
}
