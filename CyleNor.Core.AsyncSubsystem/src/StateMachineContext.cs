using System;

namespace CyleNor.Core.AsyncSubsystem
{
    public abstract class StateMachineContext
    {
        protected StateMachineEngine _StateMachineEngine;

        public abstract string GetContextID();

        public abstract EInterruptReason WaitOnActionDone(SyncObjArray p_SyncArray, uint p_WakeUpMask, int p_Timeout, out int p_SignalledIndex);

        public abstract EInterruptReason WaitOnActionDone(SyncObject p_SyncObj, uint p_WakeUpMask, int p_Timeout);

        protected StateMachineContext() { }

        public void ChangeState(State nextState, Action[] actionArray, object[] parameters)
        {
            _StateMachineEngine.ChangeState(nextState, actionArray, parameters);
        }

        public void ChangeState(State nextState, Action[] actionArray)
        {
            _StateMachineEngine.ChangeState(nextState, actionArray);
        }

        public void ChangeState(State nextState, object[] parameters)
        {
            _StateMachineEngine.ChangeState(nextState, parameters);
        }

        public void ChangeState(State nextState)
        {
            _StateMachineEngine.ChangeState(nextState, (object[])null);
        }

        public void ChangeState(State nextState, Action singleAction, object[] parameters)
        {
            _StateMachineEngine.ChangeState(nextState, singleAction, parameters);
        }

        public void ChangeState(State nextState, Action singleAction)
        {
            _StateMachineEngine.ChangeState(nextState, singleAction, null);
        }

        public virtual void RestoreHistory()
        {
            State editorHistory = _StateMachineEngine.HistoryState;
            ChangeState(editorHistory);
        }

        public virtual Action GetAction(uint id)
        {
            return _StateMachineEngine.GetAction(id);
        }

        /// <summary>
        /// Return when one of the sync object of the array is signalled
        /// A context is attached to the sync object to help identify which 
        /// action caused the wakeup
        /// </summary>
        /// <param name="p_SyncArray"></param>
        /// <returns></returns>
        public virtual EInterruptReason WaitOnActionDone(SyncObjArray p_SyncArray)
        {
            uint p_WakeUpMask = InterruptReasonMask.WakeMaskDefault;
            int p_Timeout = 0;
            int p_SignalledIndex;
            return WaitOnActionDone(p_SyncArray, p_WakeUpMask, p_Timeout, out p_SignalledIndex);
        }

        /// <summary>
        /// Return when one of the sync object of the array is signalled
        /// A context is attached to the sync object to help identify which 
        /// action caused the wakeup
        /// </summary>
        /// <param name="p_SyncObj"></param>
        /// <returns></returns>
        public virtual EInterruptReason WaitOnActionDone(SyncObject p_SyncObj)
        {
            uint p_WakeUpMask = InterruptReasonMask.WakeMaskDefault;
            int p_Timeout = 0;
            return WaitOnActionDone(p_SyncObj, p_WakeUpMask, p_Timeout);
        }

        public StateMachineEngine GetStateMachineEngine()
        {
            return _StateMachineEngine;
        }

        /// <summary>
        /// Provides external access to the command currently being processed in the 
        /// subsystem thread. The method is primarily interested in this command context
        /// in subsystem states to signal a command ExecutionCompleted event.
        /// </summary>
        public Command GetCurrentCommandContext()
        {
            return _StateMachineEngine.CurrentCommandContext;
        }

        /// <summary>
        /// Configure a Client synchronization object associated to the specified command.
        /// The client synchronization object can then be notfied of command states from 
        /// the subsytem thread.
        /// </summary>
        public void RetainClientSyncObj(Command p_Command)
        {
            _StateMachineEngine.ClientSyncObj = p_Command.GetClientSyncObj();
        }
    }
}
