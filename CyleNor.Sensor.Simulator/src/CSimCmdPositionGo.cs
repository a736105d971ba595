using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System.Collections.Generic;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// This class implements the PositionGo command.
    /// </summary>
    public class CSimCmdPositionGo : CCmdPositionGo
    {
        /// <summary>
        /// Constructor for CSimCmdPositionGo
        /// </summary>
        /// <param name="commandStr">Command-string</param>
        /// <param name="command">Command identifier</param>
        /// <param name="pParameters">Paremeters for the command</param>
        public CSimCmdPositionGo(string commandStr, ECommand command, List<CToken> pParameters) : base(commandStr, command, pParameters) {}

        #region Methods
        /// <summary>
        /// Executes the command
        /// </summary>
        /// <param name="context">StateMachine on which to execute this command</param>
        /// <returns>The response of the command</returns>
        public override CMessage Execute(StateMachineContext context)
        {
            if (Axis == EPositionAxis.Both)
            {
                StartAxis(context, EPositionAxis.Horizontal);
                StartAxis(context, EPositionAxis.Vertical);
            }
            else
            {
                StartAxis(context, Axis);
            }

            return base.Execute(context);
        }

        private void StartAxis(StateMachineContext context, EPositionAxis axis)
        {
            CSimSensorImplementation contextImpl = (CSimSensorImplementation)context;
            contextImpl.StartSimAxis(axis);
        }
        #endregion//Methods
    }
}
