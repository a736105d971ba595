/*
 * Applies the simulator's set commands for image zoom, image brightness, axis direction and laser
 * mode to the writable simulated sensor data. Each is acknowledged with its command prefix
 * followed by ": !". Each value comes from the first character of a parameter string, cast to byte
 * and then to the target enum. Commands without a case here return null instead of a message.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
    public class CSimCmdSetValue : CCmd
    {
        public CSimCmdSetValue(string commandStr, ECommand command, System.Collections.Generic.List<CToken> parameters)
            : base(commandStr, command, parameters)
        {
        }

        public override CMessage Execute(StateMachineContext context)
        {
            CMessage message;

            CSimSensorImplementation sensorImplementation = (CSimSensorImplementation)context;
            CSimSensorInterface sensorInterface = (CSimSensorInterface)sensorImplementation.GetInterface();

            string responseStr = string.Empty;

            switch (Command)
            {
                case ECommand.ImageZoom:
                {
                    string imageZoom = this.ValueParams[0].GetStringValue();
                    // Takes the character code of the first character, e.g. "2" gives 50. Codes
                    // above 255 keep only their low byte, and an empty string throws
                    // IndexOutOfRangeException.
                    EImageZoom imageZoomEnum = (EImageZoom)(byte)imageZoom[0];
                    sensorInterface.AccessibleSensorData.ImageZoom = imageZoomEnum;
                    message = new CMessage("iz: !", responseStr);
                }
                    break;

                case ECommand.ImageBrightness:
                {
                    string imageBrightness = this.ValueParams[0].GetStringValue();
                    EImageBrightness imageBrightnessEnum = (EImageBrightness)(byte)imageBrightness[0];
                    sensorInterface.AccessibleSensorData.ImageBrightness = imageBrightnessEnum;
                    message = new CMessage("ib: !", responseStr);
                }
                    break;

                case ECommand.PositionDirection:
                {
                    string axisId = this.ValueParams[0].GetStringValue();
                    string direction = this.ValueParams[1].GetStringValue();

                    // The direction written here is what each CSimAxis tick reads to decide
                    // whether to add to or subtract from that axis angle.
                    EPositionDirection pdirection = (EPositionDirection)(byte)direction[0];

                    // "H" and "V" select one axis; any other axis id, compared case-sensitively,
                    // sets both axes.
                    if (axisId == "H")
                    {
                        sensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).Direction =
                            pdirection;
                    }
                    else
                    {
                        if (axisId == "V")
                        {
                            sensorInterface.AccessibleSensorData.AccessibleAxisData(
                                EPositionAxis.Vertical).Direction = pdirection;
                        }
                        else
                        {
                            sensorInterface.AccessibleSensorData.AccessibleAxisData(
                                EPositionAxis.Horizontal).Direction = pdirection;
                            sensorInterface.AccessibleSensorData.AccessibleAxisData(
                                EPositionAxis.Vertical).Direction = pdirection;
                        }
                    }
                    message = new CMessage("pd: !", responseStr);
                }
                    break;

                case ECommand.LaserMode:
                {
                    string powerMode = this.ValueParams[0].GetStringValue();
                    ELaserMode powerModeEnum = (ELaserMode)(byte)(powerMode[0]); //first byte
                    sensorInterface.AccessibleSensorData.LaserMode = powerModeEnum;
                    message = new CMessage("la: !", responseStr);
                }
                    break;

                default:
                    // Callers get null, not an error reply, for any command without a case above.
                    message = null;
                    break;
            }

            return message;
        }
    }
}
