/*
 * Central state of a continuous move while at least one axis runs. Do arms the stopping timer when
 * an axis is stopping. Motor-stopped events mark their axis stopped and, once no axis is moving or
 * stopping, record a PositionStop result and switch to measuring the angles. Direction, velocity,
 * go, stop and accelerate requests each set up the matching action and pass to a state that waits
 * for its reply.
 */
#region Dependencies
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
    /// state of position continuous when moving:
    /// at least one axis is still moving
    /// </summary>
    internal class CStatePCMoving : CStatePCPositionContinuous
    {
        #region Class Attributes

        #region instance
        private static CStatePCMoving _Instance;

        public static CStatePCMoving Instance
        {
            get { return CStatePCMoving._Instance; }
        }
		#endregion
		#endregion

		#region Class Methods

		public static void Create()
        {
            _Instance = new CStatePCMoving();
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
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            // No timer runs while axes only move. It is armed only when a stop is pending, which
            // limits how long the stopped event may take.
            if (sensor.IsAxisInState(EAxisState.Stopping))
            {
                sensor.StartTimer(Definitions.MAX_TIME_STOPPING);
            }
        }
		#endregion

		#region events
		public override bool MotorStopped(StateMachineContext p_Context, CSensorEventMotorStopped p_Event)
        {
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            CSensorStateMachineEngine sensor_engine = (CSensorStateMachineEngine)p_Context.GetStateMachineEngine();
            CCommandSensor command_sensor = (CCommandSensor)p_Context.GetCurrentCommandContext();

            sensor.StopTimer();

            sensor.Logger.Debug(string.Format("CStatePCMoving::MotorStopped: axis={0} errorcode={1}", p_Event.Axis, p_Event.ErrorCode));

            bool move_successful = false;
            // A non-null StopB sync object suppresses the single-axis PositionStop result below.
            bool cancel_move = (sensor_engine.StopBSyncObj != null);
            // Records whether this axis was stopping. It must be read before the update below,
            // which sets every event's axis to Stopped.
            bool axis_accelerating = sensor.IsAxisInState(p_Event.Axis, EAxisState.Stopping);
            sensor.UpdateAxisState(p_Event.Axis, EAxisState.Stopped);

            // is still moving? hence ignore event
            if (sensor.IsAxisInState(EAxisState.Stopping) || sensor.IsAxisInState(EAxisState.Moving))
            {
                // For example, a requested stop of Hz while V keeps moving yields true and a
                // PositionStop result. An axis stopping without a request, or any stop while StopB
                // is pending, yields false and no result.
                move_successful = (axis_accelerating && !cancel_move);
                if (move_successful)
                {
                    command_sensor.AssembleResult(new CResponse(ECommand.PositionStop, p_Event.ErrorCode));
                }
                // no state change
                p_Context.ChangeState(this);
            }
            else
            {
                // With no axis left running, the move counts as successful whatever the event's
                // error code, and that code goes into the result unchanged.
                move_successful = true;

                // end of move event: state ready
                command_sensor.AssembleResult(new CResponse(ECommand.PositionStop, p_Event.ErrorCode));

                // state measuring angles
                p_Context.ChangeState(CStateMeasuringAngle.Instance, sensor.GetAction(CActionMeasureAngle.ActionID));
            }
            return move_successful;
        }
        #endregion

        #region position continuous
        /// <summary>
        /// Direction is set first. The true flag makes CStatePCSettingDirection go on to set the
        /// velocity, which it reads from the current CCommandPositionAccelerate rather than from
        /// p_Velocity.
        /// </summary>
        public override void PositionAccelerate(StateMachineContext p_Context, EPositionAxis p_Axis, int p_Velocity, EPositionDirection p_Direction)
        {
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            CActionSetPositionDirection action = (CActionSetPositionDirection)p_Context.GetAction(CActionSetPositionDirection.ActionID);
            action.Axis = p_Axis;
            action.Direction = p_Direction;
            p_Context.ChangeState(CStatePCSettingDirection.Instance, action, new object[] { true }); // start after
        }

        /// <summary>
        /// Returns false because the stop is only initiated here; the axis is stored on the stop
        /// action before the switch.
        /// </summary>
        public override bool PositionStop(StateMachineContext p_Context, EPositionAxis p_Axis)
        {
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            CActionPositionStop action = (CActionPositionStop)p_Context.GetAction(CActionPositionStop.ActionID);
            action.Axis = p_Axis;
            p_Context.ChangeState(CStatePCStopping.Instance, action);
            return false;
        }

        public override void SetPositionVelocity(StateMachineContext p_Context, EPositionAxis p_Axis, int p_Velocity)
        {
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            CActionSetPositionVelocity action = (CActionSetPositionVelocity)p_Context.GetAction(CActionSetPositionVelocity.ActionID);
            action.Axis = p_Axis;
            action.Velocity = p_Velocity;
            p_Context.ChangeState(CStatePCSettingVelocity.Instance, action, new object[] { false });  // no start after
        }

        public override void SetPositionDirection(StateMachineContext p_Context, EPositionAxis p_Axis, EPositionDirection p_Direction)
        {
            CActionSetPositionDirection action = (CActionSetPositionDirection)p_Context.GetAction(CActionSetPositionDirection.ActionID);
            action.Axis = p_Axis;
            action.Direction = p_Direction;
            p_Context.ChangeState(CStatePCSettingDirection.Instance, action, new object[] { false }); // no start after
        }

        /// <summary>
        /// The go reply is awaited in CStatePCAccelerating, which returns to CStatePCMoving on
        /// success.
        /// </summary>
        public override void PositionGo(StateMachineContext p_Context, EPositionAxis p_Axis)
        {
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            CActionPositionGo action = (CActionPositionGo)p_Context.GetAction(CActionPositionGo.ActionID);
            action.Axis = p_Axis;
            p_Context.ChangeState(CStatePCAccelerating.Instance, action);
        }
		#endregion

		#region query state
		/// <summary>
		/// Reported as Moving to the outside for as long as the machine stays in this state.
		/// </summary>
		public override ESensorState GetExternalState()
        {
            return ESensorState.Moving;
        }
		#endregion
		#endregion
	}
}
