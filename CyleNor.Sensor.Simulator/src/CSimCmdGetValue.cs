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
                EDataIdentifier dataIdentifier32 = (EDataIdentifier)this.ValueParams[0].GetIntValue();

                StringBuilder sslPlus32 = new StringBuilder("get: ");

                DateTime now = DateTime.UtcNow;
                Random random = new Random((int)now.Ticks);

                switch (dataIdentifier32)
                {
                    case EDataIdentifier.IpAddr:
                        sslPlus32.Append(ValueParams[0].GetStringValue());
                        sslPlus32.Append(":#");
                        sslPlus32.Append(CConfiguration.Instance.SystemSettings.IPAddrEther);
                        break;

                    case EDataIdentifier.TcpCmdPort:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(CConfiguration.Instance.SystemSettings.TcpCmdPort);
                        break;

                    case EDataIdentifier.TcpEvtPort:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(CConfiguration.Instance.SystemSettings.TcpEvtPort);
                        break;

                    case EDataIdentifier.UdpCmdPort:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(CConfiguration.Instance.SystemSettings.UdpCmdPort);
                        break;

                    case EDataIdentifier.WlanChn:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(CConfiguration.Instance.SystemSettings.WlanChannel);
                        break;

                    case EDataIdentifier.Hz:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(sensorInterface.SensorData.AxisData(EPositionAxis.Horizontal).Angle.ToString("e"));
                        break;

                    case EDataIdentifier.HTime:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(sensorInterface.SensorData.OperatingHours.ToString("e"));
                        break;

                    case EDataIdentifier.SN:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str(sensorInterface.SensorData.SerialNumber));
                        break;

                    case EDataIdentifier.Equipment:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str(sensorInterface.SensorData.EquipmentNumber));
                        break;

                    case EDataIdentifier.TiltSensitivityMode:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str((int)sensorInterface.SensorData.LevelSensitivity));
                        break;

                    case EDataIdentifier.SysErr:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str(((int)sensorInterface.SensorData.GetErrors())));
                        break;

                    case EDataIdentifier.SysWarn:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str(((int)sensorInterface.SensorData.GetWarnings())));
                        break;

                    case EDataIdentifier.PcbNr:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(random.NextDouble().ToString("e"));
                        break;

                    case EDataIdentifier.VInd:
                    case EDataIdentifier.VIndTk:
                    case EDataIdentifier.UsrVInd:
                    case EDataIdentifier.CamLasX:
                    case EDataIdentifier.CamLasY:
                    case EDataIdentifier.UsrCamLasX:
                    case EDataIdentifier.UsrCamLasY:
                        // the simulated angles have no index error and the camera no offset to the laser
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(0.0.ToString("e"));
                        break;

                    case EDataIdentifier.SwVers:
                    case EDataIdentifier.EdmVersion:
                    case EDataIdentifier.Device:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":#");
                        sslPlus32.Append(Enum.GetName(typeof(EDataIdentifier), dataIdentifier32));
                        break;

                    default:
                        sslPlus32.Append("@E0997");
                        return new CMessage(sslPlus32.ToString(), responseStr);
                }

                message = new CMessage(sslPlus32.ToString(), responseStr);
            }
            else
            {
                message = new CMessage("@E0998", responseStr);
            }

            return message;
        }
    }
}
