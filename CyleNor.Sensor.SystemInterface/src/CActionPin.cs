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
    /// Action that executes a <see cref="EKey.PIN"/> sensor command.
    /// </summary>
    internal class CActionPin : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 28;

        #endregion

        #region fields

        /// <summary>
        /// Action to be performed by the command to be executed. This property is mandatory
        /// for this action.
        /// </summary>
        private EPinAction _Action;

        /// <summary>
        /// Pin number that is needed for the command to be executed. This property is mandatory
        /// for this action.
        /// </summary>
        private int _Pin;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionPin"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionPin(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionPin
        #endregion


        #region properties

        /// <summary>
        /// Action to be performed by the command to be executed. This property is mandatory
        /// for this action.
        /// </summary>
        public EPinAction PinAction
        {
            get { return _Action; }
            set { _Action = value; }
        } // end of property PinAction

        /// <summary>
        /// Pin number that is needed for the command to be executed. This property is mandatory
        /// for this action.
        /// </summary>
        public int Pin
        {
            get { return _Pin; }
            set { _Pin = value; }
        } // end of property Pin

        #endregion


        #region methods
        /// <summary>
        /// Executes action that executes a <see cref="EKey.PIN"/> sensor command.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the command execution result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command
            return commIfc.CommandInterpreter.Pin(this._Action, this._Pin);
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionPin
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
