/*
 * Action with ID 3 that forwards the chosen raw-incline mode to the command interpreter's
 * MeasureRawIncline call when executed.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionMeasureRawIncline : Action
	{
		public const uint ActionID = 3u;

		/// <summary>
		/// Holds the enum's default until Mode is set, so an unset action measures in that default
		/// mode.
		/// </summary>
		private EMeasureRawInclineMode _Mode;

		public EMeasureRawInclineMode Mode
		{
			get
			{
				return _Mode;
			}
			set
			{
				_Mode = value;
			}
		}

		public CActionMeasureRawIncline(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.MeasureRawIncline(_Mode);
		}
	}
}
