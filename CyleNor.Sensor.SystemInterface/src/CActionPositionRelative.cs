/*
 * Action with ID 16 that turns the instrument by horizontal and/or vertical offsets through the
 * command interpreter. Axis, AngleType and the offset properties must be set before execution; the
 * axis picks the overload, and any command-interface exception is rethrown as a cleanup-stop
 * exception.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionPositionRelative : CActionPosition
	{
		public const uint ActionID = 16u;

		private double _HzAngle;

		private double _VAngle;

		public double HzAngle
		{
			get
			{
				return _HzAngle;
			}
			set
			{
				_HzAngle = value;
			}
		}

		public double VAngle
		{
			get
			{
				return _VAngle;
			}
			set
			{
				_VAngle = value;
			}
		}

		public CActionPositionRelative(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			try
			{
				// For a single-axis turn only that axis's offset is sent; for example, Axis
				// Horizontal sends HzAngle while VAngle is left unused.
				if (base.Axis == EPositionAxis.Horizontal)
				{
					return cSensorImplementation.CommandInterpreter.PositionRelative(base.Axis, _HzAngle, base.AngleType);
				}
				if (base.Axis == EPositionAxis.Vertical)
				{
					return cSensorImplementation.CommandInterpreter.PositionRelative(base.Axis, _VAngle, base.AngleType);
				}
				// Every other axis value turns both axes at once, by HzAngle and VAngle.
				return cSensorImplementation.CommandInterpreter.PositionRelative(_HzAngle, _VAngle, base.AngleType);
			}
			catch (CExceptionCommandInterface e)
			{
				// Wraps the failure in ExceptionCleanupStop under the relative-position error ID,
				// passing the original exception along.
				throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdePositionRelative, e);
			}
		}
	}
}
