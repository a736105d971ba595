/*
 * Runs an automatic room scan as a state machine kept in _State, driven by popup choices and by
 * measured points. Start asks for a line scan or a surface scan. A line scan collects a start
 * point and, depending on the choices, an end point or an opposite point, derives the normal of
 * the scan plane and starts the room scan engine. A surface scan hands orientation and grid
 * definition to a CSurfaceDefinitionController, whose callback then starts the engine. While the
 * engine runs, its builder sits in the measurement file and the parent's handler follows
 * ModelChanged. A queued work item then completes the scan, removes a cancelled one, or enters
 * scan editing for a line scan.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Tools;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Targeting.PointFinder;
using CyleNor.Targeting.RoomScanEngine;
using log4net;

namespace CyleNor.Application.RoomScan
{
    internal partial class CAutoscanController : ISpecialController, IAppChildController
    {
        #region private members

        /// <summary>
        /// Passed as the last argument of every FindTargetPoint call made while sampling the wall
        /// beside the start point.
        /// </summary>
        private const double _InitialHorOffset = 0.025;
        /// <summary>
        /// Corner threshold used by CreateBase, and by ExtendBase while the two latest samples lie
        /// less than 0.1 apart. A sample farther than this from the regression line counts as a
        /// corner.
        /// </summary>
        private const double _DistanceThreshold = 0.003;
        /// <summary>
        /// Folder handed to CImageLoader.Load for the toolbar images; _StateImagePath below holds
        /// the measurement-state icons.
        /// </summary>
        private const string _ToolImagePath = "./images/app/roomscan/tool";
        private const string _StateImagePath = "./images/app/roomscan/state";

        /// <summary>
        /// Moves from Ready through Starting and a WaitingFor state to ScanRunning. The stop popup
        /// can set ScanStopped or ScanCancelled. OnScanCompleting sets Completing, which ends in
        /// EditingScan or back in Ready.
        /// </summary>
        private EAutoscanControllerState _State;
         
        /// <summary>
        /// Field references to the builders added to the file. The ScanBuilder and
        /// SurfaceScanBuilder properties map them to the instance held by the current memento, and
        /// IsSurfaceScan only checks whether _SurfaceScanBuilder is set.
        /// </summary>
        private CScanBuilder _ScanBuilder;
        private CProjectionSetOutBuilder _SurfaceScanBuilder;
        private readonly CRoomScanController _Parent;
        /// <summary>
        /// Created on the first surface scan and registered with the parent's special controller
        /// manager, then reused by later surface scans.
        /// </summary>
        private CSurfaceDefinitionController _SurfaceController;
        /// <summary>
        /// GetAppTools offers the edit tools only in EditingScan; _RunningScanTools fills the
        /// alternative toolbox while the engine runs.
        /// </summary>
        private CAppTool[] _ScanEditTools;
        private CAppTool[] _RunningScanTools;
        /// <summary>
        /// Which area the room scan view shows; SetScanViewfinder sets and sends it, and
        /// ToolRunningScanViewfinder toggles it.
        /// </summary>
        private EAutoscanView _CurrentView;

        /// <summary>
        /// Used by the wall sampling in GetTargetPoint and handed to the engine for surface scans;
        /// it is set from outside through the PointFinder property.
        /// </summary>
        private CPointFinderInterface _PointFinder;
        /// <summary>
        /// Created by CreateScanEngineIfRequired on the first scan and kept until ExitInstance.
        /// </summary>
        private CRoomScanEngineInterface _ScanEngine;
        
        /// <summary>
        /// None while idle. GetScanType yields Surface for any surface scan, and DefineSurfaceScan
        /// then replaces it with Surface or SurfaceSpeed.
        /// </summary>
        private EScanType _ScanType;

        /// <summary>
        /// Holds the sync object of the last engine start or resume call. Start returns early while
        /// it is set. CompleteAutoScan and ToolRunningScanStop wait on it and then clear it.
        /// </summary>
        private SyncObject _AutoscanSyncObj;
        private readonly IWorkItemQueue _WorkItemQueue;
        private readonly ILog _Logger;
        /// <summary>
        /// Taken from the parent in Start and used by every later step.
        /// </summary>
        private CMeasurementFile _MeasurementFile;
        private CPoint _StartPoint;
        private CPoint _EndPoint;
        /// <summary>
        /// Sensor of the latest measured point or surface definition. The engine is created with
        /// it, and Reset reads its state and level mode.
        /// </summary>
        private CSensorInterface _Sensor;
        /// <summary>
        /// Normal of the wall found for a rectangular vertical scan, turned toward the sensor; kept
        /// so ProcessEndPoint can use it for a Between scan.
        /// </summary>
        private CVector _WallNormal;
        /// <summary>
        /// Measurement that preceded the scan builder. On cancel, RemoveAllMaesurementsAdded
        /// deletes everything that follows it.
        /// </summary>
        private CMeasurement _LastNonScanMeasurement;

        /// <summary>
        /// Kept in a field so the same delegate is attached in StartScanEngine and detached in
        /// Reset and CompleteScan.
        /// </summary>
        private readonly CMeasurementFile.ModelChangedHandler _NewMeasurementHandler;

        #region toolbars

        /// <summary>
        /// Alternative toolbox shown while the engine runs, built from the tools of
        /// GetAutoscanTools.
        /// </summary>
        private readonly CToolCase _PopupTools;

        #endregion

        private int _SimplifyIterationCount;

        #region images

        /// <summary>
        /// Loaded once in the constructor and released in ExitInstance; UpdateDistStateIcon picks
        /// an on/off pair by state and scan type.
        /// </summary>
        private Image _WaitForHorStartPointIconOn;
        private Image _WaitForHorStartPointIconOff;
        private Image _WaitForVertStartPointIconOn;
        private Image _WaitForVertStartPointIconOff;
        private Image _WaitForSlopeStartPointIconOn;
        private Image _WaitForSlopeStartPointIconOff;
        private Image _WaitForHorEndPointIconOn;
        private Image _WaitForHorEndPointIconOff;
        private Image _WaitForVertEndPointIconOn;
        private Image _WaitForVertEndPointIconOff;
        private Image _WaitForSlopeEndPointIconOn;
        private Image _WaitForSlopeEndPointIconOff;
        private Image _WaitForOppositePointIconOn;
        private Image _WaitForOppositePointIconOff;
        private Image _WaitForPointIconOn;
        private Image _WaitForPointIconOff;
        private Image _EditScanIconOn;
        private Image _EditScanIconOff;
        /// <summary>
        /// The running-scan state uses this one image as both its on and its off icon.
        /// </summary>
        private Image _ScanRunningIconOn;

        #endregion

        internal EAutoscanControllerState State
        {
            get { return _State; }
        }

        internal CAppTool[] ScanEditTools
        {
            get { return _ScanEditTools; }
        }

        #region scan builder members

        internal CScanBuilder ScanBuilder
        {
            // Null when the current memento holds no match for _ScanBuilder or holds one of
            // another type. After undo or redo this returns the copy valid in the current state,
            // which can differ from the field.
            get { return _MeasurementFile.FindInCurrentMemento(_ScanBuilder) as CScanBuilder; }
        }

        internal CProjectionSetOutBuilder SurfaceScanBuilder
        {
            get { return _MeasurementFile.FindInCurrentMemento(_SurfaceScanBuilder) as CProjectionSetOutBuilder; }
        }

        /// <summary>
        /// The last COutlineBuilder in the file, used when neither scan builder field is set.
        /// </summary>
        internal COutlineBuilder OutlineBuilder
        {
            get { return _MeasurementFile.GetLastMeasurement<COutlineBuilder>(); }
        }

        internal CMeasurementBuilder OpenMeasurementBuilder
        {
            // Chooses by the fields, not by the memento lookups: the line scan builder first, then
            // the surface builder, then the outline builder. The chosen property can still return
            // null when the current memento lacks that builder.
            get
            {
                if (_ScanBuilder != null)
                {
                    return ScanBuilder;
                }
                if (_SurfaceScanBuilder != null)
                {
                    return SurfaceScanBuilder;
                }
                return OutlineBuilder;
            }
        }

        #endregion

        internal CPointFinderInterface PointFinder
        {
            get { return _PointFinder; }
            set { _PointFinder = value; }
        }

        internal bool IsSensorAccessible
        {
            // True with no surface controller yet, or while the surface controller is ready or
            // waiting for a measurement; false while it is busy with any other step.
            get { return _SurfaceController == null || _SurfaceController.IsReady || _SurfaceController.IsWaitingForMeasurement; }
        }

        #endregion

        public CAutoscanController(CRoomScanController p_Parent, IWorkItemQueue p_WorkItemQueue, ILog p_Logger)
        {
            _Parent = p_Parent;
            _WorkItemQueue = p_WorkItemQueue;
            _Logger = p_Logger;

            // While a scan runs, this handler is attached to the file's ModelChanged event, so
            // each model change reaches the parent's OnNewAutoMeasurement.
            _NewMeasurementHandler = p_Parent.OnNewAutoMeasurement;

            // The running-scan toolbox is built first; the state icons follow, and the edit tools
            // are created last.
            _PopupTools = new CToolCase(GetAutoscanTools(), p_WorkItemQueue);
            _WaitForHorStartPointIconOn = CImageLoader.Load(_StateImagePath, "startpoint_hor_on.png");
            _WaitForHorStartPointIconOff = CImageLoader.Load(_StateImagePath, "startpoint_hor_off.png");
            _WaitForVertStartPointIconOn = CImageLoader.Load(_StateImagePath, "startpoint_vert_on.png");
            _WaitForVertStartPointIconOff = CImageLoader.Load(_StateImagePath, "startpoint_vert_off.png");
            _WaitForSlopeStartPointIconOn = CImageLoader.Load(_StateImagePath, "startpoint_slope_on.png");
            _WaitForSlopeStartPointIconOff = CImageLoader.Load(_StateImagePath, "startpoint_slope_off.png");
            _WaitForHorEndPointIconOn = CImageLoader.Load(_StateImagePath, "endpoint_hor_on.png");
            _WaitForHorEndPointIconOff = CImageLoader.Load(_StateImagePath, "endpoint_hor_off.png");
            _WaitForVertEndPointIconOn = CImageLoader.Load(_StateImagePath, "endpoint_vert_on.png");
            _WaitForVertEndPointIconOff = CImageLoader.Load(_StateImagePath, "endpoint_vert_off.png");
            _WaitForSlopeEndPointIconOn = CImageLoader.Load(_StateImagePath, "endpoint_slope_on.png");
            _WaitForSlopeEndPointIconOff = CImageLoader.Load(_StateImagePath, "endpoint_slope_off.png");
            _WaitForOppositePointIconOn = CImageLoader.Load(_StateImagePath, "oppositepoint_vert_on.png");
            _WaitForOppositePointIconOff = CImageLoader.Load(_StateImagePath, "oppositepoint_vert_off.png");
            _WaitForPointIconOn = CImageLoader.Load(_StateImagePath, "Profpoint_on.png");
            _WaitForPointIconOff = CImageLoader.Load(_StateImagePath, "Profpoint_off.png");
            _EditScanIconOn = CImageLoader.Load(_StateImagePath, "editscan_on.png");
            _EditScanIconOff = CImageLoader.Load(_StateImagePath, "editscan_off.png");
            _ScanRunningIconOn = CImageLoader.Load(_StateImagePath, "scan_running.png");

            InitScanEditTools();
        }

        #region ISpecialController members

        public string Name
        {
            get { return "AUTOSCANCONTROLLER"; }
        }

        /// <summary>
        /// True if connected and no measurement process in progress, False otherwise.
        /// </summary>
        public bool IsReady
        {
            get { return _State == EAutoscanControllerState.Ready; }
        }

        /// <summary>
        /// True if i_Starting or any measurement running. 
        /// </summary>
        /// <value>True on not i_Ready.</value>
        public bool IsStarted
        {
            get { return (_State != EAutoscanControllerState.Ready); }
        }

        /// <summary>
        /// True if the Controller is active and waiting for a measurement. 
        /// </summary>
        /// <value>True if i_WaitingForStartPoint, i_WaitingForOppositePoint, i_WaitingForEndPoint or i_EditingScan.</value>
        public bool IsWaitingForMeasurement
        {
            get
            {
                // EditingScan counts as waiting because points measured then are inserted into the
                // finished scan by InsertScanPoint.
                return _State == EAutoscanControllerState.WaitingForStartPoint ||
                       _State == EAutoscanControllerState.WaitingForOppositePoint ||
                       _State == EAutoscanControllerState.WaitingForEndPoint ||
                       _State == EAutoscanControllerState.EditingScan;
            }
        }

        /// <summary>
        /// True if the Controller is active and has an active measurement mode with a predefined command
        /// that can be called by pressing a software or hardware button.
        /// </summary>
        public bool IsWaitingForDelayedCommand
        {
            get { return false; }
        } // IsWaitingForDelayedCommand

        /// <summary>
        /// True if the Controller is active and a running measurement process can be aborted.
        /// </summary>
        public bool IsAbortable
        {
            get
            {
                return false;
            }
        } // IsAbortable

        public bool IsMeasurementEditingAllowed
        {
            // Editing is allowed only when idle or while the finished scan is edited, not during
            // point collection or while the engine runs.
            get { return _State == EAutoscanControllerState.Ready || _State == EAutoscanControllerState.EditingScan; }
        }

        /// <summary>
        /// Abort a running measurement process.
        /// </summary>
        public void Abort()
        {
            // Aborting is a full Reset, which during a surface definition only aborts the surface
            // controller.
            Reset();
        }

        /// <summary>
        /// Adds the measured point to the file and uses it as start, end or opposite point of the scan,
        /// or as a further point of the scan being edited.
        /// </summary>
        public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
        {
            // The parent builds the measured point into the file; the controller then takes the
            // file's active point as the new point.
            _Sensor = p_Sensor;
            _Parent.BuildStartPoint(p_Response);
            return ProcessMeasuredPoint(_MeasurementFile.ActivePoint);
        }

        public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor)
        {
            _Sensor = p_Sensor;
            // Same flow for a hidden point: the parent completes it, and the resulting active
            // point is processed.
            _Parent.ProcessHiddenPointCompletedForStartPoint(p_HiddenPointBuilder);
            return ProcessMeasuredPoint(_MeasurementFile.ActivePoint);
        }

        private bool ProcessMeasuredPoint(CPoint p_Point)
        {
            // Returns false with no point, and also from any state that does not wait for a point,
            // such as Ready or ScanRunning.
            if (p_Point == null)
            {
                return false;
            }

            switch (_State)
            {
                case EAutoscanControllerState.WaitingForStartPoint:
                    ProcessStartPoint(p_Point);
                    break;
                case EAutoscanControllerState.WaitingForEndPoint:
                    ProcessEndPoint(p_Point);
                    break;
                case EAutoscanControllerState.WaitingForOppositePoint:
                    ProcessOppositePoint(p_Point);
                    break;
                case EAutoscanControllerState.EditingScan:
                    InsertScanPoint(p_Point);
                    break;
                default:
                    return false;
            }
            // True once the point was passed to a handler, whatever that handler then decides.
            return true;
        }

        public bool ProcessDelayedCommand(object p_Parameter)
        {
            return false;
        }

        public void HandleConnectionLost()
        {
        }

        public CAppTool[] GetAppTools()
        {
            // Only the edit tools are contributed, and only in EditingScan; every other state
            // gives null.
            if (State == EAutoscanControllerState.EditingScan)
            {
                return ScanEditTools;
            }
            return null;
        }

        public void ExitInstance()
        {
            // The engine's Shutdown is waited for before its ExitInstance is called.
            if (_ScanEngine != null)
            {
                _ScanEngine.Shutdown().Synchronize();
                _ScanEngine.ExitInstance();
            }

            // Each icon goes through _Dispose, which disposes the image and nulls the field, so
            // calling ExitInstance again does nothing more to the icons.
            _Dispose(ref _WaitForHorStartPointIconOn);
            _Dispose(ref _WaitForHorStartPointIconOff);
            _Dispose(ref _WaitForVertStartPointIconOn);
            _Dispose(ref _WaitForVertStartPointIconOff);
            _Dispose(ref _WaitForSlopeStartPointIconOn);
            _Dispose(ref _WaitForSlopeStartPointIconOff);
            _Dispose(ref _WaitForHorEndPointIconOn);
            _Dispose(ref _WaitForHorEndPointIconOff);
            _Dispose(ref _WaitForVertEndPointIconOn);
            _Dispose(ref _WaitForVertEndPointIconOff);
            _Dispose(ref _WaitForSlopeEndPointIconOn);
            _Dispose(ref _WaitForSlopeEndPointIconOff);
            _Dispose(ref _WaitForOppositePointIconOn);
            _Dispose(ref _WaitForOppositePointIconOff);
            _Dispose(ref _WaitForPointIconOn);
            _Dispose(ref _WaitForPointIconOff);
            _Dispose(ref _EditScanIconOn);
            _Dispose(ref _EditScanIconOff);
            _Dispose(ref _ScanRunningIconOn);
        }

        /// <summary>
        /// Takes the field by reference so it can be set to null after disposal; a null field is
        /// skipped.
        /// </summary>
        private void _Dispose(ref Image p_Icon)
        {
            if (p_Icon != null)
            {
                p_Icon.Dispose();
                p_Icon = null;
            }
        }

        #endregion

        public void Start()
        {
            // Set from engine start until completion or a stop, so a second Start during a running
            // scan returns without changing the state.
            if (_AutoscanSyncObj != null)
            {
                return; //already running
            }

            // Starting holds while the popups below are open; IsStarted is already true and
            // IsReady false.
            _State = EAutoscanControllerState.Starting;

            _MeasurementFile = _Parent.MeasurementFile;
            // The undo history is cleared here and again in Reset, so it is cleared both when the
            // autoscan begins and whenever it is reset.
            _MeasurementFile.ResetUndo();
            // The parent gets this controller as its child now; Reset sets the child back to null.
            _Parent.SetChildController(this);

            // A scan-type list that yields None returns straight to Ready without calling Reset.
            _ScanType = GetScanType();
            if (_ScanType == EScanType.Surface || _ScanType == EScanType.SurfaceSpeed)
            {
                DefineSurfaceScan();
            }
            else if (_ScanType != EScanType.None)
            {
                DefineStartPoint();
            }
            else
            {
                _State = EAutoscanControllerState.Ready;
            }
        }

        /// <summary>
        /// Either popup yielding None returns to Ready; otherwise the surface controller takes over
        /// and later calls ScanSurfaceDefined.
        /// </summary>
        private void DefineSurfaceScan()
        {
            var surfaceOrientation = GetSurfaceOrientation();

            if (surfaceOrientation == ESurfaceOrientation.None)
            {
                _State = EAutoscanControllerState.Ready;
            }
            else
            {
                _ScanType = GetSurfaceScanType();
                if (_ScanType == EScanType.None)
                {
                    _State = EAutoscanControllerState.Ready;
                }
                else
                {
                    StartSurfaceDefinitionController(surfaceOrientation);
                }
            }
        }

        private ESurfaceOrientation GetSurfaceOrientation()
        {
            var surfaceOrientation = ESurfaceOrientation.None;
            // Results 0, 1 and 2 map to horizontal, vertical and slope; any other result gives
            // None.
            var menuResult = CPopupHelper.ShowGList(this, CPopupId.GList_DefineSurfaceScanOrientation);
            switch (menuResult.Result)
            {
                case 0:
                    surfaceOrientation = ESurfaceOrientation.Horizontal;
                    break;
                case 1:
                    surfaceOrientation = ESurfaceOrientation.Vertical;
                    break;
                case 2:
                    surfaceOrientation = ESurfaceOrientation.Slope;
                    break;
            }
            return surfaceOrientation;
        }

        private void StartSurfaceDefinitionController(ESurfaceOrientation p_SurfaceOrientation)
        {
            // The surface controller gets ScanSurfaceDefined as its callback when it is created.
            if (_SurfaceController == null)
            {   //first call: create and register
                _SurfaceController = new CSurfaceDefinitionController(_Parent, ScanSurfaceDefined, _WorkItemQueue, _Logger);
                _Parent.GetSpecialControllerManager().AddController(_SurfaceController);
            }
            _SurfaceController.Start(p_SurfaceOrientation);
        }

        /// <summary>
        /// Callback of the surface controller with the grid alignment, the spacing and the sensor
        /// it measured with.
        /// </summary>
        private void ScanSurfaceDefined(CAlignment p_GridAlignment, double p_ScanSpacing, CSensorInterface p_Sensor)
        {
            _Sensor = p_Sensor;
            // A missing alignment or a spacing below 0.001, for example 0.0005, resets instead of
            // scanning.
            if ((p_GridAlignment == null) || (p_ScanSpacing < 0.001))
            {
                Reset();
                return;
            }

            // The controller makes itself the parent's child controller again before the engine
            // starts.
            _Parent.SetChildController(this);

            StartSurfaceScan(p_GridAlignment);
        }

        /// <summary>
        /// Asks for the sample distance and lets the room scan engine scan along the given plane from the start point
        /// (to the end point if there is one).
        /// </summary>
        private void StartAutscan(CPlane p_TargetPlane)
        {
            // The viewfinder opened for point collection is closed before the spacing slider is
            // shown.
            CloseViewfinder();

            double sampleDistance = SamplingDistanceSlider.GetSampleDistance(this, CPopupId.Slider_AutoscanSpacing);
            // A sample distance below 0.001, for example 0.0005, resets; 0.05 goes on to build the
            // scan.
            if (sampleDistance < 0.001)
            {
                Reset();
                return;
            }

            // The builder holds the target plane and the start point. Its projection uses the
            // current sensor location, the builder's dimension and the configured projection
            // depth.
            _ScanBuilder = new CScanBuilder(p_TargetPlane, _StartPoint);
            _ScanBuilder.Projection = new CScanProjection(p_TargetPlane, _MeasurementFile.CurrentSensorLocation.Location, _ScanBuilder.GetDimension(), CConfiguration.Instance.SystemSettings.ScanProjectionDepth);

            // The lambda runs only after StartScanEngine has added the builder to the file, so the
            // ScanBuilder lookup inside it can find the builder. _EndPoint is null for scans that
            // needed no end point.
            StartScanEngine(_ScanBuilder, _MeasurementFile.GetLastMeasurement(),
                () => _ScanEngine.StartRoomScan(_MeasurementFile, ScanBuilder, _Parent.IsNotActivable, p_TargetPlane, _StartPoint, _EndPoint, sampleDistance));
        }

        /// <summary>
        /// Lets the room scan engine measure the grid points of the defined surface.
        /// </summary>
        private void StartSurfaceScan(CAlignment p_GridAlignment)
        {
            // The set-out builder starts with an empty item list. CompleteScan keeps its result
            // only if it ends with at least one targeted point.
            _SurfaceScanBuilder = new CProjectionSetOutBuilder(p_GridAlignment, new List<CProjectionSetOutItem>());

            // The reference is the measurement before the last CProjectionSurface, so a cancel
            // also deletes that surface and all measurements after it.
            StartScanEngine(_SurfaceScanBuilder, GetLastNonSurfaceScanMeasurement(),
                () => _ScanEngine.StartSurfaceScan(_MeasurementFile, SurfaceScanBuilder, _Parent.IsNotActivable, _PointFinder, _ScanType == EScanType.SurfaceSpeed));
        }

        /// <summary>
        /// Creates the engine if needed, adds the builder to the file, attaches the handler and
        /// sets ScanRunning. It then shows the running-scan toolbox and only afterwards calls
        /// p_StartScan.
        /// </summary>
        private void StartScanEngine(CMeasurementBuilder p_Builder, CMeasurement p_LastNonScanMeasurement, Func<SyncObject> p_StartScan)
        {
            try
            {
                CreateScanEngineIfRequired();

                _LastNonScanMeasurement = p_LastNonScanMeasurement;
                _MeasurementFile.AddMeasurement(p_Builder, false, false);
                _MeasurementFile.ModelChanged += _NewMeasurementHandler;

                // ScanRunning is set only after the builder was added and the handler attached,
                // because Reset removes both only in the scan states. A failure in engine creation
                // therefore leaves Reset nothing of the scan to remove.
                _State = EAutoscanControllerState.ScanRunning;
                UpdateDistStateIcon();
                // The toolbox message is waited for before the engine is started.
                CDispatcher.Instance.SendMessageAsync(new CShowAlternativeToolbox(this, _PopupTools, true, false)).Synchronize();

                // The start call's sync object is kept, and completion arrives separately through
                // ScanCompleting.
                _AutoscanSyncObj = p_StartScan();
            }
            catch (ExceptionCore ec)
            {
                // An ExceptionCore is reported with its own id; the general case below reports id
                // 0. Both hide the toolbox again and reset.
                _Logger.Error("start auto scan failed: " + ec.GetInternalInfo(), ec);
                CDispatcher.Instance.SendErrorMessage(ec.ExceptionID, ec.GetInternalInfo());
                CDispatcher.Instance.SendMessageAsync(new CHideAlternativeToolbox(this)).Synchronize();
                Reset();
            }
            catch (Exception e)
            {
                _Logger.Error("start auto scan failed!", e);
                CDispatcher.Instance.SendErrorMessage(0, e.Message);
                CDispatcher.Instance.SendMessageAsync(new CHideAlternativeToolbox(this)).Synchronize();
                Reset();
            }
        }

        private void DefineStartPoint()
        {
            // Slope scans get their own start-point assistant; horizontal and vertical scans share
            // one.
            ShowAssistant(_ScanType == EScanType.Slope ? CPopupId.Assistant_StartPointSlopeScan : CPopupId.Assistant_AutoscanStartPoint);
            _State = EAutoscanControllerState.WaitingForStartPoint;
            UpdateDistStateIcon();
            // The viewfinder is opened for aiming at the start point. It is closed when an end or
            // opposite point arrives or when the scan starts.
            _Parent.OpenViewfinder(true);
        }

        private void DefineEndPoint()
        {
            uint assistantId;
            // Only the three line scan types have an end point; any other type throws
            // ArgumentOutOfRangeException.
            switch (_ScanType)
            {
                case EScanType.Horizontal:
                    assistantId = CPopupId.Assistant_AutoscanHorEndPoint;
                    break;
                case EScanType.Vertical:
                    assistantId = CPopupId.Assistant_AutoscanVertEndPoint;
                    break;
                case EScanType.Slope:
                    assistantId = CPopupId.Assistant_EndPointSlopeScan;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            ShowAssistant(assistantId);
            _State = EAutoscanControllerState.WaitingForEndPoint;
            UpdateDistStateIcon();
        }

        private void DefineOppositePoint()
        {
            // The free vertical orientation waits for any second point to fix the wall direction.
            ShowAssistant(CPopupId.Assistant_AutoscanAnyPoint);
            _State = EAutoscanControllerState.WaitingForOppositePoint;
            UpdateDistStateIcon();
        }

        internal void Reset()
        {
            // The view is switched back to the plan first, whatever else the reset does.
            SetScanViewfinder(false);

            // While a surface definition is started, Reset only aborts it and leaves the autoscan
            // fields and state as they are.
            if ((_SurfaceController != null) && (_SurfaceController.IsStarted))
            {
                _SurfaceController.Abort();
            }
            else
            {
                // Uses the same lock as the completion in CompleteAutoScan, so a reset and the
                // queued completion do not interleave.
                lock (this)
                {
                    // Only in these states does the file hold the scan builder with the handler
                    // attached, so only then are both removed. The builder is deleted from every
                    // memento.
                    if ((_State == EAutoscanControllerState.ScanRunning) ||
                        (_State == EAutoscanControllerState.ScanStopped) ||
                        (_State == EAutoscanControllerState.ScanCancelled))
                    {
                        _MeasurementFile.ModelChanged -= _NewMeasurementHandler;

                        _MeasurementFile.PermanentlyDeleteMeasurementFromAllMementos(GetBuilder());
                    }

                    if (_Sensor != null)
                    {
                        var sensorData = _Sensor.SensorData;

                        // Level mode is set back to Enabled when the sensor is connected and its
                        // level mode is not Disabled.
                        if (sensorData.State != ESensorState.Disconnected &&
                            sensorData.LevelMode != ELevelMode.Disabled)
                        {
                            CCommonSensorCommands.SetLevelMode(_Logger, _Sensor, ELevelMode.Enabled, true);
                        }
                    }

                    // All scan fields and the type are cleared. _MeasurementFile is kept, and
                    // Start replaces it.
                    _LastNonScanMeasurement = null;
                    _ScanBuilder = null;
                    _SurfaceScanBuilder = null;
                    _StartPoint = null;
                    _EndPoint = null;
                    _WallNormal = null;
                    _ScanType = EScanType.None;
                    _State = EAutoscanControllerState.Ready;

                    if (_MeasurementFile != null)
                    {
                        _MeasurementFile.ResetUndo();
                    }

                    // In Ready no icon pair is chosen, so this clears the measurement-state
                    // display.
                    UpdateDistStateIcon();
                    _Parent.SetChildController(null);
                }
            }
        }

        private void ProcessStartPoint(CPoint p_StartPoint)
        {
            _Logger.Debug("Process Autoscan Start Point");
            // A new start point discards any earlier end point.
            _StartPoint = p_StartPoint;
            _EndPoint = null;

            // scanDirection is used as the normal of the plane through the start point. (0,0,1) or
            // (0,0,-1) gives the horizontal plane, and the sign picks the sense of the turn.
            CVector scanDirection = null;
            if (_ScanType == EScanType.Horizontal)
            {
                var horScanDirection = GetHorScanDirection();
                switch (horScanDirection)
                {
                    // Left and Right turn in opposite senses. Between waits for an end point and
                    // leaves the normal null. None resets.
                    case EHorScanDirection.Left:
                        scanDirection = new CVector(0, 0, 1); //=> +360°
                        break;
                    case EHorScanDirection.Between:
                        DefineEndPoint();
                        break;
                    case EHorScanDirection.Right:
                        scanDirection = new CVector(0, 0, -1); // =>-360°;
                        break;
                    case EHorScanDirection.None:
                        Reset();
                        break;
                }
            }
            else if (_ScanType == EScanType.Vertical)
            {
                // DefineVerticalPlane may instead switch to waiting for an end or opposite point,
                // or reset, and return null.
                scanDirection = DefineVerticalPlane();
            }
            else if (_ScanType == EScanType.Slope)
            {
                DefineEndPoint();
            }

            // With a null normal no scan starts here, and the state set by DefineEndPoint,
            // DefineOppositePoint or Reset stands.
            if (scanDirection != null)
            {
                var targetPlane = new CPlane(p_StartPoint.ModelPoint, scanDirection);
                StartAutscan(targetPlane);
            }
            UpdateDistStateIcon();
        }

        private void ProcessEndPoint(CPoint p_EndPoint)
        {
            CloseViewfinder();

            _Logger.Debug("Process Autoscan End Point");
            _EndPoint = p_EndPoint;

            CVector scanDirection = null;
            if (_ScanType == EScanType.Horizontal)
            {
                // For a horizontal scan only the sign of the angle from start to end matters; see
                // GetShortestHorSector.
                scanDirection = GetShortestHorSector(p_EndPoint);
            }
            else if (_ScanType == EScanType.Vertical)
            {
                // For a vertical Between scan the wall normal found from the start point fixes the
                // plane, and the end point picks its sense.
                scanDirection = GetNormalForShortestPath(_StartPoint, _EndPoint, _WallNormal);
            }
            else if (_ScanType == EScanType.Slope)
            {
                // The slope plane is built from both points and from the sensor location stored
                // with the end point.
                scanDirection = CPlane.GetSlopeScanPlaneNormal(_StartPoint.ModelPoint, _EndPoint.ModelPoint,
                                                               _EndPoint.SensorLocation.Location);
            }

            if (scanDirection != null)
            {
                var targetPlane = new CPlane(_StartPoint.ModelPoint, scanDirection);
                StartAutscan(targetPlane);
            }
            else
            {
                // Reset when no normal could be derived for the scan type.
                Reset();
            }
            UpdateDistStateIcon();
        }

        private CVector GetShortestHorSector(CPoint p_EndPoint)
        {
            // A positive shortest delta, say 0.3, gives (0,0,-1); a negative or zero delta gives
            // (0,0,1).
            var horDelta = CAngle.GetShortest(_StartPoint.SensorPoint.Hz, p_EndPoint.SensorPoint.Hz);
            var normal = (horDelta > 0) ? new CVector(0, 0, -1) : new CVector(0, 0, 1);

            return normal;
        }

        private CVector GetNormalForShortestPath(CPoint p_StartPoint, CPoint p_EndPoint, CVector p_ScanDirection)
        {
            // Crossing the given normal with the vertical gives a horizontal vector. The plane
            // through the start point with that vector as normal contains both the given normal
            // and the vertical.
            var horPlaneNormal = CVector.CrossProduct(p_ScanDirection, new CVector(0, 0, 1));
            var horPlane = new CPlane(p_StartPoint.ModelPoint, horPlaneNormal);

            // Sensor and end point are projected into that plane, and the angle from the
            // sensor-to-start vector to the sensor-to-end vector is measured in it.
            var sensorProjection = horPlane.GetPointProjection(_MeasurementFile.CurrentSensorLocation.Location);
            var endPointProjection = horPlane.GetPointProjection(p_EndPoint.ModelPoint);

            var v1 = new CVector(sensorProjection, p_StartPoint.ModelPoint);
            var v2 = new CVector(sensorProjection, endPointProjection);

            var rangeRadians = horPlane.GetVectorAngle(v1, v2);
            // An angle above π, for example 4.0, negates the normal, which reverses the sense of
            // the scan plane.
            if (rangeRadians > Math.PI)
            {
                horPlaneNormal *= -1;
            }

            return horPlaneNormal;
        }

        private CVector DefineVerticalPlane()
        {
            CVector targetPlaneNormal = null;

            // Rectangular orientation samples the wall at the start point. Free waits for an
            // opposite point. None resets.
            var orientationResult = GetVertScanOrientation();
            switch (orientationResult)
            {
                case EVertScanOrientation.WallRectangular:
                    // Cleared first so a failed detection leaves no normal from an earlier scan.
                    _WallNormal = null;
                    CVector wallNormal;
                    try
                    {
                        // The wall normal comes from sampling the wall on both sides of the start
                        // point and is then turned to face the sensor.
                        wallNormal = DetermineWallNormal(_MeasurementFile.CurrentSensorLocation, _StartPoint);
                        wallNormal = FlipToSensor(wallNormal);
                        _WallNormal = wallNormal;
                    }
                    catch (ExceptionCore e)
                    {
                        // On an ExceptionCore from the sampling, the user is advised and the
                        // controller waits for a new start point, returning null.
                        _Logger.Warn("could not determine wall normal", e);
                        CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_WallRectangularFailed);
                        DefineStartPoint();
                        return null;
                    }
                    CVector scanDirection = null;
                    // Up and Down fix the normal now; Between waits for an end point; None resets.
                    var verticalDirection = GetVertScanDirection();
                    switch (verticalDirection)
                    {
                        case EVertScanDirection.Up:
                            scanDirection = new CVector(0, 0, -1);
                            break;
                        case EVertScanDirection.Between:
                            DefineEndPoint();
                            break;
                        case EVertScanDirection.Down:
                            scanDirection = new CVector(0, 0, 1);
                            break;
                        case EVertScanDirection.None:
                            Reset();
                            break;
                    }
                    if (_WallNormal != null && scanDirection != null)
                    {
                        // The wall normal crossed with (0,0,-1) or (0,0,1) is perpendicular to the
                        // wall normal and to the vertical. The plane with this normal contains
                        // both, so for a horizontal wall normal the scan runs vertically across
                        // the wall.
                        targetPlaneNormal = CVector.CrossProduct(_WallNormal, scanDirection);
                    }
                    break;
                case EVertScanOrientation.Free:
                    // Free orientation leaves the normal null and waits for an opposite point.
                    DefineOppositePoint();
                    break;
                case EVertScanOrientation.None:
                    Reset();
                    break;
            }

            return targetPlaneNormal;
        }

        private CVector FlipToSensor(CVector p_WallNormal)
        {
            if (p_WallNormal != null)
            {
                // The sign of the dot product with the start-to-sensor vector turns the normal to
                // the sensor's side. A dot product of exactly zero gives sign 0 and a zero vector.
                var toSensor = new CVector(_StartPoint.ModelPoint, _MeasurementFile.CurrentSensorLocation.Location);
                var sign = Math.Sign(CVector.ScalarProduct(toSensor, p_WallNormal));
                p_WallNormal *= sign;
            }
            return p_WallNormal;
        }

        private void ProcessOppositePoint(CPoint p_OppositePoint)
        {
            CloseViewfinder();

            var normalDirection = new CVector(_StartPoint.ModelPoint, p_OppositePoint.ModelPoint);
            // Points closer than 0.2 are refused with advice. The state stays
            // WaitingForOppositePoint, so another point can be measured.
            if (normalDirection.Length < 0.2)
            {
                CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_InvalidOppositePoint);
            }
            else
            {
                var distHor = _StartPoint.ModelPoint.GetHorDist(p_OppositePoint.ModelPoint);
                // The horizontal distance needed is 5% of the point distance, and at least 0.05.
                // Points 3.0 apart need 0.15, and points 0.6 apart need 0.05.
                var minHorDist = Math.Max(normalDirection.Length * 0.05, 0.05);
                var verticalDirection = GetVertScanDirection();

                CVector wallPlaneNormal = normalDirection;
                // Points almost straight above each other give no usable horizontal direction, so
                // the direction from the start point to the sensor is used instead.
                if (distHor < minHorDist)
                {
                    wallPlaneNormal = new CVector(_StartPoint.ModelPoint, _MeasurementFile.CurrentSensorLocation.Location);
                }

                CVector targetPlaneNormal = null;
                switch (verticalDirection)
                {
                    // Up and Down cross the wall direction with the vertical. Between treats the
                    // opposite point as the end point and picks the plane's sense through
                    // GetNormalForShortestPath.
                    case EVertScanDirection.Up:
                        targetPlaneNormal = CVector.CrossProduct(wallPlaneNormal, new CVector(0, 0, -1));
                        break;
                    case EVertScanDirection.Between:
                        _EndPoint = p_OppositePoint;
                        targetPlaneNormal = GetNormalForShortestPath(_StartPoint, _EndPoint, wallPlaneNormal);
                        break;
                    case EVertScanDirection.Down:
                        targetPlaneNormal = CVector.CrossProduct(wallPlaneNormal, new CVector(0, 0, 1));
                        break;
                    case EVertScanDirection.None:
                        Reset();
                        break;
                }

                if (targetPlaneNormal != null)
                {
                    var targetPlane = new CPlane(_StartPoint.ModelPoint, targetPlaneNormal);
                    StartAutscan(targetPlane);
                }
                else
                {
                    Reset();
                }
            }
            UpdateDistStateIcon();
        }

        /// <summary>
        /// Handler of the engine's ScanCompleting event, attached in CreateScanEngineIfRequired.
        /// </summary>
        private void OnScanCompleting(CRoomScanEngineInterface p_Sender)
        {
            // The cancel flag is read before the state is overwritten with Completing, because the
            // state is the only record of a cancel.
            var lCancelled = (_State == EAutoscanControllerState.ScanCancelled);
            _State = EAutoscanControllerState.Completing;
            // The completion runs as a work item on the queue, not inside the engine's event.
            _WorkItemQueue.QueueWorkItem("CompleteRoomscan", CompleteAutoScan, lCancelled);
        }

        private CMeasurement GetLastNonSurfaceScanMeasurement()
        {
            CMeasurement lastSurface = _MeasurementFile.GetLastMeasurement<CProjectionSurface>();
            return _MeasurementFile.GetPreviousMeasurement(lastSurface);
        }

        private void CreateScanEngineIfRequired()
        {
            if (_ScanEngine == null)
            {
                // Created once with the current sensor. The handler is attached before
                // InitInstance, and Startup is waited for.
                _ScanEngine = new CRoomScanEngineInterface("CyleNor.Targeting.RoomScanEngine", _Sensor);
                _ScanEngine.ScanCompleting += OnScanCompleting;
                _ScanEngine.InitInstance();
                _ScanEngine.Startup().Synchronize();  
            }
        }

        private void CloseViewfinder()
        {
            // Closes the application named VIEWFINDER and waits until the dispatcher has handled
            // the message.
            CDispatcherMessage message = new CMessageCloseApplication(this, "VIEWFINDER", true);
            CDispatcher.Instance.SendMessageAsync(message).Synchronize();
        }

        private CVector DetermineWallNormal(CSensorLocation p_SensorLocation, CPoint p_StartPoint)
        {
            // The sample list starts with the start point, so every regression line includes it.
            var sampledPoints = new List<CModelPoint>() {p_StartPoint.ModelPoint};
            bool hadCorner;
            var wallPlane = GetWallPlane(p_SensorLocation, p_StartPoint, sampledPoints, out hadCorner);

            // Only the normal of the final plane is used.
            var normal = wallPlane.Normal;

            return normal;
        }

        private CPlane GetWallPlane(CSensorLocation p_SensorLocation, CPoint p_StartPoint, List<CModelPoint> p_SampledPoints, out bool p_HadCorner)
        {
            // Samples the wall to the left and right of the start point, fits a vertical plane
            // through the samples, and widens each side until it meets a corner.
            p_HadCorner = false;
            bool leftCorner = false, rightCorner = false;
            // While no corner is met, the offsets on each side run 0.01, then 0.05, 0.1, 0.2 and
            // 0.4.
            double leftWidthDelta =  - 0.01, rightWidthDelta =  + 0.01; // offsets in meters
            CSensorPoint sensorPoint1;
            CSensorPoint sensorPoint2;
            var targetPoint1 = GetTargetPoint(p_SensorLocation, leftWidthDelta, p_StartPoint, out sensorPoint1);
            p_SampledPoints.Add(targetPoint1);

            var targetPoint2 = GetTargetPoint(p_SensorLocation, rightWidthDelta, p_StartPoint, out sensorPoint2);
            p_SampledPoints.Add(targetPoint2);

            // CreateBase throws when the first three samples already contain a corner, which ends
            // the wall detection.
            var basePlane = CreateBase(p_SampledPoints);

            var lastLeftWidthValue = leftWidthDelta;
            var lastRightWidthValue = rightWidthDelta;
            // The next tries are at 0.05 on each side; the last values hold the last offsets that
            // were accepted.
            leftWidthDelta += -0.04;
            rightWidthDelta += 0.04;

            // Stops when both sides met a corner or the accepted offsets add up to 0.5. With no
            // corners, accepting 0.4 on both sides makes the sum 0.8, so no further pass runs. A
            // side with a corner keeps its last offset, so the other side may widen further alone.
            while (Math.Abs(lastLeftWidthValue) + Math.Abs(lastRightWidthValue) < 0.5 && (!leftCorner || !rightCorner))
            {
                if (!leftCorner)
                {
                    // Each try starts from the previous target on that side, and ExtendBase
                    // replaces it with the new target.
                    ExtendBase(p_SensorLocation, p_StartPoint, p_SampledPoints, out leftCorner, leftWidthDelta, ref basePlane, sensorPoint1,out sensorPoint1);
                    if (!leftCorner)
                    {
                        lastLeftWidthValue = leftWidthDelta;// seems to be required 
                        leftWidthDelta = leftWidthDelta*2.0; //keep this to cause finder.FindpointAtDistance to search for new horizontal direction
                    }
                    else
                    {
                        p_HadCorner = true;
                    }
                }
                if (!rightCorner)
                {
                    ExtendBase(p_SensorLocation, p_StartPoint, p_SampledPoints, out rightCorner, rightWidthDelta, ref basePlane, sensorPoint2, out sensorPoint2);
                    if (!rightCorner)
                    {
                        lastRightWidthValue = rightWidthDelta;// seems to be required 
                        rightWidthDelta = rightWidthDelta*2.0; //keep this to cause finder.FindpointAtDistance to search for new horizontal direction
                    }
                    else
                    {
                        p_HadCorner = true;
                    }
                }
            }

            return basePlane;
        }

        /// <summary>
        /// Finds one more target at p_Delta, tests it for a corner, and on success adds it to the
        /// samples and refits the plane.
        /// </summary>
        private void ExtendBase(CSensorLocation p_SensorLocation, CPoint p_StartPoint, List<CModelPoint> p_SampledPoints, out bool p_IsCorner, double p_Delta, ref CPlane p_BasePlane,CSensorPoint p_LastTarget, out CSensorPoint p_NewTarget)
        {
            p_NewTarget = null;
            try
            {
                var targetPoint = GetTargetPoint(p_SensorLocation, p_Delta, p_StartPoint, p_LastTarget, out p_NewTarget);

                var baseWidth = GetBaseWidth(p_SampledPoints);
                // The corner threshold is 0.003 for a base under 0.1 and 3% of the base above
                // that, so a width of 0.2 gives 0.006.
                var distThreshold = baseWidth < 0.1 ? _DistanceThreshold : baseWidth * 0.03;
                // The new target is tested against the regression line of the samples so far; a
                // corner target is not added.
                p_IsCorner = ContainsCorner(CLine2D.GetRegressionLine(p_SampledPoints), distThreshold, targetPoint);
                if (!p_IsCorner)
                {
                    p_SampledPoints.Add(targetPoint);
                    ExtendBasePlane(p_SampledPoints, ref p_BasePlane);
                }
            }
            catch (Exception)
            {
                // Any failure, including one from the point finder, counts as a corner and stops
                // that side.
                p_IsCorner = true;
            }
        }

        private double GetBaseWidth(List<CModelPoint> p_SampledPoints)
        {
            // Uses the two most recently added samples, which may lie on opposite sides of the
            // start point. It needs at least two samples, and GetWallPlane always has three or
            // more.
            var count = p_SampledPoints.Count;
            var vector = new CVector(p_SampledPoints[count - 1], p_SampledPoints[count - 2]);
            return vector.Length;
        }

        private void ExtendBasePlane(List<CModelPoint> p_SampledPoints, ref CPlane p_BasePlane)
        {
            // The 2D regression normal in East and North becomes a horizontal 3D normal, and the
            // given plane object is changed in place.
            var regressionLine2D = CLine2D.GetRegressionLine(p_SampledPoints);
            var normal2D = regressionLine2D.GetNormal();
            var plane = new CPlane(p_SampledPoints[0], new CVector(normal2D.X, normal2D.Y, 0));

            p_BasePlane.Normal = plane.Normal;
            p_BasePlane.Distance = plane.Distance;
        }

        private CPlane CreateBase(List<CModelPoint> p_SampledPoints)
        {
            CPlane basePlane;
            var regressionLine = CLine2D.GetRegressionLine(p_SampledPoints);
            // If any of the initial samples lies farther than 0.003 from their regression line,
            // exception 11005 is thrown.
            if (!ContainsCorner(regressionLine, p_SampledPoints, _DistanceThreshold))
            {
                var regressionNormal =  regressionLine.GetNormal();
                basePlane = new CPlane(p_SampledPoints[0], new CVector(regressionNormal.X, regressionNormal.Y, 0));
            }
            else
            {
                throw new CExceptionApplication("CyleNor.Application.Common", 11005u);
                
            }

            return basePlane;
        }

        private bool ContainsCorner(CLine2D p_Line, List<CModelPoint> p_SampledPoints, double p_DistThreshold)
        {
            bool result = false;
            // The test sits in the iterator clause: each pass tests sample i and then advances i.
            // The condition stops at the first sample over the threshold, and an empty list gives
            // false.
            for (int i = 0; i < p_SampledPoints.Count && !result; result = ContainsCorner(p_Line, p_DistThreshold, p_SampledPoints[i]), i++)
            {
                
            }
            return result;
        }

        private bool ContainsCorner(CLine2D p_Line2D, double p_DistThreshold, CModelPoint p_Sample)
        {
            // Only East and North are compared, so height differences never count as a corner.
            var sample = new CPoint2D(p_Sample.East, p_Sample.North);
            var result = p_Line2D.GetDistance(sample) > p_DistThreshold;
            return result;
        }

        private CModelPoint GetTargetPoint(CSensorLocation p_SensorLocation, double p_HorDelta, CPoint p_StartPoint,out CSensorPoint p_NewTarget)
        {
            p_NewTarget = null;
            CModelPoint targetPoint;
            try
            {
                //seems strange: 1st parameter should take into account the startpoint,  but autoring-veterans tell this is the alignment
                var syncFindPoint = _PointFinder.FindTargetPoint(p_StartPoint.SensorPoint.GetInFaceOne(),
                                                                           p_HorDelta, 0, _InitialHorOffset);
                // The point finder call is waited for, and its result is cast to CSensorPoint and
                // turned into a model point for the given sensor location.
                syncFindPoint.Synchronize();

                p_NewTarget = (CSensorPoint) syncFindPoint.Result;
                targetPoint = new CModelPoint(p_NewTarget, p_SensorLocation);
            }
            catch (Exception)
            {
                // Failures are logged with the start point and offset, then rethrown to the
                // caller.
                _Logger.Warn(string.Format("point finder failed to find target point based on {0} with horizontal delta={1}", p_StartPoint.SensorPoint, p_HorDelta));
                throw; 
            }
            return targetPoint;
        }

        private CModelPoint GetTargetPoint(CSensorLocation p_SensorLocation, double p_HorDelta, CPoint p_StartPoint, CSensorPoint p_LastTarget, out CSensorPoint p_NewTarget)
        {
            p_NewTarget = null;
            CModelPoint targetPoint;
            try
            {
                //seems strange: 1st parameter should take into account the startpoint,  but autoring-veterans tell this is the alignment
                var syncFindPoint = _PointFinder.FindTargetPoint(
                                                                            p_StartPoint.SensorPoint.GetInFaceOne(),
                                                                            p_LastTarget,
                                                                            p_HorDelta,
                                                                            0,
                                                                            _InitialHorOffset);
                // Same as the other overload, except that the previous target on that side is also
                // handed to the point finder.
                syncFindPoint.Synchronize();

                p_NewTarget = (CSensorPoint)syncFindPoint.Result;
                targetPoint = new CModelPoint(p_NewTarget, p_SensorLocation);
            }
            catch (Exception)
            {
                _Logger.Warn(string.Format("point finder failed to find target point based on {0} with horizontal delta={1}", p_StartPoint.SensorPoint, p_HorDelta));
                throw;
            }
            return targetPoint;
        }


        private void CompleteAutoScan(object p_State)
        {
            // The flag was fixed by OnScanCompleting before the state became Completing.
            var cancelled = (bool)p_State;
            bool connectionLost = false;
            try
            {
                if (_AutoscanSyncObj != null)
                {
                   // Waits for the last engine call. A failure is logged and checked for a lost
                   // connection, but the completion in finally runs in every case.
                   _AutoscanSyncObj.Synchronize();
                }
            }
            catch (Exception e)
            {
                string sExceptioninfo = e.Message;
                var ece = e as ExceptionCore;
                if (ece != null)
                {
                    sExceptioninfo = ece.GetInternalInfo();
                }

                // A lost connection is judged from the sensor state at the moment of the failure.
                connectionLost = (_Sensor.SensorData.State == ESensorState.Disconnected);

                _Logger.Error(
                        string.Format("PointFinder.FindTargetPoint: command failed with error {0}, connectioLost={1}",
                        sExceptioninfo,
                        connectionLost),
                        e);
            }
            finally
            {
                // The plan view is restored, the sync object cleared so Start can run again, and
                // the toolbox hidden before the scan is completed.
                SetScanViewfinder(false);

                _AutoscanSyncObj = null;
                CDispatcherMessage message = new CHideAlternativeToolbox(this);
                CDispatcher.Instance.SendMessageAsync(message).Synchronize();

                lock (this)
                {
                    // Only a line scan that was not cancelled, still has a builder and kept its
                    // connection can enter editing, and then only if the user agrees. A surface
                    // scan always ends in CompleteScan.
                    if (!cancelled && ScanBuilder != null && !connectionLost)
                    {
                        if (!IsSurfaceScan() && GetUserEditScan())
                        {
                            StartEditScan();
                        }
                        else
                        {
                            CompleteScan(false, false);
                        }
                    }
                    else
                    {
                        CompleteScan(cancelled, connectionLost);
                    }
                }
            }
        }

        private bool IsSurfaceScan()
        {
            return _SurfaceScanBuilder != null;
        }

        private CMeasurementBuilder GetBuilder()
        {
            if (IsSurfaceScan())
            {
                return SurfaceScanBuilder;
            }
            else
            {
                return ScanBuilder;
            }
        }

        internal void RemoveAllMaesurementsAdded()
        {
            // Walks forward from the reference with GetNextMeasurement and deletes every later
            // measurement at once. With no reference nothing is deleted.
            if (_LastNonScanMeasurement != null)
            {
                var measurementsToDelete = new List<CMeasurement>();
                var nextMeasurement = _MeasurementFile.GetNextMeasurement(_LastNonScanMeasurement);
                while (nextMeasurement != null)
                {
                    measurementsToDelete.Add(nextMeasurement);
                    nextMeasurement = _MeasurementFile.GetNextMeasurement(nextMeasurement);
                }

                _MeasurementFile.DeleteMeasurements(measurementsToDelete, false, true);
                _LastNonScanMeasurement = null;
            }
        }

        /// <summary>
        /// Ends the scan: a cancelled scan leaves nothing behind, else the builder becomes the scan
        /// (the set out of a surface scan) with the points measured so far.
        /// </summary>
        private void CompleteScan(bool p_Cancelled, bool p_ConnectionLost)
        {
            // Detached here because Reset, called below, removes the handler only in the scan
            // states, and here the state is Completing or EditingScan.
            _MeasurementFile.ModelChanged -= _NewMeasurementHandler;

            if (p_Cancelled)
            {
                // A cancel deletes what was added since the scan began, and then the builder
                // itself from every memento.
                RemoveAllMaesurementsAdded();
                _MeasurementFile.PermanentlyDeleteMeasurementFromAllMementos(GetBuilder());
            }
            else if (IsSurfaceScan())
            {
                CProjectionSetOutBuilder builder = SurfaceScanBuilder;
                // The builder is destroyed, and its set-out result is added only if at least one
                // point was targeted.
                _MeasurementFile.DestroyBuilder(builder);
                if (builder != null && builder.TargetedPoints.Count > 0)
                {
                    _MeasurementFile.AddMeasurement(builder.ToProjectionSetOut(), false, false);
                }
            }
            else
            {
                CScanBuilder builder = ScanBuilder;
                _MeasurementFile.DestroyBuilder(builder);
                // A scan needs at least two points; with one or none the builder is only
                // destroyed.
                if (builder != null && builder.GetPointCount() > 1)
                {
                    builder.PermanentlyRemoveDeletedMeasurements(_MeasurementFile);
                    _MeasurementFile.AddMeasurement(builder.ToScan(), false, false);
                }
            }

            // The file is held in a local across Reset and then used to activate the last
            // measurement.
            CMeasurementFile measurementFile = _MeasurementFile;
            Reset();
            measurementFile.ActivateLast(_Parent.IsNotActivable);
            _Parent.UpdateActiveElements();
        }

        /// <summary>
        /// Puts a further measured point into the scan being edited, in place of the scan line it lies on.
        /// </summary>
        private void InsertScanPoint(CPoint p_Point)
        {
            CLine replacedLine;
            CLine newLine1;
            CLine newLine2;
            CScanBuilder builder = ScanBuilder;

            // InsertPoint reports the line the point falls on and the two lines that replace it.
            // The new lines are added before the old one is deleted, and the point becomes active.
            if (builder != null && builder.InsertPoint(p_Point, _MeasurementFile.CurrentSensorLocation, out replacedLine, out newLine1, out newLine2))
            {
                _MeasurementFile.AddMeasurements(new List<CMeasurement> { newLine1, newLine2 }, false, true);
                _MeasurementFile.DeleteMeasurement(replacedLine, false, false);
                _MeasurementFile.ActivateMeasurement(p_Point, _Parent.IsNotActivable);
            }
            else
            {
                _Logger.Warn("further scan point lies on no line of the scan: " + p_Point);
            }

            // The parent's active elements are refreshed whether the insert worked or not.
            _Parent.UpdateActiveElements();
        }

        private void StartEditScan()
        {
            // Entering EditingScan makes GetAppTools return the edit tools, and NotifyToolsChanged
            // announces the change.
            _State = EAutoscanControllerState.EditingScan;
            UpdateDistStateIcon();
            _Parent.NotifyToolsChanged();

            // Vertical scans get the vertical assistant; horizontal and slope scans get the
            // horizontal one.
            uint assistantId = _ScanType == EScanType.Vertical
                ? CPopupId.Assistant_AdditionalScanPointVert
                : CPopupId.Assistant_AdditionalScanPointHor;
            ShowAssistant(assistantId);
            _Parent.UpdateToolState();
        }

        private void ShowAssistant(uint p_AssistantId)
        {
            CPopupHelper.ShowAssistantIfEnabledSync(this, p_AssistantId);
        }


        public bool IsInScanBuilder(CMeasurement p_Measurement)
        {
            // With no builder in the current memento the answer is false.
            if (ScanBuilder == null)
            {
                return false;
            }

            return ScanBuilder.Items.ContainsMeasurement(p_Measurement);
        }

        #region scan type, orientation etc.

        private EScanType GetScanType()
        {
            var scanType = EScanType.None;
            // Index 0 opens the line scan list, index 1 selects Surface, and anything else gives
            // None.
            var menuResult = CPopupHelper.ShowGList(this, CPopupId.GList_DefineLineOrSurfaceScan);
            switch (menuResult.Result)
            {
                case 0:
                    scanType = GetLineScanType();
                    break;
                case 1:
                    scanType = EScanType.Surface;
                    break;                
            }
            return scanType;
        }

        private EScanType GetLineScanType()
        {
            var scanType = EScanType.None;
            var menuResult = CPopupHelper.ShowGList(this, CPopupId.GList_DefineLineScan);
            switch (menuResult.Result)
            {
                case 0:
                    scanType = EScanType.Horizontal;
                    break;
                case 1:
                    scanType = EScanType.Vertical;
                    break;
                case 2:
                    scanType = EScanType.Slope;
                    break;
            }
            return scanType;
        }

        private EScanType GetSurfaceScanType()
        {
            var scanType = EScanType.None;
            var menuResult = CPopupHelper.ShowGList(this, CPopupId.GList_DefineSurfaceScan);
            switch (menuResult.Result)
            {
                case 0:
                    scanType = EScanType.Surface;
                    break;
                case 1:
                    scanType = EScanType.SurfaceSpeed;
                    break;
            }
            return scanType;
        }

        private EHorScanDirection GetHorScanDirection()
        {
            var direction = EHorScanDirection.None;
            var menuResult = CPopupHelper.ShowGList(this, CPopupId.GList_DefineHorScanDirection);
            switch (menuResult.Result)
            {
                case 0:
                    direction = EHorScanDirection.Left;
                    break;
                case 1:
                    direction = EHorScanDirection.Between;
                    break;
                case 2:
                    direction = EHorScanDirection.Right;
                    break;
            }
            return direction;
        }

        private EVertScanDirection GetVertScanDirection()
        {
            var direction = EVertScanDirection.None;
            var menuResult = CPopupHelper.ShowGList(this, CPopupId.GList_DefineVertScanDirection);
            switch (menuResult.Result)
            {
                case 0:
                    direction = EVertScanDirection.Up;
                    break;
                case 1:
                    direction = EVertScanDirection.Between;
                    break;
                case 2:
                    direction = EVertScanDirection.Down;
                    break;
            }
            return direction;
        }

        private EVertScanOrientation GetVertScanOrientation()
        {
            var orientation = EVertScanOrientation.None;
            var menuResult = CPopupHelper.ShowGList(this, CPopupId.GList_DefineVertScanOrientation);
            switch (menuResult.Result)
            {
                case 0:
                    orientation = EVertScanOrientation.WallRectangular;
                    break;
                case 1:
                    orientation = EVertScanOrientation.Free;
                    break;
            }
            return orientation;
        }

        private bool GetUserEditScan()
        {
            CPopupConfirm popupConfirm = new CPopupConfirm(this, CPopupId.Confirm_ErrorFreeFurtherPoints);

            // The popup is sent and waited for. The result is cast to CMessageResultConfirm, and
            // only eYes counts as agreement.
            SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(popupConfirm);
            syncResult.Synchronize();

            var lResult = ((CMessageResultConfirm)syncResult.Result).Result;

            return lResult == EResultConfirm.eYes;
        }

        /// <summary>
        /// Gets a value indicating whether user has confirms scan stop.
        /// </summary>
        /// <value>True if user gives confirmation, False otherwise.</value>
        /// <remarks>
        /// Will send blocking "DialogConfirmation" message about stopping scan and returns its result;
        /// </remarks>
        internal bool GetUserConfirmCancelScan()
        {
            CPopupConfirm popupConfirm = new CPopupConfirm(this, CPopupId.Confirm_CancelAutoscan);

            SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(popupConfirm);
            syncResult.Synchronize();

            var lResult = ((CMessageResultConfirm)syncResult.Result).Result;

            return lResult == EResultConfirm.eYes;
        }

        #region toolbar commands and tool state

        private void UpdateDistStateIcon()
        {
            Image onIcon = null;
            Image offIcon = null;
            // The pair follows the state and, for start and end points, also the scan type.
            // Horizontal icons serve any type other than Vertical or Slope.
            if (_State == EAutoscanControllerState.WaitingForStartPoint)
            {
                if (_ScanType == EScanType.Vertical)
                {
                    onIcon = _WaitForVertStartPointIconOn;
                    offIcon = _WaitForVertStartPointIconOff;
                }
                else if (_ScanType == EScanType.Slope)
                {
                    onIcon = _WaitForSlopeStartPointIconOn;
                    offIcon = _WaitForSlopeStartPointIconOff;
                }
                else
                {
                    onIcon = _WaitForHorStartPointIconOn;
                    offIcon = _WaitForHorStartPointIconOff;
                }
            }
            else if (_State == EAutoscanControllerState.WaitingForEndPoint)
            {
                if (_ScanType == EScanType.Vertical)
                {
                    onIcon = _WaitForVertEndPointIconOn;
                    offIcon = _WaitForVertEndPointIconOff;
                }
                else if (_ScanType == EScanType.Slope)
                {
                    onIcon = _WaitForSlopeEndPointIconOn;
                    offIcon = _WaitForSlopeEndPointIconOff;
                }
                else
                {
                    onIcon = _WaitForHorEndPointIconOn;
                    offIcon = _WaitForHorEndPointIconOff;
                }
            }
            else if (_State == EAutoscanControllerState.WaitingForOppositePoint)
            {
                onIcon = _WaitForOppositePointIconOn;
                offIcon = _WaitForOppositePointIconOff;
            }
            else if (_State == EAutoscanControllerState.EditingScan)
            {
                onIcon = _EditScanIconOn;
                offIcon = _EditScanIconOff;
            }
            else if (_State == EAutoscanControllerState.ScanRunning)
            {
                onIcon = _ScanRunningIconOn;
                offIcon = _ScanRunningIconOn;
            }

            // States without a pair, such as Ready and Completing, clear the display instead.
            if (onIcon != null && offIcon != null)
            {
                SetWaitingForMeasurement(
                        onIcon, offIcon);
            }
            else
            {
                ClearWaitingForMeasurement();
            }
        }

        private void SetWaitingForMeasurement(Image p_OnIcon, Image p_OffIcon)
        {
            CMessageSetDistMeasurementState message = new CMessageSetDistMeasurementState(this, p_OnIcon, p_OffIcon);
            // Both state messages are waited for, so the display is updated before the controller
            // goes on.
            CDispatcher.Instance.SendMessageAsync(message).Synchronize();
        }

        private void ClearWaitingForMeasurement()
        {
            CMessageResetDistMeasurementState message = new CMessageResetDistMeasurementState(this);
            CDispatcher.Instance.SendMessageAsync(message).Synchronize();
        }

        #region running scan

        private void ToolRunningScanStop()
        {
            try
            {
                // The engine is suspended and its outstanding call waited for before the popup
                // appears. The sync object stays cleared while the popup is open.
                _ScanEngine.Suspend().Synchronize();
                _AutoscanSyncObj.Synchronize();
                _AutoscanSyncObj = null;

                bool bKeepRunning = true;
                // The popup repeats only when the user declines to cancel the scan.
                while (bKeepRunning)
                {
                    //show interrupt popup
                    CDispatcherMessage message = new CScanStoppedPopup(this, string.Empty, !IsSurfaceScan());
                    SyncObject<CMessageResult> synResult = CDispatcher.Instance.SendMessageAsync(message);
                    synResult.Synchronize();

                    // The result is cast to CMessageResultList, and the text key of the chosen
                    // entry selects the action.
                    var messageResult = (CMessageResultList)synResult.Result;
                    bKeepRunning = false;

                    switch (messageResult.Result.Text)
                    {
                        case "popups.4304.list_change_interval":
                            // A new interval is applied only when it is above 0. Either way the
                            // engine resumes and its sync object is stored again.
                            double newInterval = SamplingDistanceSlider.GetSampleDistance(this, CPopupId.Slider_AutoscanSpacing);
                            if (newInterval > 0.0)
                            {
                                var syncObjectTmp = _ScanEngine.ChangeSampleDistance(newInterval);
                                syncObjectTmp.Synchronize();
                            }
                            _State = EAutoscanControllerState.ScanRunning;
                            _AutoscanSyncObj = _ScanEngine.Resume();
                            break;
                        case "popups.4304.list_skip_rest":
                            // ScanStopped does not count as a cancel, so once the engine reports
                            // completion the scan is finished normally.
                            _State = EAutoscanControllerState.ScanStopped;
                            var syncObj = _ScanEngine.StopScan();
                            syncObj.Synchronize();
                            break;
                        case "popups.4304.list_continue":
                            _State = EAutoscanControllerState.ScanRunning;
                            _AutoscanSyncObj = _ScanEngine.Resume();
                            break;
                        case "popups.4304.list_cancel_scan":
                            //ask confirm
                            var userConfirms = GetUserConfirmCancelScan();
                            if (userConfirms)
                            {
                                // ScanCancelled is set before StopScan so OnScanCompleting reads
                                // it as a cancel.
                                _State = EAutoscanControllerState.ScanCancelled;
                                var tmpSyncResult = _ScanEngine.StopScan();
                                tmpSyncResult.Synchronize();

                                // CompleteScan will be called by OnScanCompleting
                            }
                            else
                            {
                                bKeepRunning = true;
                            }
                            break;
                    }
                }
            }
            catch (ExceptionCore ec)
            {
                // On failure the error is shown and the sync object cleared; the state is left as
                // it was.
                _Logger.Error("exit auto scan failed: " + ec.GetInternalInfo(), ec);
                CDispatcher.Instance.SendErrorMessage(ec.ExceptionID, ec.GetInternalInfo());
                _AutoscanSyncObj = null;
            }
            catch (Exception e)
            {
                _Logger.Error("exit auto scan failed!", e);
                CDispatcher.Instance.SendErrorMessage(0, e.Message);
                _AutoscanSyncObj = null;
            }
        }

        private void ToolRunningScanSkip()
        {
            // The progress display stays up for the skip and is hidden in finally, even when the
            // skip fails.
            _Parent.BaseShowProgress();

            try
            {
                var syncResult = _ScanEngine.SkipPoint();
                syncResult.Synchronize();
            }
            catch(ExceptionCore ec)
            {
                _Logger.Error(String.Concat("UndoableMoveRelative:", ec.GetInternalInfo()), ec);
                CDispatcher.Instance.SendErrorMessage(ec.ExceptionID, ec.GetInternalInfo());
            }
            catch(Exception e)
            {
                _Logger.Error("UndoableMoveRelative:", e);
                CDispatcher.Instance.SendErrorMessage(0, e.Message);
            }
            finally
            {
                _Parent.BaseHideProgress();
            }
        }

        private void ToolRunningScanViewfinder()
        {
            // Toggles between the viewfinder and the plan on each press.
            SetScanViewfinder(_CurrentView != EAutoscanView.Viewfinder);
        }

        private void SetScanViewfinder(bool p_Enabled)
        {
            _CurrentView = p_Enabled ? EAutoscanView.Viewfinder : EAutoscanView.Sketch;

            // Tool 0 is locked while the viewfinder is shown. The room scan view handles the
            // message by swapping plan and viewfinder and switching the live image, and the
            // message is waited for.
            _RunningScanTools[0].Locked = p_Enabled;

            CDispatcherMessage message = new CMessageChangeAutoscanView(this, _CurrentView);
            CDispatcher.Instance.SendMessageAsync(message).Synchronize();
        }

        private CAppTool[] GetAutoscanTools()
        {
            if (_RunningScanTools == null)
            {
                // Created once with six slots; only 0, 2 and 4 get tools, and the others stay
                // null.
                _RunningScanTools = new CAppTool[6];
                _RunningScanTools[0] = new CAppTool(
                        CImageLoader.Load(_ToolImagePath, "autoroomscan0.png"),
                        ToolRunningScanViewfinder, CImageLoader.Load(_ToolImagePath, "autoroomscan0lock.png"));
                _RunningScanTools[2] = new CAppTool(
                        CImageLoader.Load(_ToolImagePath, "autoroomscan2.png"),
                        ToolRunningScanStop);
                _RunningScanTools[4] = new CAppTool(
                        CImageLoader.Load(_ToolImagePath, "autoroomscan4.png"),
                        ToolRunningScanSkip);
            }
            return _RunningScanTools;
        }
        #endregion

        /// <summary>
        /// Tools while the scan is edited, at the places of the ROOMSCAN tools: the locked autoscan tool completes the scan.
        /// </summary>
        private void InitScanEditTools()
        {
            // Slots 0 to 3, 8 and 9 are filled, so CAppTool.MaxTools must be at least 10. Previous
            // and next reuse the parent's tool handlers.
            _ScanEditTools = new CAppTool[CAppTool.MaxTools];
            _ScanEditTools[0] = new CAppTool(CImageLoader.Load(_ToolImagePath, "roomscan0.png"), ToolEditScanComplete, CImageLoader.Load(_ToolImagePath, "roomscan0lock.png"), _WorkItemQueue);
            _ScanEditTools[1] = new CAppTool(CImageLoader.Load(_ToolImagePath, "roomscan1.png"), ToolEditScanUnfold, CImageLoader.Load(_ToolImagePath, "roomscan1lock.png"), _WorkItemQueue);
            _ScanEditTools[2] = new CAppTool(CImageLoader.Load(_ToolImagePath, "roomscan3.png"), _Parent.ToolBaseMovePrev, _WorkItemQueue);
            _ScanEditTools[3] = new CAppTool(CImageLoader.Load(_ToolImagePath, "roomscan4.png"), _Parent.ToolBaseMoveNext, _WorkItemQueue);
            _ScanEditTools[8] = new CAppTool(CImageLoader.Load(_ToolImagePath, "roomscan8.png"), ToolUndoRedo, CImageLoader.Load(_ToolImagePath, "roomscan8lock.png"), _WorkItemQueue);
            _ScanEditTools[9] = new CAppTool(CImageLoader.Load(_ToolImagePath, "roomscan9.png"), ToolEditScanClear, _WorkItemQueue);
        }

        private void ToolEditScanClear()
        {
            // Removes the active point from the scan only when GetEnableEditScanClear allows it,
            // then activates the last measurement.
            if (GetEnableEditScanClear())
            {
                ScanBuilder.RemovePoint(_MeasurementFile.ActivePoint, _MeasurementFile);
                _MeasurementFile.ActivateLast(_Parent.IsNotActivable);
                _Parent.UpdateActiveElements();
            }
        }

        private void ToolEditScanComplete()
        {
            // After CompleteScan the state is Ready, so the announced tool change makes
            // GetAppTools return null.
            CompleteScan(false, false);
            _Parent.NotifyToolsChanged();
        }

        private void ToolEditScanUnfold()
        {
            // Passes true while tool 1 is unlocked, which UpdateToolState makes the case in ground
            // view, and false otherwise.
            _Parent.ChangeProjection(!_ScanEditTools[1].Locked);
            UpdateDistStateIcon();
            UpdateToolState();
        }

        private void ToolUndoRedo()
        {
            _Parent.ToolBaseUndoRedo();
            UpdateDistStateIcon();
        }

        private bool GetEnableEditScanClear()
        {
            var point = _MeasurementFile.ActivePoint;
            if (_MeasurementFile == null || ScanBuilder == null || point == null)
            {
                return false;
            }
            // Needs the active point to be one of the scan's items, the scan to have seven or more
            // items, and the point not to be the scan's start point.
            return (ScanBuilder.Items.Contains(point) && ScanBuilder.Items.Count > 6 &&
                    !ScanBuilder.StartPoint.Equals(point));
        }

        public void UpdateToolState()
        {
            // Tool 0 is always locked in editing; tool 1 is locked unless the projection is a
            // ground view.
            _ScanEditTools[0].Locked = true;
            _ScanEditTools[1].Locked = !_Parent.Projection.IsGroundView;

            // Each enable check is timed with DateTime.Now, and its duration is logged in whole
            // milliseconds.
            var start = DateTime.Now;
            _ScanEditTools[2].Enabled = GetEnablePrev();
            var duration = DateTime.Now - start;
            _Logger.Debug("AutoscanController.UpdateToolState.GetBaseEnablePrev duration = " + duration.TotalMilliseconds.ToString("N0"));
            start = DateTime.Now;
            _ScanEditTools[3].Enabled = _Parent.GetBaseEnableNext();
            duration = DateTime.Now - start;
            _Logger.Debug("AutoscanController.UpdateToolState.GetBaseEnableNext duration = " + duration.TotalMilliseconds.ToString("N0"));
            // Undo/redo is locked when a redo is possible and enabled when either an undo or a
            // redo is.
            _ScanEditTools[8].Locked = _MeasurementFile.Redoable;
            _ScanEditTools[8].Enabled = _MeasurementFile.Redoable || _MeasurementFile.Undoable;
            start = DateTime.Now;
            _ScanEditTools[9].Enabled = GetEnableEditScanClear();
            duration = DateTime.Now - start;
            _Logger.Debug("AutoscanController.UpdateToolState.GetEnableEditScanClear duration = " + duration.TotalMilliseconds.ToString("N0"));
        }

        private bool GetEnablePrev()
        {
            if (_ScanBuilder == null)
            {
                return false;
            }
            // Disabled with no builder or no first item, or when the active measurement is a line
            // that starts at the first scan point.
            CMeasurement firstScanPoint = _ScanBuilder.Items[0];
            if (firstScanPoint == null)
            {
                return false;
            }
            var line = _Parent.ActiveMeasurement as CLine;
            var isAtFirstPoint = (line != null && line.StartPoint.Equals(firstScanPoint));
            return (!isAtFirstPoint);
        }
        #endregion

        #endregion
    }
}
