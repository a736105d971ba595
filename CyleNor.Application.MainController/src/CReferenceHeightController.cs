/*
 * Runs the reference-height step of a measurement. The user types a known height in a popup, the
 * viewfinder opens, and the next distance or hidden-point measurement becomes a reference-height
 * builder. The user must confirm that builder's result before it is stored in the measurement
 * file. _State holds the progress, and NotifyStateChanged pushes every change to the UI by setting
 * or clearing the dist-measurement status icons. PopupReferenceHeightData must run before a
 * measurement is expected, since it sets both the entered height and the waiting state, while
 * UpdateState recomputes the state from the file's contents without asking the user.
 */
using System.Drawing;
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

namespace CyleNor.Application.MainController
{
    public class CReferenceHeightController : ISpecialController
    {
        private const string _IconPath = "./images/app/roomscan/state";

        private EReferenceHeightControllerState _State;
        private readonly CMainController _Parent;
        /// <summary>
        /// Height typed by the user, already converted to internal units; it is reset to 0 on each
        /// popup and fed into every builder made by SetReferencePoint.
        /// </summary>
        private double _ReferenceHeight;
        private readonly Image _StatusMissingRefOn;
        private readonly Image _StatusMissingRefOff;

        public string Name => "REFERENCEHEIGHT";

        /// <summary>
        /// Only eWaitingForReferenceMeasurement counts as started; both eReferenceOk and
        /// eMissingReference count as ready.
        /// </summary>
        public bool IsReady => _State != EReferenceHeightControllerState.eWaitingForReferenceMeasurement;

        public bool IsStarted => _State == EReferenceHeightControllerState.eWaitingForReferenceMeasurement;

        public bool IsWaitingForMeasurement => _State == EReferenceHeightControllerState.eWaitingForReferenceMeasurement;

        public bool IsWaitingForDelayedCommand => false;

        public bool IsAbortable => IsWaitingForMeasurement;

        public bool IsMeasurementEditingAllowed => !IsStarted;

        public EReferenceHeightControllerState State => _State;

        public CReferenceHeightController(CMainController p_Parent)
        {
            _Parent = p_Parent;

            _StatusMissingRefOn = CImageLoader.Load(_IconPath, "Href_on.png");
            _StatusMissingRefOff = CImageLoader.Load(_IconPath, "Href_off.png");

            // _State starts at the enum's default value, so UpdateState only notifies here when
            // the derived state differs from it.
            UpdateState();
        }

        public void PopupReferenceHeightData(object p_State)
        {
            // Cleared first so the popup opens with 0 as its initial value rather than the last
            // entry.
            _ReferenceHeight = 0.0;
            IValidator l_Validator = new CDistanceValidator(CDistanceValidator.ESignedInput.NoSignedInput);
            CPopupData l_Popup = new CPopupData(
                this, CPopupId.Data_ReferenceHeight, new string[] { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true) },
                _ReferenceHeight, EResultValueType.eDistance, l_Validator);
            // Synchronize blocks until the user closes the popup; the result must be a
            // CMessageResultData or the cast throws.
            CMessageResultData l_Result = (CMessageResultData)CDispatcher.Instance.SendMessageAsync(l_Popup).Synchronize();
            if (l_Result.IsValid)
            {
                // The input is in the display unit; delocalizing converts it back to the internal
                // distance unit before it is kept.
                _ReferenceHeight = CLocalization.Instance.Units.GetDelocalizedValue(l_Result.UserInput, EResultValueType.eDistance);
                // The viewfinder opens first, then the state moves to waiting and the waiting
                // icons are set.
                OpenViewFinder();
                _State = EReferenceHeightControllerState.eWaitingForReferenceMeasurement;
                NotifyStateChanged();
            }
            else
            {
                // On cancel the parent stops the application start and _State is left as it was.
                _Parent.CancelMeasurementApplicationStart();
            }
        }

        private void OpenViewFinder()
        {
            CMessageOpenViewfinder l_Message = new CMessageOpenViewfinder(this);
            CDispatcher.Instance.SendMessageAsync(l_Message).Synchronize();
        }

        public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
        {
            // A direct distance shot has no measurement kind or ruler offset, so 0 and 0.0 are
            // passed.
            return SetReferencePoint(p_MeasurementFile, (CSensorPoint)p_Response.Result, 0, 0.0);
        }

        public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_Builder, CSensorInterface p_Sensor)
        {
            return SetReferencePoint(p_MeasurementFile, p_Builder.ToSensorPoint(), p_Builder.MeasurementKind, p_Builder.RulerOffset);
        }

        public bool ProcessDelayedCommand(object p_Parameter)
        {
            return false;
        }

        public void HandleConnectionLost()
        {
        }

        public void Start()
        {
        }

        public void Abort()
        {
            // Aborting always ends in eReferenceOk; only UpdateState derives eMissingReference
            // from the file again.
            _State = EReferenceHeightControllerState.eReferenceOk;
            NotifyStateChanged();
        }

        private bool SetReferencePoint(CMeasurementFile p_MeasurementFile, CSensorPoint p_SensorPoint, EMeasurementKind p_MeasurementKind, double p_Offset)
        {
            // The builder combines the measured point, the current sensor location and the entered
            // height; it is added without undo and without notification so its ReferenceHeight can
            // be shown before the user commits.
            CReferenceHeightBuilder l_ReferenceHeight = new CReferenceHeightBuilder(p_SensorPoint, p_MeasurementFile.CurrentSensorLocation, _ReferenceHeight, p_MeasurementKind, p_Offset);
            p_MeasurementFile.AddMeasurement(l_ReferenceHeight, p_Undoable: false, p_SuppressNotification: true);
            string l_MessageContent =
                CLocalization.Instance.GetLocalizedReferenceHeight(l_ReferenceHeight.ReferenceHeight, false);
            // The busy indicator is hidden while the confirmation popup waits for the user and
            // shown again afterwards.
            _Parent.HideBusy();
            SyncObject<CMessageResult> l_MessageResult =
                CDispatcher.Instance.SendMessageAsync(new CPopupConfirm(this, string.Empty,
                    CPopupId.Confirm_ReferenceHeight, new string[] { l_MessageContent }));
            l_MessageResult.Synchronize();
            CMessageResultConfirm l_Result = (CMessageResultConfirm)l_MessageResult.Result;
            _Parent.ShowBusy();
            // The builder is removed from the file before the answer is checked; on eContinue the
            // same object is then passed to SetReferenceHeight.
            p_MeasurementFile.DestroyBuilder(l_ReferenceHeight);

            // Any answer other than eContinue marks the reference missing and returns false; only
            // a committed height returns true.
            if (l_Result.Result != EResultConfirm.eContinue)
            {
                _State = EReferenceHeightControllerState.eMissingReference;
                NotifyStateChanged();
                return false;
            }
            p_MeasurementFile.SetReferenceHeight(l_ReferenceHeight);
            _State = EReferenceHeightControllerState.eReferenceOk;
            NotifyStateChanged();
            return true;
        }

        public void UpdateState()
        {
            EReferenceHeightControllerState l_NewState;
            CMeasurementFile l_MeasurementFile = _Parent.MeasurementFile;

            // With no file open there is nothing to reference, so the state counts as OK.
            if (l_MeasurementFile == null)
            {
                l_NewState = EReferenceHeightControllerState.eReferenceOk;
            }
            else
            {
                bool l_RoomScanDone = l_MeasurementFile.GetFirstMeasurement<CReferenceHeight>() != null;
                bool l_SuccessfullyRelocatedOrChecked = CheckSuccessfullyRelocatedOrChecked(l_MeasurementFile);
                bool l_StationFixed = l_MeasurementFile.GetFirstMeasurement<CSecurePoint>() != null;
                // Any one of a stored reference height, a passed last stationing or a secure point
                // is enough; the reference is missing only when all three are absent.
                if (l_RoomScanDone || l_SuccessfullyRelocatedOrChecked || l_StationFixed)
                {
                    l_NewState = EReferenceHeightControllerState.eReferenceOk;
                }
                else
                {
                    l_NewState = EReferenceHeightControllerState.eMissingReference;
                }
            }
            // Notifies only on a real change, so repeated calls send no UI messages.
            if (_State != l_NewState)
            {
                _State = l_NewState;
                NotifyStateChanged();
            }
        }

        private bool CheckSuccessfullyRelocatedOrChecked(CMeasurementFile p_MeasurementFile)
        {
            // Only the latest stationing counts, so an earlier passed one does not help if the
            // last one failed.
            CStationing l_Stationing = p_MeasurementFile.GetLastMeasurement<CStationing>();
            return l_Stationing != null && l_Stationing.Passed;
        }

        private void NotifyStateChanged()
        {
            // Each send is synchronized, so this call blocks until the dispatcher has handled it;
            // the waiting state shows the on/off icon pair and every other state clears it.
            if (_State == EReferenceHeightControllerState.eWaitingForReferenceMeasurement)
            {
                CMessageSetDistMeasurementState l_MessageSetDistMeasurementState
                    = new CMessageSetDistMeasurementState(this, _StatusMissingRefOn, _StatusMissingRefOff);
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
