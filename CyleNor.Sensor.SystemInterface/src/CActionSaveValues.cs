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
    /// Class defining a action for saving measurement values.
    /// </summary>
    internal class CActionSaveValues : Action
    {
        #region constants
        /// <summary>
        /// Id of this action.
        /// </summary>
        public const uint ActionID    = 35;
        #endregion

        #region fields
        /// <summary>
        /// Property value for the module _Subsystem_.
        /// </summary>
        private ESensorSubsystem _Subsystem;
        #endregion

        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionSaveValues"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionSaveValues(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor
        #endregion 

        #region properties

        /// <summary>
        /// Property to set the sensor subsystem the values should be saved for.
        /// </summary>
        public ESensorSubsystem Subsystem
        {
            set { _Subsystem = value; }
            get { return _Subsystem; }
        }
        #endregion

        #region methods

        /// <summary>
        /// Execute the action to store the measurement values.
        /// </summary>
        /// <returns>
        /// the result of command interpreter operation as synchronisation object.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            return commIfc.CommandInterpreter.SaveValues(this.Subsystem);
        } // end of method ExecuteAction()

        #endregion

    } // end of class CActionSaveValues
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
