/*
 * Answers the simulator's system commands by building a reply that starts with the command text
 * and ": ", then appends either data items or "!". The PIN is kept in the simulated sensor data
 * and battery values are read from it, while temperatures come from the fixed constant. The height
 * index is computed from the raw angles supplied, and a WLAN channel in a set value command is
 * written to the shared configuration. Commands built from a token list read ValueParams, and
 * those built from keyed data read DataParams, so each case must be created through the
 * constructor that matches its parameter form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// Simulates the system commands: ping, PIN/PUK, battery, temperatures, height index, setting and saving values.
    /// </summary>
    public class CSimCmdSystem : CCmd
    {
        /// <summary>
        /// Temperature of all simulated sensors in degree celsius
        /// </summary>
        private const double Temperature = 20.0;

        /// <summary>
        /// Used for commands whose parameters arrive as a token list, such as ping, PIN, PUK,
        /// battery, temperature and saving; the list may be empty.
        /// </summary>
        public CSimCmdSystem(string commandStr, ECommand command, List<CToken> parameters)
            : base(commandStr, command, parameters)
        {
        }

        /// <summary>
        /// Used for commands whose parameters arrive keyed by data identifier, such as set value
        /// and the height index.
        /// </summary>
        public CSimCmdSystem(string commandStr, ECommand command, Dictionary<EDataIdentifier, CToken> parameters)
            : base(commandStr, command, parameters)
        {
        }

        public override CMessage Execute(StateMachineContext context)
        {
            CSimSensorImplementation sensorImplementation = (CSimSensorImplementation)context;
            CSimSensorInterface sensorInterface = (CSimSensorInterface)sensorImplementation.GetInterface();
            StringBuilder response = new StringBuilder(CommandStr);
            response.Append(": ");

            switch (Command)
            {
                case ECommand.Pin:
                    {
                        // The first parameter's character is narrowed to a byte and cast to
                        // EPinAction; an action outside the four cases below leaves the reply as
                        // just the command text and ": ".
                        EPinAction action = (EPinAction)(byte)ValueParams[0].GetCharValue();
                        // The PIN number is optional; without a second parameter it is -1, which
                        // Set then stores and Check compares against.
                        int pin = ValueParams.Count > 1 ? ValueParams[1].GetIntValue() : -1;
                        switch (action)
                        {
                            case EPinAction.Status:
                                // 0: no PIN set, 3: PIN set and entered in this session
                                response.Append(Str((int)EDataIdentifier.PinState));
                                response.Append(":");
                                // The reported status depends only on whether the stored PIN is
                                // zero.
                                response.Append(sensorInterface.AccessibleSensorData.Pin == 0 ? "0" : "3");
                                break;
                            case EPinAction.Set:
                                sensorInterface.AccessibleSensorData.Pin = pin;
                                response.Append("!");
                                break;
                            case EPinAction.Check:
                                if (pin != sensorInterface.AccessibleSensorData.Pin)
                                {
                                    // A wrong PIN is reported as an invalid parameter value error,
                                    // so no reply text is returned.
                                    throw new CExceptionCommandInterface(CommandInterface.ID.IdeInvalidParameterValue, CommandStr, 0);
                                }
                                response.Append("!");
                                break;
                            case EPinAction.Get:
                                response.Append(Str((int)EDataIdentifier.Pin));
                                response.Append(":");
                                response.Append(Str(sensorInterface.AccessibleSensorData.Pin));
                                break;
                        }
                    }
                    break;

                case ECommand.GetBattery:
                    response.Append(Str((int)EDataIdentifier.BatV));
                    response.Append(":");
                    // The "e" format writes scientific notation with six decimals, so 12.5 becomes
                    // "1.250000e+001".
                    response.Append(sensorInterface.SensorData.BatteryState.Voltage.ToString("e"));
                    response.Append(" ");
                    response.Append(Str((int)EDataIdentifier.BatS));
                    response.Append(":");
                    response.Append(Str(sensorInterface.SensorData.BatteryState.ChargingLevel));
                    break;

                case ECommand.GetTemperature:
                    response.Append(Str((int)EDataIdentifier.HzTemp));
                    response.Append(":");
                    // All three temperatures repeat the constant, each written as "2.000000e+001".
                    response.Append(Temperature.ToString("e"));
                    response.Append(" ");
                    response.Append(Str((int)EDataIdentifier.VTemp));
                    response.Append(":");
                    response.Append(Temperature.ToString("e"));
                    response.Append(" ");
                    response.Append(Str((int)EDataIdentifier.EdmTemp));
                    response.Append(":");
                    response.Append(Temperature.ToString("e"));
                    break;

                case ECommand.CalcHeightIndex:
                    {
                        // the two faces read V1 = V + i and V2 = 2 PI - V + i: the index error i is half
                        // their excess over 2 PI, added to the index the raw angles were read with
                        double index = DataParams[EDataIdentifier.VIndTk].GetDoubleValue() +
                            (DataParams[EDataIdentifier.VRaw].GetDoubleValue() + DataParams[EDataIdentifier.VRaw2].GetDoubleValue() - 2.0 * Math.PI) / 2.0;
                        // For example, VIndTk 0, VRaw 1.5 and VRaw2 equal to 2π - 1.5 + 0.002 give
                        // 0.002 / 2, so the reply carries 0.001 as VInd.
                        response.Append(Str((int)EDataIdentifier.VInd));
                        response.Append(":");
                        response.Append(index.ToString("e"));
                    }
                    break;

                case ECommand.SetValue:
                    // the WLAN channel is kept in the settings, where get reads it; other values are acknowledged only
                    if (DataParams.ContainsKey(EDataIdentifier.WlanChn))
                        CConfiguration.Instance.SystemSettings.WlanChannel = DataParams[EDataIdentifier.WlanChn].GetIntValue();
                    // The acknowledgement is sent whether or not a WLAN channel was included.
                    response.Append("!");
                    break;

                default:
                    // ping, PUK and save values are acknowledged only
                    response.Append("!");
                    // Any command not matched above also gets "!", including the calibration save
                    // and reset commands that the factory routes here.
                    break;
            }

            // The second part is empty, as in the other simulator replies.
            return new CMessage(response.ToString(), string.Empty);
        }
    }
}
