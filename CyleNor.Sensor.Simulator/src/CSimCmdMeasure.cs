/*
 * Answers the simulator's measure commands by taking one reading from the scene held in the
 * simulator's sensor data and formatting it as a text reply. Execute casts the context to the
 * simulator implementation and reaches the scene through its interface. It derives a status digit
 * from the level mode and then switches on Command. Each case starts with its own prefix, appends
 * identifier:value pairs in scientific notation, or appends a fixed error code when no scene,
 * reading or distance is available. Commands other than the six handled return null instead of a
 * message.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System.Collections.Generic;
using System.Text;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// This class implements simulator the Measure command.
    /// </summary>
    public class CSimCmdMeasure : CCmd
    {
        /// <summary>
        /// Constructor for CSimCmdMeasure
        /// </summary>
        /// <param name="commandStr">Command-string</param>
        /// <param name="command">Command identifier</param>
        public CSimCmdMeasure(string commandStr, ECommand command) : base(commandStr, command, new List<CToken>()) {}

        /// <summary>
        /// Constructor for CSimCmdMeasure
        /// </summary>
        /// <param name="commandStr">Command-string</param>
        /// <param name="command">Command identifier</param>
        /// <param name="parameters">Paremeters for the command</param>
        public CSimCmdMeasure(string commandStr, ECommand command, List<CToken> parameters) : base(commandStr, command, parameters) {}

        #region Methods

        /// <summary>
        /// Execute the command
        /// </summary>
        /// <param name="context">StateMachine on which to execute this command</param> 
        public override CMessage Execute(StateMachineContext context)
        {
            // Every handled case assigns this before it breaks; the default case returns directly,
            // so nothing reaches the final return unassigned.
            CMessage resultCommand;

            //cast the statemachine from context o the implementation
            CSimSensorImplementation contextImpl = (CSimSensorImplementation)context;
            //cast the interface from machine to simulator
            CSimSensorInterface simInterface = (CSimSensorInterface)contextImpl.GetInterface();
            //make an empty string
            string input = string.Empty;
            // get the Scene from the data from the simulator
            CSimScene sceneData = ((CSimSensorData)simInterface.SensorData).Scene;

            //mi: [-0.2650438e-3 -0.2760253e-3] @E9993 
            string result = simInterface.SensorData.LevelMode == ELevelMode.Disabled ? "5" : "1";

            // Each case reads exactly one measurement from the scene. Incline, angle and polar
            // replies also carry the status digit, while the raw replies never do.
            switch (Command)
            {
                case ECommand.MeasureIncline:
                    {
                        // The reading starts as null so that a missing scene and a null reading
                        // from the scene both end in the same error branch below.
                        CSensorIncline lastMeasurement = null;
                        if (sceneData != null)
                        {
                            lastMeasurement = sceneData.MeasureIncline();
                        }
                        
                        // A successful reply looks like "mi: " followed by the IHz, ILen, ICross
                        // and IState pairs, each written as identifier, colon and value, separated
                        // by single spaces.
                        StringBuilder commandStr = new StringBuilder("mi:");

                        if (lastMeasurement != null)
                        {
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.IHz));
                            commandStr.Append(":");
                            // The "e" format gives six decimals and an exponent of at least three
                            // digits in the current culture, for example 0.00026 becomes
                            // 2.600000e-004.
                            commandStr.Append(lastMeasurement.IHz.ToString("e"));
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.ILen));
                            commandStr.Append(":");
                            commandStr.Append(lastMeasurement.ILen.ToString("e")); 
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.ICross));
                            commandStr.Append(":");
                            commandStr.Append(lastMeasurement.ICross.ToString("e"));
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.IState));
                            commandStr.Append(":");
                            // The status digit is "5" when the sensor's LevelMode is Disabled and
                            // "1" otherwise.
                            commandStr.Append(result);
                        }
                        else
                        {
                            //measurement failed data not available
                            commandStr.Append(" @E9993");
                        }
                        
                        resultCommand = new CMessage(commandStr.ToString(), input);

                        break;
                    }
                case ECommand.MeasureRawIncline:
                    {
                        CSensorIncline lastMeasurement = null;
                        if (sceneData != null)
                        {
                            // The raw incline reply has the same three inclination pairs as the
                            // incline reply but no IState pair.
                            lastMeasurement = sceneData.MeasureRawIncline();
                        }

                        StringBuilder commandStr = new StringBuilder("mri:");

                        if (lastMeasurement != null)
                        {
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.IHz));
                            commandStr.Append(":");
                            commandStr.Append(lastMeasurement.IHz.ToString("e"));
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.ILen));
                            commandStr.Append(":");
                            commandStr.Append(lastMeasurement.ILen.ToString("e"));
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.ICross));
                            commandStr.Append(":");
                            commandStr.Append(lastMeasurement.ICross.ToString("e"));
                        }
                        else
                        {
                            //measurement failed data not available
                            commandStr.Append(" @E9992");
                        }

                        resultCommand = new CMessage(commandStr.ToString(), input);

                        break;
                    }
                case ECommand.MeasureAngle:
                    {
                        CSensorDirection lastMeasurement;
                        StringBuilder commandStr = new StringBuilder("ma:");

                        // Here only the scene is checked, and the direction returned by
                        // MeasureAngle is formatted directly.
                        if (sceneData != null)
                        {
                            // The angle reply lists Hz, V, NiHz and NiV, then the status digit.
                            lastMeasurement = sceneData.MeasureAngle();
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.Hz));
                            commandStr.Append(":");
                            commandStr.Append(lastMeasurement.Hz.ToString("e"));
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.V));
                            commandStr.Append(":");
                            commandStr.Append(lastMeasurement.V.ToString("e"));
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.NiHz));
                            commandStr.Append(":");
                            commandStr.Append(lastMeasurement.NiHz.ToString("e"));
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.NiV));
                            commandStr.Append(":");
                            commandStr.Append(lastMeasurement.NiV.ToString("e"));
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.IState));
                            commandStr.Append(":");
                            commandStr.Append(result);
                        }
                        else
                        {
                            //measurement failed data not available
                            commandStr.Append(" @E9992");
                        }
                            
                        resultCommand = new CMessage(commandStr.ToString(), input);
                    
                        break;
                    }
                case ECommand.MeasureRawAngle:
                    {
                        CSensorRawDirection lastMeasurement;
                        StringBuilder commandStr = new StringBuilder("mra:");

                        if (sceneData != null)
                        {
                            // The raw angle reply carries only RawHz and RawV under the HzRaw and
                            // VRaw identifiers, with no status digit.
                            lastMeasurement = sceneData.MeasureRawAngle();
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.HzRaw));
                            commandStr.Append(":");
                            commandStr.Append(lastMeasurement.RawHz.ToString("e"));
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.VRaw));
                            commandStr.Append(":");
                            commandStr.Append(lastMeasurement.RawV.ToString("e"));

                        }
                        else
                        {
                            //measurement failed data not available
                            commandStr.Append(" @E9991");
                        }

                        resultCommand = new CMessage(commandStr.ToString(), input);

                        break;
                    }
                case ECommand.MeasurePolar:
                    {
                        CSensorPoint lastMeasurement;
                        StringBuilder commandStr = new StringBuilder("mp:");

                        if (sceneData != null)
                        {
                            lastMeasurement = sceneData.MeasurePolar();

                            // A NaN distance replaces the whole field list with @E0101, so no
                            // angles are reported in that case either.
                            if (double.IsNaN(lastMeasurement.Dist))
                            {
                                commandStr.Append(" @E0101");
                            }
                            else
                            {
                                // A successful polar reply has the angle reply's four pairs plus
                                // Dist and then IState, six pairs in all.
                                commandStr.Append(" ");
                                commandStr.Append(Str((byte)EDataIdentifier.Hz));
                                commandStr.Append(":");
                                commandStr.Append(lastMeasurement.Hz.ToString("e"));
                                commandStr.Append(" ");
                                commandStr.Append(Str((byte)EDataIdentifier.V));
                                commandStr.Append(":");
                                commandStr.Append(lastMeasurement.V.ToString("e"));
                                commandStr.Append(" ");
                                commandStr.Append(Str((byte)EDataIdentifier.NiHz));
                                commandStr.Append(":");
                                commandStr.Append(lastMeasurement.NiHz.ToString("e"));
                                commandStr.Append(" ");
                                commandStr.Append(Str((byte)EDataIdentifier.NiV));
                                commandStr.Append(":");
                                commandStr.Append(lastMeasurement.NiV.ToString("e"));
                                commandStr.Append(" ");
                                commandStr.Append(Str((byte)EDataIdentifier.Dist));
                                commandStr.Append(":");
                                commandStr.Append(lastMeasurement.Dist.ToString("e"));
                                commandStr.Append(" ");
                                commandStr.Append(Str((byte)EDataIdentifier.IState));
                                commandStr.Append(":");
                                commandStr.Append(result);
                            }
                        }
                        else
                        {
                            //measurement failed data not available
                            commandStr.Append(" @E9990");
                        }
                        
                        resultCommand = new CMessage(commandStr.ToString(), input);

                        break;
                    }
                case ECommand.MeasureRawDistance:
                    {
                        // The raw distance is a plain double, so only the scene needs a null
                        // check.
                        double lastMeasurement;
                        StringBuilder commandStr = new StringBuilder("mrd:");

                        if (sceneData != null)
                        {
                            lastMeasurement = sceneData.MeasureRawDistance();
                            commandStr.Append(" ");
                            commandStr.Append(Str((byte)EDataIdentifier.Dist));
                            commandStr.Append(":");
                            // The distance uses the same "e" formatting as the other values, for
                            // example 12.5 becomes 1.250000e+001.
                            commandStr.Append(lastMeasurement.ToString("e"));
                        }
                        else
                        {
                            //measurement failed data not available
                            commandStr.Append(" @E9994");
                        }

                        resultCommand = new CMessage(commandStr.ToString(), input);

                        break;
                    }
                // Commands without a case here produce null rather than a message, so the caller
                // must handle a null reply.
                default:
                    {
                        return null;
                    }
            }
            // All six handled cases reach this single return with the message they built.
            return resultCommand;
        }
        #endregion //Methods
    }
}
