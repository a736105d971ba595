using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace CyleNor.Core.AsyncSubsystem
{
    /// <summary>
    /// Legacy/Deprecated Implementation of an IWorkItemQueue service.
    /// An IWorkItemQueue service has been introduced to replace .NET's QueueUserWorkItem calls.
    /// The problem with .NET's thread pool is that its threads can stall for arbitrary reasons. For example,
    /// if a .NET remoting calls, which has a TCP connect timeout of 21 (!) seconds when the
    /// connect attempt cannot be satisfied, the whole thread pool can effectively stall.
    /// By using a IWorkItemQueue service, the above problem cannot occur anymore.
    /// In addition a work item timeout can be specified. As a fall back, the user supplied callback function is running
    /// itself in .NET's thread pool. In case the worker thread gets lost, the termination callback can
    /// be invoked. However, since SILVERNET does not support thread termination, the calling
    /// thread will signal a time out whereas the lost thread will be left running.
    /// </summary>
    public class CWorkItemQueueThredPoolImpl : IWorkItemQueue
    {
        private delegate void TerminateCallbackDelegate(string p_Name, Exception p_Exception);
        
        private const int _MaxQueueSize = 64;

        private readonly Queue<CWorkItem> _WorkItems = new Queue<CWorkItem>(_MaxQueueSize);

        private CWorkItem _WorkItemRunning;
        private ErrorCallbackDelegate _ErrorCallback;
        private SyncObject _ShutdownSyncObj;
        private int _DefaultTimeout;
        private int _ItemCounter;
        private readonly ILog _Logger;

        public bool IsWorkItemRunning
        {
            get
            {
                lock (this)
                {
                    return (_WorkItemRunning != null);
                }
            }
        }

        public string RunningItemName
        {
            get
            {
                lock (this)
                {
                    if (_WorkItemRunning != null)
                    {
                        return _WorkItemRunning.ToString();
                    }
                    else
                    {
                        return String.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Create a new WorkItemQueue
        /// </summary>
        /// <param name="p_ErrorCallback">Callback function for signalling errors rised by queued worker items</param>
        /// <param name="p_DefaultTimeOut">The maximum time out for the execution of a worker item</param>
        /// <param name="p_Logger"></param>
        public CWorkItemQueueThredPoolImpl(ErrorCallbackDelegate p_ErrorCallback, int p_DefaultTimeOut, ILog p_Logger)
        {
            _ErrorCallback = p_ErrorCallback;
            _DefaultTimeout = p_DefaultTimeOut;
            _WorkItemRunning = null;
            _ShutdownSyncObj = null;
            _ItemCounter = 0;
            _Logger = p_Logger;
        }

        /// <summary>
        /// Queue a work item to be processed using the default time out
        /// </summary>
        /// <param name="p_Name">Work item name</param>
        /// <param name="p_Callback">Callback to use</param>
        /// <param name="p_Parameter">Parameter for the callback</param>
        public void QueueWorkItem(string p_Name, WaitCallback p_Callback, object p_Parameter)
        {
            QueueWorkItem(p_Name, p_Callback, p_Parameter, _DefaultTimeout);
        }

        /// <summary>
        /// Queue a work item to be processed using a special time out value
        /// </summary>
        /// <param name="p_Name">Work item name</param>
        /// <param name="p_Callback">Callback to use</param>
        /// <param name="p_Parameter">Parameter for the callback</param>
        /// <param name="p_Timeout">Time ot to use</param>
        private void QueueWorkItem(string p_Name, WaitCallback p_Callback, object p_Parameter, int p_Timeout)
        {
            lock (this)
            {
                _ItemCounter++;
                LogDebug(String.Format("WorkItemQueue Queue: ({0}) {1}", _ItemCounter, p_Name));

                CWorkItem item = new CWorkItem(p_Name, 
                                               p_Callback,
                                               p_Parameter,
                                               p_Timeout,
                                               new TerminateCallbackDelegate(TerminateCallback),
                                               _ItemCounter,
                                               _Logger);

                if (_WorkItemRunning != null)
                {
                    LogPendingItems();
                    if (_WorkItems.Count >= _MaxQueueSize)
                    {
                        throw new ArgumentException("Too many waiting items");
                    }

                    _WorkItems.Enqueue(item);
                }
                else
                {
                    _WorkItemRunning = item;
                    _WorkItemRunning.Execute();
                }
            }
        }

        /// <summary>
        /// Log all pending work items as warnings (in case the queue cannot
        /// proceed because a work item stalls)
        /// </summary>
        private void LogPendingItems()
        {
            LogWarn(String.Format("Work item {0} still running! {1} items pending", _WorkItemRunning.ToString(), _WorkItems.Count));
            foreach (CWorkItem item in _WorkItems)
            {
                LogDebug("..." + item.ToString());
            }
        }

        /// <summary>
        /// Flush all queued up work items
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                // Not implemented because we must not remove items from the queue during Shutdown so
                // the queue thread can go on and process all remaining items, otherwise
                // the termination callback invocation would fail (and the calling thread is deadlocked).
            }
        }

        /// <summary>
        /// Shutdown the queue processing and wait until the running item
        /// and all queued up items have been executed.
        /// </summary>
        public void Shutdown()
        {
            lock (this)
            {
                _ShutdownSyncObj = new SyncObject(false);
                if (_WorkItemRunning == null)
                {
                    _ShutdownSyncObj.SignalCompletion();
                }
            }
            _ShutdownSyncObj.Synchronize();
        }

        /// <summary>
        /// This callback is called by a work item when the work item has been finished or the
        /// termination time has elapsed. 
        /// </summary>
        /// <param name="p_Name">Name of the terminated work item</param>
        /// <param name="p_Exception">In case the wait callback function has been terminated because of an exception being thrown,
        /// the exception is passed here</param>
        private void TerminateCallback(string p_Name, Exception p_Exception)
        {
            lock (this)
            {
                if (p_Exception != null)
                {
                    // Handle exceptions thrown during work item processing
                    if (_ErrorCallback != null)
                    {
                        _ErrorCallback(p_Name, p_Exception);
                    }
                }

                if (_ShutdownSyncObj != null)
                {
                    if (_WorkItems.Count > 0)
                    {
                        LogWarn("executing queued work item while shutdown of queue is pending!");
                        _WorkItemRunning = _WorkItems.Dequeue();
                        _WorkItemRunning.Execute();
                    }
                    else
                    {
                        _WorkItemRunning = null;
                        _ShutdownSyncObj.SignalCompletion();
                    }
                }
                else
                {
                    //Execute any pending items
                    if (_WorkItems.Count > 0)
                    {
                        _WorkItemRunning = _WorkItems.Dequeue();
                        _WorkItemRunning.Execute();
                    }
                    else
                    {
                        _WorkItemRunning = null;
                    }
                }
            }
        }

        /// <summary>
        /// Log a debug message
        /// </summary>
        /// <param name="message"></param>
        private void LogDebug(string message)
        {
            if (_Logger != null)
            {
                _Logger.Debug(message);
            }
        }

        /// <summary>
        /// Log a warning message
        /// </summary>
        /// <param name="message"></param>
        private void LogWarn(string message)
        {
            if (_Logger != null)
            {
                _Logger.Warn(message);
            }
        }

        /// <summary>
        /// A single work item of the queue
        /// </summary>
        private class CWorkItem
        {
            private string _Name;
            private WaitCallback _Callback;
            private Object _Parameter;
            private int _Timeout;
            private TerminateCallbackDelegate _TerminateCallback;
            private SyncObject _TerminationSyncObj;
            /// This event is signaled as soon as the thread started running Wait.
            /// The ThreadPool thread started running Wait and the work item wait call completed,
            /// thus, we do not synchronize with the ThreadPool thread execution of Work,
            /// because Wait is already finished and we cannot supervise that it has started
            /// and finished normally.
            private ManualResetEvent _WaitStarted;
            private int _ItemNumber;
            private readonly ILog _Logger;

            /// <summary>
            /// Create a new work item
            /// </summary>
            /// <param name="p_Name">Name of the work item</param>
            /// <param name="p_Callback">Callback function of the work item</param>
            /// <param name="p_Parameter">A parameter send to the callback function</param>
            /// <param name="p_Timeout">The maximum time out for the execution of the work item</param>
            /// <param name="p_TerminateCallback">A callback which is invoked in case the work item is finished or the time out elapsed</param>
            /// <param name="p_ItemNumber">The internal number of the work item</param>
            /// <param name="p_Logger"></param>
            public CWorkItem(string p_Name, WaitCallback p_Callback, object p_Parameter, int p_Timeout,
                             TerminateCallbackDelegate p_TerminateCallback, int p_ItemNumber, ILog p_Logger)
            {
                _Name = p_Name;
                _Callback = p_Callback;
                _Parameter = p_Parameter;
                _Timeout = p_Timeout;
                _TerminateCallback = p_TerminateCallback;
                _ItemNumber = p_ItemNumber;
                _Logger = p_Logger;
            }

            /// <summary>
            /// Execute the work item's callback function as a ThreadPool callback function
            /// </summary>
            public void Execute()
            {
                LogInfo(String.Format("WorkItem ({0}) {1} - Execute started", _ItemNumber, _Name));
                //Wait callback needs this signal to do its starting, it cannot do the signaling by itself
                _WaitStarted = new ManualResetEvent(false);
                int availWorkerThreads, completionPortThreads;
                ThreadPool.GetAvailableThreads(out availWorkerThreads, out completionPortThreads);
                LogInfo("Available threads before queuing = " + availWorkerThreads);
                ThreadPool.QueueUserWorkItem(Wait, _Parameter);
                if (!_WaitStarted.WaitOne(2000))
                {
                    string msg = String.Format("WorkItem ({0}) {1} - Execute: failed to start Wait", _ItemNumber, _Name);
                    if (_Logger != null)
                    {
                        LogError(msg);
                        LogError("Available threads before queuing = " + availWorkerThreads);
                        ThreadPool.GetAvailableThreads(out availWorkerThreads, out completionPortThreads);
                        LogError("Available threads now            = " + availWorkerThreads);
                    }
                    throw new SystemException(msg);
                }
                _WaitStarted.Close();
            }

            /// <summary>
            /// This method is passed to the ThreadPool class as wait callback (ie. it is invoked
            /// as a thread pool thread)
            /// </summary>
            /// <param name="p_State">Opaque user state object (not used by this module)</param>
            public void Wait(object p_State)
            {
                //Signal, so the ThreadPool item continues working (so the pool does not get depleted)
                _WaitStarted.Set();
                _TerminationSyncObj = new SyncObject(false);
                Exception exception = null;
                try
                {
                    try
                    {
                        ThreadPool.QueueUserWorkItem(Work, _Parameter);
                        if (_Timeout > 0)
                        {
                            _TerminationSyncObj.Synchronize(_Timeout);
                        }
                        else
                        {
                            _TerminationSyncObj.Synchronize();
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                        LogError(String.Format("WorkItem ({0}) {1} - Wait: unhandled exception caught", _ItemNumber, _Name), e);
                    }
                }
                finally
                {
                    try
                    {
                        _TerminateCallback(_Name, exception);
                    }
                    catch (Exception e)
                    {
                        LogError(String.Format("WorkItem ({0}) {1} - Wait: terminate callback failed", _ItemNumber, _Name), e);
                    }
                }
            }

            /// <summary>
            /// This method is passed to the ThreadPool class as wait callback (ie. it is invoked
            /// as a thread pool thread)
            /// </summary>
            /// <param name="p_State">Opaque user state object (not used by this module)</param>
            public void Work(object p_State)
            {
                try
                {
                    _Callback(p_State);
                    _TerminationSyncObj.SignalCompletion();
                }
                catch (Exception e)
                {
                    LogError(String.Format("WorkItem ({0}) {1} - Work: unhandled exception caught", _ItemNumber, _Name), e);
                    _TerminationSyncObj.AttachException(e);
                }
            }
            public override string ToString()
            {
                return _Name;
            }

            /// <summary>
            /// Log an info message
            /// </summary>
            /// <param name="message"></param>
            private void LogInfo(string message)
            {
                if (_Logger != null)
                {
                    _Logger.Info(message);
                }
            }

            /// <summary>
            /// Log an error message
            /// </summary>
            /// <param name="message"></param>
            private void LogError(string message)
            {
                LogError(message, null);
            }

            /// <summary>
            /// Log an error message
            /// </summary>
            /// <param name="message"></param>
            /// <param name="exception"></param>
            private void LogError(string message, Exception exception)
            {
                if (_Logger != null)
                {
                    _Logger.Error(message, exception);
                }
            }
        }
    }
}
