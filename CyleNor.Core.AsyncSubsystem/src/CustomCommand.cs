/*
 * Concrete commands that each forward one request to the matching handler of the current
 * SubsystemState, passing the context the command was built with. Subsystem creates the lifecycle
 * commands and queues them, while SubsystemImplementation.DispatchCommand creates the two cleanup
 * commands and the connection-lost command itself while recovering from a failure.
 * Command.Execute(State) casts the state to SubsystemState before one of these overrides runs, so
 * a state of another type fails that cast. Most overrides return true; CommandStop passes on the
 * state's answer and CommandTimer returns false.
 */
using System;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.AsyncSubsystem
{
    class CommandAbort : Command
    {
        public CommandAbort(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            // The state's Abort runs before the engine Cleanup; if Abort throws, as the
            // SubsystemState default does with ExceptionInvalidState, Cleanup is not reached.
            p_CurrentState.Abort(_Context);
            _Context.GetStateMachineEngine().Cleanup();
            return true;
        }
    }

    class CommandUnInitialize : Command
    {
        public CommandUnInitialize(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.UnInitialize(_Context);
            return true;
        }
    }

    class CommandCancel : Command
    {
        public CommandCancel(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.Cancel(_Context);
            return true;
        }

        /// <summary>
        /// The base SignalExecution does nothing; here the whole sync array is signalled, so a
        /// caller holding the client sync object from Subsystem.Cancel is released through this
        /// call and not only through SignalCompletion.
        /// </summary>
        public override void SignalExecution()
        {
            // Signal the sub system that the command is currently processed
            _SyncObjArray.SignalCompletion();
        }
    }

    class CommandInitialize : Command
    {
        public CommandInitialize(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.Initialize(_Context);
            return true;
        }
    }

    class CommandResume : Command
    {
        public CommandResume(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.Resume(_Context);
            return true;
        }
    }

    class CommandShutdown : Command
    {
        public CommandShutdown(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.Shutdown(_Context);
            return true;
        }
    }

    class CommandStart : Command
    {
        public CommandStart(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.Start(_Context);
            return true;
        }

        /// <summary>
        /// As in CommandCancel, signals the whole sync array instead of the base's empty
        /// SignalExecution.
        /// </summary>
        public override void SignalExecution()
        {
            // Signal the sub system that the command is currently processed
            _SyncObjArray.SignalCompletion();
        }
    }

    class CommandStop : Command
    {
        public CommandStop(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            // The result is the state's own answer, so a Stop handler decides whether this command
            // reports true or false.
            return p_CurrentState.Stop(_Context);
        }
    }

    class CommandSuspend : Command
    {
        public CommandSuspend(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.Suspend(_Context);
            return true;
        }
    }

    class CommandStartup : Command
    {
        public CommandStartup(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.Startup(_Context);
            return true;
        }
    }

    class CommandCleanupInitialize : Command
    {
        /// <summary>
        /// The exception that led to the cleanup, passed unchanged to CleanupInitialize; for an
        /// ExceptionError or any other general exception, DispatchCommand stores the original error
        /// here, not the ExceptionCleanupInitialize it throws afterwards.
        /// </summary>
        System.Exception exceptionContext;

        public CommandCleanupInitialize(StateMachineContext context, System.Exception exceptionContext)
            : base(context)
        {
            this.exceptionContext = exceptionContext;
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.CleanupInitialize(_Context, exceptionContext);
            return true;
        }
    }

    class CommandCleanupStop : Command
    {
        /// <summary>
        /// Holds the ExceptionCleanupStop that DispatchCommand caught, handed on to the state's
        /// CleanupStop.
        /// </summary>
        System.Exception exceptionContext;

        public CommandCleanupStop(StateMachineContext context, System.Exception exceptionContext)
            : base(context)
        {
            this.exceptionContext = exceptionContext;
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.CleanupStop(_Context, exceptionContext);
            return true;
        }
    }

    class CommandTimer : Command
    {
        public CommandTimer(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.ProcessTimer(_Context);
            // Unlike the fixed true results elsewhere in this file, returns false after
            // ProcessTimer.
            return false;
        }
    }

    class CommandDeviceConnectionLost : Command
    {
        public CommandDeviceConnectionLost(StateMachineContext context) : base(context)
        {
        }

        public override bool Execute(SubsystemState p_CurrentState)
        {
            p_CurrentState.DeviceConnectionLost(_Context);
            return true;
        }
    }

    /// <summary>
    /// Bit flags for the wake-up mask of WaitOnActionDone; WakeMaskDefault 0x43 is
    /// WakeMaskActionsAll 0x40 | WakeMaskCommandHigh 0x02 | WakeMaskCommandAboveNormal 0x01,
    /// leaving out WakeMaskActionsOne 0x20.
    /// </summary>
    public class InterruptReasonMask
    {
        public const uint WakeMaskCommandAboveNormal = 0x01;
        public const uint WakeMaskCommandHigh = 0x02;
        public const uint WakeMaskActionsOne = 0x20;
        public const uint WakeMaskActionsAll = 0x40;
        public const uint WakeMaskDefault = 0x43;
    }
}
