/*
 * Hosts the user calibration application. It owns the shortcut tools for crosshair offset,
 * V-index, tilt sensor and reset-all calibration. It creates the crosshair and V-index controllers
 * on first use and forwards viewfinder closing to whichever of them was selected last. The tools
 * and controllers are built with one shared work item queue. UpdateToolState derives each tool's
 * locked and enabled flags from whether a calibration has started, so a calibration tool is
 * disabled while another calibration runs, and a sensor accessibility message is broadcast when
 * the combined flag flips.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using CyleNor.Application.Common;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;

using CyleNor.GeoModel.Common;

using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.EventInterface;

using CyleNor.Targeting.PointFinder;

using log4net;





namespace CyleNor.Application.UserCalibration
{

    /// <summary>
    /// CUserCalibrationController
    /// </summary>
    /// <remarks>
    /// USERCALIBRATION
    /// </remarks>
    public class CUserCalibrationController : IAppController, IViewController
    {


        const string _ToolImagePath = @"./images/app/calibration/tool";
        const string _ResultImagePath = @"./images/app/calibration/result";


        #region member variables

        /// <summary>
        /// Backing delegate for ModelChanged, changed only through the compare-exchange loops
        /// below.
        /// </summary>
        ModelChangedHandler _ModelChanged;

        protected IWorkItemQueue _WorkItemQueue;

        private ISensor _Sensor;

        /// <summary>
        /// The most recently selected calibration controller. ViewfinderClosed is forwarded to it,
        /// and selecting a different controller resets that controller first.
        /// </summary>
        private CCalibrationControllerBase _LastController;
        /// <summary>
        /// True while any tool is locked, as computed in UpdateToolState. IsSensorAccessible and
        /// IsDistEnabled both report this value.
        /// </summary>
        private bool _SensorAccesible;
        /// <summary>
        /// Slot 0 is crosshair offset, 1 is V-index, 2 is tilt sensor and 4 is reset-all; the other
        /// slots stay null.
        /// </summary>
        private CAppTool[] _Tools;

        protected CCommonSliderValues _CommonSliderValues;
        protected CSpecialControllerManager _SpecialControllerManager;
        protected List<CObservedResult> _ObservedResults;

        protected ILog _Logger;

        private EViewfinderControlConfiguration _ViewfinderControlConfiguration;

        /// <summary>
        /// Each controller is created on the first use of its tool and then kept for the lifetime
        /// of this object.
        /// </summary>
        private CCrosshairCalibrationController _CrosshairCalibrationController;
        private CVIndexCalibrationController _VIndexCalibrationController;

        #endregion


        #region public events

        public event ModelChangedHandler ModelChanged
        {
            // Lock-free subscribe: reads the current delegate, builds the combined one and
            // publishes it only if the field still holds what was read. If another thread changed
            // the field in the meantime, the loop retries with the newer value, so no subscription
            // is lost.
            add
            {
                ModelChangedHandler tmpPtr = _ModelChanged;
                ModelChangedHandler wantedPtr;

                do
                {
                    wantedPtr = tmpPtr;
                    ModelChangedHandler newPtr = (ModelChangedHandler)Delegate.Combine(wantedPtr, value);
                    tmpPtr = System.Threading.Interlocked.CompareExchange(ref _ModelChanged, newPtr, wantedPtr);
                } while (tmpPtr != wantedPtr);
            }

            // Uses the same retry pattern as add, with Delegate.Remove in place of Combine.
            remove
            {
                ModelChangedHandler tmpPtr = _ModelChanged;
                ModelChangedHandler wantedPtr;

                do
                {
                    wantedPtr = tmpPtr;
                    ModelChangedHandler newPtr = (ModelChangedHandler)Delegate.Remove(wantedPtr, value);
                    tmpPtr = System.Threading.Interlocked.CompareExchange(ref _ModelChanged, newPtr, wantedPtr);
                } while (tmpPtr != wantedPtr);
            }
        }

        #endregion


        #region properties

        public string ApplicationID
        { get { return "USERCALIBRATION"; } }

        #endregion

        #region constructors

        public CUserCalibrationController()
        {
            _Logger = LogManager.GetLogger(EPackages.Application.ToString());

            // The queue must exist before InitTools, which passes it to every tool it creates.
            _WorkItemQueue = new CWorkItemQueue(ApplicationID, this.OnWorkItemError, _Logger);

            _LastController = null;

            InitResultList();
            InitTools();
        }

        #endregion

        #region IAppController Members


        public EViewfinderControlConfiguration ViewfinderControlConfiguration
        {
            get { return _ViewfinderControlConfiguration; }
            set { _ViewfinderControlConfiguration = value; }
        }


        public EApplicationLock IsLocked
        { get { return EApplicationLock.LockedByApplication; } }

        /// <summary>
        /// The measurement file and point finder are accepted and discarded. The sensor is stored
        /// for tilt calibration and the reset functions.
        /// </summary>
        public CMeasurementFile MeasurementFile { set { } }


        public ISensor Sensor { set { _Sensor = value; } }

        public CPointFinderInterface PointFinder { set { } }


        public bool IsSensorAccessible
        { get { return _SensorAccesible; } }

        public bool IsDistEnabled
        { get { return _SensorAccesible; } }

        public bool CompensatorMessagesEnabled
        { get { return true; } }


        public List<CObservedResult> Results
        { get { return _ObservedResults; } }

        public CCommonSliderValues CommonSliderValues
        { set { _CommonSliderValues = value; } }


        public CSpecialControllerManager SpecialControllerManager
        { set { _SpecialControllerManager = value; } }



        /// <summary>
        /// Raises ModelChanged on behalf of a calibration controller, passing that controller.
        /// Nothing happens when there are no subscribers.
        /// </summary>
        internal void NotifyModelChanged(CCalibrationControllerBase p_Sender)
        {
            if (_ModelChanged != null)
            {
                _ModelChanged(p_Sender);
            }
        }

        public void Activate(bool p_MeasurementApplicationChanged)
        {
            UpdateToolState();
        }

        /// <summary>
        /// Resets the controller only when it differs from the previous one, so starting the same
        /// calibration again keeps its state.
        /// </summary>
        private void SetLastController(CCalibrationControllerBase p_NewController)
        {
            if (_LastController != p_NewController)
            {
                p_NewController.Reset();
                _LastController = p_NewController;
            }
        }


        public void Deactivate() { }

        public void Close() { }

        public bool Unlock(bool p_Force)
        {
            return true;
        }

        public void ViewfinderClosed(Point p_CrosshairOffset)
        {
            // Has no effect until a calibration controller has been selected.
            if (_LastController != null)
            {
                _LastController.ViewfinderClosed(p_CrosshairOffset);
            }
        }

        /// <summary>
        /// Toggles the crosshair calibration. When the tool is unlocked, the controller is created
        /// if needed, selected and started. When the tool is locked, the run is aborted only after
        /// the user confirms. Tool state is refreshed either way, and it locks once Start has left
        /// Ready.
        /// </summary>
        private void ToolCrosshairOffset()
        {
            if (!_Tools[0].Locked) // Start crosshair offset calibration.
            {
                CreateCrosshairCalibrationController();

                SetLastController(_CrosshairCalibrationController);

                _CrosshairCalibrationController.Start();
            }
            else // stop crosshair offset calibration
            {
                //Abort measurement
                if (ConfirmAbort())
                {
                    _CrosshairCalibrationController.Abort();
                }
            }

            UpdateToolState();
        }

        /// <summary>
        /// Works like ToolCrosshairOffset, but for the V-index controller and tool slot 1.
        /// </summary>
        private void ToolVIndex()
        {
            if (!_Tools[1].Locked) // Start v-index calibration.
            {
                CreateVIndexCalibrationController();

                SetLastController(_VIndexCalibrationController);

                _VIndexCalibrationController.Start();
            }
            else // stop v-index calibration.
            {
                //Abort measurement
                if (ConfirmAbort())
                {
                    _VIndexCalibrationController.Abort();
                }
            }

            UpdateToolState();
        }


        /// <summary>
        /// Runs only when the sensor is not in the OffLevel state; otherwise a not-levelled error
        /// is shown. The level-mode call blocks until the sensor answers.
        /// </summary>
        private void ToolTiltSensor()
        {
            if (_Sensor.SensorData.State != ESensorState.OffLevel)
            {
                CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_CalibrationDuration);

                SyncObject<IResponse> resultSync = _Sensor.SetLevelMode(ELevelMode.Calibrate);
                IResponse result = resultSync.Synchronize();

                // An error with code 771 is handled like success and code 773 shows the cancelled
                // advice. Every other error shows the failure popup.
                if (result.IsError == true
                    && result.ErrorCode != 771)
                {
                    // cancelled calibration still counts as error.
                    if (result.ErrorCode == 773)
                    {
                        CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_CalibrationCancelled);
                        return;
                    }
                    
                    // rest of the cases are errors
                    CDispatcher.Instance.SendErrorMessage(CPopupId.Error_TiltCalibFailed).Synchronize();            
                    return;
                }
                
                // if everything went fine.
                CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_CalibrationSuccessful);
                return;
            }

            CDispatcher.Instance.SendErrorMessage(CPopupId.Error_TiltCalib3DDNotLevelled).Synchronize();
        }


        /// <summary>
        /// Resets the user calibration of the given subsystem. Sensor errors go to
        /// HandleSensorError and exceptions are only logged, so the caller gets no signal of
        /// failure.
        /// </summary>
        internal void ResetUserCalibration(ESensorSubsystem p_SensorSubsystem)
        {
            try
            {
                SyncObject<IResponse> resultSync = _Sensor.ResetUserCalibration(p_SensorSubsystem);
                IResponse result = resultSync.Synchronize();

                if (result.IsError)
                {
                    CCommonSensorCommands.HandleSensorError("Reset user calibration",
                                                            result,
                                                            _Logger);
                }
                else
                {
                    CPopupHelper.ShowFlashSync(this, CPopupId.Flash_Success);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Exception in reset user calibration", ex);
            }
        }


        // Tool shortcut only
        private void ToolResetToFactorySettings()
        {
            // Asks for confirmation and, only on OK, resets the user calibration of all
            // subsystems.
            CPopupConfirm confirmPopup = new CPopupConfirm(this, CPopupId.Confirm_ResetAllCalibration);
            SyncObject<CMessageResult> resultSync = CDispatcher.Instance.SendMessageAsync(confirmPopup);
            resultSync.Synchronize();
            CMessageResultConfirm confirmResult = (CMessageResultConfirm)resultSync.Result;

            if (confirmResult.Result == EResultConfirm.eOk)
            {
                ResetUserCalibration(ESensorSubsystem.All);
            }
        }

        /// <summary>
        /// Close does nothing here. After it, the work item queue shared with the tools and
        /// controllers is shut down.
        /// </summary>
        public void ExitInstance()
        {
            Close();
            _WorkItemQueue.Shutdown();
        }

        public CAppTool[] GetAppTools()
        {
            return _Tools;
        }

        public bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent)
        {
            return true;
        }

        public bool ProcessDistResponse(IResponse p_Response)
        {
            return true;
        }

        private bool ConfirmAbort()
        {
            CMessageResultConfirm result;

            result = CPopupHelper.ConfirmSync(this, CPopupId.Confirm_AbortCalibration);

            return result.Result == EResultConfirm.eOk;
        }

        /// <summary>
        /// Creates the controller and registers it with the special controller manager only once.
        /// SpecialControllerManager must be set before the tool is used for the first time.
        /// </summary>
        private void CreateCrosshairCalibrationController()
        {
            if (_CrosshairCalibrationController == null)
            {
                _CrosshairCalibrationController = new CCrosshairCalibrationController(this, _Logger, _WorkItemQueue);
                _SpecialControllerManager.AddController(_CrosshairCalibrationController);
            }
        }

        private void CreateVIndexCalibrationController()
        {
            if (_VIndexCalibrationController == null)
            {
                _VIndexCalibrationController = new CVIndexCalibrationController(this, _Logger, _WorkItemQueue);
                _SpecialControllerManager.AddController(_VIndexCalibrationController);
            }
        }

        #endregion


        #region private functions

        /// <summary>
        /// A tool counts as locked only while its controller exists and has left Ready.
        /// </summary>
        private bool GetLockedCrosshairOffset()
        {
            bool res = false;

            if (_CrosshairCalibrationController != null)
            {
                res = _CrosshairCalibrationController.IsStarted;
            }

            return res;
        }

        private bool GetLockedVIndex()
        {
            bool res = false;

            if (_VIndexCalibrationController != null)
            {
                res = _VIndexCalibrationController.IsStarted;
            }

            return res;
        }

        private bool GetLockedTiltSensor()
        {
            // NAPI does not signalize that we are doing a tilt calibration.
            return false;
        }

        /// <summary>
        /// Each calibration tool is enabled only while neither of the other two is locked. Tilt is
        /// never locked, so in practice this depends only on the other calibration.
        /// </summary>
        private bool GetEnableCrosshairOffset()
        {
            return !_Tools[1].Locked && !_Tools[2].Locked;
        }


        private bool GetEnableVIndex()
        {
            return !_Tools[0].Locked && !_Tools[2].Locked;
        }

        private bool GetEnableTiltSensor()
        {
            return !_Tools[0].Locked && !_Tools[1].Locked;
        }

        /// <summary>
        /// The reset-all tool in slot 4 is enabled only when no calibration tool is locked.
        /// </summary>
        private bool GetEnableUndo()
        {
            return (!_Tools[0].Locked && !_Tools[1].Locked && !_Tools[2].Locked);
        }

        #endregion

        // shortcut (tool) buttons
        public void UpdateToolState()
        {
            // The locked flags are set first because the enabled flags below read them.
            _Tools[0].Locked = GetLockedCrosshairOffset();
            _Tools[1].Locked = GetLockedVIndex();
            _Tools[2].Locked = GetLockedTiltSensor();

            _Tools[0].Enabled = GetEnableCrosshairOffset();
            _Tools[1].Enabled = GetEnableVIndex();
            _Tools[2].Enabled = GetEnableTiltSensor();
            _Tools[4].Enabled = GetEnableUndo();

            // True while any calibration tool is locked. The accessibility message is sent and
            // awaited only when this value changes.
            bool sensorAccessible = _Tools[0].Locked || _Tools[1].Locked || _Tools[2].Locked;

            if (_SensorAccesible != sensorAccessible)
            {
                _SensorAccesible = sensorAccessible;

                CMessageSensorAccessibiltyChanged msgSensorAccChanged = new CMessageSensorAccessibiltyChanged(this);
                CDispatcher.Instance.SendMessageAsync(msgSensorAccChanged).Synchronize();
            }
        }


        /// <summary>
        /// Logs exceptions from queued work items together with the item name; the exception is not
        /// rethrown.
        /// </summary>
        protected virtual void OnWorkItemError(string p_Name, Exception p_Exception)
        {
            _Logger.Error(string.Format("error in UserCalibration controller work item [{0}]!",
                                        p_Name), 
                          p_Exception);
        }

        private void InitResultList()
        {
            _ObservedResults = new List<CObservedResult>();
        }

        private void InitTools()
        {
            // Fills slots 0 to 9, so CAppTool.MaxTools must be at least 10. Slot 4 is built
            // without a locked image because that tool never locks.
            _Tools = new CAppTool[CAppTool.MaxTools];

            _Tools[0] = new CAppTool(CImageLoader.Load(_ToolImagePath, "calib0.png"),
                                     this.ToolCrosshairOffset,
                                     CImageLoader.Load(_ToolImagePath, "calib0_lock.png"),
                                     _WorkItemQueue);

            _Tools[1] = new CAppTool(CImageLoader.Load(_ToolImagePath, "calib1.png"),
                                     this.ToolVIndex,
                                     CImageLoader.Load(_ToolImagePath, "calib1_lock.png"),
                                     _WorkItemQueue);

            _Tools[2] = new CAppTool(CImageLoader.Load(_ToolImagePath, "calib2.png"),
                                     this.ToolTiltSensor,
                                     CImageLoader.Load(_ToolImagePath, "calib2_lock.png"),
                                     _WorkItemQueue);

            _Tools[3] = null;

            _Tools[4] = new CAppTool(CImageLoader.Load(_ToolImagePath, "calib4.png"),
                                     this.ToolResetToFactorySettings,
                                     _WorkItemQueue);

            _Tools[5] = null;
            _Tools[6] = null;
            _Tools[7] = null;
            _Tools[8] = null;
            _Tools[9] = null;
        }
    }
}
