using System;
using System.Threading;
using System.Text;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.AsyncSubsystem
{
    /// <summary>
    /// Object for synchronizing dispatching message  with no event args
    /// </summary>
    public class SyncObj : System.MarshalByRefObject
    {
        /// <summary>
        /// delegate that is called when signalled complete - used for fire and forget processing
        /// </summary>
        /// <param name="sender">Who sent it</param>
        /// <param name="result">The result</param>
        /// <param name="exception">The Exception</param>
        public delegate void SignalledHandler(SyncObj sender, Object result, Exception exception);

        /// <summary>
        /// event called when this object is signalled
        /// </summary>
        public event SignalledHandler Signalled
        {
              add
              { 
                this.signalledEvent += value; 
              }
              remove 
              { 
                this.signalledEvent -= value; 
              }
        }

        #region Constructors
        /// <summary>
        /// Constructs a new Sync Object that is not signalled
        /// </summary>
        public SyncObj()
            : this (false)
        {       }
        
        /// <summary>
        /// Constructs a new Sync Object
        /// </summary>
        /// <param name="signalled">initial signalled state</param>
        public SyncObj(bool signalled)
        {
            this.signalled = signalled;
            _Evt = new ManualResetEvent(false);
            if (signalled)
            {
                _Evt.Set();
            }
        }
        /// <summary>
        /// Constructs a copy of this object
        /// </summary>
        /// <param name="right">Object to base copy upon</param>
        public SyncObj(SyncObj right)
        {
            _Evt = new ManualResetEvent(false);
            _Exception = right._Exception;
            resultObj = right.resultObj;
            signalled = right.signalled;
            syncProxy = right.syncProxy;
            if (signalled)
            {
                _Evt.Set();
            }
        }
        /// <summary>
        /// Sync Object  with a reference to its Proxy and not signalled
        /// </summary>
        public SyncObj(ThreadWorkSyncProxy proxy)
            : this (false)
        {
             syncProxy = proxy;
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~SyncObj()
        {
          }
        #endregion


        #region Properties

        /// <summary>
        /// Determine from another thread if this object is signalled
        /// </summary>
        public bool IsSignalled
        {
            get
            {
                bool isSignalled;
                lock (this)
                {
                    isSignalled = signalled;
                }
                return isSignalled;
            }
        }

        /// <summary>
        /// Sync Object Proxy - is null if synchronous call to Server
        /// </summary>
        internal ThreadWorkSyncProxy Proxy
        {
            get
            {
                return syncProxy;
            }
        }
        #endregion

        #region Doers
        /// <summary>
        /// Signals the waiting thread that it can continue upon setting result object
        /// </summary>
        public virtual void SignalCompletion()
        {
            Exception ex = null;
            Object oResult = null;
            lock (this)
            {
                ex = _Exception;
                oResult = resultObj;
                signalled = true;
                _Evt.Set();
            }
            SignalledHandler handler = signalledEvent;
            if ( handler != null )
                handler (this,oResult,ex );
        }

        /// <summary>
        /// Signals the waiting thread that it can continue
        /// </summary>
        /// <param name="result">the result</param>
        public virtual void SignalCompletion(Object result)
        {
            lock (this)
            {
                resultObj = result;
            }
            SignalCompletion();
        }

        /// <summary>
        /// Resets the Event - doesn't allow waiting thread to continue - before the call is made
        /// </summary>
        public virtual void ResetCompletion()
        {
            lock (this)
            {
                signalled = false;
                _Evt.Reset();
            }
        }

        /// <summary>
        /// Determine if this object contains an Exception, if so - throws it, else nothing
        /// </summary>
        public virtual void HasException()
        {
            Exception exClone;
            lock (this)
            {
                if (_Exception != null)
                {
                    exClone = _Exception;
                    _Exception = null;
                    throw exClone;
                }
            }
        }

        /// <summary>
        /// Waits until the work is completed, then throws an attached exception if any
        /// </summary>
        public virtual void Synchronize()
        {
            _Evt.WaitOne();
            HasException();
        }

        public virtual void Synchronize(int p_TimeoutMs)
        {
            if (_Evt.WaitOne(p_TimeoutMs,false))
            {
                HasException();
            }
            else
            {
                throw new ExceptionTimeout("CyleNor.Core.ExceptionManagement", 10102u);
            }
        }
        /// <summary>
        /// Reset this object's pointer to a Sync Proxy
        /// </summary>
        public virtual void ResetProxy()
        {
            syncProxy = null;
        }

        /// <summary>
        /// Attaches the exception if none is attached yet and signals completion
        /// </summary>
        /// <param name="ex">exception to attach</param>
        public virtual void AttachException(Exception ex)
        {
            lock (this)
            {
                if ( _Exception == null )
                {
                    _Exception = ex;
                    SignalCompletion();
                }
            }
        }
        #endregion
        
        #region Property Doers
        /// <summary>
        /// Gets the result - also resets the result
        /// </summary>
        public Object Result
        {
            get
            {
                Object ret;
                lock (this)
                {
                    ret = resultObj;
                    resultObj = null;
                }
                return ret;
            }
            set
            {
                lock (this)
                {
                    resultObj = value;
                } 
            }
        }

        /// <summary>
        /// Sets the Result- for virtual access
        /// </summary>
        /// <param name="result">The result</param>
        public virtual void SetResult(Object result)
        {
            this.Result = result;
        }
        /// <summary>
        /// Gets the result - also resets the result
        /// </summary>
        public virtual Object GetResult()
        {
            return this.Result;
        }

        /// <summary>
        /// Gets the result - without reseting the result
        /// </summary>
        public virtual Object GetResultNoReset()
        {
            Object ret;
            lock (this)
            {
                ret = resultObj;
            }
            return ret;
        }
		
        /// <summary>
        /// Determine if there is a result
        /// </summary>
        /// <returns>true if a result is set</returns>
        public virtual bool HasResult()
        {
            bool gotResult;
            lock (this)
            {
                gotResult = (resultObj != null);
            }
            return gotResult;
        }
        #endregion
        
        #region Operators
        /// <summary>
        /// Converion from a SyncObj to a Wait Handle - for WaitOne and WaitAll
        /// </summary>
        /// <param name="right">The sync object to pass</param>
        /// <returns>The Wait Handle</returns>
        public static  implicit operator WaitHandle(SyncObj right)
        {
                return right._Evt ;
        }
        #endregion
        
        #region ToStringOverride
        /// <summary>
        /// Override of ToString
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(String.Format(" signalled={0}",signalled));
            return sb.ToString();
        }

        #endregion

        #region Data

        /// <summary>
        /// Exception to transmit to client if any
        /// </summary>
        protected Exception _Exception;

        /// <summary>
        /// Object that derived model work thread waits on
        /// </summary>
        protected ManualResetEvent _Evt;

        /// <summary>
        /// Whether the event object is signalled or not
        /// </summary>
        protected bool signalled;

        /// <summary>
        /// Object to be processed after waiting completes
        /// </summary>
        protected Object resultObj;

        /// <summary>
        /// Sync Proxy that owns this Sync Object - null if not needed, (synchronous call is made)
        /// </summary>
        protected ThreadWorkSyncProxy syncProxy;

        /// <summary>
        /// event that is signaled when this object is complete
        /// </summary>
        protected SignalledHandler signalledEvent;

        #endregion

    }
}
