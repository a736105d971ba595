/*
 * Guides a room-scan user through defining a reference surface (horizontal, vertical or slope)
 * from distance and hidden-point measurements, and turns it into a sampling alignment for a
 * surface scan. Start saves the measurement active beforehand and moves _State to
 * WaitingForFirstPoint; each accepted measurement then extends an outline builder kept in the
 * parent's measurement file. Once the outline closes, CompleteSurfaceDefinition swaps the builder
 * for a projection surface, asks for a sampling distance and adds an alignment builder with a
 * square grid. The OK tool converts that builder into an alignment and hands it back through the
 * SurfaceDefined callback; Abort instead destroys the builders, restores the saved measurement and
 * reports a null alignment with interval 0. Both endings pass through QuitChildController, which
 * returns _State to Ready.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CyleNor.Application.Common;
using CyleNor.Application.Disto;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using log4net;

namespace CyleNor.Application.RoomScan
{
    internal partial class CSurfaceDefinitionController : IAppChildController, ISpecialController
    {
        /// <summary>
        /// Folder for the orientation-specific waiting-for-measurement icons loaded in the
        /// constructor.
        /// </summary>
        private const string _StateImagePath = "./images/app/roomscan/state";

        public string Name { get { return "SURFACEDEFINITIONCONTROLLER"; } }
        public bool IsReady { get { return _State == ESurfaceDefinitionState.Ready; } }
        /// <summary>
        /// True in every state other than Ready, so Complete still counts as started.
        /// </summary>
        public bool IsStarted { get { return !IsReady; } }
        /// <summary>
        /// Only the two waiting states accept new points; Completing and Complete do not.
        /// </summary>
        public bool IsWaitingForMeasurement { get { return _State == ESurfaceDefinitionState.WaitingForFirstPoint || _State == ESurfaceDefinitionState.WaitingForPoint; } }
        public bool IsWaitingForDelayedCommand { get { return false; } }
        public bool IsAbortable { get { return true; } }
        /// <summary>
        /// Slope definitions allow editing in every state, whereas horizontal and vertical ones
        /// allow it only when no definition is running.
        /// </summary>
        public bool IsMeasurementEditingAllowed { get { return _State == ESurfaceDefinitionState.Ready || _Orientation == ESurfaceOrientation.Slope; } }

        /// <summary>
        /// Sensor of the most recent measurement, cached so QuitChildController can pass it to the
        /// callback.
        /// </summary>
        private CSensorInterface _Sensor;

        /// <summary>
        /// Returns the last outline builder of the measurement file, or null if there is no measurement file.
        /// </summary>
        internal CMeasurementBuilder OpenMeasurementBuilder
        {
            // Returns the file's last outline builder as is and never creates one, unlike Outline.
            get
            {
                if (_Parent.MeasurementFile == null)
                    return null;

                return _Parent.MeasurementFile.GetLastMeasurement<COutlineBuilder>();
            }
        }

        /// <summary>
        /// Accesses the open outline builder, or an existing, unfinished one in the measurement (for completion of an existing room)
        /// Might create a new outline builder and add it to the file if the SD has no open outline when queried.
        /// </summary>
        internal COutlineBuilder Outline
        {
            // The getter has side effects: while no completed surface exists it may add a new
            // builder to the file, and every access rewrites the cached _Outline field.
            get
            {
                var file = _Parent.MeasurementFile;
                if (file == null)
                    return null;

                // ProjectionSurface is null whenever _State is not Complete, so this branch also
                // runs during Completing.
                if (ProjectionSurface == null) // If not yet completed, create an outline builder if it's missing for some reason
                {
                    _Outline = file.GetLastMeasurement<COutlineBuilder>();

                    // A new builder is created only while a point is awaited; otherwise a missing
                    // builder leaves the result null.
                    if (_Outline == null && IsWaitingForMeasurement)
                    {
                        _Outline = new COutlineBuilder();
                        
                        if (file.CurrentSensorLocation != null)
                            _Outline.SensorLocation = file.CurrentSensorLocation.Location;

                        file.AddMeasurement(_Outline, false, false);

                        // If the fresh builder already reports itself closed, it is replaced by
                        // its projection surface right away.
                        if (_Outline.IsClosed)
                            CompleteOutline(_Outline, new List<CMeasurement>(), false);
                    }
                }
    
                // Reads the file again so the result matches any builder just added or removed by
                // CompleteOutline.
                _Outline = file.GetLastMeasurement<COutlineBuilder>(); 
                return _Outline;
            }
        }

        internal CProjectionSurface ProjectionSurface
        {
            get
            {
                // The surface is only exposed in the Complete state. CompleteSurfaceDefinition
                // relies on this by setting Complete before UpdateProjection and
                // BuildGridAlignmentBuilder read it.
                if (_Parent.MeasurementFile == null || _State != ESurfaceDefinitionState.Complete)
                    return null;
                
                return _Parent.MeasurementFile.GetLastMeasurement<CProjectionSurface>();
            }
        }

        /// <summary>
        /// Cached by the Outline getter and cleared by CompleteOutline and Abort; GetLastPoint and
        /// GetEnableCloseOutline read it without refreshing it.
        /// </summary>
        private COutlineBuilder _Outline;
        
        private readonly CRoomScanController _Parent;
        private readonly SurfaceDefined _SurfaceDefinedCallback;
        private readonly IWorkItemQueue _WorkItemQueue;
        private readonly ILog _Logger;
        /// <summary>
        /// Indexed by tool slot in UpdateToolState; slots 0, 6 and 7 stay null.
        /// </summary>
        private CAppTool[] _Tools;

        /// <summary>
        /// Stays None until Start, and Abort sets it back to None.
        /// </summary>
        private ESurfaceOrientation _Orientation = ESurfaceOrientation.None;
        private ESurfaceDefinitionState _State;

        /// <summary>
        /// The last surface scan sampling distance
        /// </summary>
        private double _ScanInterval;


        /// <summary>
        /// Captured by Start so Abort can reactivate it after the builders are destroyed.
        /// </summary>
        private CMeasurement _LastMeasurementBeforeStart;

        #region Icons

        private readonly Image _RefHorIconOn;
        private readonly Image _RefHorIconOff;
        private readonly Image _RefVertIconOn;
        private readonly Image _RefVertIconOff;
        private readonly Image _RefSlopeIconOn;
        private readonly Image _RefSlopeIconOff;

        // Icons
        private Image _StateIconOn;
        private Image _StateIconOff;

        #endregion

        /// <summary>
        /// Invoked by QuitChildController, with the built alignment and interval after OK, or with
        /// null and 0 after Abort.
        /// </summary>
        public delegate void SurfaceDefined(CAlignment p_Alignment, double p_ScanInterval, CSensorInterface p_Sensor);

        #region LifeCycle

        /// <summary>
        /// Builds the tool array first; the state icons are loaded once here and only picked per
        /// orientation in SetStateIcons.
        /// </summary>
        internal CSurfaceDefinitionController(CRoomScanController p_Parent, SurfaceDefined p_SurfaceDefinedCallback, IWorkItemQueue p_WorkItemQueue, ILog p_Logger)
        {
            _Parent = p_Parent;
            _SurfaceDefinedCallback = p_SurfaceDefinedCallback;
            _WorkItemQueue = p_WorkItemQueue;
            _Logger = p_Logger;

            InitTools();

            _RefHorIconOn = CImageLoader.Load(_StateImagePath, "refhor_on.png");
            _RefHorIconOff = CImageLoader.Load(_StateImagePath, "refhor_off.png");
            _RefVertIconOn = CImageLoader.Load(_StateImagePath, "refvert_on.png");
            _RefVertIconOff = CImageLoader.Load(_StateImagePath, "refvert_off.png");
            _RefSlopeIconOn = CImageLoader.Load(_StateImagePath, "refslope_on.png");
            _RefSlopeIconOff = CImageLoader.Load(_StateImagePath, "refslope_off.png");
        }

        #endregion LifeCycle


        /// <summary>
        /// Interface entry point that always starts a horizontal definition.
        /// </summary>
        public void Start() // Minimalist interface access, forwards to the alignment orientation version
        {
            this.Start(ESurfaceOrientation.Horizontal);
        }

        public bool ProcessDelayedCommand(object p_Parameter)
        {
            return false; // SD doesn't have such commands
        }

        /// <summary>
        /// A lost sensor connection ends the definition exactly like the exit tool outside
        /// Complete.
        /// </summary>
        public void HandleConnectionLost()
        {
            this.Abort();
        }

        /// <summary>
        /// Gives up the surface definition: the open builders go, the measurement active before the start is active again.
        /// </summary>
        public void Abort()
        {
            _Logger.Debug("RoomScan.SurfaceDefinitionController.Abort");

            // Without a measurement file, only the view and the controller state are reset.
            var file = _Parent.MeasurementFile;
            if (file != null)
            {
                CAlignmentBuilder alignmentBuilder = file.GetLastMeasurement<CAlignmentBuilder>();
                if (alignmentBuilder != null)
                    file.DestroyBuilder(alignmentBuilder);

                COutlineBuilder outline = file.GetLastMeasurement<COutlineBuilder>();
                if (outline != null)
                    file.DestroyBuilder(outline);

                // Reactivating the saved measurement undoes the active-item change made while
                // measuring.
                if (_LastMeasurementBeforeStart != null)
                    file.ActivateMeasurement(_LastMeasurementBeforeStart, _Parent.IsNotActivable);

                file.NotifyModelChanged();
            }

            _Parent.CloseViewfinder();
            _Outline = null;
            _Orientation = ESurfaceOrientation.None;

            // Sets Ready and reports a null alignment with interval 0 to the callback.
            QuitChildController(null, 0);
            UpdateDistStateIcon();
        }

        /// <summary>
        /// Refreshes projection, accessibility and tool state before registering this controller
        /// with the parent as its child controller.
        /// </summary>
        internal void Activate(bool p_MeasurementFileChanged)
        {
            UpdateProjection();

            NotifySensorAccessibiltyChanged();
            UpdateToolState();
            _Parent.SetChildController(this);
        }

        /// <summary>
        /// The steps depend on their order: icons must be chosen before Activate refreshes the
        /// state icon, and the state must be set before Activate so the tools and icon show
        /// waiting.
        /// </summary>
        internal void Start(ESurfaceOrientation p_Orientation)
        {
            // None starts nothing, which also keeps SetStateIcons from throwing.
            if (p_Orientation == ESurfaceOrientation.None)
                return;

            _Logger.Debug("RoomScan.SurfaceDefinitionController.Start");
            _Orientation = p_Orientation;

            SetStateIcons();

            // Taken before any builder is added, so Abort can return to the user's prior
            // selection.
            _LastMeasurementBeforeStart = _Parent.MeasurementFile.GetLastMeasurement(); // Save here to allow abort to restore it

            ShowStartAssistant(p_Orientation);

            // Runs while _State is still the previous value (Ready after a normal end), so
            // ProjectionSurface is null and the ground or slope projection is used.
            UpdateProjection();

            _Parent.ResetZoom();
            _Parent.MeasurementFile.NotifyModelChanged();

            _State = ESurfaceDefinitionState.WaitingForFirstPoint;
            Activate(false);

            // The viewfinder flag is false only for slope definitions.
            _Parent.OpenViewfinder(p_Orientation != ESurfaceOrientation.Slope);
        }

        private void SetStateIcons()
        {
            switch (_Orientation)
            {
                case ESurfaceOrientation.Slope:
                    _StateIconOn = _RefSlopeIconOn;
                    _StateIconOff = _RefSlopeIconOff;
                    break;
                case ESurfaceOrientation.Horizontal:
                    _StateIconOn = _RefHorIconOn;
                    _StateIconOff = _RefHorIconOff;
                    break;
                case ESurfaceOrientation.Vertical:
                    _StateIconOn = _RefVertIconOn;
                    _StateIconOff = _RefVertIconOff;
                    break;
                // Start filters out None, so any orientation reaching this branch has no icon
                // pair.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region Tools

        public CAppTool[] GetAppTools()
        {
            return _Tools;
        }

        /// <summary>
        /// Maps each orientation to its assistant popup; any other value throws.
        /// </summary>
        private void ShowStartAssistant(ESurfaceOrientation p_Orientation)
        {
            uint popupId;

            switch (p_Orientation)
            {
                case ESurfaceOrientation.Horizontal:
                    popupId = CPopupId.Assistant_MeasureHorSurface;
                    break;
                case ESurfaceOrientation.Vertical:
                    popupId = CPopupId.Assistant_MeasureVertSurface;
                    break;
                case ESurfaceOrientation.Slope:
                    popupId = CPopupId.Assistant_MeasureSlopeSurface;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("p_Orientation");
            }

            CPopupHelper.ShowAssistantIfEnabledSync(this, popupId);
        }

        #endregion

        /// <summary>
        /// Remote keys are never consumed here.
        /// </summary>
        internal bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent)
        {
            return false;
        }

        #region Draggable lines for surface boundaries

        internal void AddDraggedLine(CLine p_Line)
        {
            // The line is validated and added later from the work item queue, so the caller
            // returns before AddBorderLine runs.
            if (p_Line != null)
                _WorkItemQueue.QueueWorkItem("AddBorderLine", AddBorderLine, p_Line); // Put in queue to avoid heavy lags on screen
        }

        /// <summary>
        /// Replaces an existing outline line with 2 drag generated lines. The original one is passed along to allow the later to be removed.
        /// </summary>
        internal void ReplaceLine(CLine p_LineAdded1, CLine p_LineAdded2, CLine p_LineDeleted)
        {
            // Accessing Outline may create and add a builder while a point is awaited.
            COutlineBuilder builder = this.Outline;
            if (builder != null)
                builder.ReplaceBorderLine(p_LineAdded1, p_LineAdded2, p_LineDeleted);

            // Drops lines that left the current memento, then rebuilds a surface whose border lost
            // a line, before tools are refreshed.
            CheckOutline();
            CheckSurface();
            UpdateToolState();
        }

        #endregion
        
        #region Distance measurements

        /// <summary>
        /// Handles a distance measurement result and adds the meas to the state context (may add a pre-dist point too)
        /// </summary>
        /// <returns>bool: true if the measurement data should be committed to the file, false if it should not (and not be sent to clients)</returns>
        public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
        {
            // Returns true only if the parent built a point or line from the response, which tells
            // the caller to commit it.
            var used = false;

            // Cached for QuitChildController's callback.
            _Sensor = p_Sensor;

            // The first response only builds a start point; lines start with the second.
            if (_State == ESurfaceDefinitionState.WaitingForFirstPoint)
            {
                if (_Parent.BuildStartPoint(p_Response))
                {
                    _State = ESurfaceDefinitionState.WaitingForPoint;
                    used = true;
                }
            }
            else if (_State == ESurfaceDefinitionState.WaitingForPoint)
            {  
                // The new line runs from the previous end point to the measured one.
                var lastPoint = GetLastPoint();                      
                if (_Parent.BuildLineWithLastPoint(p_Response, lastPoint))
                {
                    // Adds the new line to the outline and may finish the surface.
                    PostProcessDistResponse(p_Response);
                    used = true;
                }
            }

            return used;
        }

        /// <summary>
        /// Mirrors ProcessDistMeasurement for a completed hidden-point builder.
        /// </summary>
        public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor)
        {
            var used = false;

            _Sensor = p_Sensor;

            if (_State == ESurfaceDefinitionState.WaitingForFirstPoint)
            {
                if (_Parent.ProcessHiddenPointCompletedForStartPoint(p_HiddenPointBuilder))
                {
                    _State = ESurfaceDefinitionState.WaitingForPoint;
                    used = true;
                }
            }
            else if (_State == ESurfaceDefinitionState.WaitingForPoint)
            {
                var lastPoint = GetLastPoint();
                if (_Parent.BuildLineWithLastPoint(p_HiddenPointBuilder, lastPoint))
                {
                    // No response object exists here, so null is passed; PostProcessDistResponse
                    // does not read it.
                    PostProcessDistResponse(null);
                    used = true;
                }
            }

            return used;
        }

        /// <summary>
        /// Reads the cached _Outline without refreshing it, so it sees whatever the last Outline
        /// access left.
        /// </summary>
        private CPoint GetLastPoint()
        {
            // If the outline is not existing yet or doesn't contain measured points yet, the only point
            // we can snap a new measurement to is the currently active point, which has already been measured.
            if (_Outline == null || _Outline.BorderLines.Count == 0)
                return _Parent.MeasurementFile.ActivePoint;

            // Whenever a point has been measured, we always have a current outline that contains at least one point
            return _Outline.GetEndPoint();
        }

        internal void PostProcessDistResponse(IResponse p_Response)
        {
            // This access can create the builder on the first line and refreshes _Outline for
            // TryFinish.
            var outline = this.Outline;

            if (outline != null && _Parent.MeasurementFile.CurrentSensorLocation != null)
            {
                outline.SensorLocation = _Parent.MeasurementFile.CurrentSensorLocation.Location;
                
                // The parent has just built the line and made it active, so it is taken from the
                // active measurement and added directly, not queued.
                CLine line = _Parent.MeasurementFile.ActiveMeasurement as CLine;
                if (line != null)
                    AddBorderLine(line);
            }

            // For horizontal or vertical surfaces, the second border line completes a
            // parallelogram and ends the definition.
            if (TryFinish())
                CompleteSurfaceDefinition();


            // The projection is refreshed after each line, since a slope outline's direction or a
            // completed surface changes it.
            UpdateProjection();
            UpdateToolState();
        }

        #endregion

        /// <summary>
        /// Adds a measured line to the surface outline.
        /// Handles post-measurement actions if the outline is closed automatically.
        /// </summary>
        /// <remarks>If p_Line is not a valid outline line, this method returns with no action nor error.</remarks>
        private void AddBorderLine(object p_Line)
        {
            // The object parameter fits the work item queue callback; a non-CLine argument throws
            // on the cast.
            CLine line = (CLine)p_Line;
            COutlineBuilder builder = this.Outline;

            if (builder != null)
            {
                var file = _Parent.MeasurementFile;

                CTemporaryLine closingLine;
                CLine existingClosingLine = null;

                // Invalid lines are dropped, disconnected ones get a connecting line, and closing
                // lines need user confirmation.
                EBorderLineValidationResult result = builder.ValidateLine(line);
                
                bool accept = result != EBorderLineValidationResult.Invalid;

                // Reuses a line already in the file between the gap's end points, or else wraps
                // the temporary gap line in a new CLine.
                if (result == EBorderLineValidationResult.ValidDisconnected)
                {
                    closingLine = builder.CheckForMissingLine(line);
                    existingClosingLine = file.Measurements.GetLine(closingLine.StartPoint, closingLine.EndPoint, true) ??
                                          new CLine(closingLine);
                }
                else if (result == EBorderLineValidationResult.ValidClosingLine)
                {
                    // Blocks until the user answers; only eYes keeps the closing line.
                    CPopupConfirm popup = new CPopupConfirm(this, CPopupId.Confirm_CloseArea);
                    SyncObject<CMessageResult> message = CDispatcher.Instance.SendMessageAsync(popup);
                    message.Synchronize();

                    CMessageResultConfirm result2 = (CMessageResultConfirm)message.Result;
                    accept = result2.Result == EResultConfirm.eYes;
                }

                // The builder is passed by ref, so AddLineToOutline can replace the instance used
                // below.
                if (accept && file.AddLineToOutline(line, existingClosingLine, ref builder, false, true))
                {
                    // Only a confirmed closing line completes the surface; other lines just extend
                    // the outline.
                    if (result == EBorderLineValidationResult.ValidClosingLine)
                    {
                        builder.RemoveUnusedLines(line);
                        CompleteSurfaceDefinition();

                        CPopupHelper.ShowAssistantIfEnabledAsync(this, CPopupId.Assistant_FurtherReferencePointsSlope);
                    }

                    file.NotifyModelChanged();
                }

                UpdateToolState();
            }
        }


        #region Tool activation and de-activation


        internal bool GetProposedLineEnabled()
        {
            return this.Outline != null;
        }

        #endregion

        #region AppTool methods
        
        /// <summary>
        /// Closes a valid outline with a line from its end back to its start, then completes the
        /// surface. An invalid outline only gets a tool refresh.
        /// </summary>
        private void ToolCloseSlopeOutline()
        {
            var outline = Outline;
            if (outline.IsValid)
            {
                List<CMeasurement> newMeasurements = new List<CMeasurement>();

                // An outline that is already closed skips straight to completion.
                if (!outline.IsClosed)
                {
                    var closingLine = outline.GetClosingLine();
                    if (closingLine != null)
                    {
                        // An existing file line between the two end points is reused, so only a
                        // missing one is added as a new measurement.
                        var line = _Parent.MeasurementFile.Measurements.GetLine(closingLine.StartPoint, closingLine.EndPoint, true);
                        if (line == null)
                        {
                            line = new CLine(closingLine);
                            newMeasurements.Add(line);
                        }

                        // The undo point comes before the addition, so undo removes the closing
                        // line in one step; the list may be empty if the line was reused.
                        _Parent.MeasurementFile.SetUndoPoint();
                        _Parent.MeasurementFile.AddMeasurements(newMeasurements, false, false);
                        outline.AddBorderLine(line);
                    }
                    else
                    {
                        _Logger.Warn("Trying to close invalid outline!");   
                    }
                }

                CompleteSurfaceDefinition();
            }

            UpdateToolState();
        }

        /// <summary>
        /// Steps the parent's active-item selection back or forth, then refreshes which tools apply
        /// to the new selection.
        /// </summary>
        private void ToolMoveNext()
        {
            _Parent.ToolBaseMoveNext();

            UpdateToolState();
        }

        private void ToolMovePrev()
        {
            _Parent.ToolBaseMovePrev();
            
            UpdateToolState();
        }

        /// <summary>
        /// Enabled only in Complete (see GetEnableOk), where the alignment builder exists.
        /// </summary>
        private void ToolOk()
        {
            StartSurfaceScan();
        }

        /// <summary>
        /// Turns the sampling grid on the surface into the alignment and hands it to the autoscan.
        /// </summary>
        private void StartSurfaceScan()
        {
            // Must run first, so the alignment is the file's last one when QuitChildController
            // reads it.
            BuildGridAlignment();

            QuitChildController(_Parent.MeasurementFile.GetLastMeasurement<CAlignment>(), _ScanInterval);
        }

        private void BuildGridAlignment()
        {
            CAlignmentBuilder builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();

            // The builder leaves the file before conversion; the object itself is still used to
            // create the alignment.
            _Parent.MeasurementFile.DestroyBuilder(builder);
            CAlignment alignment = builder.ToAlignement();
            alignment.ReferenceDimension = _Parent.MeasurementFile.GetReferenceDimension();

            _Parent.MeasurementFile.AddMeasurement(alignment, false, false);
        }

        /// <summary>
        /// In Complete, exit only asks for a new sampling distance and keeps the surface; in any
        /// other state it aborts.
        /// </summary>
        private void ToolExit()
        {
            if (_State == ESurfaceDefinitionState.Complete)
                RedefineSampleDistance();
            else
                Abort();
        }

        /// <summary>
        /// After the parent cuts the line, builder and surface are checked against the current
        /// memento so neither keeps the removed line.
        /// </summary>
        private void ToolClearLine()
        {
            _Parent.BaseCutLine(true);

            CheckOutline();
            CheckSurface();
            UpdateToolState();
        }

        private void ToolUndoRedo()
        {
            // UpdateToolState copies the parent's lock flag into this tool, and a locked tool
            // means redo.
            if (_Tools[8].Locked) // Redo
                _Parent.BaseRedo();
            else // Undo
                _Parent.BaseUndo();
            
            UpdateToolState();
        }

        /// <summary>
        /// Only the point and line entries can be enabled; the chosen action is found by comparing
        /// the returned list text with the popup's text keys.
        /// </summary>
        private void ToolClear()
        {
            var clear = new CClearPopup(this, "clear.clear", this.GetEnableClearPoint(), this.GetEnableClearLine(), false, false, false, false, false);

            SyncObject<CMessageResult> message = CDispatcher.Instance.SendMessageAsync(clear);
            message.Synchronize();

            CMessageResultList result = (CMessageResultList)message.Result;
            string text = result.Result.Text;

            if (text == "popups.4100.list_clear_line")
            {
                this.ToolClearLine();
            }
            else if (text == "popups.4100.list_clear_point")
            {
                _Parent.BaseClearPoint();
            }

            // Runs after either action, or when nothing matched, to bring builder, surface and
            // tools in line with the file.
            CheckOutline();
            CheckSurface();
            UpdateToolState();
        }

        #endregion

        #region Surface building

        /// <summary>
        /// Replaces the closed outline builder by the projection surface of its border lines.
        /// </summary>
        private void CompleteOutline(COutlineBuilder p_Outline, List<CMeasurement> p_NewMeasurements, bool p_Undoable)
        {
            // Undoability of the addition follows p_Undoable.
            var file = _Parent.MeasurementFile;

            // Removing the builder from every memento keeps undo from bringing the closed outline
            // back beside its surface.
            file.PermanentlyDeleteMeasurementFromAllMementos(p_Outline);

            // The surface is created with the current orientation and added along with any
            // caller-supplied new measurements in one call.
            p_NewMeasurements.Add(p_Outline.ToProjectionSurface(_Orientation));
            file.AddMeasurements(p_NewMeasurements, p_Undoable, false);

            _Outline = null;
        }

        /// <summary>
        /// Moves through Completing to Complete or, on failure or a sampling distance below 0.001,
        /// to Ready via Abort.
        /// </summary>
        private void CompleteSurfaceDefinition()
        {
            // Completing keeps ProjectionSurface null until a new surface is confirmed.
            _State = ESurfaceDefinitionState.Completing;
            _Parent.CloseViewfinder();

            // The previous last surface is noted so a surface that was already in the file is not
            // taken as new.
            var sameProjection = _Parent.MeasurementFile.GetLastMeasurement<CProjectionSurface>();
            
            CompleteOutline(this._Outline, new List<CMeasurement>(), false);

            var newProjection = _Parent.MeasurementFile.GetLastMeasurement<CProjectionSurface>();
            // If the last surface is unchanged (for example, no surface was added), newProjection
            // becomes null and the definition aborts below.
            newProjection = Equals(newProjection, sameProjection) ? null : newProjection;

            if (newProjection != null)
            {
                // Set before UpdateProjection so it can read the new surface through
                // ProjectionSurface.
                _State = ESurfaceDefinitionState.Complete;
                UpdateProjection();
            }

            // The slider is only shown for a new surface; otherwise the interval is 0.
            _ScanInterval = (newProjection == null) ? 0 : SamplingDistanceSlider.GetSampleDistance(this, CPopupId.Slider_SurfacescanSpacing);

            // A sampling distance below 0.001, such as 0, counts as no distance and aborts.
            if (newProjection == null || _ScanInterval < 0.001)
            {
                Abort();
            }
            else
            {
                _State = ESurfaceDefinitionState.Complete;

                BuildGridAlignmentBuilder();
            }

            UpdateDistStateIcon();
        }

        /// <summary>
        /// Exit in the Complete state: a new distance updates the existing alignment builder's grid
        /// instead of building another one.
        /// </summary>
        private void RedefineSampleDistance()
        {
            _ScanInterval = SamplingDistanceSlider.GetSampleDistance(this, CPopupId.Slider_SurfacescanSpacing);

            if (_ScanInterval < 0.001)
            {
                Abort();
            }
            else
            {
                this._State = ESurfaceDefinitionState.Complete;

                // Square sampling grid: an interval of 0.5 gives Dx = Dy = 0.5.
                var sampleGrid = new CGrid { Dx = this._ScanInterval, Dy = this._ScanInterval };
                CAlignmentBuilder builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();
                
                // The base point depends on the interval, so it is recomputed with the new value.
                CModelPoint basePoint = ProjectionSurface.GetScanBasePoint(_ScanInterval);

                builder.SetSamplingGrid(sampleGrid, basePoint);

                _Parent.MeasurementFile.NotifyModelChanged();
            }

            UpdateDistStateIcon();
        }

        private void BuildGridAlignmentBuilder()
        {
            // Same square grid as in RedefineSampleDistance; base point and scan direction come
            // from the surface, which is readable because _State is Complete.
            var sampleGrid = new CGrid { Dx = this._ScanInterval, Dy = this._ScanInterval };
            CModelPoint basePoint = ProjectionSurface.GetScanBasePoint(_ScanInterval);
            double scanOrientation = ProjectionSurface.GetScanOrientation();

            // ForSurfaceScan marks this builder as the surface-scan alignment that
            // BuildGridAlignment later converts.
            var plane = new CAlignmentBuilder(sampleGrid, ProjectionSurface, basePoint, scanOrientation) { ForSurfaceScan = true };

            _Parent.MeasurementFile.AddMeasurement(plane, false, false);
        }

        #endregion

        /// <summary>
        /// Sets Ready before the callback, so the callback sees this controller as no longer
        /// started.
        /// </summary>
        private void QuitChildController(CAlignment p_Alignment, double p_ScanInterval)
        {
            _State = ESurfaceDefinitionState.Ready;

            if (_SurfaceDefinedCallback != null)
                _SurfaceDefinedCallback(p_Alignment, p_ScanInterval, _Sensor);
        }

        #region Helper methods


        private void InitTools()
        {
            // The initializer has ten slots matching the indices used in UpdateToolState; the
            // undo/redo tool also gets a second image for its locked state.
            _Tools = new CAppTool[CAppTool.MaxTools] { null,  
                                        new CAppTool(CImageLoader.Load("./images/app/roomscan/tool", "surfaceref_1.png"),    ToolCloseSlopeOutline, _WorkItemQueue), 
                                        new CAppTool(CImageLoader.Load("./images/app/roomscan/tool", "surfaceref_2.png"),    ToolMovePrev, _WorkItemQueue),
                                        new CAppTool(CImageLoader.Load("./images/app/roomscan/tool", "surfaceref_3.png"),    ToolMoveNext, _WorkItemQueue),
                                        new CAppTool(CImageLoader.Load("./images/app/roomscan/tool", "surfaceref_4.png"),    ToolOk, _WorkItemQueue), 
                                        new CAppTool(CImageLoader.Load("./images/app/roomscan/tool", "surfaceref_5.png"),    ToolExit, _WorkItemQueue), 
                                        null, null,
                                        new CAppTool(CImageLoader.Load("./images/app/roomscan/tool", "surfaceref_8.png"),    ToolUndoRedo, CImageLoader.Load("./images/app/roomscan/tool", "surfaceref_8lock.png"), _WorkItemQueue),
                                        new CAppTool(CImageLoader.Load("./images/app/roomscan/tool", "surfaceref_9.png"),    ToolClear, _WorkItemQueue) };

        }

        /// <summary>
        /// Updates the projection based on the current surface.
        /// NOTE: Ideally, this should only be called once there's an outline. But the incremental measurement mode
        ///       has the projection applied as very first step of the outline
        /// </summary>
        private void UpdateProjection()
        {
            ITransformation3DTo2D projection;

            // A completed surface's own projection takes priority; otherwise the view looks at the
            // ground, or along the slope once a slope outline exists.
            if (ProjectionSurface != null)
            {
                // Use the one set in the surface (take results of AOP task into account).
                projection = ProjectionSurface.Projection;
            }
            else
            {
                // Default projection in surface development mode is always to the ground
                projection = CTransformationToGroundView.Default;

                // For slope surfaces, we need to get the slope direction, however
                if (_Orientation == ESurfaceOrientation.Slope && Outline != null)
                    projection = Outline.GetProjection(-1); // For the Slope surface, we need to point into the direction of the slope only, no projection on the slope trace.
            }

            // Only a real change updates the parent and resets the zoom multiplicator to 1.0,
            // waiting for that message to be handled.
            if (!projection.IsSame(_Parent.Projection))
            {
                _Parent.Projection = projection;

                // Modifying the projection messes up the default zoom factor. Reset it to make the outline fit again.
                var message = new CMessageChangeZoomMultiplicator(this, 1.0, false);
                CDispatcher.Instance.SendMessageAsync(message).Synchronize();
            }
        }

        /// <summary>
        /// Checks the current outline builder and removes any lines that aren't in the current memento.
        /// </summary>
        private void CheckOutline()
        {
            // Runs after undo, redo, clearing and line replacement, which can remove lines from
            // the current memento.
            COutlineBuilder builder = Outline;
            CMeasurementFile file = _Parent.MeasurementFile;

            if (builder != null)
            {
                // Lines are collected first because removing them while enumerating BorderLines
                // would change the collection.
                List<CLine> toDrop = new List<CLine>();

                foreach (CLine line in builder.BorderLines)
                {
                    CLine currentMementoLine = (CLine)file.FindInCurrentMemento(line);
                    if (currentMementoLine == null || currentMementoLine.Deleted)
                        toDrop.Add(line);
                }

                // The model change is signalled only if a line was actually removed.
                if (toDrop.Count > 0)
                {
                    foreach (CLine line in toDrop)
                        builder.RemoveBorderLine(line, false);

                    file.NotifyModelChanged();
                }
            }
        }

        /// <summary>
        /// Decides after each added line whether the outline is finished. Horizontal and vertical
        /// finish via parallelogram, slope never here, and any other orientation immediately.
        /// </summary>
        private bool TryFinish()
        {
            bool result;

            switch (_Orientation)
            {
                case ESurfaceOrientation.Horizontal:
                case ESurfaceOrientation.Vertical:
                    result = TryFinishParallelogram();
                    break;
                case ESurfaceOrientation.Slope:
                    result = false; // For the slope, the last line always has to be closed by a third one, so it will automatically create a closed outline 
                    break;
                default:
                    result = true;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Tries to close a parallelogram by two more lines.
        /// </summary>
        private bool TryFinishParallelogram()
        {
            // Exactly two border lines trigger completion: e.g. lines A→B and B→C yield the
            // parallelogram's remaining two sides from the parent.
            if(Outline.BorderLines.Count == 2)
            {
                // The Outline access in the condition above refreshed _Outline, so the cached
                // field is current here.
                var pLines = _Parent.BuildParallelogram(_Outline.BorderLines[0], _Outline.BorderLines[1]);
                
                _Outline.AddBorderLine(pLines[0]);
                _Outline.AddBorderLine(pLines[1]);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the current surface and removes it if atleast one line is missing from the current memento.
        /// </summary>
        private void CheckSurface()
        {
            // Only relevant in Complete, because ProjectionSurface is null in every other state.
            CProjectionSurface surface = ProjectionSurface;
            CMeasurementFile file = _Parent.MeasurementFile;
            List<CLine> toKeep = new List<CLine>();

            if (surface != null)
            {
                foreach (CLine line in surface.BorderLines)
                {
                    CLine currentMementoLine = (CLine)file.FindInCurrentMemento(line);
                    if (currentMementoLine != null && !currentMementoLine.Deleted)
                        toKeep.Add(currentMementoLine);
                }

                // Any border line missing from the current memento turns the surface back into an
                // open outline built from the surviving memento lines.
                if (toKeep.Count < surface.BorderLines.Count)
                {
                    file.DeleteMeasurement(surface, false, false);
                    // The rebuilt builder takes the current sensor location, as in the Outline
                    // getter.
                    _Outline = new COutlineBuilder();
                    if (file.CurrentSensorLocation != null)
                        _Outline.SensorLocation = file.CurrentSensorLocation.Location;
                    foreach (CLine line in toKeep)
                        _Outline.AddBorderLine(line);

                    file.AddMeasurement(_Outline, false, false);
                }
            }
        }

        /// <summary>
        /// Refreshes every non-null tool slot from the controller and parent state, then the
        /// waiting icon.
        /// </summary>
        public void UpdateToolState()
        {
            // Slot mapping: 1 close outline, 2 previous, 3 next, 4 OK, 5 exit (always enabled), 8
            // undo/redo, 9 clear.
            _Tools[1].Enabled = this.GetEnableCloseOutline();
            _Tools[2].Enabled = _Parent.GetBaseEnableMovePrev();
            _Tools[3].Enabled = _Parent.GetBaseEnableMoveNext();

            _Tools[4].Enabled = this.GetEnableOk();
            _Tools[5].Enabled = true;
            
            // The lock flag decides whether ToolUndoRedo performs redo or undo.
            _Tools[8].Locked = _Parent.GetBaseIsLockedUndoRedo();
            _Tools[8].Enabled = _Parent.GetBaseEnableUndoRedo();

            // The clear tool is enabled when its popup would offer at least one action.
            _Tools[9].Enabled = this.GetEnableClearLine() || this.GetEnableClearPoint();

            UpdateDistStateIcon();
        }

        /// <summary>
        /// Both waiting states show the orientation's icon pair chosen in SetStateIcons; every
        /// other state clears the parent's waiting indicator.
        /// </summary>
        private void UpdateDistStateIcon()
        {
            switch (_State)
            {
                case ESurfaceDefinitionState.WaitingForFirstPoint:
                case ESurfaceDefinitionState.WaitingForPoint:
                    _Parent.SetWaitingForMeasurement(_StateIconOn, _StateIconOff);
                    break;
                default:
                    _Parent.ClearWaitingForMeasurement();
                    break;
            }
        }

        private bool GetEnableOk()
        {
            return (_State == ESurfaceDefinitionState.Complete);
        }

        /// <summary>
        /// Needs no surface yet, a cached outline, and either a valid outline or more than one
        /// border line.
        /// </summary>
        private bool GetEnableCloseOutline()
        {
            return ProjectionSurface == null && _Outline != null && (this.Outline.IsValid || this.Outline.BorderLines.Count > 1);
        }

        /// <summary>
        /// Only for slope definitions that are not complete, and only for an active point that is
        /// not an inner vertex of the outline.
        /// </summary>
        private bool GetEnableClearPoint()
        {
            if (this._Orientation != ESurfaceOrientation.Slope || _State == ESurfaceDefinitionState.Complete)
                return false;

            var line = _Parent.ActiveMeasurement as CLine;
            var point = _Parent.ActivePoint;

            // The point check applies when the active line may be cleared or no line is active at
            // all.
            if (this.GetEnableClearLine() || line == null)
            {
                if (point != null && this.Outline != null)
                    return !this.Outline.IsInnerVertex(point);
            }

            return false;
        }

        /// <summary>
        /// Cutting applies to an active line on a slope definition that has a surface but is not in
        /// the Complete state.
        /// </summary>
        private bool GetEnableCutLine()
        {
            if (_Orientation != ESurfaceOrientation.Slope || _State == ESurfaceDefinitionState.Complete)
                return false;
            
            var line = _Parent.ActiveMeasurement as CLine;
            if (line == null)
                return false;

            if (ProjectionSurface == null)
                return false;

            return true;
        }

        /// <summary>
        /// Lines may be cleared only on slope definitions outside the Complete state, and only when
        /// the active measurement is a line.
        /// </summary>
        private bool GetEnableClearLine()
        {
            if (_Orientation != ESurfaceOrientation.Slope || _State == ESurfaceDefinitionState.Complete)
                return false;

            var line = _Parent.ActiveMeasurement as CLine;

            if (line == null)
                return false;

            // With a surface present, any active line may be cleared.
            if (ProjectionSurface != null)
                return true;

            var builder = this.Outline;

            if (builder == null)
                return false;

            var startLine = builder.GetStartLine();
            var lastLine = builder.GetLastLine();

            // An outline without a start or last line has no inner lines to protect.
            if (startLine == null || lastLine == null)
                return true;

            // Only outline lines other than the first and last are blocked: with A, B, C, clearing
            // B is refused while A, C or a line outside the outline is allowed.
            if (!line.Equals(startLine) && !line.Equals(lastLine) && builder.Contains(line))
                return false;

            return true;
        }

                        
        /// <summary>
        /// Tells the parent's listeners that the active items changed and waits until the message
        /// is handled.
        /// </summary>
        protected void NotifyActiveItemsChanged()
        {
            CMessageActiveItemsChanged message = new CMessageActiveItemsChanged(_Parent);
            CDispatcher.Instance.SendMessageAsync(message).Synchronize();
        }
        
        /// <summary>
        /// Sent from Activate so listeners recheck sensor access for the parent; waits for
        /// handling.
        /// </summary>
        protected void NotifySensorAccessibiltyChanged()
        {
            CMessageSensorAccessibiltyChanged message = new CMessageSensorAccessibiltyChanged(_Parent);
            CDispatcher.Instance.SendMessageAsync(message).Synchronize();
        }

        #endregion

    }
}
