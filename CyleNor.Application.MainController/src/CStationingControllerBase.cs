using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Application.Viewfinder;
using CyleNor.Application.Common;

namespace CyleNor.Application.MainController
{
    internal abstract partial class CStationingControllerBase
    {
        protected const int _MinMeasurementCount = 3;
        protected const int _MaxMeasurementCount = 5;
        protected CMainController _MainController;
        private const string _IconPath = "./images/app/station/state";
        protected IWorkItemQueue _WorkItemQueue;
        protected log4net.ILog _Logger;
        protected CCommonSliderValues _CommonSliderValues;
        protected CFreeStation _FreeStation;
        protected CSensorInterface _Sensor;
        protected CSensorLocation _SupposedSensorLocation;
        protected EStationingState _State;
        protected List<CSensorPoint> _MeasuredPoints;
        protected List<CSecurePoint> _SecurePoints;
        private readonly Image _StatusWaitingForMeasurementOn;
        private readonly Image _StatusWaitingForMeasurementOff;
        protected double _Tolerance;
        protected CItemRoot _ProjectRoot;
        protected CItemProjectFolder _CurrentProjectFolder;
        protected CSecurePoint _CurrentSecurePoint;
        protected CItemAllSecurePointFolder _SecurePointFolder;
        protected CItemAllSecurePointFolder _AllSecurePointFolder;

        /// <summary>
        /// Starts a stationing measurement.
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Processes a distance measurement.
        /// </summary>
        /// <param name="p_MeasurementFile">the current measurement file</param>
        /// <param name="p_Response">the distance measurement response from the sensor</param>
        /// <param name="p_Sensor">the associated sensor</param>
        /// <returns>True if the response was processed, otherwise false.</returns>
        public abstract bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor);

        /// <summary>
        /// Processes the hidden point builder.
        /// </summary>
        /// <param name="p_MeasurementFile">the current measurement file</param>
        /// <param name="p_Builder">the hidden point builder</param>
        /// <param name="p_Sensor">the associated sensor</param>
        /// <returns>True if the builder was processed, otherwise false.</returns>
        public abstract bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_Builder, CSensorInterface p_Sensor);

        /// <summary>
        /// Completes the stationing.
        /// </summary>
        /// <param name="p_ValidationResult">The validation result.</param>
        protected abstract void CompleteStationing(EStationingResult p_ValidationResult);

        /// <summary>
        /// Asks the user for the secure point to target.
        /// </summary>
        /// <returns>the selected secure point or null if cancelled</returns>
        protected abstract CSecurePoint UserAskForSecurePoint();

        /// <summary>
        /// sets the main controller
        /// </summary>
        internal CMainController MainController
        {
            set { _MainController = value; }
        }

        /// <summary>
        /// Gets the expected number of secure points.
        /// </summary>
        public virtual int RequiredSpCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets or sets the sensor.
        /// </summary>
        public CSensorInterface Sensor
        {
            get { return _Sensor; }
            set { _Sensor = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the is ready.
        /// </summary>
        public bool IsReady
        {
            get { return _State == EStationingState.Ready; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is started.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is started; otherwise, <c>false</c>.
        /// </value>
        public bool IsStarted
        {
            get { return _State != EStationingState.Ready; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is waiting for a distance measurement.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is waiting for a distance measurement; otherwise, <c>false</c>.
        /// </value>
        public bool IsWaitingForMeasurement
        {
            get { return _State == EStationingState.WaitingForTagetMeasurement; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is waiting for a deleyed command.
        /// </summary>
        public bool IsWaitingForDelayedCommand
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is aborteable.
        /// </summary>
        public bool IsAbortable
        {
            get { return IsStarted; }
        }

        /// <summary>
        /// Gets a value indicating whether measurement editing is allowed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if measurement editing is allowed; otherwise, <c>false</c>.
        /// </value>
        public bool IsMeasurementEditingAllowed
        {
            get { return !IsStarted; }
        }

        /// <summary>
        /// Gets or sets the project root.
        /// </summary>
        public CItemRoot ProjectRoot
        {
            set { _ProjectRoot = value; }
        }

        /// <summary>
        /// Gets or sets the current project folder.
        /// </summary>
        public CItemProjectFolder CurrentProjectFolder
        {
            get { return _CurrentProjectFolder; }
            set { _CurrentProjectFolder = value; }
        }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        internal EStationingState State
        {
            get { return _State; }
            set { _State = value; }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CStationingControllerBase"/> class.
        /// </summary>
        /// <param name="p_WorkItemQueue">The work item queue.</param>
        /// <param name="p_CommonSliderValues">The slider values (e.g. accuracy).</param>
        /// <param name="p_Logger">The logger.</param>
        protected CStationingControllerBase(IWorkItemQueue p_WorkItemQueue, CCommonSliderValues p_CommonSliderValues, log4net.ILog p_Logger)
        {
            _WorkItemQueue = p_WorkItemQueue;
            _CommonSliderValues = p_CommonSliderValues;
            _Logger = p_Logger;

            _FreeStation = new CFreeStation();

            _StatusWaitingForMeasurementOn = CImageLoader.Load(_IconPath, "secure1.png");
            _StatusWaitingForMeasurementOff = CImageLoader.Load(_IconPath, "secure2.png");
        }

        /// <summary>
        /// Aborts the stationing.
        /// </summary>
        public void Abort()
        {
            _State = EStationingState.Ready;
            DisposeSecurePointFolder();

            // stop non-stop sensor transmission
            if (_Sensor != null)
            {
                if (_Sensor.SensorData.LaserMode != ELaserMode.Off)
                {
                    CCommonSensorCommands.SetLaserMode(_Logger, _Sensor, ELaserMode.Off);
                }
            }
            
            NotifyStateChanged();
        }

        /// <summary>
        /// Handles the connection lost.
        /// </summary>
        public void HandleConnectionLost()
        {
        }

        /// <summary>
        /// Saves the stationing into the measurement file.
        /// </summary>
        /// <param name="p_StationingType">The stationing measurement type.</param>
        /// <param name="p_OldSensorLocation">The old sensor location.</param>
        /// <param name="p_NewSensorLocation">The new sensor location.</param>
        /// <param name="p_Passed">True type passed otherwise false.</param>
        protected void SaveStationing(EStationingType p_StationingType, CSensorLocation p_OldSensorLocation, CSensorLocation p_NewSensorLocation, bool p_Passed)
        {
            _MainController.MeasurementFile.SetCurrentSensorLocation(p_NewSensorLocation);

            IList<CMeasurement> serializables = new List<CMeasurement>();

            // prepare secure points
            foreach (CSecurePoint securePoint in _SecurePoints)
            {
                securePoint.SetMeasurementFile(_MainController.MeasurementFile.Name);

                if (_MainController.MeasurementFile.FindInCurrentMemento(securePoint) == null)
                {
                    // secure points should not already be in memento; add them only if not already available
                    serializables.Add(securePoint);
                }
            }

            // prepare stationing
            CStationing stationing = new CStationing(p_StationingType, p_OldSensorLocation, p_NewSensorLocation, _SecurePoints, _MeasuredPoints, _Tolerance, p_Passed);

            serializables.Add(stationing);

            // save
            _MainController.MeasurementFile.AddMeasurements(serializables, true, true);
            _MainController.MeasurementFile.SetSecurePointValidity(stationing);
        }

        /// <summary>
        /// Loads the secure point folder
        /// </summary>
        /// <returns>the number of secure points in the folder</returns>
        internal virtual int LoadSecurePointFolder()
        {
            _Logger.Debug("Load secure point folder...");

            if (_SecurePointFolder == null)
            {
                // secure point folder is not loaded yet; load it from archive
                CObservedProgress observedProgress = new CObservedProgress(EProgressType.Busy);
                CPopupProgress progressMessage = new CPopupProgress(this, string.Empty, string.Empty, observedProgress);
                SyncObject<CMessageResult> syncProgress = CDispatcher.Instance.SendMessageAsync(progressMessage);

                _SecurePointFolder = _ProjectRoot.GetAllSecurePointsInProject();
                _AllSecurePointFolder = _ProjectRoot.GetAllSecurePoints(); // contains all secure points from administration

                observedProgress.NotifyCompleted();
                syncProgress.Synchronize();
            }

            return _AllSecurePointFolder.Items.Count;
        }

        /// <summary>
        /// Determines whether the secure point folder is available.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the secure point folder is available; otherwise, <c>false</c>.
        /// </returns>
        protected bool HasSecurePointFolder()
        {
            return _SecurePointFolder != null;
        }


        /// <summary>
        /// Disposes the secure point folder.
        /// </summary>
        protected void DisposeSecurePointFolder()
        {
            if (_SecurePointFolder != null)
            {
                // dispose secure point folder
                _SecurePointFolder.Dispose();
                _SecurePointFolder = null;
            }

            if (_AllSecurePointFolder != null)
            {
                _AllSecurePointFolder.Dispose();
                _AllSecurePointFolder = null;
            }
        }

        /// <summary>
        /// Shows the secure point.
        /// </summary>
        /// <remarks>this is the callback of CPopupSecurePointSelector</remarks>
        /// <param name="p_SecurePointId">The secure point identifier.</param>
        protected void ShowSecurePoint(string p_SecurePointId)
        {
            // just move instrument and target secure point
            CCommonSensorCommands.SetLaserMode(_Logger, _Sensor, ELaserMode.Off);
            TargetSecurePoint(p_SecurePointId);
            CCommonSensorCommands.SetLaserMode(_Logger, _Sensor, ELaserMode.Point);
        }

        private void TargetSecurePoint(string p_SecurePointId)
        {
            CSecurePoint securePoint = _ProjectRoot.LoadSecurePoint(p_SecurePointId);

            TargetSecurePoint(securePoint, _MainController.MeasurementFile.CurrentSensorLocation);
        }


        /// <summary>
        /// Ask user for stationing tolerance (via slider).
        /// </summary>
        /// <returns>tolerance</returns>
        protected virtual double UserAskTolerance()
        {
            CTaggedValueCollection choices = _CommonSliderValues.GetStationingToleranceCollection();
            CPopupSlider popupTolerance = new CPopupSlider(this, CPopupId.Slider_StationingAccuracy, 2, choices);
            SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(popupTolerance);

            syncResult.Synchronize();

            CMessageResultSlider result = (CMessageResultSlider)syncResult.Result;

            double tolerance = 0;

            if (result.IsValid)
            {
                tolerance = choices.TaggedValues[result.Value].Value;
            }

            return tolerance;
        }

        /// <summary>
        /// User selects target and initiates the measurement.
        /// </summary>
        protected void UserSelectAndMeasureTarget()
        {
            _CurrentSecurePoint = UserAskForSecurePoint();

            if (_CurrentSecurePoint == null)
            {
                _State = EStationingState.Ready;
            }
            else
            {
                if (_SupposedSensorLocation != null)
                {
                    TargetSecurePoint(_CurrentSecurePoint, _SupposedSensorLocation);                   
                    CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_StationCheckFineTarget);
                }
                _State = EStationingState.WaitingForTagetMeasurement;

                OpenViewfinder();
            }

            NotifyStateChanged();
        }

        /// <summary>
        /// Targets the secure point.
        /// </summary>
        /// <param name="p_CurrentSecurePoint">The secure point.</param>
        /// <param name="p_SupposedSensorLocation">The supposed sensor location.</param>
        protected void TargetSecurePoint(CSecurePoint p_CurrentSecurePoint, CSensorLocation p_SupposedSensorLocation)
        {
            CSensorPoint sensorPoint = new CSensorPoint(p_CurrentSecurePoint.ModelPoint, p_SupposedSensorLocation);

            try
            {     
                CCommonSensorCommands.MoveAbsolute(_Logger, _Sensor, sensorPoint.Hz, sensorPoint.V, true);
            }
            catch (Exception exception)
            {
                _Logger.Error(String.Format("failed to target secure point: {0}", sensorPoint), exception);
            }
        }

        /// <summary>
        /// Logs the data for station calculation.
        /// </summary>
        protected void LogDataForStationCalculation()
        {
            for (int i = 0; i < _SecurePoints.Count; i++)
            {
                CModelPoint expected = _SecurePoints[i].ModelPoint;

                _Logger.Debug(_SecurePoints[i].Id + " " + expected + "  Measured:" + _MeasuredPoints[i]);
            }
        }

        /// <summary>
        /// Logs the station calculation results.
        /// </summary>
        /// <param name="p_PositionDelta">The position delta.</param>
        /// <param name="p_OrientationDelta">The orientation delta.</param>
        protected void LogStationCalculationResults(CVector p_PositionDelta, double p_OrientationDelta)
        {
            _Logger.Debug("Position delta   : " + p_PositionDelta);
            _Logger.Debug("Orientation delta: " + p_OrientationDelta.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Opens the viewfinder.
        /// </summary>
        protected void OpenViewfinder()
        {
            CMessageOpenViewfinder messageOpenViewfinder = new CMessageOpenViewfinder(this);

            CDispatcher.Instance.SendMessageAsync(messageOpenViewfinder).Synchronize();
        }

        /// <summary>
        /// Notifies the state changed.
        /// </summary>
        protected void NotifyStateChanged()
        {
            if (_State == EStationingState.WaitingForTagetMeasurement)
            {
                CMessageSetDistMeasurementState message = new CMessageSetDistMeasurementState(this, _StatusWaitingForMeasurementOn, _StatusWaitingForMeasurementOff);

                CDispatcher.Instance.SendMessageAsync(message).Synchronize();
            }
            else
            {
                CMessageResetDistMeasurementState message = new CMessageResetDistMeasurementState(this);

                CDispatcher.Instance.SendMessageAsync(message).Synchronize();
            }
        }
    }
}
