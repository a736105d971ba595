using System;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Action that returns the actual state of battery.
    /// </summary>
    internal class CActionGetBatteryState : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 44;

        #endregion


        #region fields

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionGetBatteryState"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionGetBatteryState(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionGetBatteryState
        #endregion


        #region properties

        #endregion


        #region methods
        /// <summary>
        /// Executes action that returns the actual state of battery.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the command execution result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command
            return commIfc.CommandInterpreter.GetBatteryState();
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionGetBatteryState
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
