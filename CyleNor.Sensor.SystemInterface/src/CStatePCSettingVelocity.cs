/*
 * Handles the reply to a set-velocity command sent while in position-continuous mode, and picks
 * the next state from the outcome. Do waits on the action's server sync object, translates the
 * reply and adds it to the current command's result. On success it records the axis velocity. If
 * the start flag is set and the axis is neither stopping nor moving, control goes to the
 * accelerating state, with the go action aimed at the same axis; otherwise it goes to the moving
 * state. On an error reply it logs, then goes to moving if any axis still stops or moves, else to
 * ready.
 */
#region Dependencies
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.EventInterface;
#endregion

namespace CyleNor.Sensor.SystemInterface
{
    /// <summary>
    /// state of position continuous when setting velocity
    /// </summary>
    internal class CStatePCSettingVelocity : CStatePCPositionContinuous
    {
        #region Class Attributes

        #region instance
        /// <summary>
        /// Single shared instance: null until Create runs and again after Delete, so Instance is
        /// only usable between those two calls.
        /// </summary>
        private static CStatePCSettingVelocity _Instance;

        public static CStatePCSettingVelocity Instance
        {
            get { return CStatePCSettingVelocity._Instance; }
        }
        #endregion
        #endregion

        #region Class Methods

        public static void Create()
        {
            _Instance = new CStatePCSettingVelocity();
        }

        public static void Delete()
        {
            _Instance = null;
        }
        #endregion

        #region State Methods
        #region do

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            // The caller must pass at least one element holding a boxed bool; an empty array or a
            // value of another type makes this line throw.
            bool start_flag = (bool)p_Parameters[0];
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            CActionSetPositionVelocity action = (CActionSetPositionVelocity)sensor.GetAction(CActionSetPositionVelocity.ActionID);
            SyncObject<CMessage> sync_obj = (SyncObject<CMessage>)action.GetServerSyncObj();
            CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();

            // No timeout is given here; if the wait ends for any other reason, Do returns without
            // releasing the action or changing state.
            if (p_Context.WaitOnActionDone(sync_obj) == EInterruptReason.ActionsDone) // action done
            {
                CSensorInterface sensor_interface = (CSensorInterface)sensor.GetInterface();
                CResponse response = sensor.CommandInterpreter.Translate(sync_obj);
                command.AssembleResult(response);
                if (!response.IsError) // success
                {
                    // The stored velocity changes only after the sensor has accepted the command.
                    sensor.UpdateAxisVelocity(action.Axis, action.Velocity);

                    if (start_flag == true)
                    {
                        // Only an axis that is idle gets started; an axis that is already stopping
                        // or moving falls through to the moving state below.
                        if (!(sensor.IsAxisInState(action.Axis, EAxisState.Stopping)) && !(sensor.IsAxisInState(action.Axis, EAxisState.Moving)))
                        {
                            // The velocity action is released before the go action is fetched,
                            // aimed at the same axis and passed to the accelerating state.
                            action.Done();
                            CActionPositionGo action_position_go = (CActionPositionGo)sensor.GetAction(CActionPositionGo.ActionID);
                            action_position_go.Axis = action.Axis;
                            p_Context.ChangeState(CStatePCAccelerating.Instance, action_position_go);
                            return;
                        }
                    }

                    // finish everything that still needs to be done
                    action.Done();
                    p_Context.ChangeState(CStatePCMoving.Instance);
                    return;
                }

                // error
                sensor.Logger.Warn(string.Format("set velocity of axis {0} to {1} failed with error @E{2:0000}", action.Axis, action.Velocity, response.ErrorCode));
                action.Done();

                // This overload takes no axis, so any axis still in motion, not just action.Axis,
                // keeps the machine in the moving state.
                if (sensor.IsAxisInState(EAxisState.Stopping) || sensor.IsAxisInState(EAxisState.Moving))
                {
                    p_Context.ChangeState(CStatePCMoving.Instance);
                    return;
                }

                // nothing runs: idle state
                p_Context.ChangeState(CStateReady.Instance);
            }
        }
		#endregion

		#region utilities
		private EPositionAxis GetMovingAxis(ISensorData p_SensorData)
        {
            if (p_SensorData.AxisData(EPositionAxis.Horizontal).State == EAxisState.Moving && p_SensorData.AxisData(EPositionAxis.Vertical).State == EAxisState.Moving)
            {
                return EPositionAxis.Both;
            }
            else if (p_SensorData.AxisData(EPositionAxis.Horizontal).State == EAxisState.Moving)
            {
                return EPositionAxis.Horizontal;
            }
            else if (p_SensorData.AxisData(EPositionAxis.Vertical).State == EAxisState.Moving)
            {
                return EPositionAxis.Vertical;
            }
            throw new InvalidOperationException("no axis is moving!");
        }
		#endregion
		#endregion
	}
}
