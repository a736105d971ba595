using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System.Collections.Generic;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// This class implements the PositionAbsolute command.
    /// </summary>
    public class CSimCmdPositionAbsolute : CCmdPositionAbsolute
    {
        /// <summary>
        /// Constructor for CSimCmdPositionAbsolute
        /// </summary>
        /// <param name="commandStr">Command-string</param>
        /// <param name="command">Command identifier</param>
        /// <param name="pParameters">Paremeters for the command</param>
        public CSimCmdPositionAbsolute(string commandStr, ECommand command,Dictionary<EDataIdentifier,CToken> pParameters) : base(commandStr, command,pParameters){}
        #region Methods

        /// <summary>
        /// Executes the command
        /// </summary>
        /// <param name="context">StateMachine on which to execute this command</param>
        /// <returns>The response of the command</returns>
        public override CMessage Execute(StateMachineContext context)
        {
            CMessage returnMessage;
            // checks the angle first
            int ret = CheckAngles(context);

            if (ret != 0)
            {
                _VAngle = double.NaN;
                SetAxisState(((CSimSensorInterface)(((CSimSensorImplementation)context).GetInterface())).AccessibleSensorData, EAxisState.Moving);
                Dictionary<EPositionAxis, double> axesDeltas = GetRelativeAngles(context);


                ((CSimSensorImplementation)context).SetEventDelays(axesDeltas);
                ((CSimSensorImplementation)context).AddEvents(axesDeltas);

                ((CSimSensorImplementation)context).SetDesiredAbsoluteAngles(_GetDesiredAbsoluteAngles(((CSimSensorInterface)(((CSimSensorImplementation)context).GetInterface())).SensorData));

                returnMessage = new CMessage(string.Format("pa: @E{0:0000}", ret), string.Empty);
            }
            else
            {
                SetAxisState(((CSimSensorInterface)(((CSimSensorImplementation)context).GetInterface())).AccessibleSensorData, EAxisState.Moving);

                Dictionary<EPositionAxis, double> axesDeltas = GetRelativeAngles(context);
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
                returnMessage = base.Execute(context);
            }

            return returnMessage;
        }

        private int CheckAngles(StateMachineContext context)
        {
            int code = 0;
            CSimSensorImplementation contextImpl = (CSimSensorImplementation)context;
            CSimSensorInterface simInterface = (CSimSensorInterface)contextImpl.GetInterface();

            Dictionary<EPositionAxis, double> absoluteAngles = _GetDesiredAbsoluteAngles(simInterface.SensorData);

            foreach (KeyValuePair<EPositionAxis, double> pair in absoluteAngles)
            {
                code = Definitions.IsValidAngle(pair.Key, pair.Value);
                if (code != 0)
                {
                    break;
                }
            }
            return code;
        }

        private Dictionary<EPositionAxis, double> _GetDesiredAbsoluteAngles(ISensorData sensorData)
        {
            Dictionary<EPositionAxis, double> desiredAbsoluteAngles = AnglesToMove;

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
        /// Converts the absolute angles provided by the clients into relative ones by using the shortest path.
        /// </summary>
        /// <param name="context">the statemachine context</param>
        /// <returns>The dictionary of axes and relative angles</returns>
        private Dictionary<EPositionAxis, double> GetRelativeAngles(StateMachineContext context)
        {
            //cast the statemachine from context to the implementation
            CSimSensorImplementation contextImpl = (CSimSensorImplementation)context;
            //cast the interface from machine to simulator
            CSimSensorInterface simInterface = (CSimSensorInterface)contextImpl.GetInterface();

            //Make a result that contains all angles H and V as relative ones
            Dictionary<EPositionAxis, double> relativeAxisAngles = new Dictionary<EPositionAxis, double>();

            List<EPositionAxis> axesToMove = AxesToMove;

            if (axesToMove.Contains(EPositionAxis.Horizontal) || axesToMove.Contains(EPositionAxis.Both))
            {
                double hznAngleIs = simInterface.SensorData.AxisData(EPositionAxis.Horizontal).Angle;
                double relHorzAngle = CAngle.GetShortest(hznAngleIs, Angle(EPositionAxis.Horizontal)); // RelAngle from ATELIA
                relativeAxisAngles.Add(EPositionAxis.Horizontal, relHorzAngle);
            }

            if (axesToMove.Contains(EPositionAxis.Vertical) || axesToMove.Contains(EPositionAxis.Both))
            {
                double vertAngleIs = simInterface.SensorData.AxisData(EPositionAxis.Vertical).Angle;
                double relVertAngle = CAngle.GetShortest(vertAngleIs, Angle(EPositionAxis.Vertical)); // RelAngle from ATELIA
                relativeAxisAngles.Add(EPositionAxis.Vertical, relVertAngle);
            }

            return relativeAxisAngles;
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
                simSensorData.AccessibleAxisData(axis).Angle = Angle(axis);
            }
        }

        #endregion//Methods
    }
}
