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
    /// Action that executes a <see cref="EKey.CHANGE_FACE"/> sensor command.
    /// </summary>
    internal class CActionChangeFace : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 38;

        #endregion


        #region fields

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionChangeFace"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionChangeFace(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionChangeFace
        #endregion


        #region properties

        #endregion


        #region methods
        /// <summary>
        /// Executes action that executes a <see cref="EKey.CHANGE_FACE"/> sensor command.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the command execution result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command
            return commIfc.CommandInterpreter.ChangeFace();
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionChangeFace
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
