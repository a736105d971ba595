using System;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Action that sends ping via event channel.
    /// </summary>
    internal class CActionPingEventChannel : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 47;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionPingEventChannel"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionPingEventChannel(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionPingEventChannel
        #endregion


        #region methods
        /// <summary>
        /// Executes action that sends ping via event channel.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the command execution result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command
            return commIfc.EventInterpreter.Ping(commIfc.EventChannel);
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionPingEventChannel
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
