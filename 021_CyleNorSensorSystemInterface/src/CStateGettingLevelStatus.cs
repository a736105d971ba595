using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	///'CStateGettingLevelStatus' is transient! Don't reference it outside of a State Handler!
	internal class CStateGettingLevelStatus : CStateProcessing
	{
		static CStateGettingLevelStatus _Instance = null;
		
		public static CStateGettingLevelStatus Instance
		{
			get { return _Instance; }
		}
		
		public static void Create()
		{
			_Instance = new CStateGettingLevelStatus();
		}
		
		public static void Delete()
		{
			_Instance = null;
		}

		#region State-handler-methods

		public override void SetLaserMode(StateMachineContext p_Context, ELaserMode p_LaserMode)
		{
			CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();
			command.AssembleResult(new CResponse(ECommand.C__CMD_SET_LASER_MODE, 0));
			p_Context.ChangeState(this);
		}

		public override void SetImageZoom(StateMachineContext p_Context, EImageZoom p_ImageZoom)
		{
			//As discussed this should be possible in all operational modes
			this._SetImageZoom(p_Context, p_ImageZoom);
		}
		public override bool PositionStop(StateMachineContext p_Context, EPositionAxis p_Axis)
		{
			CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();
			command.AssembleResult(new CResponse(ECommand.C__CMD_MOTOR_STOP, 0));
			p_Context.ChangeState(this);
			return true;
		}
		
		public override bool InclinationLevelChanged(StateMachineContext p_Context, CSensorEventInclinationPlaneChanged p_Event)
		{
			bool retVal;
			CSensorImplementation implementation = (CSensorImplementation)p_Context;
			CSensorInterface sensor = (CSensorInterface)implementation.GetInterface();
			//this is the CommandContext for the Request that led us into the current state (GetLevelStatus)
			CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();

			implementation.UpdateInclinationPlaneState(p_Event);

			if (sensor.SensorData.LevelMode == ELevelMode.C__LEVEL_MODE_ON
			    || sensor.SensorData.LevelMode == ELevelMode.C__LEVEL_MODE_OFF_GETTING_POSITION)
			{
				if (p_Event.State == EInclinationPlaneState.C__INCLINATION_PLANE_STATE_INSIDE_ALARM_RANGE)
				{	// continue measuring angles in live mode
					retVal = true;
					p_Context.ChangeState(CStateMeasuringAngle.Instance, p_Context.GetAction((uint)EState.C_ST_MEASURING_ANGLE));
				}
				else if (p_Event.State == EInclinationPlaneState.C__INCLINATION_PLANE_STATE_OUTSIDE_ALARM_RANGE)
				{	// stop measuring angles in live mode
					implementation.UpdateLevelMode(ELevelMode.C__LEVEL_MODE_OFF);
					retVal = true;
					p_Context.ChangeState(CStateMeasuringAngle.Instance, p_Context.GetAction((uint)EState.C_ST_MEASURING_ANGLE));
				}
				else
				{
					retVal = false;
					p_Context.ChangeState(this);
				}
			}
			else if (sensor.SensorData.LevelMode == ELevelMode.C__LEVEL_MODE_OFF)
			{
				if (p_Event.State == EInclinationPlaneState.C__INCLINATION_PLANE_STATE_OUTSIDE_ALARM_RANGE)
				{	// continue measuring angles in live mode
					retVal = true;
					p_Context.ChangeState(CStateMeasuringAngle.Instance, p_Context.GetAction((uint)EState.C_ST_MEASURING_ANGLE));
				}
				else
				{
					throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", 10443u);
				}
			}
			else if (sensor.SensorData.LevelMode == ELevelMode.C__LEVEL_MODE_ON_WAIT_FOR_POSITION)
			{
				if (p_Event.State == EInclinationPlaneState.C__INCLINATION_PLANE_STATE_INSIDE_ALARM_RANGE)
				{	// inside alarm range -> completed wait for position level
					retVal = true;
					command.AssembleResult(new CResponse(ECommand.C__CMD_GET_LEVELSTATUS, p_Event.ErrorCode));
					p_Context.ChangeState(CStateReady.Instance);
				}
				else
				{
					throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", 10443u);
				}
			}
			else
			{
				throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", 10443u);
			}

			return retVal;
		}

		public override bool SystemMessage(StateMachineContext p_Context, CSensorEventSystemMessage p_Event)
		{
			CSensorImplementation implementation = (CSensorImplementation)p_Context;
			CSensorStateMachineEngine engine = (CSensorStateMachineEngine)p_Context.GetStateMachineEngine();
			//this is the CommandContext for the Request that led us into the current state (GetLevelStatus)
			CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();
			bool retVal;
			bool restorePersistedPreviousCommand = (engine.LevelChangedSyncObj != null);

			implementation.UpdateSystemMessage(p_Event);

			if (p_Event.MessageType == ESystemMessage.C__MESSAGE_STATE_WARNING)
			{
				if (p_Event.GetSystemWarning() == ESystemWarning.C__WARN_WARNING_LEVEL_OUT_OF_BORDER)
				{
					retVal = restorePersistedPreviousCommand;
					if (p_Event.MessageSet)
					{
						if (restorePersistedPreviousCommand)//the current state was entered because of a new level-changed sensor event
						{
							//there's a persistent cmd-context to which we must respond on the UI callback
							command.AssembleResult(new CResponse(ECommand.C__CMD_GET_LEVELSTATUS, p_Event.ErrorCode));
						}
						p_Context.ChangeState(CStateOffLevel.Instance);
					}
					else
					{
						p_Context.ChangeState(CStateMeasuringAngle.Instance, p_Context.GetAction((uint)EState.C_ST_MEASURING_ANGLE));
					}
				}
				else if (p_Event.GetSystemWarning() == ESystemWarning.C__WARN_WARNING_LEVEL_TOO_BIG)
				{
					retVal = false;
					p_Context.ChangeState(this);
				}
				else if (p_Event.GetSystemWarning() == ESystemWarning.C__WARN_CALIBRATION_NEEDED)
				{
					retVal = false;
					// Handle "UW level sensor calib required" event
					p_Context.ChangeState(CStateCalibratingLevelSensor.Instance);
				}
				else
				{
					retVal = false;
					implementation.Logger.Warn(string.Format("unhandled system event (state={0} type={1} bit={2}) processed in state StateGettingLevelStatus",
															 p_Event.MessageSet.ToString(), p_Event.MessageType.ToString(), p_Event.BitNumber));
					p_Context.ChangeState(this);
				}
			}
			else
			{
				retVal = false;
				implementation.Logger.Warn(string.Format("unhandled system event (state={0} type={1} bit={2}) processed in state StateGettingLevelStatus",
														 p_Event.MessageSet.ToString(), p_Event.MessageType.ToString(), p_Event.BitNumber));
				p_Context.ChangeState(this);
			}

			return retVal;
		}
		#endregion
	}
}
