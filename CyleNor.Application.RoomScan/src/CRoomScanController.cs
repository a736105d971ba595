/*
 * Drives the room-scan measurement application on top of the inherited Disto controller behaviour.
 * It owns two sub-controllers: a CAD-kit controller built in the constructor and registered when
 * SpecialControllerManager is assigned, and an autoscan controller built lazily on the first
 * autoscan tool press and registered on that same manager. The manager must therefore be set
 * before autoscan is used. Their states gate sensor access, selection, activation, locking and
 * which builder is open. A locked line-point tool routes sensor replies and hidden-point builders
 * into standalone points. The unfold tool swaps the projection used by GetProjectedMeasurements.
 * Internal wrappers expose inherited protected operations to other types in this assembly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CyleNor.Application.Common;
using CyleNor.Application.Disto;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.Core.Tools;
using CyleNor.GeoModel.Common;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.EventInterface;
using log4net;
using CyleNor.Targeting.PointFinder;

namespace CyleNor.Application.RoomScan
{
    public class CRoomScanController : CDistoController
    {
        /// <summary>
        /// Smallest horizontal length, in the units of CLine.GetHorDist, that a line must span to
        /// act as an unfold axis. ChangeProjection rejects shorter lines with an error popup.
        /// </summary>
        private const double _MinHorDistForUnfold = 0.01;
        
        internal const string ToolImagePath = "./images/app/roomscan/tool";
        private const string _ResultImagePath = "./images/app/roomscan/result";

        /// <summary>
        /// The file's last measurement at the moment an unfold projection was built from a line.
        /// GetProjectedMeasurements passes it along with the projection. Only the line branch of
        /// ChangeProjection sets it, and returning to ground view leaves it as it was.
        /// </summary>
        private CMeasurement _LastGroundMeasurement = null;
      
        /// <summary>
        /// Created in the constructor, so members dereference it without null checks.
        /// </summary>
        private CCadKitController _CadKitController;
        /// <summary>
        /// Null until ToolAutoscan first creates it. Members reading it check for null, except
        /// CancelAutoscan, whose callers have already checked or created it.
        /// </summary>
        private CAutoscanController _AutoscanController;
        /// <summary>
        /// Stored here so that an autoscan controller created later still receives a point finder
        /// assigned before it existed.
        /// </summary>
        private CPointFinderInterface _PointFinder;
        
        public override string ApplicationID
        {
            get { return "ROOMSCAN"; }
        }

        public override bool IsReferenceHeightRequired
        {
            get { return true; }
        }

        public override bool IsCircleVisible
        {
            get { return true; }
        }

        public override List<CObservedResult> Results
        {
            get { return _ObservedResults; }
        }

        /// <summary>
        /// Priority order: a builder held by the CAD-kit controller wins, then whatever an existing
        /// autoscan controller reports (returned as is), and only then the base builder.
        /// </summary>
        public override CMeasurementBuilder OpenMeasurementBuilder
        {
            get
            {
                if (_CadKitController.Builder != null)
                    return _CadKitController.Builder;

                if (_AutoscanController != null)
                    return _AutoscanController.OpenMeasurementBuilder;

                return base.OpenMeasurementBuilder;
            }
        }

        /// <summary>
        /// Locked only while an autoscan controller exists and is started; Unlock is the matching
        /// way to release it.
        /// </summary>
        public override EApplicationLock IsLocked
        {
            get
            {
                if ((_AutoscanController != null) && (_AutoscanController.IsStarted))
                    return EApplicationLock.LockedByApplication;

                else
                    return EApplicationLock.Unlocked;
            }
        }

        /// <summary>
        /// Write-only. An existing autoscan controller gets the value immediately; otherwise
        /// CreateAutoscanController copies the stored value when it builds one.
        /// </summary>
        public override CPointFinderInterface PointFinder
        {
            set 
            {
                _PointFinder = value;

                if (_AutoscanController != null)
                    _AutoscanController.PointFinder = _PointFinder;
            }
        }
    
        /// <summary>
        /// Sensor access is refused while the CAD-kit controller is started, or while an existing
        /// autoscan controller refuses it. Otherwise the base class decides.
        /// </summary>
        public override bool IsSensorAccessible
        {
            get
            {
                if (_CadKitController.IsStarted)
                    return false;

                if ((_AutoscanController != null) && (!_AutoscanController.IsSensorAccessible))
                    return false;

                return base.IsSensorAccessible;
            }
        }

        /// <summary>
        /// GetTargetCheckPoints uses the index in this list as the zoom level. For example, Tele
        /// gives 2, and a zoom not in the list gives -1.
        /// </summary>
        private readonly List<EImageZoom> _ZoomList = new List<EImageZoom> { EImageZoom.Wide, EImageZoom.Normal, EImageZoom.Tele, EImageZoom.Super };

        /// <summary>
        /// Builds the result list and tool array, then the CAD-kit controller. Registering that
        /// controller waits until SpecialControllerManager is assigned.
        /// </summary>
        public CRoomScanController()
            : base()
        {
            InitResultList();
            InitTools();
            CreateCadKitController();
        }

        /// <summary>
        /// Besides storing the manager, the setter registers the CAD-kit controller on it.
        /// CreateAutoscanController later registers on this same manager.
        /// </summary>
        public override CSpecialControllerManager SpecialControllerManager
        {
            set { base.SpecialControllerManager = value;
                _SpecialControllerManager.AddController(_CadKitController);
            }
        }

        private void CreateCadKitController()
        {
            _CadKitController = new CCadKitController(this, WorkItemQueue, _Logger);
        }

        /// <summary>
        /// Only the first call builds the controller, registers it and hands it the stored point
        /// finder. Later calls keep the same instance, so its state carries over between autoscan
        /// runs.
        /// </summary>
        private void CreateAutoscanController()
        {
            if (_AutoscanController == null)
            {
                _AutoscanController = new CAutoscanController(this, WorkItemQueue, _Logger);
                _SpecialControllerManager.AddController(_AutoscanController);
                _AutoscanController.PointFinder = _PointFinder;
            }
        }

        /// <summary>
        /// When switching into this application with a file open, the file is retagged with this
        /// application's identifier and line-point mode is switched off before base activation
        /// runs.
        /// </summary>
        public override void Activate(bool p_MeasurementApplicationChanged)
        {
            if (p_MeasurementApplicationChanged  &&  _MeasurementFile != null)
            {
                _MeasurementFile.ApplicationId = ApplicationID;
                Tools[CToolOffsetRoomScan.MeasureLinePoint].Locked = false;
            }
            base.Activate(p_MeasurementApplicationChanged);
        }

        /// <summary>
        /// Resets any autoscan controller, then drops an unfolded view back to ground view through
        /// ResetProjection.
        /// </summary>
        public override void Close()
        {
            if (_AutoscanController != null) 
            {
                _AutoscanController.Reset();
            }
            ResetProjection();
        }

        /// <summary>
        /// Only a started autoscan can be released, and the result says whether it was cancelled.
        /// With p_Force false the user is asked first; a refusal keeps the scan running and returns
        /// false. With no started scan the result is false.
        /// </summary>
        public override bool Unlock(bool p_Force)
        {
            bool ret = false;

            if(_AutoscanController != null && _AutoscanController.IsStarted == true)
            {
                ret = CancelAutoscan(p_Force);
            }

            return ret;
        }
        
        /// <summary>
        /// Base shutdown runs first, then the autoscan controller's, if one was ever created.
        /// </summary>
        public override void ExitInstance()
        {
            base.ExitInstance();
            if (_AutoscanController != null) 
            {
                _AutoscanController.ExitInstance();
            }
        }

        /// <summary>
        /// While the line-point tool is locked, a distance reply becomes a standalone manual point
        /// with zero ruler offset instead of going to the base handling. The cast expects the
        /// reply's result to be a CSensorPoint.
        /// </summary>
        public override bool ProcessDistResponse(IResponse p_Response)
        {
            if (Tools[CToolOffsetRoomScan.MeasureLinePoint].Locked)
            {
                CSensorPoint sensorPoint = (CSensorPoint)p_Response.Result;
                AddSensorPointWithoutLine(sensorPoint, EMeasurementKind.Manual, 0.0);

                return true;
            } 
            else
            {
                return base.ProcessDistResponse(p_Response);
            }
        }

        /// <summary>
        /// In line-point mode only hidden-point builders are handled, and each becomes a standalone
        /// point. Any other builder makes this return false and is left untouched.
        /// </summary>
        public override bool ProcessBuilderCompleted(CMeasurementBuilder p_Builder)
        {
            if (Tools[CToolOffsetRoomScan.MeasureLinePoint].Locked)
            {
                bool ret = false;
                CHiddenPointBuilder hiddenpoint = p_Builder as CHiddenPointBuilder;

                if(hiddenpoint != null)
                {
                    CSensorPoint sensorPoint = hiddenpoint.ToSensorPoint();
                    EMeasurementKind measurementKind = hiddenpoint.MeasurementKind;
                    double rulerOffset = hiddenpoint.RulerOffset;
                    // Point, kind and offset are read into locals first because the builder is
                    // destroyed before the point is added.
                    _MeasurementFile.DestroyBuilder(p_Builder);
                    AddSensorPointWithoutLine(sensorPoint, measurementKind, rulerOffset);
                    ret = true;
                }

                return ret;
            }
            else
            {
                return base.ProcessBuilderCompleted(p_Builder);
            }
        }

        /// <summary>
        /// While a child controller is active, only the autoscan tool is refreshed here and the
        /// child updates the rest. Otherwise the lock and enable states of all assigned room-scan
        /// tools are recomputed. The line-point lock is not recomputed, only its enable flag.
        /// </summary>
        public override void UpdateToolState()
        {
            if (ChildController != null) 
            {
                Tools[CToolOffsetRoomScan.Autoscan].Locked = GetIsLockedAutoscan();
                Tools[CToolOffsetRoomScan.Autoscan].Enabled = GetEnableAutoscan();
                ChildController.UpdateToolState();
                return;
            }

            Tools[CToolOffsetRoomScan.Autoscan].Locked = GetIsLockedAutoscan();
            Tools[CToolOffsetRoomScan.Autoscan].Enabled = GetEnableAutoscan();
            
            Tools[CToolOffsetRoomScan.Unfold].Locked = GetIsLockedUnfold();
            Tools[CToolOffsetRoomScan.Unfold].Enabled = GetEnableUnfold();

            Tools[CToolOffsetRoomScan.MeasureLinePoint].Enabled = GetEnableMeasureLinePoint();
            
            Tools[CToolOffsetRoomScan.Prev].Enabled = GetEnablePrev();
            Tools[CToolOffsetRoomScan.Next].Enabled = GetEnableNext();
            Tools[CToolOffsetRoomScan.Generate].Enabled = GetEnableGenerateResult();
            
            Tools[CToolOffsetRoomScan.UndoRedo].Locked = GetIsLockedUndoRedo();
            Tools[CToolOffsetRoomScan.UndoRedo].Enabled = GetEnableUndoRedo();

            Tools[CToolOffsetRoomScan.Clear].Enabled = GetEnableClear();
        }

        /// <summary>
        /// From here on, internal wrappers re-expose inherited protected operations so other types
        /// in this assembly can call them.
        /// </summary>
        internal CSpecialControllerManager GetSpecialControllerManager()
        {
            return _SpecialControllerManager;
        }

        internal bool GetBaseEnableMovePrev()
        {
            return GetEnablePrev();
        }

        internal bool GetBaseEnableMoveNext()
        {
            return GetEnableNext();
        }

        internal bool GetBaseIsLockedUndoRedo()
        {
            return GetIsLockedUndoRedo();
        }

        internal bool GetBaseEnableUndoRedo()
        {
            return GetEnableUndoRedo();
        }

        /// <summary>
        /// ToolBaseCutLine always lets the cut notify; BaseCutLine lets the caller suppress that
        /// notification.
        /// </summary>
        internal void ToolBaseCutLine()
        {
            CutLine(false);
        }

        internal void BaseCutLine(bool p_SuppressNotification)
        {
            CutLine(p_SuppressNotification);
        }

        /// <summary>
        /// After undo or redo, the active elements are refreshed to match the restored state.
        /// </summary>
        internal void BaseUndo()
        {
            Undo();
            UpdateActiveElements();
        }

        internal void BaseRedo()
        {
            Redo();
            UpdateActiveElements();
        }
      
        internal void ToolBaseClear()
        {
            ToolClear();
        }

        internal void BaseClearPoint()
        {
            ClearPoint();
        }

        internal void ToolBaseMoveNext()
        {
            ToolMoveNext();
        }

        internal void ToolBaseMovePrev()
        {
            ToolMovePrev();
        }

        internal void BaseShowBusy()
        {
            ShowBusy();
        }

        internal void BaseHideBusy()
        {
            HideBusy();
        }
       
        /// <summary>
        /// Applies the current projection, together with the ground measurement remembered at
        /// unfold time, to the file and returns its projected measurements. With no file open, or
        /// if projecting throws, an empty collection is returned and the exception is only logged
        /// as a warning.
        /// </summary>
        public override CProjectedMeasurementCollection GetProjectedMeasurements()
        {
            CProjectedMeasurementCollection cp;
        
            if (_MeasurementFile == null)
            {
                cp = new CProjectedMeasurementCollection();
            }
            else
            {
                try
                {
                    _MeasurementFile.SetProjection(_Projection, _LastGroundMeasurement);
                    cp = _MeasurementFile.ProjectedMeasurements;
                }
                catch (Exception ex)
                {
                    _Logger.Warn("GetProjectedMeasurements failed", ex);
                    cp = new CProjectedMeasurementCollection();
                }
            }

            return cp;
        }

        /// <summary>
        /// CAD-kit editing starts only when that controller is ready, the manager allows editing
        /// and is not waiting for a measurement, and a point is active. The last argument is true
        /// whenever the view is not the ground view.
        /// </summary>
        public override void HandleRightClick(CMeasurement p_Measurement)
        {
            if (_CadKitController.IsReady)
            {
                if (   _SpecialControllerManager.IsMeasurementEditable 
                    && !_SpecialControllerManager.IsWaitingForMeasurement)
                {
                    if (ActivePoint != null)
                    {
                        _CadKitController.Start(MeasurementFile, ActiveMeasurement, ActivePoint, !_Projection.IsGroundView);
                    }
                }
            }
        }

        /// <summary>
        /// Results this application offers, each with its icon and value type. Icons are loaded
        /// once, at construction, from the result image folder.
        /// </summary>
        private void InitResultList()
        {
            _ObservedResults = new List<CObservedResult>
            {            
              new CObservedResult("DISTSLOPE",            CImageLoader.Load(_ResultImagePath, "distslope.png"),            EResultValueType.eDistance),
              new CObservedResult("DISTHOR",              CImageLoader.Load(_ResultImagePath, "disthor.png"),              EResultValueType.eDistance),
              new CObservedResult("DISTVERT",             CImageLoader.Load(_ResultImagePath, "distvert.png"),             EResultValueType.eDistance),
              new CObservedResult("DISTNORMAL",           CImageLoader.Load(_ResultImagePath, "distnormal.png"),           EResultValueType.eDistance),
              new CObservedResult("SCANOUTLINE",          CImageLoader.Load(_ResultImagePath, "scanoutline.png"),          EResultValueType.eDistance),
              new CObservedResult("SCANAREA",             CImageLoader.Load(_ResultImagePath, "scanarea.png"),             EResultValueType.eArea),
              new CObservedResult("SCANVOLUME",           CImageLoader.Load(_ResultImagePath, "scanvolume.png"),           EResultValueType.eVolume),
              new CObservedResult("SLOPE",                CImageLoader.Load(_ResultImagePath, "tilt.png"),                 EResultValueType.eSlope),
              new CObservedResult("ANGLELEFT",            CImageLoader.Load(_ResultImagePath, "angleleft.png"),            EResultValueType.eAngle),
              new CObservedResult("ANGLERIGHT",           CImageLoader.Load(_ResultImagePath, "angleright.png"),           EResultValueType.eAngle),
              new CObservedResult("DIAMETER",             CImageLoader.Load(_ResultImagePath, "diameter.png"),             EResultValueType.eDistance),
              new CObservedResult("CIRCUMFERENCE",        CImageLoader.Load(_ResultImagePath, "circumference.png"),        EResultValueType.eDistance),
              new CObservedResult("CIRCLEAREA",           CImageLoader.Load(_ResultImagePath, "circlearea.png"),           EResultValueType.eArea),
              new CObservedResult("HEIGHT",               CImageLoader.Load(_ResultImagePath, "height.png"),               EResultValueType.eDistance)
            };
        }

        /// <summary>
        /// Returns true when a measurement must not become active. While a scan is being edited,
        /// only non-point members of the scan builder pass. Otherwise a non-point, or a point
        /// passing IsPointActivable, passes unless it is one of the listed types, and everything
        /// else is refused. Example: outside scan editing, a CLine gives false (activable) and a
        /// CSnapshot gives true.
        /// </summary>
        public override bool IsNotActivable(CMeasurement p_Measurement)
        {
            if (_AutoscanController != null)
            {
                if (_AutoscanController.State == EAutoscanControllerState.EditingScan)
                {
                    if ((p_Measurement is CPoint) || (!_AutoscanController.IsInScanBuilder(p_Measurement)))
                    {
                        return true;
                    }
                    return false;
                }
            }

            if ((!(p_Measurement is CPoint)) || (IsPointActivable((CPoint)p_Measurement)))
            {
                if(  ! (p_Measurement is CSnapshot)          && ! (p_Measurement is CSequence)
                  && ! (p_Measurement is CMeasurementBuilder)
                  && ! (p_Measurement is CReferenceHeight)   && ! (p_Measurement is CMeasurementError)
                  && ! (p_Measurement is CSecurePoint)       && ! (p_Measurement is CStationing)
                  && ! (p_Measurement is CAreaVol)           && ! (p_Measurement is CProjectionSurface)
                   && ! (p_Measurement is CAlignment))
                    return false;
        
            }

            return true;
        }

        /// <summary>
        /// Points are refused while the CAD-kit controller holds a line-intersection builder.
        /// Otherwise a point qualifies only if a file is open and its projected measurements report
        /// the point as never an endpoint.
        /// </summary>
        private bool IsPointActivable(CPoint p_Point)
        {
            if (_CadKitController != null)
            {
                if (_CadKitController.Builder is CLineIntersectionBuilder)
                {
                    return false;
                }
            }

            return _MeasurementFile != null && _MeasurementFile.ProjectedMeasurements.IsNeverEndpoint(p_Point);
        }
      
        /// <summary>
        /// Acts as a toggle. The controller is created on first use; a locked tool cancels the
        /// running scan after asking the user, and an unlocked one starts a scan. Tool state is
        /// refreshed in both cases.
        /// </summary>
        internal void ToolAutoscan()
        {
            CreateAutoscanController();

            if(Tools[CToolOffsetRoomScan.Autoscan].Locked) 
            {
                CancelAutoscan(false);
            }
            else
            {
                _AutoscanController.Start();
            }
            UpdateToolState();
        }

        /// <summary>
        /// Toggles between ground view and an unfolded projection, ignoring the press when
        /// unfolding is not currently possible.
        /// </summary>
        internal void ToolUnfold()
        {
            if (GetEnableUnfold())
            {
                ChangeProjection(!Tools[CToolOffsetRoomScan.Unfold].Locked);
                UpdateToolState();
            }
        }
        
        /// <summary>
        /// Flips the line-point mode read by ProcessDistResponse and ProcessBuilderCompleted.
        /// UpdateToolState never resets this lock.
        /// </summary>
        private void ToolMeasureLinePoint()
        {
            if (Tools[CToolOffsetRoomScan.MeasureLinePoint].Locked)
            {
                Tools[CToolOffsetRoomScan.MeasureLinePoint].Locked = false;
            }
            else
            {
                Tools[CToolOffsetRoomScan.MeasureLinePoint].Locked = true;
            }
        }

        private bool GetEnableMeasureLinePoint()
        {
            return true;
        }

        internal void ToolBaseUndoRedo()
        {
            ToolUndoRedo();
        }

        internal ESnapPointAction BaseGetSnappedPoint(CSensorPoint p_SensorPoint, out CPoint p_SnappedPoint)
        {
            return GetSnappedPoint(p_SensorPoint, out p_SnappedPoint);
        }
        
        /// <summary>
        /// Computes where existing points and the active point fall in the live image for target
        /// checking. On any failure it logs a warning and returns an empty list and Point.Empty.
        /// The active point number is set before the attempt, so it survives a failure, and it is
        /// empty when no file or active point exists.
        /// </summary>
        public void GetTargetCheckPoints(CLiveImageGeometry p_LiveImageGeometry, CSensorDirection p_SensorDirection, int p_ImageOrientation, out List<Point> p_TargetPoints, out Point p_TargetActivePoint, out string p_ActivePointNumber)
        {
            int zoomLevel = _ZoomList.IndexOf(_Sensor.SensorData.ImageZoom);

            CPoint activePoint = _MeasurementFile != null ? _MeasurementFile.ActivePoint : null;
            
            p_ActivePointNumber = activePoint != null ? activePoint.GetMeasurementNumber() : string.Empty;

            try
            {
                TargetCheckHelper.GetTargetCheckPoints(zoomLevel, p_LiveImageGeometry, p_ImageOrientation, p_SensorDirection, _MeasurementFile, true, activePoint, out p_TargetPoints, out p_TargetActivePoint);
            }
            catch (Exception ex)
            {
                _Logger.Warn("GetTragetCheckPoints failed", ex);
                p_TargetActivePoint = Point.Empty;
                p_TargetPoints = new List<Point>();
            }
        }

        /// <summary>
        /// Selection is refused while the CAD kit forbids navigation, while a scan runs, or while a
        /// scan is being edited and the measurement lies outside its builder. After base selection,
        /// if only a point became active, the file activates a measurement for that point, filtered
        /// by IsNotActivable.
        /// </summary>
        public override bool MeasurementSelected(CMeasurement p_Measurement)
        {
            if (_CadKitController.IsStarted)
                if (_CadKitController.IsNavigationAllowed() == false)
                    return false;

            if (_AutoscanController != null)
            {
                if (_AutoscanController.State == EAutoscanControllerState.ScanRunning
                    || (_AutoscanController.State == EAutoscanControllerState.EditingScan
                        && !_AutoscanController.IsInScanBuilder(p_Measurement)))
                    return false;
            }

            bool ret = base.MeasurementSelected(p_Measurement);
    
            if (ActiveMeasurement == null && ActivePoint != null)
            {
                _MeasurementFile.ActivateMeasurement(ActivePoint, IsNotActivable);
            }

            return ret;
        }

        /// <summary>
        /// Both overloads add the new point joined to p_LastPoint by a line and always return true.
        /// The reply-based overload marks it manual with zero ruler offset, while the builder-based
        /// one keeps the builder's kind and offset.
        /// </summary>
        internal bool BuildLineWithLastPoint(IResponse p_Response, CPoint p_LastPoint)
        {
            CSensorPoint sensorPoint = (CSensorPoint)p_Response.Result;
            AddSensorPointWithLine(sensorPoint, p_LastPoint, EMeasurementKind.Manual, 0.0, true);
            return true;
        }

        internal bool BuildLineWithLastPoint(CHiddenPointBuilder p_Builder, CPoint p_LastPoint)
        {
            AddSensorPointWithLine(p_Builder.ToSensorPoint(), p_LastPoint, p_Builder.MeasurementKind, p_Builder.RulerOffset, true);
            return true;
        }

        /// <summary>
        /// Adds the hidden-point result as an unconnected start point, keeping the builder's kind
        /// and ruler offset.
        /// </summary>
        internal bool ProcessHiddenPointCompletedForStartPoint(CHiddenPointBuilder p_Builder)
        {
            CSensorPoint sensorPoint = p_Builder.ToSensorPoint();
            EMeasurementKind measurementKind = p_Builder.MeasurementKind;
            double rulerOffset = p_Builder.RulerOffset;
            AddSensorPointWithoutLine(sensorPoint, measurementKind, rulerOffset);
            return true;
        }

        /// <summary>
        /// Without a sensor location, the reply goes through ProcessDistResponse, so line-point
        /// mode or the base handling decides. With a location, it is always added as a standalone
        /// manual point.
        /// </summary>
        internal bool BuildStartPoint(IResponse p_Response)
        {
            if (MeasurementFile.CurrentSensorLocation == null)
            {
                ProcessDistResponse(p_Response);
            }
            else
            {
                CSensorPoint sensorPoint = (CSensorPoint)p_Response.Result;
                AddSensorPointWithoutLine(sensorPoint, EMeasurementKind.Manual, 0.0);
            }

            return true;
        }
        
        /// <summary>
        /// Remote keys are reported as handled only while an autoscan controller exists and is not
        /// Ready.
        /// </summary>
        public override bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent)
        {
            return _AutoscanController != null && _AutoscanController.State != EAutoscanControllerState.Ready;
        }

        /// <summary>
        /// Delegates to the open file; a file must be open.
        /// </summary>
        internal CLine[] BuildParallelogram(CLine p_Line1, CLine p_Line2)
        {
            return _MeasurementFile.BuildParallelogram(p_Line1, p_Line2);
        }

        /// <summary>
        /// Confirmation is skipped when forced. On cancel, the measurements the scan added are
        /// removed, the scan controller is reset and the file's last activable measurement becomes
        /// active. The return value says whether the cancel happened.
        /// </summary>
        private bool CancelAutoscan(bool p_Force)
        {
            bool cancelScan = true;

            if (!p_Force)
            {
                cancelScan = _AutoscanController.GetUserConfirmCancelScan();
            }
            
            if (cancelScan)
            {
                _AutoscanController.RemoveAllMaesurementsAdded();
                _AutoscanController.Reset();
                _MeasurementFile.ActivateLast(IsNotActivable);
                UpdateActiveElements();
            }

            return cancelScan;
        }

        internal void OnNewAutoMeasurement(object p_Sender)
        {
            UpdateActiveElements();
        }

        /// <summary>
        /// When unfolding, a non-horizontal last scan builder supplies its own projection.
        /// Otherwise the active measurement decides: a line gives an unfold projection through its
        /// endpoints, a scan gives a scan projection, and a projection set-out gives its alignment
        /// surface's projection. Any other active measurement leaves the projection unchanged.
        /// Folding back restores ground view. The zoom is reset in every case except a rejected
        /// short line.
        /// </summary>
        internal void ChangeProjection(bool p_Unfold)
        {
            if (p_Unfold == true)
            {
                CScanBuilder scanBuilder = _MeasurementFile.GetLastMeasurement<CScanBuilder>();
                if (scanBuilder != null && !scanBuilder.Plane.IsHorizontal)
                {
                    Projection = scanBuilder.Projection;
                }
                else
                {
                    CMeasurement activeMeasurement = ActiveMeasurement;

                    if (activeMeasurement is CLine)
                    {
                        CLine horizontalLine = (CLine)activeMeasurement;
                        // Example: a line whose horizontal distance is 0.005 is refused with an
                        // error popup, and nothing changes, not even the zoom.
                        if (horizontalLine.GetHorDist() < _MinHorDistForUnfold)
                        {
                            CDispatcher.Instance.SendErrorMessage(CPopupId.Error_VerticalUnfoldLine).Synchronize();
                            return;
                        }

                        // Remembered so GetProjectedMeasurements can pass it along with the unfold
                        // projection.
                        _LastGroundMeasurement = _MeasurementFile.GetLastMeasurement();

                        // Unfold depth and overwidth are read from system settings at the moment
                        // of unfolding, so later setting changes need a fresh unfold.
                        double unfoldDepth = CConfiguration.Instance.SystemSettings.UnfoldDepth;
                        double unfoldOverwidth = CConfiguration.Instance.SystemSettings.UnfoldOverwidth;

                        Projection = new CUnfoldProjection(horizontalLine.StartPoint.ModelPoint, horizontalLine.EndPoint.ModelPoint, _MeasurementFile.CurrentSensorLocation.Location, unfoldDepth, unfoldOverwidth);
                    }
                    else if (ActiveMeasurement is CScan)
                    {
                        CScan scan = (CScan)ActiveMeasurement;
                        CDimension3D scanDimension = scan.GetDimension();
                        // The scan derives its projection depth, using the configured projection
                        // depth as input.
                        double scanDepth = scan.GetScanDepth(CConfiguration.Instance.SystemSettings.ScanProjectionDepth);
                        
                        Projection = new CScanProjection(scan.Plane, _MeasurementFile.CurrentSensorLocation.Location, scanDimension, scanDepth);
                    }
                    else if (ActiveMeasurement is CProjectionSetOut)
                    {
                        CProjectionSetOut ps = (CProjectionSetOut)ActiveMeasurement;
                        Projection = ps.Alignment.ProjectionSurface.Projection;
                    }
                }
            }
            else
            {
                Projection = CTransformationToGroundView.Default;
            }

            ResetZoomMultiplicator(null);
        }

        internal void ResetZoom()
        {
            ResetZoomMultiplicator(null);
        }

        /// <summary>
        /// Work item failures are logged as errors and not rethrown here.
        /// </summary>
        protected override void OnWorkItemError(string p_Name, Exception p_Exception)
        {
            _Logger.Error("error in roomscan controller work item [" + p_Name + "]!", p_Exception);
        }

        /// <summary>
        /// The tool shows as locked for any autoscan state other than Ready.
        /// </summary>
        private bool GetIsLockedAutoscan()
        {
            return _AutoscanController != null && _AutoscanController.State != EAutoscanControllerState.Ready;
        }

        /// <summary>
        /// When editing is not allowed, the tool is disabled unless an autoscan controller is in a
        /// state other than Ready, which keeps it usable for cancelling a scan in progress.
        /// </summary>
        private bool GetEnableAutoscan()
        {
            if (IsEditingAllowed() == false)
            {
                if (_AutoscanController == null || _AutoscanController.State == EAutoscanControllerState.Ready)
                    return false;
            }
                
            return true;
        }

        internal bool GetBaseEnablePrev()
        {
            return GetEnablePrev();
        }

        internal bool GetBaseEnableNext()
        {
            return GetEnableNext();
        }

        /// <summary>
        /// Locked exactly when the current projection is not the ground view.
        /// </summary>
        private bool GetIsLockedUnfold()
        {
            return !_Projection.IsGroundView;
        }

        /// <summary>
        /// Enabled for an active line, when already unfolded so the view can be folded back, for a
        /// scan on a non-horizontal plane, or for a projection set-out whose surface is vertical.
        /// </summary>
        private bool GetEnableUnfold()
        {
            if (ActiveMeasurement is CLine || Tools[CToolOffsetRoomScan.Unfold].Locked)
            {
                return true;
            }

            CScan activeScan = ActiveMeasurement as CScan;
            if (activeScan != null && activeScan.Plane != null && !activeScan.Plane.IsHorizontal)
            {
                return true;
            }

            CProjectionSetOut ps = ActiveMeasurement as CProjectionSetOut;
            if (ps != null && ps.Alignment.ProjectionSurface.Orientation == ESurfaceOrientation.Vertical)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Slots are addressed by CToolOffsetRoomScan constants, and slots 5 and 6 stay empty. The
        /// tools given a second, locked-look image are exactly those whose Locked flag this class
        /// sets.
        /// </summary>
        private void InitTools()
        {
            this.Tools = new CAppTool[CAppTool.MaxTools];

            this.Tools[CToolOffsetRoomScan.Autoscan] = new CAppTool( CImageLoader.Load(ToolImagePath, "roomscan0.png"),new ToolFunction(ToolAutoscan), CImageLoader.Load(ToolImagePath, "roomscan0lock.png"), this.WorkItemQueue);
            this.Tools[CToolOffsetRoomScan.Unfold] = new CAppTool( CImageLoader.Load(ToolImagePath, "roomscan1.png"),new ToolFunction(ToolUnfold), CImageLoader.Load(ToolImagePath, "roomscan1lock.png"), this.WorkItemQueue);
            this.Tools[CToolOffsetRoomScan.MeasureLinePoint] = new CAppTool( CImageLoader.Load(ToolImagePath, "roomscan2.png"),new ToolFunction(ToolMeasureLinePoint), CImageLoader.Load(ToolImagePath, "roomscan2lock.png"), this.WorkItemQueue);
            this.Tools[CToolOffsetRoomScan.Prev] = new CAppTool( CImageLoader.Load(ToolImagePath, "roomscan3.png"), new ToolFunction(ToolMovePrev),this.WorkItemQueue);
            this.Tools[CToolOffsetRoomScan.Next] = new CAppTool( CImageLoader.Load(ToolImagePath, "roomscan4.png"), new ToolFunction(ToolMoveNext),this.WorkItemQueue);
            this.Tools[5] = null;
            this.Tools[6] = null;
            this.Tools[CToolOffsetRoomScan.Generate] = new CAppTool( CImageLoader.Load(ToolImagePath, "roomscan7.png"),new ToolFunction(ToolGenerateResult),this.WorkItemQueue);
            this.Tools[CToolOffsetRoomScan.UndoRedo] = new CAppTool( CImageLoader.Load(ToolImagePath, "roomscan8.png"),new ToolFunction(ToolUndoRedo), CImageLoader.Load(ToolImagePath, "roomscan8lock.png"), this.WorkItemQueue);
            this.Tools[CToolOffsetRoomScan.Clear] = new CAppTool( CImageLoader.Load(ToolImagePath, "roomscan9.png"),new ToolFunction(ToolClear),this.WorkItemQueue);
        }

        /// <summary>
        /// The progress wrappers reuse the busy indicator, just as BaseShowBusy and BaseHideBusy
        /// do.
        /// </summary>
        internal void BaseShowProgress() 
        {
            ShowBusy();
        }
        internal void BaseHideProgress() 
        {
            HideBusy();
        }

        /// <summary>
        /// Acts only while unfolded. It restores ground view, sends a projection-changed message
        /// and synchronizes on it, then unlocks the tool. Unlike ChangeProjection, it does not
        /// reset the zoom.
        /// </summary>
        internal void ResetProjection()
        {
            if (Tools[CToolOffsetRoomScan.Unfold].Locked)
            {
                Projection = CTransformationToGroundView.Default;
                var m = new CMessageProjectionChanged(this, Projection);
                CDispatcher.Instance.SendMessageAsync(m).Synchronize();
                Tools[CToolOffsetRoomScan.Unfold].Locked = false;
            }
        }
    }
}
