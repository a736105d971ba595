using System;


namespace CyleNor.Core.AsyncSubsystem
{
    /// <summary>
    /// Object for synchronizing dispatching message with event args 
    /// </summary>
    /// <typeparam name="T">Data Type to pass to/from remote message</typeparam>
    public class SyncObjParameterized<T> : SyncObj
    {
        private T typedResult;

        /// <summary>
        /// Result as a typed object
        /// </summary>
        public new T Result
        {
            get
            {
                T tRet ;
                lock (this)
                {
                    tRet = this.typedResult;
                    resultObj = null;
                    this.typedResult = default(T);

                }
                return tRet;
            }
            set
            {
                lock (this)
                {
                    resultObj = value;
                    this.typedResult = value;
                } 
            }
        }
        #region Constructors


        /// <summary>
        /// Constructs a new Sync Object that is not signalled
        /// </summary>
        public SyncObjParameterized()
            : this (false)
        { }

        /// <summary>
        /// default constructor that allows for determine signalled state
        /// </summary>
        /// <param name="signalled">true if signalled else false</param>

        public SyncObjParameterized(bool signalled)
            : base (signalled)
        {
        }
        #endregion


        #region Doers
        /// <summary>
        /// Sets the Result- for virtual access
        /// </summary>
        /// <param name="result">The result</param>
        public override void SetResult(Object result)
        {
            this.Result = (T)result;
        }

        /// <summary>
        /// Gets the result - also resets the result
        /// </summary>
        public override Object GetResult()
        {
            return this.Result;
        }

      
        /// <summary>
        /// Signals the waiting thread that it can continue
        /// </summary>
        /// <param name="result">the result</param>
        public override void SignalCompletion(Object result)
        {
            lock (this)
            {
                resultObj = result;
                typedResult = (T)result;
            }
            SignalCompletion();
        }

        /// <summary>
        /// Signals the waiting thread that it can continue
        /// </summary>
        /// <param name="result">the result</param>
        public virtual void SignalCompletion(T result)
        {
            lock (this)
            {
                resultObj = result;
                typedResult = result;
            }
            SignalCompletion();
        }
        #endregion

    }
}
