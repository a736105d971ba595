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
    /// Action that sets the zoom of the camera.
    /// </summary>
    internal class CActionSetImageZoom : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 9;

        #endregion


        #region fields

        /// <summary>
        /// Image Zoom 
        /// </summary>
        private EImageZoom _ImageZoom;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionSetImageZoom"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionSetImageZoom(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionSetImageZoom

        #endregion


        #region properties
        /// <summary>
        /// Image Zoom to be used. This property is mandatory for this action.
        /// </summary>
        public EImageZoom ImageZoom
        {
            get { return _ImageZoom; }
            set { _ImageZoom = value; }
        } // end of property ImageZoom

        #endregion


        #region methods

        /// <summary>
        /// Executes action that sets the Image Zoom.
        /// </summary>
        /// <returns>Synchronisation object to synchronise command result and action execution.</returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation commIfc = (CSensorImplementation)_Context;
            // - execute sensor command
            return commIfc.CommandInterpreter.SetImageZoom(this._ImageZoom);
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionSetImageZoom
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
