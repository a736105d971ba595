/*
 * Turns tilt-sensor (compensator) events into user feedback. It shows a busy progress popup while
 * leveling or calibration runs and hides it when they finish. It raises error popups when the
 * instrument has moved, tilts too far, is unstable or reports a sensor fault. The sensor event
 * handlers call ShowProgress, HideProgress and SendMessage, and these keep a single progress popup
 * in _Progress and _ProgressSyncObj under lock(this). Cancelling that popup opens a confirmation
 * dialog on the thread pool; confirming it disables the tilt sensor through the TiltSensorMode
 * setter.
 */
using System;
using System.Threading;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Application.Common;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Application.MainController
{
    public class CCompensatorController
    {
        private const String _ProgressCaptionLeveling     = "progress.levelling";
        private const String _ProgressCaptionCalibrating  = "progress.calibrating_compensator";
        private readonly CMainController            _Parent;
        /// <summary>
        /// Starts true and is changed only through TiltErrorMessageEnabled; SendMessage sends
        /// nothing while it is false.
        /// </summary>
        private Boolean                             _TiltErrorMessageEnabled = true;
        /// <summary>
        /// True only while the TiltSensorMode setter runs, so SendMessage suppresses error popups
        /// requested during the sensor writes.
        /// </summary>
        private Boolean                             _TiltErrorMessageTemporaryDisabled;
        /// <summary>
        /// Each error kind keeps its own sync object; while one is non-null and not yet signalled,
        /// SendMessage will not raise that popup again.
        /// </summary>
        private SyncObject<CMessageResult>          _HasMovedMessageSyncObj;
        private SyncObject<CMessageResult>          _TooMuchTiltMessageSyncObj;
        private SyncObject<CMessageResult>          _UnstableMessageSyncObj;
        /// <summary>
        /// A non-null _ProgressSyncObj means a progress popup was sent; SetBusy tests _Progress and
        /// ShowProgress tests _ProgressSyncObj, and both are set and cleared together.
        /// </summary>
        private CObservedProgress                   _Progress;
        private SyncObject<CMessageResult>          _ProgressSyncObj;
        /// <summary>
        /// Non-null while a cancel confirmation dialog is open; HideProgress completes it to close
        /// that dialog.
        /// </summary>
        private CObservedTerminator                 _Terminator;


        public ETiltSensorMode TiltSensorMode
        {
            get
            {
                // Reported as Rugged when the parent has no sensor yet.
                ETiltSensorMode tiltSensorMode = ETiltSensorMode.Rugged;

                // check if instance initialized
                if (_Parent.Sensor != null)
                {
                    // 2-axis tilt?
                    if (_Parent.Sensor.SensorData.LevelMode == ELevelMode.Disabled)
                    {
                        tiltSensorMode = ETiltSensorMode.Disabled;
                    }
                    // auto-level
                    else
                    {
                        // Any sensitivity other than Sensitive is reported as Rugged.
                        tiltSensorMode = _Parent.Sensor.SensorData.LevelSensitivity == ETiltSensorMode.Sensitive ? ETiltSensorMode.Sensitive : ETiltSensorMode.Rugged;
                    }
                }
                return tiltSensorMode;
            }

            set
            {
                try
                {
                    // Raised before any sensor write and cleared in the finally block, so a failed
                    // write cannot leave error popups suppressed.
                    _TiltErrorMessageTemporaryDisabled = true;

                    // convert
                    ELevelMode newLevelMode = (value == ETiltSensorMode.Disabled) ? ELevelMode.Disabled : ELevelMode.Enabled;

                    // Z-tilt?
                    if (newLevelMode != ELevelMode.Disabled)
                    {
                        // set sensitivity first
                        ETiltSensorMode levelSensitivity = ETiltSensorMode.Rugged;

                        if (value == ETiltSensorMode.Sensitive)
                        {
                            levelSensitivity = ETiltSensorMode.Sensitive;
                        }

                        // Sensitivity is written before the level mode. For example, Sensitive
                        // writes Sensitive and then Enabled, while Disabled skips this write and
                        // only sets the level mode to Disabled.
                        CCommonSensorCommands.SetValue(_Parent.Logger, _Parent.Sensor, EDataIdentifier.TiltSensitivityMode, (Int32) levelSensitivity, true);
                    }

                    // set the level mode
                    CCommonSensorCommands.SetLevelMode(_Parent.Logger, _Parent.Sensor, newLevelMode, true);
                }
                catch (Exception exception)
                {
                    CCommonSensorCommands.LogSensorError("TiltSensorMode", exception, _Parent.Logger);
                    // Rethrown after logging, so OnInitializationCancel sees the failure and logs
                    // it.
                    throw;
                }
                finally
                {
                    _TiltErrorMessageTemporaryDisabled = false;
                }
            }
        }


        public Boolean TiltErrorMessageEnabled
        {
            get { return _TiltErrorMessageEnabled; }
            set { _TiltErrorMessageEnabled = value; }
        }


        internal
        CCompensatorController(
            CMainController p_Parent)
        {
            _Parent = p_Parent;
        }


        public void
        Reset()
        {
            // HideProgress closes the popup only if the sensor data no longer shows leveling or
            // calibration in progress.
            HideProgress();
        }


        /// <summary>
        /// Set compensating state progress indicator
        /// </summary>
        public
        void SetBusy()
        {
            if (_Progress == null)
            {
                ShowProgress(_ProgressCaptionLeveling);
            }
        }


        /// <summary>
        /// Handle inclination plane changed event
        /// </summary>
        internal
        Boolean OnInclinationPlaneChanged(
            ISensor p_Sensor,
            ISensorEvent p_Event)
        {
            // The cast throws InvalidCastException if the handler receives any other event type.
            CSensorEventInclinationPlaneChanged isp_Event = (CSensorEventInclinationPlaneChanged) p_Event;
            
            if (isp_Event.State == EInclinationPlaneState.Unstable)
            {
                SendMessage(CPopupId.Error_CompensatorUnstable, ref _UnstableMessageSyncObj);
            }
            return true;
        }


        /// <summary>
        /// Handle system message
        /// </summary>
        internal
        Boolean OnSystemMessage(
            ISensor p_Sensor,
            ISensorEvent p_Event)
        {
            // ESystemMessage.Warning is checked for three level-sensor warnings; every other
            // message type goes to the system error branch.
            CSensorEventSystemMessage sm_Event = (CSensorEventSystemMessage) p_Event;

            // system warning?
            if (sm_Event.MessageType == ESystemMessage.Warning)
            {
                // levelling warning?
                if (sm_Event.GetSystemWarning() == ESystemWarning.LevelSensorInitializing)
                {
                    // message on?
                    if (sm_Event.MessageSet)
                    {
                        // The viewfinder is closed before the progress popup is shown.
                        _Parent.CloseViewfinder();
                        ShowProgress(_ProgressCaptionLeveling);

                        // While the sensor state is Initializing, leveling shows only progress; in
                        // any other state it also raises the has-moved error.
                        if (sm_Event.CurrentState != ESensorState.Initializing)
                        {
                            SendMessage(CPopupId.Error_CompensatorSensorHasMoved, ref _HasMovedMessageSyncObj);
                        }
                    }
                    // message off
                    else
                    {
                        // Once the leveling warning clears, any station relocation controller is
                        // told that the sensor moved.
                        HideProgress();
                        
                        CStationRelocationController relocationController;

                        if (_Parent.TryGetRelocationController(out relocationController))
                        {
                            relocationController.HandleSensorMoved();
                        }
                    }
                }
                // tilt warning?
                else if (sm_Event.GetSystemWarning() == ESystemWarning.OffLevel)
                {
                    // message on?
                    if (sm_Event.MessageSet)
                    {
                        // HideProgress re-checks the sensor data, so the popup stays open if a
                        // leveling or calibration warning is still set.
                        HideProgress();

                        if (sm_Event.CurrentState != ESensorState.Initializing)
                        {
                            // The laser is switched off before the too-much-tilt popup, and only
                            // if it is not already off.
                            if (_Parent.Sensor.SensorData.LaserMode != ELaserMode.Off)
                            {
                                CCommonSensorCommands.SetLaserMode(_Parent.Logger, _Parent.Sensor, ELaserMode.Off);
                            }
                            SendMessage(CPopupId.Error_CompensatorTooMuchTilt, ref _TooMuchTiltMessageSyncObj);
                        }
                    }
                    // message off
                    else
                    {
                        HideProgress();
                    }
                }
                // probe initialization
                else if (sm_Event.GetSystemWarning() == ESystemWarning.LevelSensorCalibrating)
                {
                    // message on?
                    if (sm_Event.MessageSet)
                    {
                        // If a leveling progress popup is already open, ShowProgress keeps it, and
                        // the calibration caption is not shown.
                        ShowProgress(_ProgressCaptionCalibrating);
                    }
                    // message off?
                    else
                    {
                        HideProgress();
                    }
                }
            }
            // system error
            else
            {
                if (sm_Event.MessageSet)
                {
                    ESystemError systemErrors = sm_Event.GetSystemError();

                    // Any non-zero error flag raises the generic sensor-fault popup; an error
                    // being cleared (MessageSet false) does nothing.
                    if (systemErrors > 0)
                    {
                        CDispatcher.Instance.SendErrorMessage(CPopupId.Error_SensorFault);
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Show progress window
        /// </summary>
        private
        void ShowProgress(
            String p_Caption)
        {
            // The same lock guards HideProgress and OnInitializationCancel.
            lock (this)
            {
                if (_ProgressSyncObj == null)
                {
                    _Parent.Logger.Info("compensator controller: show progress");
                    _Progress = new CObservedProgress(EProgressType.Busy);
                    // Unsubscribed in HideProgress before the fields are cleared.
                    _Progress.Cancelled += OnInitializationCancel;

                    CPopupProgress progressPopup = new CPopupProgress(this, p_Caption, String.Empty, _Progress);
                    // Sent asynchronously, so the sensor event thread is not blocked while the
                    // popup stays open.
                    _ProgressSyncObj = CDispatcher.Instance.SendMessageAsync(progressPopup);
                }
            }
        }


        /// <summary>
        /// Hide progress window
        /// </summary>
        private
        void HideProgress()
        {
            lock (this)
            {
                ISensorData sensorData = _Parent.Sensor.SensorData;

                // Because && binds tighter than ||, this closes when the sensor is disconnected,
                // has a level-sensor error, or has neither the calibrating nor the initializing
                // warning. For example, a connected sensor with calibration still flagged and no
                // error keeps the popup.
                if (sensorData.State == ESensorState.Disconnected ||
                    sensorData.IsSet(ESystemError.LevelSensor) ||
                    !sensorData.IsSet(ESystemWarning.LevelSensorCalibrating) && !sensorData.IsSet(ESystemWarning.LevelSensorInitializing))
                {
                    // close progress dialog
                    if (_ProgressSyncObj != null)
                    {
                        // NotifyCompleted is called only if the popup has not already signalled.
                        // Synchronize then waits for the popup's result while the lock is held.
                        if (!_ProgressSyncObj.IsSignalled)
                        {
                            _Progress.NotifyCompleted();
                        }
                        _ProgressSyncObj.Synchronize();
                        _Progress.Cancelled -= OnInitializationCancel;
                        _Progress = null;
                        _ProgressSyncObj = null;
                    }

                    // close other dialog
                    if (_Terminator != null)
                    {
                        // Completing the terminator closes the confirmation dialog;
                        // OnInitializationCancel then finishes its wait and clears the field
                        // again.
                        _Terminator.NotifyCompleted();
                        _Terminator = null;
                    }

                    _Parent.Logger.Info("compensator controller: hide progress");
                }
            }
        }


        private
        void OnInitializationCancel(
            Object p_Sender,
            EventArgs p_Args)
        {
            // Moved to the thread pool because the confirmation is awaited with Synchronize, which
            // would otherwise block whoever raised Cancelled.
            ThreadPool.QueueUserWorkItem(OnInitializationCancel);
        }


        private
        void OnInitializationCancel(
            Object p_State)
        {
            SyncObject<CMessageResult> confirm = null;

            lock (this)
            {
                // Only one confirmation dialog is open at a time; a repeated cancel while it is
                // open does nothing.
                if (_Terminator == null)
                {
                    _Terminator = new CObservedTerminator();
                    // In Calibrate level mode the user is asked to cancel calibration; in any
                    // other mode the user is asked to switch the compensator off.
                    UInt32 confirmDialog = (_Parent.Sensor.SensorData.LevelMode == ELevelMode.Calibrate) ? CPopupId.Confirm_CancelCalibration : CPopupId.Confirm_CompensatorOff;
                    CPopupConfirm popup = new CPopupConfirm(this, confirmDialog, _Terminator);
                    confirm = CDispatcher.Instance.SendMessageAsync(popup);
                }
            }

            if (confirm != null)
            {
                // The wait happens outside the lock, so HideProgress can take the lock and close
                // the dialog through _Terminator.
                confirm.Synchronize();

                // A result of another type counts as a refusal. Any value other than eNo or
                // eCancel counts as confirmation.
                CMessageResultConfirm result = confirm.Result as CMessageResultConfirm;

                // yes button?
                if ((result != null) &&
                    (result.Result != EResultConfirm.eNo) &&
                    (result.Result != EResultConfirm.eCancel))
                {
                    // set tilt sensor mode
                    try
                    {
                        // The progress is marked cancelled before the tilt sensor is disabled
                        // through the setter.
                        _Progress.NotifyOperationCancelled();
                        TiltSensorMode = ETiltSensorMode.Disabled;
                    }
                    catch (Exception exception)
                    {
                        // Logged rather than rethrown because this runs on a pool thread with no
                        // caller to receive it.
                        _Parent.Logger.Error("failed to disabled tilt sensor", exception);
                    }
                }

                lock (this)
                {
                    // Cleared so that a later cancel can open a new confirmation.
                    _Terminator = null;
                }
            }
        }


        /// <summary>
        /// Send tilt sensor error message
        /// </summary>
        private
        void SendMessage(
            uint p_ErrorId,
            ref SyncObject<CMessageResult> p_SyncObj)
        {
            // finish all previously sent error messages
            if ((p_SyncObj != null) &&
                 p_SyncObj.IsSignalled)
            {
                // A signalled popup has closed; its result is collected and the slot is emptied so
                // the same error can be sent again.
                p_SyncObj.Synchronize(); 
                p_SyncObj = null;
            }

            // send error message
            if ((p_SyncObj == null) &&
                _TiltErrorMessageEnabled &&
                !_TiltErrorMessageTemporaryDisabled)
            {
                // Stored through the ref parameter into the caller's per-error field.
                p_SyncObj = CDispatcher.Instance.SendErrorMessage(p_ErrorId);
            }
        }
    }
}
