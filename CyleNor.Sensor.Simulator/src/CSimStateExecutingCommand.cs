using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// Simulator state: sensor is executing command (initialize or stop)
    /// </summary>
    public class CSimStateExecutingCommand : CSimStateProcessing
    {
        private static CSimStateExecutingCommand _instance = null;
        // --------------------------------------------------------------------
        /// <summary>
        /// Instance pointer, singleton pattern
        /// </summary>
        // --------------------------------------------------------------------
        public static CSimStateExecutingCommand Instance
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
            _instance = new CSimStateExecutingCommand();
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
        /// When entering into this state, wait for done of the command sending task,
        /// then start the timer for the first pending event.
        /// If events remain then EventPending state else Ready state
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
            CSimSensorImplementation l_Context = (CSimSensorImplementation)machineContext;
            // wait for execution of task sending command to hardware to be done
            Action l_SendingCmd = machineContext.GetAction(0);
            if (machineContext.WaitOnActionDone(l_SendingCmd.GetServerSyncObj()) == EInterruptReason.ActionsDone)
            {
                // cancel current complete command
                l_SendingCmd.Done();
                if (l_Context.Events.Count > 0)
                {
                    // get delay for first event
                    double l_Delay = l_Context.GetFirstEventDelay();
                    if (false == CSimSensorFactory.DelayMotion)
                    {
                        // no delay -> event sending will occur within 1 millisecond
                        l_Delay = 1.0;
                    }
                    // delay based on first event
                    l_Context.StartTimer(Math.Max(1.0, l_Delay));
                    // request event pending, timer will send it
                    machineContext.ChangeState(CSimStateEventPending.Instance);
                }
                else
                {
                    // no Event remaining
                    machineContext.ChangeState(CSimStateReady.Instance);
                }
            }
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
