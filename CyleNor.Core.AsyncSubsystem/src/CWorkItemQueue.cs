using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace CyleNor.Core.AsyncSubsystem
{
    /// Implementation of an IWorkItemQueue service.
    /// An IWorkItemQueue service has been introduced to replace .NET's QueueUserWorkItem calls.
    /// The problem with .NET's thread pool is that its threads can stall for arbitrary reasons. For example,
    /// if a .NET remoting calls, which has a TCP connect timeout of 21 (!) seconds when the
    /// connect attempt cannot be satisfied, the whole thread pool can effectively stall.
    /// By using a IWorkItemQueue service, the above problem cannot occur anymore.
    public class CWorkItemQueue : ThreadWork, IWorkItemQueue
    {
        private enum ECommand
        {
            none = 0,
            execute = 1,
            terminate = 2,
            flush = 3
        };
        
        private List<CWorkItem> _WorkItems;
        private List<ECommand> _Commands;
        private ManualResetEvent _CommandSignal;
        private bool _IsRunning;
        private ErrorCallbackDelegate _ErrorCallback;
        private CWorkItem _RunningItem;

        private log4net.ILog _Logger;

        public bool IsWorkItemRunning
        {
            get
            {
                lock (this)
                {
                    return (_RunningItem != null);
                }
            }
        }

        public string RunningItemName
        {
            get
            {
                lock (this)
                {
                    if (_RunningItem != null)
                    {
                        return _RunningItem.Name;
                    }
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// The queue is not running, in case the shut down method has been called
        /// </summary>
        private bool IsRunning
        {
            get
            {
                lock (this)
                {
                    return _IsRunning;
                }
            }
            set
            {
                lock (this)
                {
                    _IsRunning = value;
                }
            }
        }

        /// <summary>
        /// Create a new WorkItemQueue
        /// </summary>
        /// <param name="p_QueueName">Name of the work item queue</param>
        /// <param name="p_ErrorCallback">Callback function for signalling errors rised by queued worker items</param>
        /// <param name="p_Logger"></param>
        public CWorkItemQueue(string p_QueueName, ErrorCallbackDelegate p_ErrorCallback, ILog p_Logger)
            : base(p_QueueName + ".WorkItemQueue")
        {
            _Logger = p_Logger;
            _WorkItems = new List<CWorkItem>();
            _Commands = new List<ECommand>();
            _CommandSignal = new ManualResetEvent(false);
            _ErrorCallback = p_ErrorCallback;
            Start();
            _IsRunning = true;
        }

        /// <summary>
        /// Queue a work item
        /// </summary>
        /// <param name="p_Name">Name of the work item (used for error and event messages)</param>
        /// <param name="p_Callback">Callback of the work item</param>
        /// <param name="p_Parameter">A parameter send to the callback of the work item</param>
        public void QueueWorkItem(string p_Name, WaitCallback p_Callback, object p_Parameter)
        {
            lock (this)
            {
                if (IsRunning)
                {
                    if (IsWorkItemRunning)
                    {
                        LogPendingItems();
                    }
                    CWorkItem workItem = new CWorkItem(p_Name, p_Callback, p_Parameter, this);
                    _WorkItems.Add(workItem);
                    SendCommand(ECommand.execute);
                }
                else
                {
                    string message = String.Format("Work item {0} added to work item queue {1}, which is not running",
                                                   p_Name, Name);
                    LogWarn(message);
                }
            }
        }

        /// <summary>
        /// Flush all queued work items
        /// </summary>
        public void Flush()
        {
            SendCommand(ECommand.flush);
        }

        /// <summary>
        /// Shutdown the queue processing and terminate.
        /// Remove all queued up items and remove any pending working items,
        /// that are not executed yet.
        /// </summary>
        public void Shutdown()
        {
            if (IsRunning)
            {
                IsRunning = false;
                SendCommand(ECommand.terminate);
                Terminate();
            }
        }

        /// <summary>
        /// Send a command to the queue thread which processes the queue
        /// </summary>
        /// <param name="p_Command">The command the be processed</param>
        private void SendCommand(ECommand p_Command)
        {
            lock (this)
            {
                _Commands.Add(p_Command);
                _CommandSignal.Set();
            }
        }

        /// <summary>
        /// The main method of the work item queue thread
        /// </summary>
        protected override void ThreadMain()
        {
            bool terminate = false;
            do
            {
                ECommand command = WaitForCommand();
                switch (command)
                {
                    case ECommand.flush:
                        FlushAllQueuedItems();
                        break;
                    case ECommand.execute:
                        ExecuteNextItem();
                        break;
                    case ECommand.terminate:
                        terminate = true;
                        break;
                    case ECommand.none:
                        break;
                }
            } while (!terminate);
        }

        /// <summary>
        /// Wait for a command pushing up the the queue thread
        /// </summary>
        /// <returns>The command</returns>
        private ECommand WaitForCommand()
        {
            ECommand command = GetCommand();
            if (command == ECommand.none)
            {
                _CommandSignal.WaitOne();
                command = GetCommand();
            }
            _CommandSignal.Reset();
            return command;
        }

        /// <summary>
        /// Execute one work item
        /// </summary>
        private void ExecuteNextItem()
        {
            CWorkItem workItem = GetNextWorkItem();
            if (workItem == null)
            {
                return;
            }
            SetRunningItem(workItem);
            workItem.Execute();
            SetRunningItem(null);
        }

        /// <summary>
        /// Get the top most command of the command queue
        /// </summary>
        /// <returns>The command</returns>
        private ECommand GetCommand()
        {
            lock (this)
            {
                ECommand command = ECommand.none;
                if (_Commands.Count > 0)
                {
                    command = _Commands[0];
                    _Commands.RemoveAt(0);
                }
                return command;
            }
        }

        /// <summary>
        /// Return the top most work item of the work item queue
        /// </summary>
        /// <returns>the work item</returns>
        private CWorkItem GetNextWorkItem()
        {
            lock (this)
            {
                CWorkItem workItem = null;
                if (_WorkItems.Count > 0)
                {
                    workItem = _WorkItems[0];
                    _WorkItems.RemoveAt(0);
                }
                return workItem;
            }
        }

        /// <summary>
        /// Remember a work item becoming the current running one
        /// </summary>
        /// <param name="p_WorkItem">The work item</param>
        private void SetRunningItem(CWorkItem p_WorkItem)
        {
            lock (this)
            {
                _RunningItem = p_WorkItem;
            }
        }

        /// <summary>
        /// Remove all queued up work items, except the one running 
        /// </summary>
        private void FlushAllQueuedItems()
        {
            lock (this)
            {
                _WorkItems.Clear();
            }
        }

        /// <summary>
        /// Write all pending items to the log file as warning
        /// </summary>
        private void LogPendingItems()
        {
            LogWarn(String.Format("Work item queue {0}: item {1} still running! {2} items pending", Name,
                                  _RunningItem.Name, _WorkItems.Count));
            foreach (CWorkItem workItem in _WorkItems)
            {
                LogDebug("..." + workItem.Name);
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
        /// One work item of the work item queue
        /// </summary>
        private class CWorkItem
        {
            private string _Name;
            private WaitCallback _Callback;
            private object _Parameter;
            private CWorkItemQueue _Queue;

            public string Name
            {
                get
                {
                    return _Name;
                }
            }

            /// <summary>
            /// Create a new work item
            /// </summary>
            /// <param name="p_Name">Name of the work item</param>
            /// <param name="p_Callback">Callback function of the work item</param>
            /// <param name="p_Parameter">A parameter send to the callback function</param>
            public CWorkItem(string p_Name, WaitCallback p_Callback, object p_Parameter, CWorkItemQueue p_Queue)
            {
                _Name = p_Name;
                _Callback = p_Callback;
                _Parameter = p_Parameter;
                _Queue = p_Queue;
            }

            /// <summary>
            /// Execute the work item's callback function
            /// </summary>
            public void Execute()
            {
                try
                {
                    _Callback(_Parameter);
                }
                catch (Exception e)
                {
                    if (_Queue._Logger != null)
                    {
                        _Queue._Logger.Error(String.Format("Work item {0} on queue {1} failed", _Name, _Queue.Name), e);
                    }
                    HandleError(e);
                }
            }
            /// <summary>
            /// In case an exception occurs during the execution of a work item, the error
            /// handler callback (if present) is executed.
            /// </summary>
            /// <param name="p_Exception">The caught exception</param>
            private void HandleError(Exception p_Exception)
            {
                //If an error callback delegate is given, it is run here
                if (_Queue._ErrorCallback != null)
                {
                    try
                    {
                        _Queue._ErrorCallback(_Name, p_Exception);
                    }
                    catch (Exception e)
                    {
                        if (_Queue._Logger != null)
                        {
                            _Queue._Logger.Error(String.Format("Work item {0} on queue {1} failed to handle an error", _Name, _Queue.Name), e);
                        }
                    }
                }
            }
        }
    }
}
