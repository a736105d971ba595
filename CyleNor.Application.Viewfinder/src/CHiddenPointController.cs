/*
 * Drives a two-mark hidden point measurement by holding a measurement file and reading the state
 * of the last CHiddenPointBuilder in it. A Start overload creates a builder, adds it to the file,
 * shows an assistant popup where the mode calls for one and raises StateChanged. AddMeasuredPoint
 * then feeds sensor points to that builder, first point and then second point. The controller
 * state is never stored: GetState maps the builder state on every call, so any change to the
 * builder shows at the next query. Reset removes every builder and detaches the file, which brings
 * the state back to eNotStarted.
 */
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Application.Common;
using CyleNor.GeoModel.Common;


namespace CyleNor.Application.Viewfinder
{
    public class CHiddenPointController
    {
        #region Delegates and Events

        /// <summary>
        /// Receives the controller state and the mode that were current when the event was raised.
        /// </summary>
        public delegate void                StateChangedHandler (object p_Sender, EHiddenPointControllerState p_State, EHiddenPointMode p_Mode);

        public event StateChangedHandler    StateChanged;

        #endregion

        #region Fields

        private CMeasurementFile            _MeasurementFile;
        /// <summary>
        /// Set only by the Start overloads and not cleared by Reset, so handlers keep receiving the
        /// last mode.
        /// </summary>
        private EHiddenPointMode            _Mode;

        #endregion

        #region Properties

        public EHiddenPointControllerState State
        {
            get { return GetState(); }
        }

        public EHiddenPointMode Mode
        {
            get { return _Mode; }
        }

        /// <summary>
        /// Returns the last CHiddenPointBuilder in the file, or null when no file is attached;
        /// every measured point goes to this builder.
        /// </summary>
        public CHiddenPointBuilder HiddenPointBuilder
        {
            get
            {
                if (_MeasurementFile == null)
                {
                    return null;
                }
                else
                {
                    return _MeasurementFile.GetLastMeasurement<CHiddenPointBuilder>();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts in Ruler mode, with ruler length, mark distance and tolerance taken from the
        /// system settings. One Start overload must run before AddMeasuredPoint, otherwise the
        /// state stays eNotStarted and points are ignored.
        /// </summary>
        public void Start (CMeasurementFile p_MeasurementFile)
        {
            _Mode = EHiddenPointMode.Ruler;
            _MeasurementFile = p_MeasurementFile;

            CHiddenPointBuilder _Builder = new CHiddenPointBuilder(
                CConfiguration.Instance.SystemSettings.RulerLength,
                CConfiguration.Instance.SystemSettings.RulerMarkDistance,
                CConfiguration.Instance.SystemSettings.RulerTolerance);

            _MeasurementFile.AddMeasurement(_Builder, false, true);

            CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_HiddenPointFirstMark);

            NotifyStateChanged();
        }

        /// <summary>
        /// Only re-raises StateChanged with the current state, so listeners can refresh without the
        /// measurement changing.
        /// </summary>
        public void Continue ()
        {
            NotifyStateChanged();
        }

        /// <summary>
        /// p_Vertical true selects Vertical mode and false selects CustomRuler; the builder gets
        /// the ruler offset instead of the configured ruler values.
        /// </summary>
        public void Start (CMeasurementFile p_MeasurementFile, double p_RulerOffset, bool p_Vertical)
        {
            _Mode = p_Vertical ? EHiddenPointMode.Vertical : EHiddenPointMode.CustomRuler;
            _MeasurementFile = p_MeasurementFile;

            CHiddenPointBuilder _Builder = new CHiddenPointBuilder(p_RulerOffset, p_Vertical);

            _MeasurementFile.AddMeasurement(_Builder, false, true);

            // Vertical mode starts without a first-mark assistant.
            if (!p_Vertical)
            {
                CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_CustomRulerFirstMark);
            }

            NotifyStateChanged();
        }

        /// <summary>
        /// Destroys builders one at a time and fetches the first one again after each removal,
        /// until the file holds none.
        /// </summary>
        public void Reset ()
        {
            if (_MeasurementFile != null)
            {
                CHiddenPointBuilder _Builder = _MeasurementFile.GetFirstMeasurement<CHiddenPointBuilder>();
                while (_Builder != null)
                {
                    _MeasurementFile.DestroyBuilder(_Builder);
                    _Builder = _MeasurementFile.GetFirstMeasurement<CHiddenPointBuilder>();
                }
            }

            // With the file detached, GetState returns eNotStarted.
            _MeasurementFile = null;
            NotifyStateChanged();
        }

        /// <summary>
        /// Acts on the state before the point is added: first point, second point, or nothing in
        /// any other state. StateChanged is raised at the end in every case.
        /// </summary>
        public void AddMeasuredPoint (CSensorPoint p_SensorPoint)
        {
            EHiddenPointControllerState _OldState = GetState();

            if (_OldState == EHiddenPointControllerState.eMeasureFirstPoint)
            {
                HiddenPointBuilder.AddFirstPoint(p_SensorPoint);

                //HiddenpointBuilder State should be changed now
                _OldState = GetState();
                // The second-mark assistant shows only if the builder actually moved on to the
                // second point.
                if (_OldState == EHiddenPointControllerState.eMeasureSecondPoint)
                {
                    // Ruler mode gets the hidden point prompt; CustomRuler and Vertical both get
                    // the custom ruler prompt.
                    uint _PopupId = (_Mode == EHiddenPointMode.Ruler) ?
                                    CPopupId.Assistant_HiddenPointSecondMark :
                                    CPopupId.Assistant_CustomRulerSecondMark;
                    CPopupHelper.ShowAssistantIfEnabledSync(this, _PopupId);
                }
            }
            else if (_OldState == EHiddenPointControllerState.eMeasureSecondPoint)
            {
                // The success flash shows only when AddSecondPoint returns without throwing.
                try
                {
                    HiddenPointBuilder.AddSecondPoint(p_SensorPoint);
                    CPopupHelper.ShowFlashSync(this, CPopupId.Flash_Success);
                }
                catch
                {
                    // Any exception resets the builder to its first-point step. Listeners are
                    // notified before the blocking error message, so the display already shows the
                    // restart, and StateChanged fires once more after the catch.
                    HiddenPointBuilder.Reset();
                    NotifyStateChanged();

                    CDispatcher.Instance.SendErrorMessage(CPopupId.Error_HiddenPoint).Synchronize();
                    CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_HiddenPointFirstMark);
                }
            }

            NotifyStateChanged();
        }

        /// <summary>
        /// Raises StateChanged only when a handler is subscribed, passing the state freshly
        /// computed by GetState.
        /// </summary>
        internal void NotifyStateChanged ()
        {
            if (StateChanged != null)
            {
                StateChanged(this, GetState(), _Mode);
            }
        }

        #region Private Methods

        /// <summary>
        /// Starts from eNotStarted and keeps it when there is no file or builder, or when the
        /// builder state is none of the three mapped values.
        /// </summary>
        private EHiddenPointControllerState GetState ()
        {
            EHiddenPointControllerState _State = EHiddenPointControllerState.eNotStarted;

            if (_MeasurementFile != null && HiddenPointBuilder != null)
            {
                switch (HiddenPointBuilder.State)
                {
                    case EHiddenPointBuilderState.MeasureFirstPoint:
                        _State = EHiddenPointControllerState.eMeasureFirstPoint;
                        break;
                    case EHiddenPointBuilderState.MeasureSecondPoint:
                        _State = EHiddenPointControllerState.eMeasureSecondPoint;
                        break;
                    case EHiddenPointBuilderState.Completed:
                        _State = EHiddenPointControllerState.eCompleted;
                        break;
                }
            }

            return _State;
        }
        #endregion

        #endregion
    }
}
