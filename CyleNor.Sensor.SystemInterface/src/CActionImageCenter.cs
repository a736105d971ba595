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
    /// Action that computes the crosshairs position in the current
    /// image coordinate system.
    /// </summary>
    internal class CActionImageCenter : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 11;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionImageCenter"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionImageCenter(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionImageCenter
        #endregion


        #region methods
        /// <summary>
        /// Executes action that that computes the crosshairs position in the current
        /// image coordinate system.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the command execution result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command
            return commIfc.CommandInterpreter.ImageCenter();
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionImageCenter
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
