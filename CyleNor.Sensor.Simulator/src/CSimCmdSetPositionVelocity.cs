using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System.Collections.Generic;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// This class implements the SetPositionVelocity command.
    /// </summary>
    public class CSimCmdSetPositionVelocity : CCmdSetPositionVelocity
    {
        /// <summary>
        /// Constructor for CSimCmdSetPositionVelocity
        /// </summary>
        /// <param name="commandStr">Command-string</param>
        /// <param name="command">Command identifier</param>
        /// <param name="pParameters">Paremeters for the command</param>
        public CSimCmdSetPositionVelocity(string commandStr, ECommand command, List<CToken> pParameters) : base(commandStr, command, pParameters) {}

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
                ChangeVelocity(context, EPositionAxis.Horizontal);
                ChangeVelocity(context, EPositionAxis.Vertical);
            }
            else
            {
                ChangeVelocity(context, Axis);           
            }

            return base.Execute(context);
        }

        private void ChangeVelocity(StateMachineContext context, EPositionAxis axis)
        {
            CSimSensorImplementation contextImpl = (CSimSensorImplementation)context;
            CSimSensorInterface simInterface = (CSimSensorInterface)contextImpl.GetInterface();

            simInterface.AccessibleSensorData.AccessibleAxisData(axis).Velocity = Velocity;
            if (simInterface.SensorData.AxisData(axis).State == EAxisState.Moving)
            {
                contextImpl.ChangePositionContinuous(axis);
            }
        }
        #endregion//Methods
    }
}
