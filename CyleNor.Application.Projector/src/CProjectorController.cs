/*
 * Runs the projector workflow on top of the Disto controller as three stages, each held by a child
 * controller: reference (defining the projection surface and outline), grid aligner (placing a
 * grid or DXF point cloud), and grid projection (set-out). GetCurrentChildController works out the
 * stage from the newest builders and measurements in the open measurement file. UpdateToolState
 * deactivates the previous stage and starts or activates the new one whenever that choice changes.
 * Remote keys, distance responses and line edits are forwarded to the current stage. Steps that
 * wait for user dialogs are queued on WorkItemQueue and block on dispatcher messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNor.Application.Common;
using CyleNor.Application.Disto;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Platform;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Targeting.PointFinder;
using log4net;

namespace CyleNor.Application.Projector
{
    /// <summary>
    /// The child controllers are built once in the constructor. After ExitInstance the reference,
    /// aligner and projection fields are null.
    /// </summary>
    public class CProjectorController : CDistoController
    {
        #region Constants

        internal const string ToolImagePath = "./images/app/projector/tool";
        /// <summary>
        /// Folder for the result icons that InitResultList loads.
        /// </summary>
        private const string _ResultImagePath = "./images/app/projector/result";

        #endregion

        #region Private members

        private CPointFinderInterface _PointFinder;
        /// <summary>
        /// Set by StartAlign, either from the type of an existing alignment builder's cloud or from
        /// the user's choice.
        /// </summary>
        private EProjectorMode _ProjectorMode = EProjectorMode.Undefined;
        /// <summary>
        /// Reset to Undefined when the application changes in Activate, and when grid creation is
        /// aborted without locking onto an existing grid.
        /// </summary>
        private EAnalizeGridState _AnalizeGridState = EAnalizeGridState.Undefined;
        private readonly CGridController _GridController;
        private readonly CDXFController _DXFController;

        private CReferenceController _ReferenceController;
        private CGridAlignerController _GridAlignerController;
        private CGridProjectionController _GridProjectionController;

        private CPointCloud _PointCloud;
        /// <summary>
        /// True between Activate and Deactivate. While true, assigning a new file also checks
        /// whether the reference plane still has to be defined.
        /// </summary>
        private bool _Activated = false;
        /// <summary>
        /// The stage that UpdateToolState last switched to. It is compared by reference to detect a
        /// stage change.
        /// </summary>
        private CChildControllerBase _LastChildController = null;
        /// <summary>
        /// Becomes true only when every step in StartProjection finishes without an exception.
        /// StartChildController reports it back as its result.
        /// </summary>
        private bool _ProjectionStarted = false;
        /// <summary>
        /// Created lazily by CreateAnalizeGridController. Any running analysis is aborted before a
        /// new grid or DXF drawing is chosen.
        /// </summary>
        private CAnalizeGridController _AnalizeGridController;

        #endregion

        #region Properties

        public override string ApplicationID { get { return "PROJECTOR"; } }
        public override CMeasurementFile MeasurementFile
        {
            get { return base.MeasurementFile; }
            // Assigning the same file does nothing. A non-null file forces a stage refresh. Null
            // deactivates and forgets the last stage, so the next file activates its stage from
            // scratch.
            set
            {
                if (_MeasurementFile != value)
                {
                    base.MeasurementFile = value;

                    if (_MeasurementFile != null)
                    {
                        // Passing true makes UpdateToolState restart the stage even when the
                        // chosen child controller object is the same as before.
                        UpdateToolState(true);

                        if (_Activated)
                        {
                            CheckReferenceStart();
                        }
                    }
                    else
                    {
                        if (_LastChildController != null)
                        {
                            _LastChildController.Deactivate();
                        }
                        _LastChildController = null;
                    }
                }
            }
        }
        public EAnalizeGridState AnalizeGridState { get { return _AnalizeGridState; } }

        public override CyleNor.Sensor.HardwareInterface.ISensor Sensor
        {
            // Every assignment subscribes OnSensorDataChanged on the new sensor, so the aligner
            // tools can refresh once the sensor reports Ready.
            set
            {
                base.Sensor = value;

                if (_Sensor != null)
                {
                    _Sensor.SensorData.SensorDataChanged += OnSensorDataChanged;
                }

                UpdateToolState();
            }
        }

        internal CPointFinderInterface GetPointFinder()
        {
            return _PointFinder;
        }

        public override CPointFinderInterface PointFinder
        {
            set { _PointFinder = value; }
        }

        /// <summary>
        /// Returns the newest builder of the open file, or null when no file is open.
        /// </summary>
        public override CMeasurementBuilder OpenMeasurementBuilder
        {
            get
            {
                if (_MeasurementFile != null)
                {
                    return _MeasurementFile.Measurements.GetLastBuilder();
                }
                return null;
            }
        }

        /// <summary>
        /// False when no file is open (there is no current stage) and during the grid alignment
        /// stage.
        /// </summary>
        public override bool IsSensorAccessible
        {
            get
            {
                CChildControllerBase currentChildController = GetCurrentChildController();
                return currentChildController != null && !(currentChildController is CGridAlignerController);
            }
        }

        internal ISensor ConnectedSensor
        {
            get { return _Sensor; }
        }

        internal CPointCloud PointCloud
        {
            get { return _PointCloud; }
            set { _PointCloud = value; }
        }

        internal ILog Logger
        {
            get { return _Logger; }
        }

        #endregion

        /// <summary>
        /// _Logger and WorkItemQueue are used here, so both must be ready once the base constructor
        /// returns. Each stage controller gets this controller, the shared queue and the logger.
        /// </summary>
        public CProjectorController()
            : base()
        {
            _GridController = new CGridController(_Logger);
            _DXFController = new CDXFController(WorkItemQueue, _Logger);
            _ReferenceController = new CReferenceController(this, WorkItemQueue, _Logger);
            _GridAlignerController = new CGridAlignerController(this, WorkItemQueue, _Logger);
            _GridProjectionController = new CGridProjectionController(this, WorkItemQueue, _Logger);

            InitResultList();
        }

        #region Data Handling Methodes

        public override void Activate(bool p_MeasurementApplicationChanged)
        {
            base.Activate(p_MeasurementApplicationChanged);

            // Waits until the tools-changed message has been dispatched before the stage is
            // updated.
            CMessageToolsChanged toolsChangedMessage = new CMessageToolsChanged(this);
            CDispatcher.Instance.SendMessageAsync(toolsChangedMessage).Synchronize();

            if (p_MeasurementApplicationChanged)
            {
                _AnalizeGridState = EAnalizeGridState.Undefined;

                if (_MeasurementFile != null)
                {
                    // Stamping the file lets CAppProjector.IsMeasurementFileOpenAllowed accept it
                    // when it is opened again.
                    _MeasurementFile.ApplicationId = "PROJECTOR";
                    UpdateToolState();
                    CheckReferenceStart();
                }
                else
                {
                    UpdateToolState();
                }
            }
            else
            {
                UpdateToolState();
            }

            // Set last. From here on, assigning a file through the MeasurementFile setter runs
            // CheckReferenceStart itself.
            _Activated = true;
        }

        /// <summary>
        /// Acts only while the reference stage is current and has no projection surface yet. The
        /// definition is queued rather than run on the caller's thread because it waits for
        /// dialogs.
        /// </summary>
        private void CheckReferenceStart()
        {
            CReferenceController referenceController = GetCurrentChildController() as CReferenceController;
            if (referenceController != null && referenceController.ProjectionSurface == null)
            {
                WorkItemQueue.QueueWorkItem("ProjectorController.StartReferencePlaneDefinition", StartReferencePlaneDefinition, null);
            }
        }

        /// <summary>
        /// The orientation None closes the application. Any other orientation is stored, its
        /// assistant is shown, and the viewfinder is opened on the queue with a bool state:
        /// Horizontal queues true and Slope queues false.
        /// </summary>
        internal void StartReferencePlaneDefinition(object p_State)
        {
            ESurfaceOrientation orientation = _ReferenceController.GetPlaneOrientation();
            if (orientation == ESurfaceOrientation.None)
            {
                QuitProjector();
            }
            else
            {
                _ReferenceController.SetOrientation(orientation);
                ShowAssistant(orientation);
                WorkItemQueue.QueueWorkItem("RefereneController open viewfinder", OpenViewfinderAsync, orientation != ESurfaceOrientation.Slope);
            }
        }

        private void QuitProjector()
        {
            // The false flag is passed to the close message, and Synchronize blocks until the
            // message has been handled.
            CMessageCloseApplication messageCloseApplication = new CMessageCloseApplication(this, false);
            CDispatcher.Instance.SendMessageAsync(messageCloseApplication).Synchronize();
        }

        private void ShowAssistant(ESurfaceOrientation p_Orientation)
        {
            uint popup;
            // Slope and Horizontal have their own assistant popups; every other orientation shows
            // the vertical one.
            switch (p_Orientation)
            {
                case ESurfaceOrientation.Slope: popup = CPopupId.Assistant_DefineSlopeGridPolygon; break;
                case ESurfaceOrientation.Horizontal: popup = CPopupId.Assistant_DefineHorizontalGridPolygon; break;
                
                default: popup = CPopupId.Assistant_DefineVerticalGridPolygon; break;
            }

            CPopupHelper.ShowAssistantIfEnabledAsync(this, popup);
        }

        /// <summary>
        /// Only the projection stage has a special start. It runs StartProjection when the newest
        /// alignment is active and newer than the newest projection surface. For example, a surface
        /// at TimeStamp 10 and an alignment at 12 start the projection, while an alignment at 8
        /// returns false. Any false result makes UpdateToolState activate the child normally.
        /// </summary>
        private bool StartChildController(CChildControllerBase p_ChildController)
        {
            bool started = false;
            
            // Holds the controller's monitor while it reads the file and starts the projection, so
            // two threads cannot start it at once.
            lock (this)
            {
                if (p_ChildController is CGridProjectionController)
                {
                    CMeasurement projectionSruface = _MeasurementFile.GetLastMeasurement<CProjectionSurface>();
                    CAlignment measuredAlignment = _MeasurementFile.GetLastMeasurement<CAlignment>();
                    
                    if (measuredAlignment != null && !measuredAlignment.IsDeActive &&
                        projectionSruface != null && projectionSruface.TimeStamp < measuredAlignment.TimeStamp)
                    {
                        StartProjection();
                        started = _ProjectionStarted;
                    }
                }
            }

            return started;
        }

        /// <summary>
        /// Clearing _LastChildController makes the next UpdateToolState treat the current stage as
        /// new and activate it again.
        /// </summary>
        public override void Deactivate()
        {
            _Activated = false;

            CChildControllerBase currentChildController = GetCurrentChildController();
            if (currentChildController != null)
            {
                currentChildController.Deactivate();
                _LastChildController = null;
            }
        }

        public override void Close()
        {
            // Both stages are reset before the pending measurement wait is cleared and the base
            // controller closes.
            _GridAlignerController.Reset();
            _GridProjectionController.Reset();
            
            ClearWaitingForMeasurement();
            
            base.Close();
        }

        /// <summary>
        /// Acts as the filter for ActivateLast and for set-out visibility. A point may be activated
        /// only if it is never an endpoint of projected measurements and either no outline builder
        /// exists or it is the file's first point. For example, with an outline under way, the
        /// second point is not activable. A projection surface may be activated only if it is the
        /// newest one and is closed.
        /// </summary>
        public override bool IsNotActivable(CMeasurement p_Measurement)
        {
            COutlineBuilder outlineBuilder = _MeasurementFile.GetLastMeasurement<COutlineBuilder>();
            bool lineExist = outlineBuilder != null;

            if (p_Measurement is CPoint &&
                !((!lineExist || p_Measurement.Equals(_MeasurementFile.GetFirstMeasurement<CPoint>())) &&
                  _MeasurementFile.ProjectedMeasurements.IsNeverEndpoint((CPoint)p_Measurement)))
            {
                return true;
            }

            return p_Measurement is CSnapshot               ||
                   p_Measurement is CMeasurementBuilder     ||
                   p_Measurement is CReferenceHeight        ||
                   p_Measurement is CSecurePoint            ||
                   p_Measurement is CStationing             ||
                   p_Measurement is CMeasurementError       ||
                   p_Measurement is CCircle                 ||
                   p_Measurement is CSequence               ||
                   p_Measurement is CAreaVol                ||
                   p_Measurement is CProjectionSetOut       ||
                   p_Measurement is CAlignment              ||
                   (p_Measurement is CProjectionSurface &&
                    (!p_Measurement.Equals(MeasurementFile.GetLastMeasurement<CProjectionSurface>()) ||
                      ((CProjectionSurface)p_Measurement).IsOpenSurface));
        }

        /// <summary>
        /// Unsubscribes from the current sensor before the stage controllers are deleted and
        /// nulled, then lets the base controller finish.
        /// </summary>
        public override void ExitInstance()
        {
            if (_Sensor != null)
            {
                _Sensor.SensorData.SensorDataChanged -= OnSensorDataChanged; 
            }

            _ReferenceController.Delete();
            _ReferenceController = null;

            _GridAlignerController.Delete();
            _GridAlignerController = null;

            _GridProjectionController.Delete();
            _GridProjectionController = null;

            base.ExitInstance();
        }

        public override void DimensionTextRectSelected()
        {
            // Only the alignment stage reacts to a click on the dimension text. The distance
            // prompt is queued because it waits for the user.
            CGridAlignerController gridAlignerController = GetCurrentChildController() as CGridAlignerController;
            if (gridAlignerController != null)
            {
                WorkItemQueue.QueueWorkItem("EnterDistancebtwGridNLine", EnterDistanceGridToLine, null);
            }
        }

        private void EnterDistanceGridToLine(object p_Parameter)
        {
            // A null active measurement ends here without a prompt.
            CLine line = (CLine)ActiveMeasurement;
            if (line == null)
            {
                return;
            }

            CAlignmentBuilder alignementBuilder = _MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();
            double oldDistance = alignementBuilder.GetDistanceToLine(line);
            // Both endpoints are projected with the alignment builder's surface projection, so the
            // line angle and the distance share one 2D frame.
            CPoint2D startPoint = line.StartPoint.ModelPoint.ToPoint2D(alignementBuilder.ProjectionSurface.Projection);
            CPoint2D endPoint = line.EndPoint.ModelPoint.ToPoint2D(alignementBuilder.ProjectionSurface.Projection);
            CLine2D line2D = new CLine2D(startPoint, endPoint);

            AskUserDistanceAndMoveCloudOrthogonal(alignementBuilder, line2D, oldDistance);
        }

        /// <summary>
        /// A NaN old distance ends without a prompt. Otherwise the user edits the signed distance,
        /// shown in localized units with the old value as the default, and the cloud moves
        /// perpendicular to the line by the difference. For example, an old distance of 2.0 and an
        /// entry of 3.5 move it by 1.5.
        /// </summary>
        private void AskUserDistanceAndMoveCloudOrthogonal(CAlignmentBuilder p_AlignementBuilder, CLine2D p_Line2D, double p_OldDistance)
        {
            if (Double.IsNaN(p_OldDistance))
            {
                return;
            }

            CDistanceValidator distanceValidator = new CDistanceValidator(CDistanceValidator.ESignedInput.SignedInput);
            CPopupData popupData = new CPopupData(this, CPopupId.Data_AlignerDistance, new[] { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true) }, p_OldDistance, EResultValueType.eDistance, distanceValidator);
            SyncObject<CMessageResult> popupDataResult = CDispatcher.Instance.SendMessageAsync(popupData);
            // Blocks until the popup returns a result.
            popupDataResult.Synchronize();

            CMessageResultData messageResultData = (CMessageResultData)popupDataResult.Result;
            if (messageResultData.IsValid)
            {
                double distanceEntered = distanceValidator.GetDelocalizedDistance(messageResultData.UserInput);
                double newLocalAngle = p_Line2D.GetLineAngle();
                double distanceOrthoToLine = distanceEntered - p_OldDistance;
                CPoint2D alignementLocalPoint = p_AlignementBuilder.BasePoint.ToPoint2D(p_AlignementBuilder.ProjectionSurface.Projection);
                CPoint2D ortoIntersectionWithLocalPoint = p_AlignementBuilder.GetOrthoIntersectToBasePoint((CLine)ActiveMeasurement);
                // The direction of the foot of the perpendicular from the base point sets the move
                // direction. For example, a foot at larger X and smaller Y gives signX = +1 and
                // signY = -1; when the coordinates are equal, Math.Sign gives 0.
                double signX = Math.Sign(ortoIntersectionWithLocalPoint.X - alignementLocalPoint.X);
                double signY = Math.Sign(ortoIntersectionWithLocalPoint.Y - alignementLocalPoint.Y);

                // Begin and EndEditMeasurements bracket the cloud move as one edit of the file.
                MeasurementFile.BeginEditMeasurements();
                p_AlignementBuilder.MoveCloudOrthoToLine(distanceOrthoToLine, newLocalAngle, signX, signY);
                MeasurementFile.EndEditMeasurements();
            }
        }

        internal void StartReference()
        {
            // Destroys the first alignment builder, if there is one, before the reference
            // controller starts.
            CAlignmentBuilder alignerBuilder = _MeasurementFile.GetFirstMeasurement<CAlignmentBuilder>();
            if (alignerBuilder != null)
            {
                _MeasurementFile.DestroyBuilder(alignerBuilder);
            }

            _ReferenceController.Start();
            UpdateToolState();
            _ReferenceController.Activate(false);
        }

        /// <summary>
        /// If nothing is active, the newest line that passes IsNotActivable is activated first. An
        /// existing alignment builder resumes alignment. Otherwise the user picks a mode: Grid or
        /// Drawing loads a cloud, and any other choice sends the workflow back to the reference
        /// stage.
        /// </summary>
        internal void StartAlign()
        {
            _MeasurementFile.GetLastMeasurement<CProjectionSurface>();
            CAlignmentBuilder alignementBuilder = _MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();

            if (ActiveMeasurement == null)
            {
                _MeasurementFile.ActivateLast<CLine>(this.IsNotActivable);
                UpdateActiveElements();
            }

            bool isRefererenceTheNextStep = false;

            if (alignementBuilder != null)
            {
                // Compares exact types, so a subclass of CGrid does not set Grid mode.
                if (alignementBuilder.PointCloud.GetType() == typeof(CGrid))
                {
                    _ProjectorMode = EProjectorMode.Grid;
                }

                _GridAlignerController.Start();
                UpdateToolState();
            }
            else
            {
                _ProjectorMode = UserAskForMode();

                if (_ProjectorMode == (EProjectorMode.Grid))
                {
                    // When grid creation is aborted, ProcessGridMode can call StartAlign again.
                    // This call still continues afterwards, resetting zoom and activating the
                    // aligner.
                    ProcessGridMode();
                }
                else if (_ProjectorMode == EProjectorMode.Drawing)
                {
                    ProcessDxfMode();
                }
                else
                {
                    isRefererenceTheNextStep = true;
                }
            }

            ResetZoomMultiplicator(null);

            if (!isRefererenceTheNextStep)
            {
                _GridAlignerController.Activate(false);
            }
            else
            {
                _ReferenceController.Activate(false);
            }
        }

        /// <summary>
        /// Clearing _ProjectionStarted first means a failed attempt reads as not started.
        /// </summary>
        internal void StartProjection()
        {
            _Logger.Debug("ProjectorController.StartProjection started");
            _ProjectionStarted = false;
            
            ShowBusy();
            
            try
            {
                // Makes the alignment first, then starts and activates the projection stage. An
                // exception anywhere here is logged and not rethrown.
                _GridAlignerController.MakeAlignement();
                _GridProjectionController.Start();
                _GridProjectionController.Activate(false);
                _ProjectionStarted = true;
            }
            catch (Exception exception)
            {
                _Logger.Error("Start projection failed", exception);
            }
            finally
            {
                // The busy indicator is hidden even on failure, and the tool state is refreshed
                // either way.
                HideBusy();
            }

            UpdateToolState();

            _Logger.Debug("ProjectorController.StartProjection... ended");
        }

        private EProjectorMode UserAskForMode()
        {
            CMessageResultGList messageResult = CPopupHelper.ShowGList(this, CPopupId.GList_ChooseProjMode);
            // The list result is cast directly to EProjectorMode. StartAlign treats any value
            // other than Grid or Drawing as a return to the reference step.
            return (EProjectorMode)messageResult.Result;
        }

        /// <summary>
        /// Defaults to 1 when there is no file or no projection surface. Otherwise it returns the
        /// larger side of the surface's 2D extent; for example, 4 by 2.5 gives 4.
        /// </summary>
        internal double GetMaxGridSpacing()
        {
            double maxGridSize = 1;

            if (_MeasurementFile != null)
            {
                CProjectionSurface projectionSurface = _MeasurementFile.GetLastMeasurement<CProjectionSurface>();
                if (projectionSurface != null)
                {
                    CDimension2D gridSize = projectionSurface.GetDimension2D(projectionSurface.Projection);
                    maxGridSize = Math.Max(gridSize.Width, gridSize.Height);
                }
            }

            return maxGridSize;
        }
        /// <summary>
        /// Aborts any running analysis and then offers a grid no larger than the surface. A null
        /// grid with source LockOntoExisting starts the grid analysis instead. Any other null grid
        /// resets the analysis state and restarts StartAlign, which asks for the mode again. A grid
        /// that was created starts the aligner.
        /// </summary>
        public void ProcessGridMode()
        {            
            if (_AnalizeGridController != null)
            {
                _AnalizeGridController.Abort();
            }

            _PointCloud = _GridController.UserAskForGrid(GetMaxGridSpacing());

            // grid creation aborted
            if (_PointCloud == null)
            {
                if (_GridController.GridSource == EProjectorGridSource.LockOntoExisting)
                {
                    CreateAnalizeGridController();

                    _AnalizeGridController.Start();
                    UpdateToolState();
                    return;
                }

                _AnalizeGridState = EAnalizeGridState.Undefined;
                StartAlign();
                return;
            }

            _GridAlignerController.Start();
            UpdateToolState();
        }

        private void ProcessDxfMode()
        {
            if (_AnalizeGridController != null)
            {
                _AnalizeGridController.Abort();
            }

            // When no drawing is chosen, the aligner is not started and only the tool state is
            // refreshed.
            _PointCloud = _DXFController.UserAskForDXFDrawing();

            if (_PointCloud != null)
            {
                _GridAlignerController.Start();
            }

            UpdateToolState();
        }

        private void CreateAnalizeGridController()
        {
            // Creates and registers the analyzer only once. Later calls reuse it.
            if (_AnalizeGridController == null)
            {
                _AnalizeGridController = new CAnalizeGridController(this);
                _SpecialControllerManager.AddController(_AnalizeGridController);
            }
        }

        public override bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent)
        {
            // Remote keys go only to the current stage, whose answer is returned.
            return GetCurrentChildController().ProcessRemoteKey(p_KeyEvent);
        }

        // Projector specific this overrider addes a call reference controller special response call
        public override bool ProcessBuilderCompleted(CMeasurementBuilder p_Builder)
        {
            CChildControllerBase currentChildController = GetCurrentChildController();
            bool isBuilderCompleted = false;

            // Compares exact types. Outside the reference stage the builder is not passed to the
            // base controller and false is returned.
            if (currentChildController.GetType() == typeof(CReferenceController))
            {
                isBuilderCompleted = base.ProcessBuilderCompleted(p_Builder);

                if (isBuilderCompleted)
                {
                    // Post-processing runs with a null response and only after the base controller
                    // completed the builder.
                    currentChildController.PostProcessDistResponse(null);
                }
            }

            return isBuilderCompleted;
        }

        public override bool ProcessDistResponse(IResponse p_Response)
        {
            CChildControllerBase currentChildController = GetCurrentChildController();
            // The stage gets the response first, and the base controller sees it only when the
            // stage declines.
            bool isDistResponseProcessed = currentChildController.ProcessDistResponse(p_Response, false);

            if (!isDistResponseProcessed)
            {
                isDistResponseProcessed = base.ProcessDistResponse(p_Response);
            }

            // Post-processing runs whether or not anyone handled the response.
            currentChildController.PostProcessDistResponse(p_Response);

            return isDistResponseProcessed;
        }

        /// <summary>
        /// Merges bounding extents. The sensor location is included when all measurements are
        /// requested, or when there is neither an active alignment nor an alignment builder. The
        /// cloud extent is added only while a point cloud is loaded, taken from the builder if one
        /// exists, else from the alignment if it is shown.
        /// </summary>
        public override CDimension2D GetSketchDimension(CProjectedMeasurementCollection p_ProjectedMeasurements, ITransformation3DTo2D p_Projection, CSensorLocation p_SensorLocation, bool p_IsCloudPointSelectable, bool p_IncludeAllMeasuremets)
        {
            CDimension2D dimension = p_ProjectedMeasurements.GetDimension2D(p_Projection, p_IncludeAllMeasuremets);

            CAlignmentBuilder alignmentBuilder = p_ProjectedMeasurements.GetLastMeasurement<CAlignmentBuilder>();
            CAlignment alignment = p_ProjectedMeasurements.GetLastMeasurement<CAlignment>();
            bool showAlignment = ShowAlignment(alignment);

            if (p_IncludeAllMeasuremets || ((alignment == null || alignment.IsDeActive) && alignmentBuilder == null))
            {
                dimension += (p_SensorLocation == null ? null : p_SensorLocation.GetDimension2D(p_Projection)); 
            }

            if (_PointCloud != null)
            {
                if (alignmentBuilder != null)
                {
                    dimension += alignmentBuilder.GetCloudDimension2D(p_Projection, GetReferenceDimension());
                }
                else if (showAlignment)
                {
                    dimension += alignment.GetCloudDimension2D(p_Projection);
                }
            }

            return dimension;
        }

        public CDimension2D GetReferenceDimension()
        {
            if (_MeasurementFile == null)
            {
                return null;
            }
            
            return _MeasurementFile.GetReferenceDimension();
        }

        /// <summary>
        /// An alignment inside a set-out follows IsNotActivable for that set-out, which lists
        /// CProjectionSetOut among its non-activable types. A standalone alignment is shown while
        /// it is active.
        /// </summary>
        private bool ShowAlignment(CAlignment p_Alignment)
        {
            if (p_Alignment == null)
            {
                return false;
            }
            
            CProjectionSetOut setOut = MeasurementFile.ProjectedMeasurements.GetContainingSetOut(p_Alignment);
            return setOut != null ? IsNotActivable(setOut) : !p_Alignment.IsDeActive;
        }

        protected override void AddLineFromActivePoint(CPoint p_EndPoint)
        {
            base.AddLineFromActivePoint(p_EndPoint);

            // The line just added by the base controller is passed to the current stage.
            CLine line = _MeasurementFile.GetLastMeasurement<CLine>();
            GetCurrentChildController().AddDraggedLine(line);
        }

        public override bool IsDraggingAllowed(CLine p_Line)
        {
            // Dragging also needs the reference controller's cut-line switch, whatever stage is
            // current.
            return base.IsDraggingAllowed(p_Line) && _ReferenceController.GetEnableCutLine();
        }

        protected override void ReplaceActiveLine(CPoint p_ToPoint, out CLine p_LineAdded1, out CLine p_LineAdded2, out CLine p_LineDeleted)
        {
            base.ReplaceActiveLine(p_ToPoint, out p_LineAdded1, out p_LineAdded2, out p_LineDeleted);

            // The current stage is told about the two added lines and the deleted one.
            GetCurrentChildController().ReplaceLine(p_LineAdded1, p_LineAdded2, p_LineDeleted);
        }

        protected override bool GetProposedLineEnabled()
        {
            return GetCurrentChildController().GetProposedLineEnabled();
        }

        /// <summary>
        /// Does nothing without a file. When the stage object changes or the file changed, it
        /// deactivates the previous stage, records the new one, tries the special start, and
        /// otherwise activates the stage, then notifies that the tools changed. The current stage's
        /// tools are refreshed every time.
        /// </summary>
        private void UpdateToolState(bool p_MeasurementFileChanged)
        {
            if (_MeasurementFile != null)
            {
                CChildControllerBase currentChildController = GetCurrentChildController();

                if (currentChildController != null)
                {
                    if (!ReferenceEquals(currentChildController, _LastChildController) ||
                        p_MeasurementFileChanged)
                    {
                        if (_LastChildController != null)
                        {
                            _LastChildController.Deactivate();
                        }

                        _LastChildController = currentChildController;

                        if (!StartChildController(currentChildController))
                        {
                            currentChildController.Activate(p_MeasurementFileChanged);
                        }

                        NotifyToolsChanged();
                    }

                    _LastChildController.UpdateToolState();
                }

                _LastChildController = currentChildController;
            }
        }

        public override void UpdateToolState()
        {
            UpdateToolState(false);
        }

        #endregion

        #region Tool button handling methods

        /// <summary>
        /// Internal wrappers that expose protected base tool operations to other classes in this
        /// assembly.
        /// </summary>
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

        internal void ToolBaseMoveNext()
        {
            ToolMoveNext();
        }

        internal void ToolBaseMovePrev()
        {
            ToolMovePrev();
        }

        internal void ToolBaseCutLine()
        {
            CutLine(false);
        }

        internal void BaseCutLine(bool p_SuppressNotification)
        {
            CutLine(p_SuppressNotification);
        }

        internal void ToolBaseClear()
        {
            ToolClear();
        }

        internal void BaseClearPoint()
        {
            ClearPoint();
        }

        /// <summary>
        /// The active elements are refreshed after Undo and Redo so the view follows the restored
        /// state.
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

        /// <summary>
        /// Replaces _ObservedResults with nine results, each a key, an icon from the result folder
        /// and a value type.
        /// </summary>
        private void InitResultList()
        {
            List<CObservedResult> observedResults = new List<CObservedResult>
            {
                new CObservedResult("DISTSLOPE", CImageLoader.Load(_ResultImagePath, "distslope.png"), EResultValueType.eDistance),
                new CObservedResult("DISTHOR", CImageLoader.Load(_ResultImagePath, "disthor.png"), EResultValueType.eDistance),
                new CObservedResult("DISTVERT", CImageLoader.Load(_ResultImagePath, "distvert.png"), EResultValueType.eDistance),
                new CObservedResult("DISTNORMAL", CImageLoader.Load(_ResultImagePath, "distnormal.png"), EResultValueType.eDistance),

                new CObservedResult("ANGLELEFT", CImageLoader.Load(_ResultImagePath, "angleleft.png"), EResultValueType.eAngle),
                new CObservedResult("ANGLERIGHT", CImageLoader.Load(_ResultImagePath, "angleright.png"), EResultValueType.eAngle),
                new CObservedResult("SLOPE", CImageLoader.Load(_ResultImagePath, "tilt.png"), EResultValueType.eSlope),

                new CObservedResult("OUTLINESLOPE", CImageLoader.Load(_ResultImagePath, "outline.png"), EResultValueType.eDistance),
                new CObservedResult("SLOPEAREA", CImageLoader.Load(_ResultImagePath, "area.png"), EResultValueType.eArea)
            };

            _ObservedResults = observedResults;
        }

        public override CAppTool[] GetAppTools()
        {
            CChildControllerBase currentChildController = GetCurrentChildController();
            if (currentChildController != null)
            {
                return currentChildController.GetTools();
            }

            // With no stage, returns an array of MaxTools null entries.
            return new CAppTool[CAppTool.MaxTools];
        }

        /// <summary>
        /// Checks in priority order: an outline builder selects reference, an alignment builder
        /// selects the aligner, and a set-out builder selects projection. Without builders, an
        /// active alignment newer than the newest surface selects projection. For example, a
        /// surface at 12 and an active alignment at 10 choose reference instead.
        /// </summary>
        private CChildControllerBase GetCurrentChildController()
        {
            if (_MeasurementFile == null)
            {
                return null;
            }

            CMeasurement reference = MeasurementFile.GetLastMeasurement<COutlineBuilder>();
            CMeasurement grid = MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();
            CMeasurement setOut = MeasurementFile.GetLastMeasurement<CProjectionSetOutBuilder>();

            if (reference != null)
            {
                return _ReferenceController;
            }

            if (grid != null)
            {
                return _GridAlignerController;
            }

            if (setOut != null)
            {
                return _GridProjectionController;
            }

            
            CMeasurement measuredProjectionSurface = _MeasurementFile.GetLastMeasurement<CProjectionSurface>();
            CAlignment measuredAlignment = _MeasurementFile.GetLastMeasurement<CAlignment>();

            if (measuredAlignment != null && !measuredAlignment.IsDeActive)
            {
                if (measuredProjectionSurface != null && 
                    measuredProjectionSurface.TimeStamp < measuredAlignment.TimeStamp)
                {
                    return _GridProjectionController;
                }

                // Side effect: the outdated alignment is marked inactive. Later calls then skip it
                // and fall straight to the reference stage.
                measuredAlignment.IsDeActive = true;
            }

            return _ReferenceController;
        }

        internal void BaseShowBusy()
        {
            ShowBusy();
        }

        internal void BaseHideBusy()
        {
            HideBusy();
        }

        internal void OpenViewfinderAsync(object p_State)
        {
            // The state is the bool queued by StartReferencePlaneDefinition.
            OpenViewfinder((bool)p_State);
        }

        #endregion

        #region Event Handlers

        private void OnSensorDataChanged(object p_Sender, ESensorState p_NewState)
        {
            // Reads the state from the sender rather than p_NewState. The aligner tools are
            // refreshed only when the sensor is Ready, the file belongs to the projector, and an
            // alignment builder is open.
            if (((CSensorData)p_Sender).State == ESensorState.Ready &&
                _MeasurementFile != null &&
                _MeasurementFile.ApplicationId == "PROJECTOR" &&
                _MeasurementFile.GetLastMeasurement<CAlignmentBuilder>() != null)
            {
                _GridAlignerController.UpdateToolState();
            }
        }

        #endregion
    }
}
