/*
 * Command with no data of its own that asks the current sensor state to fetch the battery state;
 * Execute casts the state to CStateSensor and always returns true.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CCommandGetBatteryState : CCommandSensor
	{
		public CCommandGetBatteryState(StateMachineContext p_Context)
			: base(p_Context)
		{ }

		public override bool Execute(SubsystemState p_CurrentState)
		{
			// cast state object
			CStateSensor _State = (CStateSensor)p_CurrentState;
			_State.GetBatteryState(_Context);
			return true;
		}
	}
}
