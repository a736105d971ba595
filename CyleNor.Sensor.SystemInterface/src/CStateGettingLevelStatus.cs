/*
 * Handles requests and sensor events while a level-status query is pending. Laser-mode and
 * position-stop requests are answered at once with code 0 and re-enter this state, and image zoom
 * goes to the shared _SetImageZoom helper. Inclination-plane events and system messages first
 * update the implementation's stored data. The handler then picks the next state from the current
 * level mode and the event: CStateMeasuringAngle, CStateReady, CStateOffLevel,
 * CStateCalibratingLevelSensor or this state again. Combinations that are not expected raise a
 * cleanup-stop.
 */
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
		/// <summary>
		/// Set by Create and cleared by Delete; Instance is null outside that span.
		/// </summary>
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
			// The request is answered here with code 0, and re-entering this state keeps the
			// level-status wait going.
			command.AssembleResult(new CResponse(ECommand.LaserMode, 0));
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
			// Gets the same immediate code-0 answer as SetLaserMode; true is returned after
			// re-entering this state.
			command.AssembleResult(new CResponse(ECommand.PositionStop, 0));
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

			// The stored inclination state is updated before any mode check, so it is recorded
			// even when the combination below throws.
			implementation.UpdateInclinationPlaneState(p_Event);

			// Enabled and Immediate are treated alike. Identical resumes angle measuring. Disabled
			// first switches level mode off and then also resumes measuring. Any other plane state
			// re-enters this state and returns false.
			if (sensor.SensorData.LevelMode == ELevelMode.Enabled
			    || sensor.SensorData.LevelMode == ELevelMode.Immediate)
			{
				if (p_Event.State == EInclinationPlaneState.Identical)
				{	// continue measuring angles in live mode
					retVal = true;
					p_Context.ChangeState(CStateMeasuringAngle.Instance, p_Context.GetAction(CActionMeasureAngle.ActionID));
				}
				else if (p_Event.State == EInclinationPlaneState.Disabled)
				{	// stop measuring angles in live mode
					implementation.UpdateLevelMode(ELevelMode.Disabled);
					retVal = true;
					p_Context.ChangeState(CStateMeasuringAngle.Instance, p_Context.GetAction(CActionMeasureAngle.ActionID));
				}
				else
				{
					retVal = false;
					p_Context.ChangeState(this);
				}
			}
			else if (sensor.SensorData.LevelMode == ELevelMode.Disabled)
			{
				// With level mode off, only a Disabled plane state is accepted; any other state is
				// escalated as a cleanup-stop.
				if (p_Event.State == EInclinationPlaneState.Disabled)
				{	// continue measuring angles in live mode
					retVal = true;
					p_Context.ChangeState(CStateMeasuringAngle.Instance, p_Context.GetAction(CActionMeasureAngle.ActionID));
				}
				else
				{
					throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeEventLevel);
				}
			}
			else if (sensor.SensorData.LevelMode == ELevelMode.Suspend)
			{
				// In Suspend mode, an Identical plane state completes the pending LevelMode
				// command with the event's error code and moves to CStateReady. Anything else is
				// escalated.
				if (p_Event.State == EInclinationPlaneState.Identical)
				{	// inside alarm range -> completed wait for position level
					retVal = true;
					command.AssembleResult(new CResponse(ECommand.LevelMode, p_Event.ErrorCode));
					p_Context.ChangeState(CStateReady.Instance);
				}
				else
				{
					throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeEventLevel);
				}
			}
			else
			{
				// Any level mode not covered above is escalated as a cleanup-stop.
				throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeEventLevel);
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
			// This flag decides both the OffLevel return value and whether the pending command is
			// answered. It is true whenever the engine holds a LevelChangedSyncObj.
			bool restorePersistedPreviousCommand = (engine.LevelChangedSyncObj != null);

			implementation.UpdateSystemMessage(p_Event);

			if (p_Event.MessageType == ESystemMessage.Warning)
			{
				if (p_Event.GetSystemWarning() == ESystemWarning.OffLevel)
				{
					// For OffLevel the result follows the flag. With LevelChangedSyncObj set and
					// the warning raised, the LevelMode command is answered and true is returned.
					// With the warning cleared, measuring resumes and the flag's value is still
					// returned.
					retVal = restorePersistedPreviousCommand;
					if (p_Event.MessageSet)
					{
						if (restorePersistedPreviousCommand)//the current state was entered because of a new level-changed sensor event
						{
							//there's a persistent cmd-context to which we must respond on the UI callback
							command.AssembleResult(new CResponse(ECommand.LevelMode, p_Event.ErrorCode));
						}
						// A raised OffLevel warning moves to CStateOffLevel whether or not a
						// command was answered.
						p_Context.ChangeState(CStateOffLevel.Instance);
					}
					else
					{
						p_Context.ChangeState(CStateMeasuringAngle.Instance, p_Context.GetAction(CActionMeasureAngle.ActionID));
					}
				}
				else if (p_Event.GetSystemWarning() == ESystemWarning.LevelSensorInitializing)
				{
					// While the level sensor initializes, the event is consumed and the wait
					// continues in this state.
					retVal = false;
					p_Context.ChangeState(this);
				}
				else if (p_Event.GetSystemWarning() == ESystemWarning.LevelSensorCalibrating)
				{
					// Calibrating returns false even though it leaves this state.
					retVal = false;
					// Handle "UW level sensor calib required" event
					p_Context.ChangeState(CStateCalibratingLevelSensor.Instance);
				}
				else
				{
					retVal = false;
					// Other warnings are only logged, and the state is re-entered unchanged.
					implementation.Logger.Warn(string.Format("unhandled system event (state={0} type={1} bit={2}) processed in state StateGettingLevelStatus",
															 p_Event.MessageSet.ToString(), p_Event.MessageType.ToString(), p_Event.BitNumber));
					p_Context.ChangeState(this);
				}
			}
			else
			{
				retVal = false;
				// Message types other than Warning are logged and handled the same way.
				implementation.Logger.Warn(string.Format("unhandled system event (state={0} type={1} bit={2}) processed in state StateGettingLevelStatus",
														 p_Event.MessageSet.ToString(), p_Event.MessageType.ToString(), p_Event.BitNumber));
				p_Context.ChangeState(this);
			}

			return retVal;
		}
		#endregion
	}
}
