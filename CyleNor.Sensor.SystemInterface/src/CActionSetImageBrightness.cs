using System;
using System.Net.Sockets;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Action that sets the brightness of the camera.
    /// </summary>
    internal class CActionSetImageBrightness : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 8;

        #endregion


        #region fields

        /// <summary>
        /// Image Brightness 
        /// </summary>
        private EImageBrightness _ImageBrightness;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionSetImageBrightness"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionSetImageBrightness(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionSetImageBrightness

        #endregion


        #region properties
        /// <summary>
        /// Image Brightness to be used. This property is mandatory for this action.
        /// </summary>
        public EImageBrightness ImageBrightness
        {
            get { return _ImageBrightness; }
            set { _ImageBrightness = value; }
        } // end of property ImageBrightness

        #endregion


        #region methods

        /// <summary>
        /// Executes action that sets the Image Brightness.
        /// </summary>
        /// <returns>Synchronisation object to synchronise command result and action execution.</returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command
            return commIfc.CommandInterpreter.SetImageBrightness(this._ImageBrightness);
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionSetImageBrightness
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
