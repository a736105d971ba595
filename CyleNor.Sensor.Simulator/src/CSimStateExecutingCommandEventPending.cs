using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// Waiting event occurrence to return to state pending
    /// </summary>
    public class CSimStateExecutingCommandEventPending : CSimStateProcessing
    {
        private static CSimStateExecutingCommandEventPending _instance = null;
        // --------------------------------------------------------------------
        /// <summary>
        /// Instance pointer, singleton pattern
        /// </summary>
        // --------------------------------------------------------------------
        public static CSimStateExecutingCommandEventPending Instance
        {
            get
            {
                return _instance;
            }
        }
        // --------------------------------------------------------------------
        /// <summary>
        /// Creation of instance, this function is called once by the framwework
        /// </summary>
        // --------------------------------------------------------------------
        public static void Create()
        {
            _instance = new CSimStateExecutingCommandEventPending();
        }
        // --------------------------------------------------------------------
        /// <summary>
        /// Deletion of instance, this function is called once by the framwework
        /// </summary>
        // --------------------------------------------------------------------
        public static void Delete()
        {
            _instance = null;
        }
        // --------------------------------------------------------------------
        /// <summary>
        /// Waiting completion of command sending to sensor
        /// </summary>
        /// <param name="machineContext">
        ///      State machine context
        /// </param>
        /// <param name="parameters">
        ///      Description
        /// </param>
        // -------------------------------------------------------------------- 
        public override void Do(StateMachineContext machineContext, Object[] parameters)
        {
            // wait for execution of task sending command to hardware to be done
            Action l_SendingCmd = machineContext.GetAction(0);
            if (machineContext.WaitOnActionDone(l_SendingCmd.GetServerSyncObj()) == EInterruptReason.ActionsDone)
            {
                // cancel current complete command
                l_SendingCmd.Done();
                machineContext.ChangeState(CSimStateEventPending.Instance);
            }

        }
        // --------------------------------------------------------------------
        /// <summary>
        /// Process Timeout event, 
        /// </summary>
        /// <param name="context">
        ///   Description
        /// </param>
        // --------------------------------------------------------------------
        public override void ProcessTimer(StateMachineContext context)
        {
            CSimSensorImplementation l_Context = (CSimSensorImplementation)context;
            l_Context.StopTimer();
            context.ChangeState(CSimStateExecutingCommandSendingEvent.Instance, context.GetAction(1));
        }

        // --------------------------------------------------------------------
        /// <summary>
        /// Set the correct state external value
        /// </summary>
        /// <returns>
        ///     converted sensor state to external interface
        /// </returns>
        // --------------------------------------------------------------------
        public override ESensorState GetExternalState()
        {
            return ESensorState.Busy;
        }
    };
};
