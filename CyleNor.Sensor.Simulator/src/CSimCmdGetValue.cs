/*
 * Answers the simulator's get-value command. The first parameter's integer value selects an
 * EDataIdentifier, and the reply is "get: " plus that identifier, a separator and a value taken
 * from the system configuration, the simulated sensor data, a random number or a constant. Numbers
 * use the "e" format, and text values follow ":#" instead of ":". An identifier without a case
 * yields "get: @E0997", and any command other than GetValue yields "@E0998". The second CMessage
 * argument is always the empty responseStr.
 */
using System;
using System.Text;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
    public class CSimCmdGetValue : CCmd
    {
        public CSimCmdGetValue(string commandStr, ECommand command, System.Collections.Generic.List<CToken> parameters)
            : base(commandStr, command, parameters)
        {
        }

        public override CMessage Execute(StateMachineContext context)
        {
            CMessage message;

            CSimSensorImplementation sensorImplementation = (CSimSensorImplementation)context;
            CSimSensorInterface sensorInterface = (CSimSensorInterface)sensorImplementation.GetInterface();

            string responseStr = string.Empty;

            if (Command == ECommand.GetValue)
            {
                // The integer is cast straight to the enum, so a number matching none of the cases
                // below falls to the default branch.
                EDataIdentifier dataIdentifier = (EDataIdentifier)this.ValueParams[0].GetIntValue();

                StringBuilder response = new StringBuilder("get: ");

                DateTime now = DateTime.UtcNow;
                // Casting Ticks to int keeps only the low 32 bits of the tick count as the seed;
                // only the PcbNr case uses this generator.
                Random random = new Random((int)now.Ticks);

                switch (dataIdentifier)
                {
                    // Unlike the other cases, this echoes the first parameter through
                    // GetStringValue and marks the address as text with '#'.
                    case EDataIdentifier.IpAddr:
                        response.Append(ValueParams[0].GetStringValue());
                        response.Append(":#");
                        response.Append(CConfiguration.Instance.SystemSettings.IPAddrEther);
                        break;

                    case EDataIdentifier.TcpCmdPort:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        response.Append(CConfiguration.Instance.SystemSettings.TcpCmdPort);
                        break;

                    case EDataIdentifier.TcpEvtPort:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        response.Append(CConfiguration.Instance.SystemSettings.TcpEvtPort);
                        break;

                    case EDataIdentifier.UdpCmdPort:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        response.Append(CConfiguration.Instance.SystemSettings.UdpCmdPort);
                        break;

                    case EDataIdentifier.WlanChn:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        response.Append(CConfiguration.Instance.SystemSettings.WlanChannel);
                        break;

                    case EDataIdentifier.Hz:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        // Reports the live horizontal angle, which the horizontal CSimAxis timer
                        // keeps changing while it runs.
                        response.Append(sensorInterface.SensorData.AxisData(EPositionAxis.Horizontal).Angle.ToString("e"));
                        break;

                    case EDataIdentifier.HTime:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        response.Append(sensorInterface.SensorData.OperatingHours.ToString("e"));
                        break;

                    case EDataIdentifier.SN:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        response.Append(Str(sensorInterface.SensorData.SerialNumber));
                        break;

                    case EDataIdentifier.Equipment:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        response.Append(Str(sensorInterface.SensorData.EquipmentNumber));
                        break;

                    case EDataIdentifier.TiltSensitivityMode:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        response.Append(Str((int)sensorInterface.SensorData.LevelSensitivity));
                        break;

                    case EDataIdentifier.SysErr:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        response.Append(Str(((int)sensorInterface.SensorData.GetErrors())));
                        break;

                    case EDataIdentifier.SysWarn:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        response.Append(Str(((int)sensorInterface.SensorData.GetWarnings())));
                        break;

                    case EDataIdentifier.PcbNr:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        // NextDouble gives a fresh value in [0, 1) on each request instead of a
                        // stored number.
                        response.Append(random.NextDouble().ToString("e"));
                        break;

                    case EDataIdentifier.VInd:
                    case EDataIdentifier.VIndTk:
                    case EDataIdentifier.UsrVInd:
                    case EDataIdentifier.CamLasX:
                    case EDataIdentifier.CamLasY:
                    case EDataIdentifier.UsrCamLasX:
                    case EDataIdentifier.UsrCamLasY:
                        // the simulated angles have no index error and the camera no offset to the laser
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":");
                        // The "e" format uses the current culture, six decimals and a three-digit
                        // exponent, e.g. "0.000000e+000".
                        response.Append(0.0.ToString("e"));
                        break;

                    case EDataIdentifier.SwVers:
                    case EDataIdentifier.EdmVersion:
                    case EDataIdentifier.Device:
                        response.Append(Str(ValueParams[0].GetIntValue()));
                        response.Append(":#");
                        // Replies with the identifier's own enum member name as text, e.g.
                        // "SwVers".
                        response.Append(Enum.GetName(typeof(EDataIdentifier), dataIdentifier));
                        break;

                    default:
                        response.Append("@E0997");
                        // Returns early with "get: " already in the buffer, so the reply reads
                        // "get: @E0997".
                        return new CMessage(response.ToString(), responseStr);
                }

                message = new CMessage(response.ToString(), responseStr);
            }
            else
            {
                // Reached only when this object was built for a command other than GetValue.
                message = new CMessage("@E0998", responseStr);
            }

            return message;
        }
    }
}
