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
    /// Action that executes a <see cref="EKey.PUK"/> sensor command.
    /// </summary>
    internal class CActionPuk : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 29;

        #endregion


        #region fields

        /// <summary>
        /// Action to be performed by the command to be executed. This property is mandatory
        /// for this action.
        /// </summary>
        private EPukAction _Action;

        /// <summary>
        /// Puk number that is needed for the command to be executed. This property is mandatory
        /// for this action.
        /// </summary>
        private int _Puk;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionPuk"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionPuk(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionPuk
        #endregion


        #region properties

        /// <summary>
        /// Action to be performed by the command to be executed. This property is mandatory
        /// for this action.
        /// </summary>
        public EPukAction PukAction
        {
            get { return _Action; }
            set { _Action = value; }
        } // end of property PukAction

        /// <summary>
        /// Puk number that is needed for the command to be executed. This property is mandatory
        /// for this action.
        /// </summary>
        public int Puk
        {
            get { return _Puk; }
            set { _Puk = value; }
        } // end of property Puk

        #endregion


        #region methods
        /// <summary>
        /// Executes action that executes a <see cref="EKey.PUK"/> sensor command.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the command execution result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command
            return commIfc.CommandInterpreter.Puk(this._Action, this._Puk);
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionPuk
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
