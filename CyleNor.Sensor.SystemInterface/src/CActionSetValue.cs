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
    /// Action that executes an <see cref="EKey.SET_VALUE_INTEGER"/> or
    /// <see cref="EKey.SET_VALUE_DOUBLE"/> or <see cref="EKey.SET_VALUE_STRING"/>
    /// sensor command.
    /// </summary>
    internal class CActionSetValue<T> : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionIntegerID = 32;

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionDoubleID = 33;

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionStringID = 34;

        #endregion

        #region fields

        /// <summary>
        /// Identifier of the value to be set. This property is mandatory for this action.
        /// </summary>
        EDataIdentifier _DataId;

        /// <summary>
        /// Value of the corresponding datatype _T_ to be written.
        /// </summary>
        private T _Value;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionSetValue&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="p_ActionID">Action identifier of the action.</param>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionSetValue(uint p_ActionID, StateMachineContext p_Context)
            : base(p_ActionID, p_Context)
        {
        } // end of constructor CActionSetValue<T>
        #endregion


        #region properties
        /// <summary>
        /// Identifier of the value to be set. This property is mandatory for this action.
        /// </summary>
        public EDataIdentifier DataID
        {
            get { return _DataId; }
            set { _DataId = value; }
        } // end of property DataID

        /// <summary>
        /// Value of type _T_ to be written. This property is mandatory for this action.
        /// </summary>
        public T Value
        {
            get { return _Value; }
            set { _Value = value; }
        } // end of property Value

        #endregion


        #region methods
        /// <summary>
        /// Executes action that executes an <see cref="EKey.SET_VALUE_INTEGER"/> or
        /// <see cref="EKey.SET_VALUE_DOUBLE"/> or <see cref="EKey.SET_VALUE_STRING"/>
        /// sensor command.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the command execution result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command
            try
            {
                return commIfc.CommandInterpreter.SetValue<T>(this.DataID, this.Value);
            }
            catch (CExceptionCommandInterface exception)
            {
                // - create cleanup stop exception
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeSetValue, exception);
            } // end of catch
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionSetValue<T>
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
