/*
 * Public front of a subsystem: each lifecycle call builds a command around the
 * SubsystemImplementation context, queues it on the worker thread through that implementation, and
 * returns the command's client sync object, which the caller uses to follow completion. Stop,
 * Suspend and Abort go to QueueHigh, and every other command call goes to QueueNormal.
 * _Implementation must be assigned before InitInstance and the command calls; ExitInstance sets it
 * to null, after which GetCurrentState returns an empty string and SetStepWiseMode does nothing.
 */
using System;

namespace CyleNor.Core.AsyncSubsystem
{
    public abstract class Subsystem : MarshalByRefObject, ISubsystemInterface
    {
        protected SubsystemImplementation _Implementation;
        protected string _SubsystemID;
        protected string _InstanceInfo;

        /// <summary>
        /// Instance info defaults to an empty string.
        /// </summary>
        protected Subsystem(string subsystemID) : this(subsystemID, string.Empty)
        {
        }

        protected Subsystem(string subsystemID, string instanceInfo)
        {
            _SubsystemID = subsystemID;
            _InstanceInfo = instanceInfo;
        }

        public virtual void InitInstance()
        {
            _Implementation.InitInstance();
        }

        public virtual void ExitInstance()
        {
            // Tolerates an implementation that was never set or was already released, so
            // ExitInstance may be called twice.
            if (_Implementation != null)
            {
                _Implementation.ExitInstance();
            }
            _Implementation = null;
        }

        public virtual string GetCurrentState()
        {
            if (_Implementation != null)
            {
                return _Implementation.GetCurrentState();
            }
            return string.Empty;
        }

        public virtual string GetSubsystemID()
        {
            return _SubsystemID;
        }

        public virtual string GetInstanceInfo()
        {
            return _InstanceInfo;
        }

        public virtual void SetInstanceInfo(string instanceInfo)
        {
            _InstanceInfo = instanceInfo;
        }

        public virtual SyncObject Startup()
        {
            return Execute(new CommandStartup(_Implementation), EAsyncCallQueue.QueueNormal);
        }

        public virtual SyncObject Shutdown()
        {
            return Execute(new CommandShutdown(_Implementation), EAsyncCallQueue.QueueNormal);
        }

        public virtual SyncObject Initialize()
        {
            return Execute(new CommandInitialize(_Implementation), EAsyncCallQueue.QueueNormal);
        }

        public virtual SyncObject UnInitialize()
        {
            return Execute(new CommandUnInitialize(_Implementation), EAsyncCallQueue.QueueNormal);
        }

        public virtual SyncObject Start()
        {
            return Execute(new CommandStart(_Implementation), EAsyncCallQueue.QueueNormal);
        }

        public virtual SyncObject Stop()
        {
            return Execute(new CommandStop(_Implementation), EAsyncCallQueue.QueueHigh);
        }

        public virtual SyncObject Suspend()
        {
            return Execute(new CommandSuspend(_Implementation), EAsyncCallQueue.QueueHigh);
        }

        public virtual SyncObject Resume()
        {
            return Execute(new CommandResume(_Implementation), EAsyncCallQueue.QueueNormal);
        }

        public virtual SyncObject Cancel()
        {
            return Execute(new CommandCancel(_Implementation), EAsyncCallQueue.QueueNormal);
        }

        public virtual SyncObject Abort()
        {
            return Execute(new CommandAbort(_Implementation), EAsyncCallQueue.QueueHigh);
        }

        /// <summary>
        /// Unlike SetStepWiseMode there is no null check, so NextStep needs a live implementation.
        /// </summary>
        public virtual void NextStep()
        {
            _Implementation.NextStep();
        }

        public virtual void SetStepWiseMode(bool enabled)
        {
            if (_Implementation != null)
            {
                _Implementation.SetStepWiseMode(enabled);
            }
        }

        protected SyncObject Execute(Command command)
        {
            return Execute(command, EAsyncCallQueue.QueueNormal);
        }

        protected SyncObject Execute(Command command, EAsyncCallQueue priority)
        {
            // The sync object is taken before AddCommand, so it is in hand before the worker
            // thread can pick up the command; by default it is the last entry of the command's
            // sync array.
            SyncObject syncObj = command.GetClientSyncObj();
            _Implementation.AddCommand(command, priority);
            return syncObj;
        }
    }
}
