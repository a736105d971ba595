using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System.Collections.Generic;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// This class implements the SetImageMode command.
    /// </summary>
    public class CSimCmdSetImageMode : CCmdSetImageMode
    {
        /// <summary>
        /// Constructor for CSimCmdSetImageMode
        /// </summary>
        /// <param name="commandStr">Command-string</param>
        /// <param name="command">Command identifier</param>
        /// <param name="pParameters">Paremeters for the command</param>
        public CSimCmdSetImageMode(string commandStr, ECommand command, List<CToken> pParameters) : base(commandStr, command, pParameters){}

        #region Methods
        /// <summary>
        /// Executes the command
        /// </summary>
        /// <param name="context">StateMachine on which to execute this command</param> 
        /// <returns>The response of the command</returns>
        public override CMessage Execute(StateMachineContext context)
        {
            CSimSensorImplementation contextImpl = (CSimSensorImplementation)context;
            CSimSensorInterface simInterface = (CSimSensorInterface)contextImpl.GetInterface();

            switch (ImageMode)
            {
                case EImageMode.LiveImageEnabled:
                    {
                        contextImpl.StartUdpListener();
                        break;
                    }
                case EImageMode.LiveImageDisabled:
                    {
                        contextImpl.StopUdpListener();
                        break;
                    }
            }

            //change the data
            simInterface.AccessibleSensorData.ImageMode = ImageMode;

            return base.Execute(context);            
        }
        #endregion//Methods
    }
}
