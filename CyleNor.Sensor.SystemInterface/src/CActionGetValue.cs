using System;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Action that executes an <see cref="EKey.GET_VALUE"/> sensor command.
    /// </summary>
    internal class CActionGetValue : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 31;

        #endregion

        #region fields

        /// <summary>
        /// Identifier of the value to be read. This property is mandatory for this action.
        /// </summary>
        EDataIdentifier _Id;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionGetValue"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionGetValue(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionGetValue
        #endregion


        #region properties

        /// <summary>
        /// Identifier of the value to be read. This property is mandatory for this action.
        /// </summary>
        public EDataIdentifier ID
        {
            get { return _Id; }
            set { _Id = value; }
        } // end of property ID

        #endregion


        #region methods
        /// <summary>
        /// Executes action that executes an <see cref="EKey.GET_VALUE"/> sensor command.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the command execution result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command
            return commIfc.CommandInterpreter.GetValue(this.ID);
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionGetValue
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
