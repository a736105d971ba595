/*
 * Action with ID 12 that passes the stored image resolution to the command interpreter's
 * ImageLevel call and returns the sync object it produces.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionImageLevel : Action
	{
		public const uint ActionID = 12u;

		/// <summary>
		/// Keeps the enum's default value unless ImageResolution is assigned before the action
		/// executes.
		/// </summary>
		private EImageResolution _ImageResolution;

		public EImageResolution ImageResolution
		{
			get
			{
				return _ImageResolution;
			}
			set
			{
				_ImageResolution = value;
			}
		}

		public CActionImageLevel(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.ImageLevel(_ImageResolution);
		}
	}
}
