using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Command that initiates an angle measurement.
    /// </summary>
    /// <seealso cref="CStateSensor.MeasureAngle"/>
    internal class CCommandMeasureAngle : CCommandSensor
    {
        #region constructor
        /// <summary>
        /// Constructor of <see cref="CCommandMeasureAngle"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CCommandMeasureAngle(StateMachineContext p_Context)
            : base(p_Context)
        {
        } // end of constructor
        #endregion


        #region methods
        /// <summary>
        /// Executes command independent from any sub-state.
        /// </summary>
        /// <param name="p_CurrentState">Current sub-state where command interface executes command.</param>
        /// <seealso cref="CStateSensor.MeasureAngle"/>
        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor state = (CStateSensor)p_CurrentState;
            state.MeasureAngle(_Context);

            return true;
        } // end of method Execute 
        #endregion

    } // end of class CCommandMeasureAngle
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
