/*
 * Base for states that answer subsystem commands: every command handler except
 * DeviceConnectionLost throws ExceptionInvalidState with the context ID unless a derived state
 * overrides it, so a state accepts only the commands it implements. DispatchCommand rethrows that
 * exception without cleaning up the engine.
 */
using System;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.AsyncSubsystem
{
    public abstract class SubsystemState : State
    {
        protected SubsystemState()
        {
        }

        public virtual void Startup(StateMachineContext context)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void Shutdown(StateMachineContext context)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void Initialize(StateMachineContext context)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void UnInitialize(StateMachineContext context)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void Start(StateMachineContext context)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        /// <summary>
        /// Stop alone returns a value, which CommandStop.Execute passes straight back as its
        /// result.
        /// </summary>
        public virtual bool Stop(StateMachineContext context)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void Suspend(StateMachineContext context)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void Resume(StateMachineContext context)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void Cancel(StateMachineContext context)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void Abort(StateMachineContext context)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void ProcessTimer(StateMachineContext context)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        /// <summary>
        /// The cleanup handlers also throw unless overridden; inside DispatchCommand's recovery,
        /// that ExceptionInvalidState leaves the nested dispatch and escapes from the catch block
        /// in place of the exception that would have been rethrown.
        /// </summary>
        public virtual void CleanupStop(StateMachineContext context, System.Exception exceptionContext)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void CleanupInitialize(StateMachineContext context, System.Exception exceptionContext)
        {
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void DeviceConnectionLost(StateMachineContext context)
        {
            // The one non-throwing default: on a lost connection, any state returns to the
            // engine's InitialState.
            context.ChangeState(context.GetStateMachineEngine().InitialState);
        }
    }
}
