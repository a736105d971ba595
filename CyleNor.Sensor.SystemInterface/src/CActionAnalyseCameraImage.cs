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
    /// Action that executes an <see cref="EKey.ANALYSE_CAMERA_IMAGE"/> sensor command.
    /// </summary>
    internal class CActionAnalyseCameraImage : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 30;

        #endregion

        #region fields

        /// <summary>
        /// Mode to be used for the command to be executed. This property is mandatory
        /// for this action.
        /// </summary>
        private int _Mode = 0;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionAnalyseCameraImage"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionAnalyseCameraImage(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionAnalyseCameraImage
        #endregion


        #region properties

        /// <summary>
        /// Mode to be used for the command to be executed. This property is mandatory
        /// for this action.
        /// </summary>
        public int Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        } // end of property Mode

        #endregion


        #region methods
        /// <summary>
        /// Executes action that executes an <see cref="EKey.ANALYSE_CAMERA_IMAGE"/> sensor command.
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
                return commIfc.CommandInterpreter.AnalyseCameraImage(this._Mode);
            }
            catch (CExceptionCommandInterface exception)
            {
                // - create cleanup stop exception
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeAnalyseCameraImage, exception);
            } // end of catch
        } // end of method ExecuteAction

        #endregion

    } // end of class CActionAnalyseCameraImage
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
