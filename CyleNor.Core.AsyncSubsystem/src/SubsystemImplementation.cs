/*
 * State machine context that ties a subsystem to its worker thread and its state machine engine.
 * Subsystem calls AddCommand, which hands commands to the ThreadWorkImplementation;
 * DispatchCommand runs a command through the engine and, when the engine throws, turns most
 * failures into a cleanup command dispatched on the same call path before an exception is
 * rethrown. Every WaitOnActionDone overload ends in the array version, which resets wait flags and
 * then blocks in the thread. InitInstance must run before any member that uses _Thread, and
 * ExitInstance drops the thread again.
 */
using System;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.AsyncSubsystem
{
    public class SubsystemImplementation : StateMachineContext
    {
        protected Subsystem Subsystem;
        ThreadWorkImplementation _Thread;

        public int TimerInterval
        {
            get { return _Thread.TimerInterval; }
        }

        public SubsystemImplementation(Subsystem p_Interface)
        {
            Subsystem = p_Interface;
        }

        public virtual void InitInstance()
        {
            _Thread = new ThreadWorkImplementation(this,Subsystem.GetSubsystemID());
            _StateMachineEngine.Create();
            _Thread.Start();
        }

        public virtual void ExitInstance()
        {
            // The state machine is deleted before the thread is terminated and the reference
            // cleared, so AddCommand, TimerInterval, the wait methods and the timer calls need a
            // new InitInstance.
            _StateMachineEngine.DeleteStateMachine();
            _Thread.Terminate();
            _Thread = null;
        }

        public virtual void DispatchCommand(Command p_Command)
        {
            try
            {
                // Failures end in one of three ways: rethrown unchanged (access denied, invalid
                // state, errors the subclass handles), rethrown after a cleanup command, or
                // replaced by a new ExceptionCleanupInitialize after cleanup.
                _StateMachineEngine.Run(p_Command);
            }
            catch (ExceptionCleanupStop ex)
            {
                // Cleanup pattern: clean up the engine with the caught exception, run the matching
                // cleanup command through this same method, call Synchronize on its client sync
                // object, then rethrow; a failure inside that nested dispatch passes through these
                // catches again.
                _StateMachineEngine.Cleanup(ex);
                CommandCleanupStop command = new CommandCleanupStop(this, ex);
                DispatchCommand(command);
                command.GetClientSyncObj().Synchronize();
                throw;
            }
            catch (ExceptionCleanupInitialize ex)
            {
                _StateMachineEngine.Cleanup(ex);
                CommandCleanupInitialize command = new CommandCleanupInitialize(this, ex);
                DispatchCommand(command);
                command.GetClientSyncObj().Synchronize();
                throw;
            }
            catch (ExceptionAccessDenied)
            {
                // An access-denied exception, or a command the current state refuses, leaves the
                // engine untouched and only propagates.
                throw;
            }
            catch (ExceptionInvalidState)
            {
                throw;
            }
            catch (ExceptionDeviceConnectionLost)
            {
                // No engine Cleanup here; the connection-lost command lets the state react, by
                // default by returning to the engine's InitialState.
                CommandDeviceConnectionLost command = new CommandDeviceConnectionLost(this);
                DispatchCommand(command);
                command.GetClientSyncObj().Synchronize();
                throw;
            }
            catch (ExceptionError ex)
            {
                // With the default HandleErrorException (false) the error causes a full cleanup,
                // and the caller gets an ExceptionCleanupInitialize carrying the subsystem ID,
                // while the original error reaches the state's CleanupInitialize; if a subclass
                // returns true, the original error is rethrown without cleanup.
                if (!HandleErrorException(ex))
                {
                    ExceptionCleanupInitialize cleanupException = new ExceptionCleanupInitialize(Subsystem.GetSubsystemID(), 0);
                    _StateMachineEngine.Cleanup(cleanupException);
                    CommandCleanupInitialize command = new CommandCleanupInitialize(this, ex);
                    DispatchCommand(command);
                    command.GetClientSyncObj().Synchronize();

                    throw cleanupException;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Any other exception takes the same path as an unhandled ExceptionError.
                ExceptionCleanupInitialize cleanupException = new ExceptionCleanupInitialize(Subsystem.GetSubsystemID(), 0);
                _StateMachineEngine.Cleanup(cleanupException);
                CommandCleanupInitialize command = new CommandCleanupInitialize(this, ex);
                DispatchCommand(command);
                command.GetClientSyncObj().Synchronize();

                throw cleanupException;
            }
        }

        protected virtual bool HandleErrorException(ExceptionError p_Exception)
        {
            // Override to return true for errors the subclass absorbs; DispatchCommand then
            // rethrows them without cleaning up.
            return false;
        }

        /// <summary>
        /// Hook run before every array wait; empty here.
        /// </summary>
        protected virtual void ResetWaitReasonFlags()
        {
        }

        public virtual void AddCommand(Command p_Command, EAsyncCallQueue p_Priority)
        {
            _Thread.AddCommand(p_Command, p_Priority, false);
        }

        public virtual string GetCurrentState()
        {
            return _StateMachineEngine.GetCurrentState();
        }

        public override string GetContextID()
        {
            return Subsystem.GetSubsystemID();
        }

        public override EInterruptReason WaitOnActionDone(SyncObjArray p_SyncArray)
        {
            int p_SignalledIndex;
            // Same defaults as the base overload: WakeMaskDefault 0x43 and timeout 0, with the
            // signalled index dropped.
            return WaitOnActionDone(p_SyncArray, InterruptReasonMask.WakeMaskDefault, 0, out p_SignalledIndex);
        }

        /// <summary>
        /// Method used to block the thread while waiting for certain events on a dedicated 
        /// array of synchronisation objects.
        /// </summary>
        /// <param name="p_SyncArray"></param>
        /// <param name="p_WakeUpMask"></param>
        /// <param name="p_Timeout"></param>
        /// <param name="p_SignalledIndex"></param>
        /// <returns></returns>
        public override EInterruptReason WaitOnActionDone(SyncObjArray p_SyncArray, uint p_WakeUpMask, int p_Timeout, out int p_SignalledIndex)
        {
            ResetWaitReasonFlags();
            return _Thread.WaitOnActionDone(p_SyncArray, p_WakeUpMask, p_Timeout, out p_SignalledIndex);
        }

        public override EInterruptReason WaitOnActionDone(SyncObject p_SyncObj)
        {
            return WaitOnActionDone(p_SyncObj, InterruptReasonMask.WakeMaskDefault, 0);
        }

        /// <summary>
        /// Single synchrobject version of the WaitOnActionDone. It calls the default
        /// version of WaitOnActionDone.
        /// </summary>
        /// <param name="p_SyncObj"></param>
        /// <param name="p_WakeUpMask"></param>
        /// <param name="p_Timeout"></param>
        /// <returns></returns>
        public override EInterruptReason WaitOnActionDone(SyncObject p_SyncObj, uint p_WakeUpMask, int p_Timeout)
        {
            int p_SignalledIndex;
            // A one-element array lets single-object waits share the array path, including
            // ResetWaitReasonFlags.
            SyncObjArray p_SyncArray = new SyncObjArray();
            p_SyncArray.Add(p_SyncObj);

            return WaitOnActionDone(p_SyncArray, p_WakeUpMask, p_Timeout, out p_SignalledIndex);
        }

        public virtual Subsystem GetInterface()
        {
            return Subsystem;
        }

        #region SyncActionCommand interface

        public virtual void SuspendCommandQueue(EAsyncCallQueue p_Queue)
        {
            _Thread.SuspendCommandQueue(p_Queue);
        }

        public virtual void ResumeCommandQueue(EAsyncCallQueue p_Queue)
        {
            _Thread.ResumeCommandQueue(p_Queue);
        }

        public virtual void FlushCommandQueue(EAsyncCallQueue p_Queue)
        {
            _Thread.FlushCommandQueue(p_Queue);
        }

        public virtual void SetStepWiseMode(bool p_Enabled)
        {
            _StateMachineEngine.StepWiseEnabled = p_Enabled;
        }

        public virtual void NextStep()
        {
            _StateMachineEngine.NextStep();
        }

        public virtual void StartTimer(double p_Period)
        {
            _Thread.StartTimer(p_Period);
        }

        public virtual void StopTimer()
        {
            _Thread.StopTimer();
        }
        #endregion

    }
}
