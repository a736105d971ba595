using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Command that initiates a raw angle measurement.
    /// </summary>
    /// <seealso cref="CStateSensor.MeasureRawAngle"/>
    internal class CCommandMeasureAngleRaw : CCommandSensor
    {
        #region constructor
        /// <summary>
        /// Constructor of <see cref="CCommandMeasureAngleRaw"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CCommandMeasureAngleRaw(StateMachineContext p_Context)
            : base(p_Context)
        {
        } // end of constructor
        #endregion


        #region methods
        /// <summary>
        /// Executes command independent from any sub-state.
        /// </summary>
        /// <param name="p_CurrentState">Current sub-state where command interface executes command.</param>
        /// <seealso cref="CStateSensor.MeasureRawAngle"/>
        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor state = (CStateSensor)p_CurrentState;
            state.MeasureRawAngle(_Context);

            return true;
        } // end of method Execute 
        #endregion

    } // end of class CCommandMeasureAngleRaw
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
