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
                    case EDataIdentifier.IpAddressEthernet:
                        sslPlus32.Append(ValueParams[0].GetStringValue());
                        sslPlus32.Append(":#");
                        sslPlus32.Append(CConfiguration.Instance.SystemSettings.IPAddrEther);
                        break;

                    case EDataIdentifier.TcpipPortServerCommand:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(CConfiguration.Instance.SystemSettings.TcpCmdPort);
                        break;

                    case EDataIdentifier.TcpipPortServerEvent:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(CConfiguration.Instance.SystemSettings.TcpEvtPort);
                        break;

                    case EDataIdentifier.UdpipPortCommand:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(CConfiguration.Instance.SystemSettings.UdpCmdPort);
                        break;

                    case EDataIdentifier.PortSerial:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append("0");
                        break;

                    case EDataIdentifier.OperatingHours:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(sensorInterface.SensorData.OperatingHours.ToString("e"));
                        break;

                    case EDataIdentifier.SerialNumber:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str(sensorInterface.SensorData.SerialNumber));
                        break;

                    case EDataIdentifier.SerialNumberComputerBox:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(random.NextDouble().ToString("e"));
                        break;

                    case EDataIdentifier.FirmwareVersion:
                    case EDataIdentifier.OpticalDistanceMeterVersion:
                    case EDataIdentifier.SensorTypeName:
                    case EDataIdentifier.SensorTypeVariant:
                    case EDataIdentifier.HardwareVersionMainboard:
                    case EDataIdentifier.HardwareVersionMotorHorizontal:
                    case EDataIdentifier.HardwareVersionMotorVertical:
                    case EDataIdentifier.HardwareVersionCamera:
                    case EDataIdentifier.LaserPointerVersion:
                    case EDataIdentifier.LaserPointerVersionHardware:
                    case EDataIdentifier.LaserPointerVersionSoftware:
                    case EDataIdentifier.CameraVersion:
                    case EDataIdentifier.CameraVersionHardware:
                    case EDataIdentifier.CameraVersionSoftware:
                    case EDataIdentifier.CameraVersionFpga:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":#");
                        sslPlus32.Append(Enum.GetName(typeof(EDataIdentifier), dataIdentifier32));
                        break;

                    case EDataIdentifier.FirmwareModifiedVersion:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":0");
                        break;

                    case EDataIdentifier.FirmwareDateTime:
                    case EDataIdentifier.FirmwareBuildDateTime:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str(random.Next(999999999)));
                        break;

                    case EDataIdentifier.FirmwareChecksum:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(100000000);
                        break;

                    case EDataIdentifier.SensorTypeGeodetic:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":#3DDisto");
                        break;

                    case EDataIdentifier.StateVersion:
                    case EDataIdentifier.StateMotmanFhfControlVersion:
                    case EDataIdentifier.StateMotmanAziControlVersion:
                    case EDataIdentifier.StateMotmanAziVersion:
                    case EDataIdentifier.StateMessbkgrndControlVersion:
                    case EDataIdentifier.StateMessbkgrndParameterVersion:
                    case EDataIdentifier.StateMessbkgrndDistanceMeter:
                    case EDataIdentifier.StateMessbkgrndMeasurementDataVersion:
                    case EDataIdentifier.StateMessbkgrndEdmDataVersion:
                    case EDataIdentifier.StateKombiVersion:
                    case EDataIdentifier.StateKombiParameterVersion:
                    case EDataIdentifier.StateFbklggrndControlVersion:
                    case EDataIdentifier.StateFmkStatusVersion:
                    case EDataIdentifier.StateFmkParameterVersion:
                    case EDataIdentifier.StateFmkMeasureVersion:
                    case EDataIdentifier.StateMeasurementImageInfoVersion:
                    case EDataIdentifier.StateMeasurementImageControlVersion:
                    case EDataIdentifier.StateEdmOpticalSystemParameterVersion:
                    case EDataIdentifier.StateEdmUserInterfaceDataVersion:
                    case EDataIdentifier.StateDataProcessingVersion:
                    case EDataIdentifier.StateEventVersion:
                    case EDataIdentifier.StateUlfVersion:
                    case EDataIdentifier.StateAlignmentVersion:
                    case EDataIdentifier.StateAlignmentDataVersion:
                    case EDataIdentifier.StateTiltVersion:
                    case EDataIdentifier.StateCameraVersion:
                    case EDataIdentifier.StateCompassVersion:
                    case EDataIdentifier.StateMotorVersion:
                    case EDataIdentifier.StateBatteryVersion:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(random.NextDouble().ToString("e"));
                        break;

                    case EDataIdentifier.ErrorData:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str(((int)sensorInterface.SensorData.GetErrors())));
                        break;

                    case EDataIdentifier.WarningData:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str(((int)sensorInterface.SensorData.GetWarnings())));
                        break;

                    case EDataIdentifier.LaserPointerStrength:
                    case EDataIdentifier.LaserPointerStrengthMinimum:
                    case EDataIdentifier.LaserPointerStrengthNominal:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(random.NextDouble().ToString("e"));
                        break;

                    case EDataIdentifier.LaserPointerType:
                    case EDataIdentifier.LaserPointerTypeSecondary:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        int sensorType = (random.Next(10)) + 1;
                        sslPlus32.Append(Str(sensorType));
                        break;

                    case EDataIdentifier.DistmeterTypeRcs:
                    case EDataIdentifier.DistmeterTypeCcr:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        int distMeterType = random.Next(7195) + 5;
                        sslPlus32.Append(Str(distMeterType));
                        break;

                    case EDataIdentifier.DistmeterVersionHardware:
                    case EDataIdentifier.DistmeterVersionHardwareCcr:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        int distMeterVersionHardware = random.Next(99) + 1;
                        sslPlus32.Append(Str(distMeterVersionHardware));
                        break;

                    case EDataIdentifier.DistmeterVersionSoftware:
                    case EDataIdentifier.DistmeterVersionFpga:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        int distMeterVersionSoftwareFPGA = random.Next(9) + 1;
                        sslPlus32.Append(Str(distMeterVersionSoftwareFPGA));
                        break;

                    case EDataIdentifier.DistmeterOperatingTime:
                    case EDataIdentifier.DistmeterOperatingTimeCcr:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        int distMeterOperatingTime = random.Next(1);
                        sslPlus32.Append(Str(distMeterOperatingTime));
                        break;

                    case EDataIdentifier.DistmeterOptimumSerialNumber:
                    case EDataIdentifier.DistmeterModuleSerialNumber:
                    case EDataIdentifier.CameraModuleSerialNumber:
                    case EDataIdentifier.TiltSensorSerialNumber:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str(random.Next(999999999)));
                        break;

                    case EDataIdentifier.DistmeterInitialLaserPointerIntensity:
                    case EDataIdentifier.EdmMeasuringFrequency:
                    case EDataIdentifier.EdmSignalStrength:
                    case EDataIdentifier.EdmTemperature:
                    case EDataIdentifier.EdmModuleStatus:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(random.NextDouble().ToString("e"));
                        break;

                    case EDataIdentifier.LaserDistanceMeterMeasurementPast:
                    case EDataIdentifier.LaserDistanceMeterApproval:
                    case EDataIdentifier.SensorLocked:
                    case EDataIdentifier.LaserDistanceMeterCalibrated:
                    case EDataIdentifier.LaserDistanceMeterTested:
                    case EDataIdentifier.LaserDistanceMeterLocked:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str(random.Next(1)));
                        break;

                    case EDataIdentifier.StateCombinationCheck:
                    case EDataIdentifier.EdmMeasuringProgram:
                    case EDataIdentifier.EdmModuleControl:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(random.NextDouble().ToString("e"));
                        break;
                    case EDataIdentifier.EdmSettingForWindow:
                    case EDataIdentifier.EdmSettingForTarget:
                        sslPlus32.Append(Str(ValueParams[0].GetIntValue()));
                        sslPlus32.Append(":");
                        sslPlus32.Append(Str(random.Next(2)));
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
