/*
 * Runs a two-step crosshair offset calibration. Start opens the viewfinder in the laser
 * configuration and waits for a first point, and ProcessDistMeasurement records it and reopens the
 * viewfinder in the crosshair configuration. A second measurement and the crosshair offset from
 * ViewfinderClosed can then arrive in either order; they meet in ProcessNewCrosshairPosition under
 * a lock. When both are present and the sensor angles still match the first point,
 * CheckAndConfirmCalibration derives the offsets, checks them against the configured tolerance and
 * applies the user's choice. Every completed pair ends with the laser measurement state reset and
 * the controller back in Ready.
 */
using System;
using System.Drawing;

using CyleNor.Application.Common;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Configuration;


using CyleNor.GeoModel.Common;

using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

using log4net;





namespace CyleNor.Application.UserCalibration
{
    /// <summary>
    /// CCrosshairCalibrationController
    /// </summary>
    /// <remarks>
    /// CROSSHAIRCALIBRATION
    /// </remarks>
    public class CCrosshairCalibrationController : CCalibrationControllerBase, ISpecialController
    {


        /// <summary>
        /// Ready until Start runs. IsReady, IsStarted and IsWaitingForMeasurement are all derived
        /// from this value.
        /// </summary>
        ECrosshairCalibrationControllerState _State;

        /// <summary>
        /// Icon pairs handed to the distance-measurement state message: the laser pair during the
        /// first step and the crosshair pair during the second.
        /// </summary>
        System.Drawing.Image _StatusWaitingForSAELaserOn;
        System.Drawing.Image _StatusWaitingForSAELaserOff;

        System.Drawing.Image _StatusWaitingForSAECrosshairOn;
        System.Drawing.Image _StatusWaitingForSAECrosshairOff;

        /// <summary>
        /// Captured from the latest ProcessDistMeasurement call. CheckAndConfirmCalibration reads
        /// and writes calibration values through it, so it is null until a measurement has been
        /// processed.
        /// </summary>
        CSensorInterface _Sensor;

        /// <summary>
        /// The first field holds the laser measurement from step one. The second holds the later
        /// measurement; it is cleared whenever a new first point is taken, so a stale value cannot
        /// complete the check.
        /// </summary>
        CSensorPoint _CalibrationPoint;
        CSensorPoint _NewCrosshairPositionSensorPoint;

        Point _CrosshairOffset;
        /// <summary>
        /// Holds int.MaxValue in both coordinates and marks that no offset has been received yet.
        /// _CrosshairOffset is set to it at step one and replaced by the offset from
        /// ViewfinderClosed.
        /// </summary>
        Point _DummyPoint = new Point(2147483647, 2147483647);

        public const string NAME = "CROSSHAIRCALIBRATION";


        public CCrosshairCalibrationController(
                            CUserCalibrationController p_Parent,
                            ILog p_Logger,
                            IWorkItemQueue p_WorkItemQueue) :
            base(p_Parent, p_Logger, p_WorkItemQueue)
        {
            _StatusWaitingForSAECrosshairOn = CImageLoader.Load(_StateIconPath, "crosshair_on.png");
            _StatusWaitingForSAECrosshairOff = CImageLoader.Load(_StateIconPath, "crosshair_off.png");

            _StatusWaitingForSAELaserOn = CImageLoader.Load(_StateIconPath, "laser_on.png");
            _StatusWaitingForSAELaserOff = CImageLoader.Load(_StateIconPath, "laser_off.png");

            // Starting in Ready keeps IsStarted false, so the parent shows the crosshair tool
            // unlocked until Start runs.
            _State = ECrosshairCalibrationControllerState.Ready;
            NotifyStateChanged();
        }


        public string Name
        { get { return NAME; } }

        public bool IsReady
        { get { return (_State == ECrosshairCalibrationControllerState.Ready); } }

        public bool IsStarted
        { get { return (!IsReady); } }

        /// <summary>
        /// True only in the two states that collect measurements.
        /// </summary>
        public bool IsWaitingForMeasurement
        { get { return ((_State == ECrosshairCalibrationControllerState.WaitingForPointWithLaser) || (_State == ECrosshairCalibrationControllerState.WaitingForNewCrosshairPosition)); } }

        public bool IsWaitingForDelayedCommand
        { get { return (false); } }

        public bool IsAbortable
        { get { return (true); } }

        /// <summary>
        /// Editing is allowed only while the controller is Ready.
        /// </summary>
        public bool IsMeasurementEditingAllowed
        { get { return (!IsStarted); } }

        /// <summary>
        /// Opens the viewfinder, informs the parent, waits for the laser state message and shows
        /// the assistant before switching state. A measurement that arrives before the switch falls
        /// into the default case of ProcessDistMeasurement and is ignored.
        /// </summary>
        public void Start()
        {
            OpenViewfinder(false, EViewfinderControlConfiguration.CalibrationCrosshairLaser, null);

            _Parent.ViewfinderControlConfiguration = EViewfinderControlConfiguration.CalibrationCrosshairLaser;

            // Laser on.
            CMessageSetDistMeasurementState msgSetDistMeasState = new CMessageSetDistMeasurementState(
                                                                                            this,
                                                                                            _StatusWaitingForSAELaserOn,
                                                                                            _StatusWaitingForSAELaserOff);

            CDispatcher.Instance.SendMessageAsync(msgSetDistMeasState).Synchronize();

            CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_CalibrateSensorSAECrosshair);

            _State = ECrosshairCalibrationControllerState.WaitingForPointWithLaser;
            NotifyStateChanged();

            NotifyModelChanged(this);
        }


        /// <summary>
        /// Sets Ready before calling Reset, so the notifications Reset sends already report the
        /// stopped state.
        /// </summary>
        public override void Abort()
        {
            _State = ECrosshairCalibrationControllerState.Ready;
            Reset();
        }


        internal override void ViewfinderClosed(Point p_Crosshairoffset)
        {
            // Hands the offset to the work item queue instead of processing it on the caller's
            // thread. The null in the array means only the offset is new, and
            // ProcessNewCrosshairPosition keeps any point it already stored.
            _WorkItemQueue.QueueWorkItem("ProcessNewCrosshairPosition", this.ProcessNewCrosshairPosition, new object[] { null, p_Crosshairoffset });
        }

        public bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent)
        {
            // Returns false while the first (laser) point is awaited, and true in every other
            // state.
            if (_State == ECrosshairCalibrationControllerState.WaitingForPointWithLaser)
            {
                return false; // Suppress remote control.
            }

            return true;
        }


        /// <summary>
        /// Advances the two-step flow for each distance measurement and returns true only after the
        /// second one. In Ready the measurement is ignored, but the state and model notifications
        /// below are still sent.
        /// </summary>
        public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
        {
            _Sensor = p_Sensor;

            bool closeViewfinder = false;

            CSensorPoint measurement = (CSensorPoint)p_Response.Result;

            switch (_State)
            {
                case ECrosshairCalibrationControllerState.WaitingForPointWithLaser:
                    // Clearing the second point and the offset starts a fresh pair, so a value
                    // left from an earlier run cannot combine with this calibration point.
                    _NewCrosshairPositionSensorPoint = null;
                    _CalibrationPoint = measurement;
                    _CrosshairOffset = _DummyPoint;

                    CMessageSetDistMeasurementState msgSetDistMeasState = new CMessageSetDistMeasurementState(
                                                                                                    this,
                                                                                                    _StatusWaitingForSAECrosshairOn,
                                                                                                    _StatusWaitingForSAECrosshairOff);

                    // Waits for the switch to the crosshair icons before reopening the viewfinder
                    // in the crosshair configuration.
                    CDispatcher.Instance.SendMessageAsync(msgSetDistMeasState).Synchronize();

                    CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_CalibrateSensor);

                    EViewfinderControlConfiguration conf = EViewfinderControlConfiguration.CalibrationCrosshairViewfinder;

                    OpenViewfinder(false, conf, null);

                    _Parent.ViewfinderControlConfiguration = conf;

                    _State = ECrosshairCalibrationControllerState.WaitingForNewCrosshairPosition;

                    closeViewfinder = false;
                    break;

                case ECrosshairCalibrationControllerState.WaitingForNewCrosshairPosition:
                    // Passes the stored offset back unchanged. If it is still the dummy point it
                    // is ignored; if ViewfinderClosed already delivered an offset, this call
                    // completes the pair.
                    ProcessNewCrosshairPosition(measurement, _CrosshairOffset);
                    closeViewfinder = true;
                    break;

                default:
                    closeViewfinder = false;
                    break;
            }

            NotifyStateChanged();
            NotifyModelChanged(this);

            return closeViewfinder;
        }


        /// <summary>
        /// Work item entry point. It unpacks the array built in ViewfinderClosed: element 0 is the
        /// sensor point, possibly null, and element 1 is the boxed offset.
        /// </summary>
        private void ProcessNewCrosshairPosition(object p_State)
        {
            object[] states = (object[])p_State;

            CSensorPoint sensorpoint = (CSensorPoint)states[0];
            Point crosshairoffset = (Point)states[1];

            ProcessNewCrosshairPosition(sensorpoint, crosshairoffset);
        }

        // get two points, check if they match.
        // if they match: confirm if the user wants was set.
        //                          if no:          sensor reset.
        // if they do not match: error message.
        private void ProcessNewCrosshairPosition(CSensorPoint p_SensorPoint, Point p_CrosshairOffset)
        {
            // Reached from the measurement path and from the work item queue, so the lock
            // serialises the two callers and whichever input arrives second triggers the check. A
            // null point or the dummy offset leaves the stored value as it was.
            lock (this)
            {
                if (p_SensorPoint != null)
                {
                    _NewCrosshairPositionSensorPoint = p_SensorPoint;
                }

                if (p_CrosshairOffset != _DummyPoint)
                {
                    _CrosshairOffset = p_CrosshairOffset;
                }

                // Until both inputs are present, the method only stores what it received and
                // leaves state untouched. Once both are present, the second point must match the
                // first within 0.001 in both Hz and V before any calibration is computed.
                if ((_NewCrosshairPositionSensorPoint != null) && (_CrosshairOffset != _DummyPoint))
                {

                    // Are the new data OK with respect to the buffering and state of the CU?
                    if ((Math.Abs(_NewCrosshairPositionSensorPoint.Hz - _CalibrationPoint.Hz) < 0.001) &&
                        (Math.Abs(_NewCrosshairPositionSensorPoint.V - _CalibrationPoint.V) < 0.001))
                    {
                        CheckAndConfirmCalibration(_NewCrosshairPositionSensorPoint, _CrosshairOffset);
                    }
                    else
                    {
                        // The angles differ, so an error popup is shown and awaited and no
                        // calibration value is written.
                        CDispatcher.Instance.SendErrorMessage(CPopupId.Error_SensorHasMoved).Synchronize();


                        _State = ECrosshairCalibrationControllerState.Ready;
                    }

                    // Laser off.

                    CMessageResetDistMeasurementState msgResetDistMeasState = new CMessageResetDistMeasurementState(this);
                    // Reached on both branches, so after every completed pair the laser
                    // measurement state is reset and the controller returns to Ready. This
                    // includes pairs where the user made a choice in CheckAndConfirmCalibration.
                    CDispatcher.Instance.SendMessageAsync(msgResetDistMeasState).Synchronize();
                    _State = ECrosshairCalibrationControllerState.Ready;

                    NotifyStateChanged();
                }
            }
        }


        /// <summary>
        /// This controller takes no part in hidden point building or delayed commands and returns
        /// false for both.
        /// </summary>
        public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor)
        {
            return false;
        }

        public bool ProcessDelayedCommand(object p_Parameter)
        {
            return false;
        }

        /// <summary>
        /// Sends the notifications before base.Reset. It does not change _State, so callers such as
        /// Abort must set it first.
        /// </summary>
        public override void Reset()
        {
            NotifyStateChanged();
            NotifyModelChanged(this);

            base.Reset();
        }

        private string ShowList(uint p_Id)
        {
            // Shows the options popup with the current offset and blocks until the user picks an
            // item. It returns that item's text, which CheckAndConfirmCalibration compares with
            // the popup's key constants.
            CCalibrationCrosshairConfirmOptionsPopup popup = new CCalibrationCrosshairConfirmOptionsPopup(this, string.Empty, _CrosshairOffset.X, _CrosshairOffset.Y);
            SyncObject<CMessageResult> resultSync = CDispatcher.Instance.SendMessageAsync(popup);
            resultSync.Synchronize();
            CMessageResultList result = (CMessageResultList)resultSync.Result;

            return result.Result.Text;
        }


        /// <summary>
        /// Derives the new offsets from the sensor's current values and the viewfinder offset, and
        /// rejects them if they exceed the tolerance. Otherwise it applies the user's choice from
        /// the options popup.
        /// </summary>
        private void CheckAndConfirmCalibration(CSensorPoint p_CalibrationPoint2, Point p_CrosshairOffset)
        {
            // double.MaxValue marks a value that was not read. If either sensor value is
            // unavailable, the offsets stay at this value and the tolerance check below rejects
            // them, unless the tolerance is itself that large.
            double offsetX = double.MaxValue;
            double offsetY = double.MaxValue;

            double diffHz = CCommonSensorCommands.GetValue<double>(_Logger, _Sensor, EDataIdentifier.UsrCamLasX, double.MaxValue);
            double diffV = CCommonSensorCommands.GetValue<double>(_Logger, _Sensor, EDataIdentifier.UsrCamLasY, double.MaxValue);

            // if the sensor is kept in the same position between two measurements, the difference between the measurement represents
            // twice the offset (since the crosshaul offset is measured of the pixel level, so including the adding).
            // computing the new crosshaul positions:
            // for the new crosshair position the addition has to be calculated, so the algo compensates the half of the diffs.
            if ((diffHz < double.MaxValue) && (diffV < double.MaxValue))
            {
                // Example: diffHz 1.5 with offset X -2 gives offsetX 3 - 2 = 1, and diffV 0.5 with
                // offset Y 4 gives offsetY -1 + 4 = 3. The Y term is negated here, and that sign
                // is undone when the value is written back.
                offsetX = (diffHz) * 2 + p_CrosshairOffset.X;
                offsetY = -1 * (diffV) * 2 + p_CrosshairOffset.Y;
            }

            // If either axis exceeds the configured tolerance, an error is shown before any popup.
            // This early return also skips the viewfinder configuration reset at the end of the
            // method.
            if ((Math.Abs(offsetX) > CConfiguration.Instance.SystemSettings.CrosshairOffsetTolerance)
                || (Math.Abs(offsetY) > CConfiguration.Instance.SystemSettings.CrosshairOffsetTolerance))
            {
                CDispatcher.Instance.SendErrorMessage(CPopupId.Error_ToleranceExceeded).Synchronize();

                _State = ECrosshairCalibrationControllerState.Ready;
                return;
            }

            string result = ShowList(CPopupId.List_CalibrationCrosshairOptions);
            // Set needs a second confirmation. If the user declines, the base controller is reset
            // and nothing is written.
            if (result == CCalibrationCrosshairConfirmOptionsPopup.Set)
            {
                EResultConfirm confirmResult = CPopupHelper.AskUserConfirm(this);

                if (confirmResult == EResultConfirm.eOk)
                {
                    try
                    {
                        // Writes half of each offset, reversing the doubling above: with the
                        // example values, UsrCamLasX becomes 0.5 and UsrCamLasY becomes -(3 / 2) =
                        // -1.5. The values are then saved for the camera subsystem, and an error
                        // response or exception is reported instead of rethrown.
                        _Sensor.SetValue(EDataIdentifier.UsrCamLasX, offsetX / 2).Synchronize();
                        _Sensor.SetValue(EDataIdentifier.UsrCamLasY, -offsetY / 2).Synchronize();

                        SyncObject<IResponse> resultSync = _Sensor.SaveUserCalibration(ESensorSubsystem.Cam);
                        IResponse result2 = resultSync.Synchronize();

                        if (result2.IsError)
                        {
                            CCommonSensorCommands.HandleSensorError("Save crosshair calibration",
                                                                    result2,
                                                                    _Logger);
                        }
                        else
                        {
                            CPopupHelper.ShowFlashSync(this, CPopupId.Flash_Success);
                        }
                    }
                    catch (Exception ex)
                    {
                        CCommonSensorCommands.ShowErrorMessage("Save crosshair calibration", ex, _Logger);
                    }

                    // Set to Ready whether saving succeeded or failed.
                    _State = ECrosshairCalibrationControllerState.Ready;
                }
                else
                {
                    base.Reset();
                }
            }
            else if (result == CCalibrationCrosshairConfirmOptionsPopup.ResetToDefault)
            {
                // Reset to default also asks for confirmation and resets only the camera
                // subsystem's user calibration. Any exception is shown and swallowed.
                try
                {
                    EResultConfirm resultConfirm = CPopupHelper.AskUserConfirm(this);
                    if (resultConfirm == EResultConfirm.eOk)
                    {
                        SyncObject<IResponse> resultSync = _Sensor.ResetUserCalibration(ESensorSubsystem.Cam);
                        IResponse result2 = resultSync.Synchronize();
                        if (result2.IsError)
                        {
                            CCommonSensorCommands.HandleSensorError("Reset user calibration",
                                                                    result2,
                                                                    _Logger);
                        }
                        else
                        {
                            CPopupHelper.ShowFlashSync(this, CPopupId.Flash_Success);
                        }
                    }
                    else
                    {
                        base.Reset();
                    }
                }
                catch (Exception ex)
                {
                    CCommonSensorCommands.ShowErrorMessage("Reset user calibration", ex, _Logger);
                }
            }
            else if (result == CCalibrationCrosshairConfirmOptionsPopup.Cancel)
            {
                // Cancel only resets the base controller. A result text that matches none of the
                // keys falls through to the configuration reset below.
                base.Reset();
            }

            // Runs for every choice, but only once the tolerance check has passed.
            ViewfinderControlConfiguration = EViewfinderControlConfiguration.Normal;
        }
    }
}
