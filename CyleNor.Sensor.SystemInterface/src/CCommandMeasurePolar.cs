using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Command that initiates a Polar measurement.
    /// </summary>
    /// <seealso cref="CStateSensor.MeasurePolar"/>
    internal class CCommandMeasurePolar : CCommandSensor
    {
        #region constructor
        /// <summary>
        /// Constructor of <see cref="CCommandMeasurePolar"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CCommandMeasurePolar(StateMachineContext p_Context)
            : base(p_Context)
        {
        } // end of constructor
        #endregion


        #region methods
        /// <summary>
        /// Executes command independent from any sub-state.
        /// </summary>
        /// <param name="p_CurrentState">Current sub-state where command interface executes command.</param>
        /// <returns><b>True</b> if command was successfully executed, <b>false</b> otherwise.</returns>
        /// <seealso cref="CStateSensor.MeasurePolar"/>
        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor state = (CStateSensor)p_CurrentState;
            state.MeasurePolar(_Context);

            return true;
        } // end of method Execute 
        #endregion

    } // end of class CCommandMeasurePolar
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
