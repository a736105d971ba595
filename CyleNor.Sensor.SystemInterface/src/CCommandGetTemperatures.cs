/*
 * Command with no data of its own that asks the current CStateSensor to fetch temperatures;
 * Execute always returns true.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CCommandGetTemperatures : CCommandSensor
	{
		public CCommandGetTemperatures(StateMachineContext p_Context)
			: base(p_Context)
		{ }

		public override bool Execute(SubsystemState p_CurrentState)
		{
			// cast state object
			CStateSensor _State = (CStateSensor)p_CurrentState;
			_State.GetTemperatures(_Context);
			return true;
		}
	}
}
