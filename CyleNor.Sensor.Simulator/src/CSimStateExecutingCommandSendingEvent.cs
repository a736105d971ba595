using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// Task executed while sending Event from the context of ExecutingCommand state and checking 
    /// if engine reached input target location to consider it halted or that inclination platform 
    /// angle input was required
    /// </summary>
    public class CSimStateExecutingCommandSendingEvent : CSimStateProcessing
    {
        private static CSimStateExecutingCommandSendingEvent _instance = null;
        // --------------------------------------------------------------------
        /// <summary>
        /// Instance pointer, singleton pattern
        /// </summary>
        // --------------------------------------------------------------------
        public static CSimStateExecutingCommandSendingEvent Instance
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
            _instance = new CSimStateExecutingCommandSendingEvent();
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
        /// Waiting completion of event sending to controller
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
            // wait for execution of task sending event
            CSimActionSendEvent l_SendingEvent = (CSimActionSendEvent)machineContext.GetAction(1);
            if (machineContext.WaitOnActionDone(l_SendingEvent.GetServerSyncObj()) == EInterruptReason.ActionsDone)
            {
                var gotEvent = l_SendingEvent.EventSent;
                EPositionAxis stoppedAxis;
                if (l_Context.GetStoppedAxis(gotEvent, out stoppedAxis))
                {
                    // A track element reached its target -> stop axis in simulator
                    l_Context.StopSimAxis(stoppedAxis);
                    l_Context.UpdateAxisState(stoppedAxis, EAxisState.Stopped);
                    if (l_Context.DesiredAngles.Count > 0)
                    {
                        l_Context.UpdateAxisAngle(stoppedAxis, l_Context.DesiredAngles[stoppedAxis]);
                    }
                }
                EInclinationPlaneState currentPlaneState;
                if (l_Context.GetInclinationPlaneState(gotEvent, out currentPlaneState))
                {
                    // A new platform inclination state was reached
                    l_Context.UpdateInclinationPlaneState(currentPlaneState);
                }
                // cancel current complete command
                l_SendingEvent.Done();
                machineContext.ChangeState(CSimStateExecutingCommandActionPending.Instance);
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
