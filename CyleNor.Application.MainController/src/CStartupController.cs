using System.Threading;
using CyleNor.Gsi.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.Messaging;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Platform;
using CyleNor.Core.GeoMath;
using CyleNor.Application.Viewfinder;
using CyleNor.Application.Common;

namespace CyleNor.Application.MainController
{
    /// <summary>
    /// This controller manages the "startupSetup.xml", which is opened during a cold start of Skywalker.
    /// </summary>
    public class CStartupController
    {
        private readonly CMainController _MainController;
        private bool _Completed;

        public bool Completed
        {
            get { return _Completed; }
        }

        /// <summary>
        /// Logger Propery for the use of <see cref="CWorkItemQueue"/>
        /// </summary>
        public log4net.ILog Logger
        {
            get { return _MainController.Logger; }
        }

        /// <summary>
        /// Creates a new instance of <see cref="CStartupController"/>
        /// </summary>
        /// <param name="p_MainController">the main controller</param>
        public CStartupController(CMainController p_MainController)
        {
            _MainController = p_MainController;
        }

        #region Startup UI callbacks

        /// <summary>
        /// Check the platform version installed and update if necessary
        /// </summary>
        /// <param name="p_FirstBoot">will be <c>true</c> if the device had been powered up.
        /// If the platform version installed does not match the correct version then the platform is updated
        /// and a device reboot is requested.<br/>
        /// Otherwise check the update folder for available updates and list to the user by consulting the update panel.</param>
        public void CheckPlatformAndUpdate(bool p_FirstBoot)
        {
            // check if any updates need to be applied
            if (CConfiguration.Instance.Platform.CheckPlatformRequirement() == false)
            {
                CUpdateController updateController = new CUpdateController(_MainController);

                updateController.UpdatePlatformAutomatically();
            }
            else
            {
                if (p_FirstBoot)
                {
                    CUpdateController updateController = new CUpdateController(_MainController);

                    updateController.CheckUpdatesAtFirstBoot();
                }
            }
        }

        /// <summary>
        /// Connect to sensor via bluetooth/cable
        /// </summary>
        public void ConnectToSensor(ENetworkAccess p_Medium)
        {
            _MainController.WorkItemQueue.QueueWorkItem("Connect", _MainController.ConnectSensor, p_Medium);
        }

        /// <summary>
        /// Connect to PC via usb/bluetooth
        /// </summary>
        public void ConnectToPc()
        {
            _MainController.WorkItemQueue.QueueWorkItem(
                "Connect to PC",
                _MainController.ConnectToPC,
                this);
        }

        /// <summary>
        /// Open panel text-edit set by p_InfoTextNr
        /// </summary>
        /// <param name="p_InfoTextNr">seted by startupSetup.xml in UI-Designer</param>
        public void EditText(int p_InfoTextNr)
        {
            _MainController.ChangeInfoText(p_InfoTextNr);
        }

        /// <summary>
        /// Check if a system shutdown is not valid.
        /// </summary>
        public void CheckShutdown()
        {
            if (CConfiguration.Instance.Platform.CheckShutdown() == false)
            {
                CPopupHelper.ShowAdviceAsync(_MainController.WorkItemQueue, this, CPopupId.Advice_InvalidShutdown);
            }
        }

        public void CheckBetaVersion()
        {
            if (CConfiguration.Instance.IsBetaVersion)
            {
                CPopupHelper.ShowBetaVersionWarningAsync(_MainController.WorkItemQueue, this);
            }
        }

        /// <summary>
        /// Set date step1 - open set_data_local panel
        /// </summary>
        public void SetDate()
        {
            _MainController.WorkItemQueue.QueueWorkItem("SetupSetDate", _MainController.SetDate, this);
        }

        /// <summary>
        /// Set time step1 - open set_time_local panel
        /// </summary>
        public void SetTime()
        {
            _MainController.WorkItemQueue.QueueWorkItem("SetupSetTime", _MainController.SetTime, this);
        }

        /// <summary>
        /// Exits Skywalker
        /// </summary>
        public void ExitSkywalker()
        {
            _MainController.WorkItemQueue.QueueWorkItem("ExitSkywalker", _MainController.ExitSkywalker, true);
        }

        #endregion

        /// <summary>
        /// close the top-most startup panel
        /// </summary>
        public void ClosePanel()
        {
            ClosePanel(0);
        }

        /// <summary>
        /// closes the startup setup
        /// </summary>
        /// <param name="p_NrOfPnlToSkip"></param>
        public void ClosePanel(int p_NrOfPnlToSkip)
        {
            CMessageCloseStartupPanel uiMessage = new CMessageCloseStartupPanel(this, p_NrOfPnlToSkip);
            SyncObject<CMessageResult> syncUiMessage = CDispatcher.Instance.SendMessageAsync(uiMessage);

            syncUiMessage.Synchronize();
        }

        /// <summary>
        /// Configure the level mode of the instrument.
        /// </summary>
        /// <remarks>From the call of the method the action will be scheduled to be performed by the <see cref="CWorkItemQueue"/>.
        /// The <see cref="CWorkItemQueue"/> handels all sensor related commands non-blocking for the mmi,
        /// because sensor commands include answers from the sensor. e.g. send level mode to sensor, get level mode back.</remarks>
        /// <param name="p_LevelMode">the level mode parsed from startupSetup.xml configuration</param>
        public void SetLevelMode(ELevelMode p_LevelMode)
        {
            _MainController.WorkItemQueue.QueueWorkItem(
                "SetLevelMode",
                new WaitCallback(SetLevelMode),
                p_LevelMode);
        }

        /// <summary>
        /// Worker method for setting the level mode.
        /// </summary>
        /// <param name="p_Sender">a eLevelMode object</param>
        internal void SetLevelMode(object p_Sender)
        {
            ELevelMode levelMode = (ELevelMode)p_Sender;

            if (levelMode == ELevelMode.Disabled)
            {
                CPopupConfirm confirm = new CPopupConfirm(this, CPopupId.Confirm_ContinueUnleveled);
                SyncObject<CMessageResult> syncconfirm = CDispatcher.Instance.SendMessageAsync(confirm);

                syncconfirm.Synchronize();

                CMessageResultConfirm result = (CMessageResultConfirm) syncconfirm.Result;

                if (result.Result == EResultConfirm.eYes)
                {
                    _MainController.Sensor.SetLevelMode(levelMode);
                }
            }
            else
            {
                _MainController.Sensor.SetLevelMode(levelMode);
            }
        }

        /// <summary>
        /// Checks if the instrument is successfully leveled.
        /// </summary>
        /// <remarks>This method returns only after an unsuccessful leveling attempt (maximum-wainting-time is countend down).</remarks>
        /// <returns>true if the instrument is currently leveled
        /// false if leveling was unsuccessful or is just performing</returns>
        public bool CheckIfLeveled()
        {
            bool isLeveled = false;

            try
            {
                SyncObject<IResponse> syncResponse = _MainController.Sensor.MeasureIncline();
                IResponse response = syncResponse.Synchronize();

                isLeveled = !response.IsError;
            }
            catch (System.Exception exception)
            {
                _MainController.Logger.Error("CheckIfLeveled failed!", exception);
            }

            return isLeveled;
        }

        /// <summary>
        /// Set Completed and continue to mainpanel
        /// (see <see cref="CStartupController"/>)
        /// </summary>
        public void ExitStartupSetup()
        {
            _Completed = true;
            _MainController.Startup();
        }
    }
}
