/*
 * Delivers an inclination-plane-changed event to the sensor state machine. Execute adds the
 * engine's level-changed sync object to the command's sync array. It then returns the result of
 * the current state's InclinationLevelChanged.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.EventInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CCommandInclinationPlaneChanged : CCommandSensor
	{
		// the event which occurred
		private readonly CSensorEventInclinationPlaneChanged _Event;

		public CSensorEventInclinationPlaneChanged Event
		{
			get { return _Event; }
		}

		public CCommandInclinationPlaneChanged(StateMachineContext p_Context,
			CSensorEventInclinationPlaneChanged p_Event)
			: base(p_Context)
		{
			_Event = p_Event;
		}

		public override bool Execute(SubsystemState p_CurrentState)
		{
			// cast state object
			CStateSensor _State = (CStateSensor)p_CurrentState;

			// get SyncObjects to unlock waiting thread
			CSensorImplementation        _Impl     = (CSensorImplementation)_Context;
			CSensorStateMachineEngine    _StatMach = (CSensorStateMachineEngine)_Impl.GetStateMachineEngine();
			// This is the same level-changed sync object that the system-message command collects.
			// It is gathered before the state handles the event, so it is in the array even if the
			// handler fails.
			_StatMach.GetLevelChangedSyncObjToSignal(ref _SyncObjArray);

			return _State.InclinationLevelChanged(_Context, Event);
		}
	}
}
