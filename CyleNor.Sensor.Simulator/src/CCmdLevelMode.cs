/*
 * Simulates the level mode command. The constructor maps a one-letter parameter to an ELevelMode,
 * and Execute stores that mode in the simulated sensor data and queues the events the sensor sends
 * for it. Which events are queued depends on the mode and on whether the OffLevel system warning
 * is currently set. The reply is the same plain acknowledgement whatever events were queued.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System.Collections.Generic;

namespace CyleNor.Sensor.Simulator
{
    
    /// <summary>
    /// This class defines the Command CCmdLevelMode
    /// </summary>
    public class CCmdLevelMode : CCmd
    {
        #region Data Members

        /// <summary>
        /// This field is readonly and fixed by the constructor, so executing the command again
        /// applies the same mode.
        /// </summary>
        private readonly ELevelMode _mode;

        public ELevelMode Mode
        {
            get
            {
                return _mode;
            }
        }

        #endregion//Data Members


        #region Constructors

        /// <summary>
        /// public constructor for command CCmdLevelMode
        /// </summary>
        /// <param name="commandStr">command string</param>
        /// <param name="command">command ID</param>
        /// <param name="parameters">lists of parameters</param>
        public CCmdLevelMode(string commandStr, ECommand command, List<CToken> parameters): base(commandStr, command, parameters)
        {
            // Exactly one parameter is accepted; an empty list or any extra parameters raise an
            // invalid parameter count error.
            if (parameters.Count != 1)
            {
                //message this parameter is empty
                throw new CExceptionCommandInterface
                    (CommandInterface.ID.IdeInvalidParameterCount,
                    parameters.ToString(), 0);
            }

            if (parameters[0].GetStringValue() == "D") 
            { _mode = ELevelMode.Disabled;}
            else if (parameters[0].GetStringValue() == "L") 
            { _mode = ELevelMode.Suspend;} 
            else if (parameters[0].GetStringValue() == "U") 
            { _mode = ELevelMode.Resume;}
            else if (parameters[0].GetStringValue() == "E") 
            { _mode = ELevelMode.Enabled;}
            else if (parameters[0].GetStringValue() == "I") 
            { _mode = ELevelMode.Immediate;}
            else if (parameters[0].GetStringValue() == "C") 
            { _mode = ELevelMode.Calibrate;}
            else 
            {
                //message this parameter is wrong 
                throw new CExceptionCommandInterface
                    (CommandInterface.ID.IdeInvalidParameterValue,
                    parameters.ToString(), 0);
            }
        }

        #endregion//Constructors


        #region Methods

        /// <summary>
        /// Executs the command CCmdLevelMode
        /// </summary>
        /// <param name="context">StateMachine on which to execute this command</param>
        /// <returns>message that the state has changed</returns>
        public override CMessage Execute(StateMachineContext context)
        {
            //cast the statemachine from context to the implementation
            CSimSensorImplementation contextImpl = (CSimSensorImplementation)context;
            //cast the interface from machine to simulator
            CSimSensorInterface simInterface = (CSimSensorInterface)contextImpl.GetInterface();

            // The mode is stored first, for all six modes, and only then are any events queued.
            simInterface.AccessibleSensorData.LevelMode = _mode;

            // Enabling while OffLevel is already set queues only "EvLev: 4" and "EvMsg: sW 1";
            // otherwise four events are queued in the order given, ending with "EvLev: 1".
            if (_mode == ELevelMode.Enabled)
            {
                if (simInterface.SensorData.IsSet(ESystemWarning.OffLevel))
                {
                    contextImpl.AddEvents("EvLev: 4", "EvMsg: sW 1");
                }
                else
                {
                    contextImpl.AddEvents("EvMsg: sW 2", "EvLev: 4", "EvMsg: cW 2", "EvLev: 1");
                }
            }
            else if (_mode == ELevelMode.Disabled)
            {
                // Disabling queues "EvMsg: cW 1" before "EvLev: 5" only when OffLevel is set.
                if (simInterface.SensorData.IsSet(ESystemWarning.OffLevel))
                {
                    contextImpl.AddEvents("EvMsg: cW 1", "EvLev: 5");
                }
                else
                {
                    contextImpl.AddEvents("EvLev: 5");
                }               
            }
            else if (_mode == ELevelMode.Immediate)
            {
                contextImpl.AddEvents("EvLev: 1");
            }
            else if (_mode == ELevelMode.Calibrate)
            {
                contextImpl.AddEvents("EvCal: !");
            }

            // Suspend and Resume reach none of the branches above and queue no event, and every
            // mode gets this same acknowledgement.
            return new CMessage("lm: !", string.Empty);
        }

        #endregion//Methods
    }
}
