using System;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.SystemInterface
{
    #region class definition
    /// <summary>
    /// Action that disables the network access of the platform.
    /// </summary>
    internal class CActionUninitialisePlatform : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 46;

        #endregion

        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionUninitialisePlatform"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionUninitialisePlatform(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor
        #endregion


        #region methods
        /// <summary>
        /// Executes action that uninitialises the Sensor operating system.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the uninitialisation result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation implIfc = (CSensorImplementation)_Context;
            CSensorInterface sensorIFC = (CSensorInterface)implIfc.GetInterface();

            SyncObject resultSyncObj = new SyncObject(true);

            if (sensorIFC.SensorData.NetworkAccess == ENetworkAccess.Usb)
            {
                resultSyncObj.Result = CConfiguration.Instance.Platform.DisableUsbNet();
            }
            else
            {
                if (CConfiguration.Instance.SystemSettings.EnableWlanActivation)
                {
                    resultSyncObj.Result = CConfiguration.Instance.Platform.DisableWlan();
                }
                else
                {
                    resultSyncObj.Result = true;
                }
            }

            return resultSyncObj;
        } // end of method ExecuteAction

        #endregion
    } // end of class CActionUninitialisePlatform
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
