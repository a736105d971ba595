/*
 * Action with ID 20 that, when executed, asks the sensor's command interpreter for the motor
 * status of the axis set through the inherited Axis property.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionGetMotorStatus : CActionPosition
	{
		public const uint ActionID = 20u;

		public CActionGetMotorStatus(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.GetMotorStatus(base.Axis);
		}
	}
}
