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
    /// Action that sets the mode of the camera.
    /// </summary>
    internal class CActionSetImageMode : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 10;

        #endregion


        #region fields

        /// <summary>
        /// Image Mode 
        /// </summary>
        private EImageMode _ImageMode;

        #endregion

        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionSetImageMode"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionSetImageMode(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionSetImageMode

        #endregion


        #region properties

        /// <summary>
        /// Image Mode to be used. This property is mandatory for this action.
        /// </summary>
        public EImageMode ImageMode
        {
            get { return _ImageMode; }
            set { _ImageMode = value; }
        } // end of property ImageMode

        #endregion


        #region methods

        /// <summary>
        /// Executes action that sets the Image Mode.
        /// </summary>
        /// <returns>Synchronisation object to synchronise command result and action execution.</returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command
            return commIfc.CommandInterpreter.SetImageMode(this.ImageMode);
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionSetImageMode
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
