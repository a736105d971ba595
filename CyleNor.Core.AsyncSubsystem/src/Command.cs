using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.AsyncSubsystem
{
    public abstract class Command
    {
        protected SyncObjArray _SyncObjArray;
        protected StateMachineContext _Context;

        /// <summary>
        /// Virtual method executed by the command thread,
        /// Return true to signal the command synchro object
        /// false to let the sub system signal it when the 
        /// command has completed
        /// </summary>
        public abstract bool Execute(SubsystemState p_CurrentState);

        private Command(StateMachineContext p_Context, SyncObjArray p_SyncObjArray)
        {
            _Context = p_Context;
            _SyncObjArray = p_SyncObjArray;
        }

        protected Command(StateMachineContext p_Context) : this(p_Context, new SyncObjArray())
        {
            CreateCommandSyncObjects();
        }

        protected virtual void CreateCommandSyncObjects()
        {
            _SyncObjArray.Add(new SyncObject());
        }

        public virtual SyncObject GetClientSyncObj()
        {
            return _SyncObjArray[_SyncObjArray.Count - 1];
        }

        /// <summary>
        /// Cast the current state to a SubSystem State type
        /// </summary>
        /// <param name="currentState"></param>
        /// <returns></returns>
        public bool Execute(State currentState)
        {
            SubsystemState p_CurrentState = (SubsystemState)currentState;
            return Execute(p_CurrentState);
        }

        /// <summary>
        /// Signal the associated command synchro object as completed,
        /// if the synchro object is part of the sync array it will signal
        /// all of them
        /// </summary>
        public virtual void SignalCompletion()
        {
            _SyncObjArray.SignalCompletion();
        }

        /// <summary>
        /// This method is called right after the command's Execute has
        /// returned. This is typically overridden by "cancel" and
        /// "start" commands.
        /// </summary>
        public virtual void SignalExecution()
        {

        }

        /// <summary>
        /// Distribute the exception content to all Synchronization 
        /// objects in the list
        /// </summary>
        /// <param name="ex"></param>
        public virtual void AttachException(ExceptionCore ex)
        {
            _SyncObjArray.AttachException(ex);
        }

        /// <summary>
        /// Return the array containing the command server
        /// and client synchronization object.
        /// </summary>
        /// <returns></returns>
        public virtual SyncObjArray GetSyncObjArray()
        {
            return _SyncObjArray;
        }
    }
}
