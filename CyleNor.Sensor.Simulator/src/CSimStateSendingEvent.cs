using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// State used for sending an event and manage next events to send
    /// </summary>
    public class CSimStateSendingEvent : CSimStateProcessing
    {
        private static CSimStateSendingEvent _Instance = null;
        // --------------------------------------------------------------------
        /// <summary>
        /// Instance pointer, singleton pattern
        /// </summary>
        // --------------------------------------------------------------------
        public static CSimStateSendingEvent Instance
        {
            get
            {
                return _Instance;
            }
        }
        // --------------------------------------------------------------------
        /// <summary>
        /// Creation of instance, this function is called once by the framwework
        /// </summary>
        // --------------------------------------------------------------------
        public static void Create()
        {
            _Instance = new CSimStateSendingEvent();
        }
        // --------------------------------------------------------------------
        /// <summary>
        /// Deletion of instance, this function is called once by the framwework
        /// </summary>
        // --------------------------------------------------------------------
        public static void Delete()
        {
            _Instance = null;
        }
// -------------------------------------------------------------------- 
        /// <summary>
        /// wait for action done
        /// </summary>
        /// <param name="machineContext">Description</param>
        /// <param name="parameters">Description</param>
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
                if (l_Context.Events.Count > 0)
                {
                    // get delay for next event
                    double l_Delay = l_Context.GetNextEventDelay();
                    if (false == CSimSensorFactory.DelayMotion)
                    {
                        // no delay -> event sending will occur within 1 millisecond
                        l_Delay = 1.0;
                    }
                    // delay based on next event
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
