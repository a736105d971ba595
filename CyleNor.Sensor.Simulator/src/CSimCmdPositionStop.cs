using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System.Collections.Generic;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// This class stops an axis
    /// </summary>
    public class CSimCmdPositionStop : CCmdPositionStop
    {
        /// <summary>
        /// Constructor for CSimCmdPositionStop
        /// </summary>
        /// <param name="commandStr">Command-string</param>
        /// <param name="command">Command identifier</param>
        /// <param name="pParameters">Paremeters for the command</param>
        public CSimCmdPositionStop(string commandStr, ECommand command, List<CToken> pParameters) : base(commandStr, command, pParameters) {}

        #region Methods
        /// <summary>
        /// Executes the command
        /// </summary>
        /// <param name="context">StateMachine on which to execute this command</param>
        /// <returns>The response of the command</returns>
        public override CMessage Execute(StateMachineContext context)
        {
            CSimSensorImplementation contextImpl = (CSimSensorImplementation)context;
            if (!contextImpl.IsEventInterfaceEnabled())
            {
                contextImpl.SetEventDelays(EPositionAxis.Both, -1);
            }
            else
            {
                contextImpl.SetEventDelays(Axis, 20);

                contextImpl.AddEvents(Axis);
                contextImpl.UpdateAxisState(Axis, EAxisState.Stopping);
            }

            return base.Execute(context);
        }
        #endregion//Methods
    }
}
