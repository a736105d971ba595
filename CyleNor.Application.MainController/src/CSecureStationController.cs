/*
 * Records secure points for a station. Start shows the assistant if enabled, enters
 * WaitingForSecurePointMeasurement and opens the viewfinder. Each distance or hidden-point
 * measurement then snaps a camera image, stores the point with a raw and an annotated image in the
 * measurement file, and asks whether to record more. That answer either loops back to waiting or
 * returns to Ready. NotifyStateChanged mirrors _State in the UI by setting or clearing the
 * dist-measurement status icons, and Abort can end the loop at any time.
 */
using System.Drawing;
using log4net;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Application.Common;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using System.Collections.Generic;

namespace CyleNor.Application.MainController
{
    internal class CSecureStationController : ISpecialController
    {
        private const string _IconPath = "./images/app/station/state";

        private ILog _Logger;
        private ESecureStationControllerState _State;
        private Image _StatusWaitingForMeasurementOn;
        private Image _StatusWaitingForMeasurementOff;

        public string Name => "SECURESTATION";

        /// <summary>
        /// Any state other than Ready counts as started, so IsReady and IsStarted are always
        /// opposite.
        /// </summary>
        public bool IsReady => _State == ESecureStationControllerState.Ready;

        public bool IsStarted => _State != ESecureStationControllerState.Ready;

        public bool IsWaitingForMeasurement => _State == ESecureStationControllerState.WaitingForSecurePointMeasurement;

        public bool IsWaitingForDelayedCommand => false;

        public bool IsAbortable => true;

        public bool IsMeasurementEditingAllowed => !IsStarted;

        public CSecureStationController(ILog p_Logger)
        {
            _Logger = p_Logger;
            _StatusWaitingForMeasurementOn = CImageLoader.Load(_IconPath, "secure1.png");
            _StatusWaitingForMeasurementOff = CImageLoader.Load(_IconPath, "secure2.png");
            // Begins Ready and notifies so the status icons start cleared.
            _State = ESecureStationControllerState.Ready;
            NotifyStateChanged();
        }

        public void Start()
        {
            // The assistant popup is awaited before the state changes.
            CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_SecureStation);
            _State = ESecureStationControllerState.WaitingForSecurePointMeasurement;
            NotifyStateChanged();

            OpenViewfinder();
        }

        public void Abort()
        {
            _State = ESecureStationControllerState.Ready;
            NotifyStateChanged();
        }

        public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
        {
            // Direct distance shots pass kind 0 and offset 0.0.
            return AddSecurePoint(p_MeasurementFile, (CSensorPoint)p_Response.Result, p_Sensor, 0, 0.0);
        }

        public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_Builder, CSensorInterface p_Sensor)
        {
            return AddSecurePoint(p_MeasurementFile, p_Builder.ToSensorPoint(), p_Sensor, p_Builder.MeasurementKind, p_Builder.RulerOffset);
        }

        public bool ProcessDelayedCommand(object p_Parameter)
        {
            return false;
        }

        public void HandleConnectionLost()
        {
        }

        private bool AddSecurePoint(CMeasurementFile p_MeasurementFile, CSensorPoint p_SensorPoint, CSensorInterface p_Sensor, EMeasurementKind p_MeasurementKind, double p_Offset)
        {
            // The snapshot blocks until the sensor answers; on error the point is not stored, but
            // the user is still asked about more points.
            SyncObject<IResponse> l_SyncResult = p_Sensor.ImageSnap(EImageResolution.Normal);
            IResponse l_Result = l_SyncResult.Synchronize();
            if (!l_Result.IsError)
            {
                CSnapImage l_Image  = (CSnapImage)l_Result.Result;

                // The JPEG bytes are decoded into a bitmap that is stored as the raw image.
                using (Bitmap l_Bitmap = CConfiguration.Instance.Platform.JpgDecode(l_Image.Data, l_Image.Data.Length))
                {
                        var l_UtcNow = System.DateTime.UtcNow;
                        // The current UTC time, written with the localized date and the current
                        // culture's short time, is printed on the annotated image.
                        var l_Timestamp = CLocalization.Instance.GetLocalizedDate(l_UtcNow) + " " + l_UtcNow.ToShortTimeString();
                        // The annotated copy gets the crosshair, the localized footer text and the
                        // timestamp; no marker points or label are passed.
                        using (Bitmap l_ReworkedBmp = CSnapshotReworker.Prepare(l_Bitmap as Image, (List<System.Drawing.Point>)null, System.Drawing.Point.Empty, string.Empty, l_Image.Crosshair, CLocalization.Instance.GetLocalizedText("snapshot.footer"), l_Timestamp, _Logger))
                        {
                            // Both bitmaps are disposed when the using blocks end, right after
                            // this call returns.
                            p_MeasurementFile.AddSecurePoint(p_SensorPoint, l_Bitmap, l_ReworkedBmp, p_MeasurementKind, p_Offset);
                        }
                }
            }
            else
            {
                CCommonSensorCommands.HandleSensorError("Take snapshot", l_Result, _Logger);
            }

            CPopupConfirm l_Popup = new CPopupConfirm(this, CPopupId.Confirm_MoreSecurePoints);
            SyncObject<CMessageResult> l_MessageResult = CDispatcher.Instance.SendMessageAsync(l_Popup);
            l_MessageResult.Synchronize();
            CMessageResultConfirm l_Result2 = (CMessageResultConfirm)l_MessageResult.Result;
            // Only eYes keeps the loop going and reopens the viewfinder; any other answer returns
            // to Ready.
            if (l_Result2.Result == EResultConfirm.eYes)
            {
                _State = ESecureStationControllerState.WaitingForSecurePointMeasurement;
                OpenViewfinder();
            }
            else
            {
                _State = ESecureStationControllerState.Ready;
            }
            NotifyStateChanged();
            // Returns true in every case, including after a snapshot error.
            return true;
        }

        private void OpenViewfinder()
        {
            CMessageOpenViewfinder l_Message = new CMessageOpenViewfinder(this);
            CDispatcher.Instance.SendMessageAsync(l_Message).Synchronize();
        }

        private void NotifyStateChanged()
        {
            // Blocking sends: the waiting state shows the on/off icon pair and every other state
            // clears it.
            if (_State == ESecureStationControllerState.WaitingForSecurePointMeasurement)
            {
                CMessageSetDistMeasurementState l_MessageSetDistMeasurementState
                    = new CMessageSetDistMeasurementState(this, _StatusWaitingForMeasurementOn, _StatusWaitingForMeasurementOff);
                CDispatcher.Instance.SendMessageAsync(l_MessageSetDistMeasurementState).Synchronize();
            }
            else
            {
                CMessageResetDistMeasurementState l_MessageResetDistMeasurementState
                    = new CMessageResetDistMeasurementState(this);
                CDispatcher.Instance.SendMessageAsync(l_MessageResetDistMeasurementState).Synchronize();
            }
        }
    }
}
