/*
 * Carries a calibration event into the sensor state machine. Execute first puts the engine's
 * calibration-finished sync object into the command's sync array. It then returns whatever the
 * current state's CalibrationFinished reports for the event.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.EventInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CCommandCalibrationFinished : CCommandSensor
	{
		// the calibration event which occurred
		private readonly CSensorEventCalibration _Event;

		public CSensorEventCalibration Event
		{
			get { return _Event; }
		}

		public CCommandCalibrationFinished(StateMachineContext p_Context,
			CSensorEventCalibration p_Event)
			: base(p_Context)
		{
			_Event = p_Event;
		}

		public override bool Execute(SubsystemState p_CurrentState)
		{
			// cast state object
			CStateSensor _State = (CStateSensor)p_CurrentState;

			// get SyncObjects to unlock waiting thread
			CSensorImplementation _Impl = (CSensorImplementation)_Context;
			CSensorStateMachineEngine _StatMach = (CSensorStateMachineEngine)_Impl.GetStateMachineEngine();

			// The sync object is collected before the handler runs, so it is already in
			// _SyncObjArray whether the handler returns true, returns false or throws.
			_StatMach.GetCalibrationFinishedSyncObjToSignal(ref _SyncObjArray);
			return _State.CalibrationFinished(_Context, Event);
		}

	}

}
