using System;
using System.Text;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
	///<summary>
	///Estimates simulated 3DD Instrument face
	///</summary>
	public class CSimCmdGetFace : CCmdGetFace
	{//cc CSimCmdGetFace
		#region | Constructors |

		/// <summary>
		/// Constructor of the command class
		/// </summary>
		/// <param name="commandStr">A sting representation of a command to be sent to the 3DD Instrument.</param>
		/// <param name="command">The command to be sent to the 3DD Instrument.</param>
		public CSimCmdGetFace(
			string commandStr,
			ECommand command)
			: base(commandStr, command)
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
			StringBuilder msgBuilder = new StringBuilder("gf: ");

			/* Start from FACE_N. If not a boundary then algorithm inside
			 * the sensor is used at this point. We just call auxiliary
			 * methods for the sake of symmetric program design. */
			double currentTilt = _SimSensorInterface.AccessibleSensorData.AccessibleAxisData(
				EPositionAxis.Vertical).Angle;
			if (currentTilt >= 0 && currentTilt < Math.PI)
			{
				msgBuilder.Append(Str((int)EDataIdentifier.Face));
				msgBuilder.Append(":");
				msgBuilder.Append(Str((int)EPositionFace.One));
			}
			else if (currentTilt >= Math.PI && currentTilt <= Math.PI * 2)
				{
					msgBuilder.Append(Str((int)EDataIdentifier.Face));
					msgBuilder.Append(":");
					msgBuilder.Append(Str((int)EPositionFace.Two));
				}
				else
					msgBuilder.Append("@E0102"); // Tilt must be in the range [0 - 2Pi].

			return new CMessage(msgBuilder.ToString(), string.Empty);
		}
	}//cc CSimCmdGetFace
}
