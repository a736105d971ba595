/*
 * Action 0 that holds a level mode and, when run, sends it through the sensor's command
 * interpreter, returning the interpreter's sync object. Set LevelMode before the action runs, or
 * the enum's default value is sent.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionSetLevelMode : Action
	{
		public const uint ActionID = 0u;

		private ELevelMode _LevelMode;

		public ELevelMode LevelMode
		{
			get
			{
				return _LevelMode;
			}
			set
			{
				_LevelMode = value;
			}
		}

		public CActionSetLevelMode(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.SetLevelMode(_LevelMode);
		}
	}
}
