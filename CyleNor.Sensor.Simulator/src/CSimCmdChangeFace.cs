using System;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

using System.Collections.Generic;

namespace CyleNor.Sensor.Simulator
{
	///<summary>
	///Forks a simulated 3DD Instrument change face command
	///</summary>
	public class CSimCmdChangeFace : CCmdChangeFace
	{//cc CSimCmdChangeFace
		#region | Constructors |

		/// <summary>
		/// Constructor of the command class
		/// </summary>
		/// <param name="commandStr">A sting representation of a command to be sent to the 3DD Instrument.</param>
		/// <param name="command">The command to be sent to the 3DD Instrument.</param>
		public CSimCmdChangeFace(string commandStr, ECommand command) :
			base(commandStr, command)
		{
		}
		#endregion

		/// <summary>
		/// Execute a current commad in a current context
		/// </summary>
		/// <param name="context">Context</param>
		/// <returns>Result of the execution</returns>
		public override CMessage Execute(StateMachineContext context)
		{
			CSimSensorImplementation _SimSensorImplementation = (CSimSensorImplementation)context;
			CSimSensorInterface _SimSensorInterface = (CSimSensorInterface)_SimSensorImplementation.GetInterface();

			double pivotOldAngle = _SimSensorInterface.SensorData.AxisData(EPositionAxis.Horizontal).Angle;
			double tiltOldAngle = _SimSensorInterface.SensorData.AxisData(EPositionAxis.Vertical).Angle;
			double pivotNewAngle = CAngle.NormalAbsolute(pivotOldAngle + Math.PI);
			double tiltNewAngle = CAngle.NormalAbsolute((Math.PI * 2) - tiltOldAngle);

			double pivotChange = CAngle.GetShortest(pivotOldAngle, pivotNewAngle);
			double tiltChange = CAngle.GetShortest(tiltOldAngle, tiltNewAngle);

			Dictionary<EPositionAxis, double> LocalNewAbsAngles = new Dictionary<EPositionAxis, double>();
			LocalNewAbsAngles.Add(EPositionAxis.Horizontal, pivotChange);
			LocalNewAbsAngles.Add(EPositionAxis.Vertical, tiltChange);

			if (! _SimSensorImplementation.IsEventInterfaceEnabled())
			{
				_SimSensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).State =
					EAxisState.Moving;
				_SimSensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).State =
					EAxisState.Moving;

				_SimSensorImplementation.SimulateMotionDelay(LocalNewAbsAngles);

				_SimSensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).State =
					EAxisState.Stopped;
				_SimSensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).State =
					EAxisState.Stopped;

				_SimSensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).Angle = pivotNewAngle;
				_SimSensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).Angle = tiltNewAngle;
			}
			else // with simulated events
			{
				// Remember the delay parameters
				_SimSensorImplementation.SetEventDelays(LocalNewAbsAngles);

				//schedule motion events
				_SimSensorImplementation.AddEvents(LocalNewAbsAngles);

				// update axis angles
				LocalNewAbsAngles[EPositionAxis.Horizontal] = pivotNewAngle;
				LocalNewAbsAngles[EPositionAxis.Vertical]  = tiltNewAngle;

				_SimSensorImplementation.SetDesiredAbsoluteAngles(LocalNewAbsAngles);
			}

			return base.Execute(context);
		}
	}//cc CSimCmdChangeFace
}
