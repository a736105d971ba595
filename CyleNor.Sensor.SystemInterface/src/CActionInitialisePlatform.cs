using System;
using System.Text;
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
    /// Action that enables the network access of the platform.
    /// </summary>
    internal class CActionInitialisePlatform : Action
    {
        #region constants

        /// <summary>
        /// Action identifier of action class.
        /// </summary>
        public const uint ActionID = 45;

        #endregion


        #region fields

        /// <summary>
        /// The kind of network access that should be used.
        /// </summary>
        private ENetworkAccess _NetworkAccess;

        #endregion


        #region constructor
        /// <summary>
        /// Constructor of <see cref="CActionInitialisePlatform"/> class.
        /// </summary>
        /// <param name="p_Context">Interface to state machine engine.</param>
        public CActionInitialisePlatform(StateMachineContext p_Context)
            : base(ActionID, p_Context)
        {
        } // end of constructor CActionInitialisePlatform
        #endregion


        #region properties

        /// <summary>
        /// The kind of network access that should be used. This property is mandatory
        /// for this action.
        /// </summary>
        public ENetworkAccess NetworkAccess
        {
            set { _NetworkAccess = value; }
        } // end of property NetworkAccess

        #endregion


        #region methods

        /// <summary>
        /// Executes action that initialises the Sensor operating system.
        /// </summary>
        /// <returns>
        /// Synchronisation object that is used to asynchronously receive the initialisation result.
        /// </returns>
        protected override SyncObject ExecuteAction()
        {
            // - cast to Sensor-specific communication interface
            CSensorImplementation implIfc = (CSensorImplementation)_Context;
            CSensorInterface sensorIFC = (CSensorInterface)implIfc.GetInterface();
            SyncObject resultSyncObj = new SyncObject(true);

            if (_NetworkAccess == ENetworkAccess.Usb)
            {
                bool detectionResult = true;

                if (CConfiguration.Instance.SystemSettings.EnableCheckRndisIp == true)
                {
                    detectionResult = CConfiguration.Instance.Platform.CheckRndisIP(CConfiguration.Instance.SystemSettings.IPAddrRNDIS, false);
                }

                if (detectionResult == true)
                {
                    resultSyncObj.Result = CConfiguration.Instance.Platform.EnableUsbHostNet();
                }
                else
                {
                    resultSyncObj.Result = false;
                }
            }
            else
            {
                string essid = this._GetEssid(sensorIFC.SensorData, CConfiguration.Instance.SystemSettings);
                int channelId = CConfiguration.Instance.SystemSettings.WlanChannel;
                string address = CConfiguration.Instance.SystemSettings.IPAddrEther;
                string interfaceName = CConfiguration.Instance.SystemSettings.WlanInterface;
                if (CConfiguration.Instance.SystemSettings.EnableWlanActivation)
                {
                    resultSyncObj.Result = CConfiguration.Instance.Platform.EnableWlan(interfaceName, essid, channelId, address);
                }
                else
                {
                    resultSyncObj.Result = true;
                }
            }

            return resultSyncObj;
        } // end of method ExecuteAction

        #endregion


        #region private methods

        private string _GetEssid(ISensorData p_SensorData, CSystemSettings p_SystemSettings)
        {
            StringBuilder stringBuilder = new StringBuilder();
            int serialNumber = 0;

            if (p_SystemSettings.LastSerialNumber != -1)
            {
                serialNumber = p_SystemSettings.LastSerialNumber;
            }

            //strings are concatenated without spaces
            stringBuilder.Append(p_SystemSettings.EssidPrefix);
            stringBuilder.Append(string.Format("{0:00000000}", serialNumber));
            stringBuilder.Append(p_SystemSettings.EssidPostfix);
            stringBuilder.Append(string.Format("{0:000}", p_SystemSettings.WlanChannel));

            return stringBuilder.ToString();
        } // end of private method _GetEssid

        #endregion
    } // end of class CActionInitialisePlatform
    #endregion
} // end of namespace CyleNor.Sensor.SystemInterface
