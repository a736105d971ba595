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
    /// Class defining a action for reset user calibration.
    /// </summary>
    internal class CActionResetUserCalibration : Action
    {
        #region constants
        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 37;

        #endregion

        #region fields
        /// <summary>
        /// Property for the module _Subsystem_.
        /// </summary>
        private ESensorSubsystem _Subsystem;

        #endregion
        #region constructor

        /// <summary>
        /// Constructor of <see cref="CActionResetUserCalibration"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionResetUserCalibration(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionResetUserCalibration
        #endregion

        #region properties

        /// <summary>
        /// Set the sensor subsystem.
        /// </summary>
        public ESensorSubsystem Subsystem
        {
            set { _Subsystem = value; }
            get { return _Subsystem; }
        }
        #endregion

        #region methods

        /// <summary>
        /// Executing the action, the user calibration will be reseted
        /// </summary>
        /// <returns>
        /// the result of command interpreter operation as synchronisation object.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            return commIfc.CommandInterpreter.ResetUserCalibration(this.Subsystem);
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionResetUserCalibration
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
