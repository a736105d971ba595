/*
 * Wraps a battery-state-changed event as a command for the sensor state machine. When the command
 * is run, Execute passes the stored event to the current state's BatteryStateChanged and always
 * reports true.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.EventInterface;

namespace CyleNor.Sensor.SystemInterface
{
	/// <summary>
	///  Command object implementation for -EV_BATTERY_STATE_CHANGED-
	/// </summary>
	internal class CCommandBatteryStateChanged : CCommandSensor
	{
		private readonly CSensorEventBatteryStateChanged _Event;

		/// <summary>
		///  Event
		/// </summary>
		public CSensorEventBatteryStateChanged Event
		{
			get { return _Event; }
		}
		
		/// <summary>
		///  Constructor
		/// </summary>
		public CCommandBatteryStateChanged(StateMachineContext p_Context,
			CSensorEventBatteryStateChanged p_Event)
			: base(p_Context)
		{
			_Event = p_Event;
		}

		/// <summary>
		///  Execute
		/// </summary>
		public override bool Execute(SubsystemState p_CurrentState)
		{
			// The cast throws InvalidCastException if the machine is in a state that is not a
			// CStateSensor.
			CStateSensor _State = (CStateSensor)p_CurrentState;
			_State.BatteryStateChanged(_Context, Event);
			return true;
		}
	}
}
