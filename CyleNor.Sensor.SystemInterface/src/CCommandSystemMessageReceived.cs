/*
 * Delivers a received system message to the sensor state machine. Execute puts the engine's
 * level-changed sync object into the command's sync array and then returns the result of the
 * current state's SystemMessage for that event.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.EventInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CCommandSystemMessageReceived : CCommandSensor
	{
		// the message which was received
		private readonly CSensorEventSystemMessage _Event;

		public CSensorEventSystemMessage Event
		{
			get { return _Event; }
		}

		public CCommandSystemMessageReceived(StateMachineContext p_Context,
			CSensorEventSystemMessage p_Event)
			: base(p_Context)
		{
			_Event = p_Event;
		}

		public override bool Execute(SubsystemState p_CurrentState)
		{
			// cast state object
			CStateSensor _State = (CStateSensor)p_CurrentState;

			// get SyncObjects to unlock waiting thread
			CSensorImplementation	_Impl		= (CSensorImplementation)_Context;
			CSensorStateMachineEngine	_StatMach	= (CSensorStateMachineEngine)_Impl.GetStateMachineEngine();
			// Collects the same level-changed sync object as the inclination-plane command, so the
			// waiters on that object are tied to both kinds of event.
			_StatMach.GetLevelChangedSyncObjToSignal(ref _SyncObjArray);

			return _State.SystemMessage(_Context, _Event);
		}
	}
}
