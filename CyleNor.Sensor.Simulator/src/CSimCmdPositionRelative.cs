using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System.Collections.Generic;


namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// This class implements the PositionRelative command.
    /// </summary>
    public class CSimCmdPositionRelative : CCmdPositionRelative
    {
        /// <summary>
        /// Constructor for CSimCmdPositionRelative
        /// </summary>
        /// <param name="commandStr">Command-string</param>
        /// <param name="command">Command identifier</param>
        /// <param name="pParameters">Paremeters for the command</param>
        public CSimCmdPositionRelative(string commandStr, ECommand command, Dictionary<EDataIdentifier,CToken> pParameters) : base(commandStr, command, pParameters){}
        #region Methods

        /// <summary>
        /// Executes the command
        /// </summary>
        /// <param name="context">StateMachine on which to execute this command</param>
        /// <returns>The response of the command</returns>
        public override CMessage Execute(StateMachineContext context)
        {
            SetAxisState(((CSimSensorInterface)(((CSimSensorImplementation)context).GetInterface())).AccessibleSensorData, EAxisState.Moving);

            Dictionary<EPositionAxis, double> axesDeltas = AnglesToMove;
            if (!((CSimSensorImplementation)context).IsEventInterfaceEnabled())
            {
                ((CSimSensorImplementation)context).SimulateMotionDelay(axesDeltas);
                SetAxisStateAndAngle(((CSimSensorInterface)(((CSimSensorImplementation)context).GetInterface())).AccessibleSensorData, EAxisState.Stopped);
            }
            else
            {
                ((CSimSensorImplementation)context).SetEventDelays(axesDeltas);
                ((CSimSensorImplementation)context).AddEvents(axesDeltas);

                ((CSimSensorImplementation)context).SetDesiredAbsoluteAngles(_GetDesiredAbsoluteAngles(((CSimSensorInterface)(((CSimSensorImplementation)context).GetInterface())).SensorData));
            }

            return base.Execute(context);
        }

        private Dictionary<EPositionAxis, double> _GetDesiredAbsoluteAngles(ISensorData sensorData)
        {
            Dictionary<EPositionAxis, double> desiredAbsoluteAngles = new Dictionary<EPositionAxis, double>(2);

            foreach (KeyValuePair<EPositionAxis,double> pair in AnglesToMove)
            {
                desiredAbsoluteAngles.Add(pair.Key,  sensorData.AxisData(pair.Key).Angle + pair.Value);
            }

            if (!desiredAbsoluteAngles.ContainsKey(EPositionAxis.Horizontal))
            {
                desiredAbsoluteAngles.Add(EPositionAxis.Horizontal, sensorData.AxisData(EPositionAxis.Horizontal).Angle);
            }
            if (!desiredAbsoluteAngles.ContainsKey(EPositionAxis.Vertical))
            {
                desiredAbsoluteAngles.Add(EPositionAxis.Vertical, sensorData.AxisData(EPositionAxis.Vertical).Angle);
            }
           
            return desiredAbsoluteAngles;
        }

        /// <summary>
        /// Sets all axes inside CCmd.axesToMove to the specified state
        /// </summary>
        /// <param name="simSensorData">The data to be modified</param>
        /// <param name="axisState">The new state of the axis</param>
        protected void SetAxisState(CSimSensorData simSensorData, EAxisState axisState)
        {
            List<EPositionAxis> axesToMove = AxesToMove;

            foreach (EPositionAxis axis in axesToMove)
            {
                simSensorData.AccessibleAxisData(axis).State = axisState;
            }
        }

        /// <summary>
        /// Sets all axes inside CCmd.axesToMove to the specified state and position, double axes are hardcoded
        /// </summary>
        /// <param name="simSensorData">The data to be modified</param>
        /// <param name="axisState">The new state of the axis</param>
        protected void SetAxisStateAndAngle(CSimSensorData simSensorData, EAxisState axisState)
        {
            List<EPositionAxis> axesToMove = AxesToMove;

            foreach (EPositionAxis axis in axesToMove)
            {
                simSensorData.AccessibleAxisData(axis).State = axisState;
                simSensorData.AccessibleAxisData(axis).Angle += Angle(axis);
            }
        }

        #endregion//Methods
    }
}
