using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Command that triggers the connection.
    /// </summary>
    /// <seealso cref="CStateSensor.Connect"/>
    internal class CCommandConnect : CCommandSensor
    {
        #region fields

        /// <summary>
        /// The kind of network access that should be used.
        /// </summary>
        readonly private ENetworkAccess _NetworkAccess;

        #endregion

        #region properties

        /// <summary>
        /// The kind of network access that should be used.
        /// </summary>
        public ENetworkAccess NetworkAccess
        {
            get { return _NetworkAccess; }
        } // end of property NetworkAccess

        #endregion

        #region constructor
        /// <summary>
        /// Constructor of <see cref="CCommandConnect"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        /// <param name="p_NetworkAccess">The kind of network access that should be used.</param>
        public CCommandConnect(StateMachineContext p_Context, ENetworkAccess p_NetworkAccess)
            : base(p_Context)
        {
            _NetworkAccess = p_NetworkAccess;
        } // end of constructor CCommandConnect
        #endregion


        #region methods
        /// <summary>
        /// Executes command independent from any sub-state.
        /// </summary>
        /// <param name="p_CurrentState">Current sub-state where command interface executes command.</param>
        /// <returns><b>True</b> if command was successfully executed, <b>false</b> otherwise.</returns>
        /// <seealso cref="CStateSensor.Connect"/>
        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor state = (CStateSensor)p_CurrentState;
            state.Connect(_Context, this.NetworkAccess);

            return true;
        } // end of method Execute 
        #endregion

    } // end of class CCommandConnect
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
