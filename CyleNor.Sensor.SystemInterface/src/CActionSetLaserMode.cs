/*
 * Action with ID 1 that hands the stored laser mode to the command interpreter's SetLaserMode call
 * and returns its sync object.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionSetLaserMode : Action
	{
		public const uint ActionID = 1u;

		/// <summary>
		/// Uses the enum's default value unless LaserMode is assigned before execution.
		/// </summary>
		private ELaserMode _LaserMode;

		public ELaserMode LaserMode
		{
			get
			{
				return _LaserMode;
			}
			set
			{
				_LaserMode = value;
			}
		}

		public CActionSetLaserMode(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.SetLaserMode(_LaserMode);
		}
	}
}
