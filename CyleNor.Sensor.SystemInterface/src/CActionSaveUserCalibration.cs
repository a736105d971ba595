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
    /// Class defining a action for saving user calibration.
    /// </summary>
    internal class CActionSaveUserCalibration : Action
    {
        #region constants
        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID    = 36;

        #endregion

        #region fields
        /// <summary>
        /// Property for the module _Subsystem_.
        /// </summary>
        private ESensorSubsystem _Subsystem;

        #endregion
        #region constructor

        /// <summary>
        /// Constructor of <see cref="CActionSaveUserCalibration"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionSaveUserCalibration(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionSaveUserCalibration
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
        /// Executing the action, the user calibration will be save
        /// </summary>
        /// <returns>
        /// the result of command interpreter operation as synchronisation object.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            return commIfc.CommandInterpreter.SaveUserCalibration(this.Subsystem);
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionSaveUserCalibration
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
