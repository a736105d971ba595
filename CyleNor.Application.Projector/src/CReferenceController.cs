/*
 * Manages the projector's reference step: it collects measured or dragged lines into an outline
 * builder kept in the parent's measurement file, then turns that builder into a projection
 * surface. The surface orientation picks the path. A slope outline grows line by line until the
 * user confirms a closing line. A horizontal or vertical surface is completed from the first line
 * that passes the angle check. The Outline and ProjectionSurface properties always reread the last
 * such measurement from the file, so the file is the shared state, and _Outline, _Orientation and
 * _Measuring only cache it for the toolbar and status icons. Most changes end with
 * UpdateProjection and UpdateToolState so the laser projection and buttons follow the model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CyleNor.Application.Common;
using CyleNor.Application.Disto;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Platform;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Application.Projector
{
    /// <summary>
    /// Controller which is responsible for projection plane and projection outline.
    /// </summary>
    internal partial class CReferenceController : CChildControllerBase
    {
        // Maximum horizontal angle from top and bottom the measuring beam is supposed to hit. It's checked at slope case, where
        // adding a further point could get us into the area where we cannot measure. In that case, we repeat the scan.
        private const double _MaxHorAngle = 70d;
        /// <summary>
        /// Folder from which the eight waiting-for-measurement icons are loaded in the constructor.
        /// </summary>
        private const string _StateImagePath = "./images/app/projector/state";

        // used to store further points data
        private COutlineBuilder _Outline;

        // used to store surface orientation
        private ESurfaceOrientation _Orientation;

        // Indicates that the reference controller is currently used.
        private bool _Measuring;

        // reference point trigger buttons
        private readonly Image _Reference1PointIconOn;
        /// <summary>
        /// Icon pairs shown by UpdateDistStateIcon: 1 for a slope outline still open, 2 for a slope
        /// without a cached outline, 3 and 4 for the same two cases on horizontal or vertical
        /// surfaces.
        /// </summary>
        private readonly Image _Reference1PointIconOff;
        private readonly Image _Reference2PointIconOn;
        private readonly Image _Reference2PointIconOff;
        private readonly Image _Reference3PointIconOn;
        private readonly Image _Reference3PointIconOff;
        private readonly Image _Reference4PointIconOn;
        private readonly Image _Reference4PointIconOff;

        /// <summary>
        /// Unlike Outline, this never creates a builder; it returns null when no file is open or
        /// the file holds no outline builder.
        /// </summary>
        internal override CMeasurementBuilder OpenMeasurementBuilder
        {
            get
            {
                if (_Parent.MeasurementFile == null) { return null; }

                return _Parent.MeasurementFile.GetLastMeasurement<COutlineBuilder>();
            }
        }

        internal COutlineBuilder Outline
        {
            get
            {
                // Creates and stores a new builder only when no surface exists yet and the file
                // holds none; the file is read again afterwards so the value returned is whatever
                // the file now reports as last.
                CMeasurementFile vMeasurementFile = _Parent.MeasurementFile;

                if (ProjectionSurface == null)
                {
                    _Outline = vMeasurementFile.GetLastMeasurement<COutlineBuilder>();

                    if (_Outline == null)
                    {
                        StartOutlineBuilder();
                    }
                }

                // When a surface already exists this can still return an older builder or null,
                // which callers such as GetProposedLineEnabled rely on.
                _Outline = vMeasurementFile.GetLastMeasurement<COutlineBuilder>();

                return _Outline;
            }
        }

        /// <summary>
        /// Adds the new builder to the measurement file so later GetLastMeasurement calls find it;
        /// the sensor location is copied only when one is known.
        /// </summary>
        private void StartOutlineBuilder()
        {
            CMeasurementFile vMeasurementFile = _Parent.MeasurementFile;

            _Outline = new COutlineBuilder();

            // Set the current sensor location if available.
            if (vMeasurementFile.CurrentSensorLocation != null)
            {
                _Outline.SensorLocation = vMeasurementFile.CurrentSensorLocation.Location;
            }

            vMeasurementFile.AddMeasurement(_Outline);
        }

        /// <summary>
        /// Reading this property also overwrites _Orientation with the surface's orientation, so
        /// any caller (UpdateToolState included) resyncs the cached orientation whenever a surface
        /// exists.
        /// </summary>
        internal CProjectionSurface ProjectionSurface
        {
            get
            {
                if (_Parent.MeasurementFile == null) { return null; }

                CProjectionSurface vProjectionSurface = _Parent.MeasurementFile.GetLastMeasurement<CProjectionSurface>();

                if (vProjectionSurface != null)
                {
                    _Orientation = vProjectionSurface.Orientation;
                }
                return vProjectionSurface;
            }
        }

        /// <summary>
        /// All eight state icons are loaded once here and reused by UpdateDistStateIcon.
        /// </summary>
        internal CReferenceController(CProjectorController p_Parent, IWorkItemQueue p_WorkItemQueue, ILog p_Logger)
            : base(p_Parent, p_WorkItemQueue, p_Logger)
        {
            _Reference1PointIconOn = CImageLoader.Load(_StateImagePath, "ref1_on.png");
            _Reference1PointIconOff = CImageLoader.Load(_StateImagePath, "ref1_off.png");

            _Reference2PointIconOn = CImageLoader.Load(_StateImagePath, "ref2_on.png");
            _Reference2PointIconOff = CImageLoader.Load(_StateImagePath, "ref2_off.png");

            _Reference3PointIconOn = CImageLoader.Load(_StateImagePath, "ref3_on.png");
            _Reference3PointIconOff = CImageLoader.Load(_StateImagePath, "ref3_off.png");

            _Reference4PointIconOn = CImageLoader.Load(_StateImagePath, "ref4_on.png");
            _Reference4PointIconOff = CImageLoader.Load(_StateImagePath, "ref4_off.png");
        }

        /// <summary>
        /// Measuring is switched on before the projection is set, so the base activation runs with
        /// the current surface or outline projection already applied.
        /// </summary>
        internal override void Activate(bool p_MeasurementFileChanged)
        {
            // Set measuring to true.
            _Measuring = true;

            UpdateProjection();

            base.Activate(p_MeasurementFileChanged);
        }

        #region Public Methods

        /// <summary>
        /// Same as Activate, but also notifies model listeners so views redraw for the restarted
        /// reference step.
        /// </summary>
        internal void Start()
        {
            _Logger.Debug("Projector.ReferenceController.Start");

            // Set measuring to true.
            _Measuring = true;

            UpdateProjection();

            _Parent.MeasurementFile.NotifyModelChanged();
        }

        /// <summary>
        /// The refresh can undo this: UpdateToolState reads ProjectionSurface, which replaces
        /// _Orientation with an existing surface's orientation.
        /// </summary>
        internal void SetOrientation(ESurfaceOrientation p_Orientation)
        {
            _Orientation = p_Orientation;

            UpdateToolState();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only returns the user's choice and does not store it. Popup indices 0, 1 and 2 map to
        /// horizontal, slope and vertical, and any other result leaves None.
        /// </summary>
        internal ESurfaceOrientation GetPlaneOrientation()
        {
            ESurfaceOrientation vSelection = ESurfaceOrientation.None;

            // Show a message to let the user choose plane orientation.
            CMessageResultGList vResult = CPopupHelper.ShowGList(
                    this,
                    CPopupId.GList_ChoosePlaneOrientation);

            switch (vResult.Result)
            {
                case 0:                     // Horizontal
                    vSelection = ESurfaceOrientation.Horizontal;
                    break;
                case 1:                     // Roof Slope
                    vSelection = ESurfaceOrientation.Slope;
                    break;
                case 2:                     // Vertical Surface
                    vSelection = ESurfaceOrientation.Vertical;
                    break;
            }

            return vSelection;
        }

        /// <summary>
        /// Always returns false, so no remote-control key is handled by this controller.
        /// </summary>
        internal override bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent)
        {
            return false;
        }

        /// <summary>
        /// Adds dragged lines to the GeoModel. The implementation needs to select the correct outline.
        /// </summary>
        /// <param name="p_Line"></param>
        internal override void AddDraggedLine(CLine p_Line)
        {
            // Null lines are ignored. Others are queued with the line as the work item's argument,
            // which is why AddBorderLine takes an object.
            if (p_Line != null)
            {
                _WorkItemQueue.QueueWorkItem("AddBorderLine", AddBorderLine, p_Line);
            }
        }

        /// <summary>
        /// Replaces the specified old line with the two added lines.
        /// </summary>
        /// <param name="p_LineAdded1"></param>
        /// <param name="p_LineAdded2"></param>
        /// <param name="p_LineDeleted"></param>
        internal override void ReplaceLine(CLine p_LineAdded1, CLine p_LineAdded2, CLine p_LineDeleted)
        {
            // Reading Outline may create a builder if no surface exists. The checks below run even
            // when no outline was updated, so deleted lines are dropped and a damaged surface is
            // rebuilt.
            COutlineBuilder vOutline = Outline;
            if (vOutline != null)
            {
                vOutline.ReplaceBorderLine(p_LineAdded1, p_LineAdded2, p_LineDeleted);
            }
            CheckOutline();
            CheckSurface();
            UpdateToolState();
        }

        /// <summary>
        /// Runs after a distance measurement. The line just measured is taken as the last CLine in
        /// the file and added as a border line. This happens only when a sensor location is known,
        /// which is also copied onto the outline.
        /// </summary>
        internal override void PostProcessDistResponse(IResponse p_Response)
        {
            COutlineBuilder vOutline = Outline;
            if (vOutline != null && _Parent.MeasurementFile.CurrentSensorLocation != null)
            {
                vOutline.SensorLocation = _Parent.MeasurementFile.CurrentSensorLocation.Location;

                CLine vLine = _Parent.MeasurementFile.GetLastMeasurement<CLine>();
                if (vLine != null)
                {
                    AddBorderLine(vLine);
                }
            }

            UpdateProjection();
            UpdateToolState();
        }

        /// <summary>
        /// Cast back from the work-item argument. With orientation None the line is not added
        /// anywhere, but the tool state is still refreshed.
        /// </summary>
        private void AddBorderLine(object p_Line)
        {
            CLine vLine = (CLine)p_Line;
            COutlineBuilder vOutline = Outline;

            if (vOutline != null)
            {
                if (_Orientation == ESurfaceOrientation.Slope)
                {
                    AddLineSlopeOutline(vLine, vOutline);
                }
                else if (_Orientation == ESurfaceOrientation.Vertical || _Orientation == ESurfaceOrientation.Horizontal)
                {
                    BuildHorVertSurface(vLine, vOutline);
                }

                UpdateToolState();
            }
        }

        /// <summary>
        /// Adds lines to the slope controlled outline or creates the new slope projection surface.
        /// OutlineBuilder contains the further points of a slope projection
        /// </summary>
        /// <param name="p_Line">CLine</param>
        /// <param name="p_Outline"></param>
        private void AddLineSlopeOutline(CLine p_Line, COutlineBuilder p_Outline)
        {
            // Flow: validate the line; for a disconnected line also add the connecting line; for a
            // closing line ask the user first; then add to the outline. If the add succeeds and
            // the line closes the outline, the outline becomes a surface.
            CMeasurementFile vMeasurementFile = _Parent.MeasurementFile;

            CLine vBorderLine = null;

            EBorderLineValidationResult validationResult = p_Outline.ValidateLine(p_Line);
            // Every result except Invalid counts as a success until the closing-line confirmation
            // may turn it to false.
            bool vSuccess = validationResult != EBorderLineValidationResult.Invalid;

            // Shall we add a line in addition to the one that we have just got?
            if (validationResult == EBorderLineValidationResult.ValidDisconnected)
            {
                // A line already stored between the two end points is reused; a new CLine is
                // created only when none exists, so no duplicate connecting line is added.
                CTemporaryLine vTemporaryLine = p_Outline.CheckForMissingLine(p_Line);
                vBorderLine = vMeasurementFile.Measurements.GetLine(vTemporaryLine.StartPoint, vTemporaryLine.EndPoint, true) ?? new CLine(vTemporaryLine);
            }

            // Have we finished the outline?
            else if (validationResult == EBorderLineValidationResult.ValidClosingLine)
            {
                // The confirmation is sent and then waited on with Synchronize, so this work item
                // blocks until the user answers; only Yes lets the outline be closed.
                CPopupConfirm vMessage = new CPopupConfirm(this, CPopupId.Confirm_CloseArea);

                SyncObject<CMessageResult> vAsyncResult = CDispatcher.Instance.SendMessageAsync(vMessage);

                vAsyncResult.Synchronize();

                CMessageResultConfirm vResult = (CMessageResultConfirm)vAsyncResult.Result;
                vSuccess = vResult.Result == EResultConfirm.eYes;
            }

            // The outline is passed by ref, so AddLineToOutline may swap in another builder, and
            // the steps below act on that one.
            if (vSuccess && vMeasurementFile.AddLineToOutline(p_Line, vBorderLine, ref p_Outline, true, false))
            {
                // Do we need to finish the outline?
                if (validationResult == EBorderLineValidationResult.ValidClosingLine)
                {
                    // Removing some unnecessary or duplicate lines
                    p_Outline.RemoveUnusedLines(p_Line);
                    CompleteOutline(p_Outline, new List<CMeasurement>());
                    ShowFurtherPointsAssistant();
                }

                // Model listeners are notified only when the line was actually added.
                vMeasurementFile.NotifyModelChanged();
            }
        }

        /// <summary>
        /// Adds border lines to the controlled outline. When outline isn't controlled, it means the new Horiz.. or
        /// Vertical... surface is being built.
        /// Also reports about invalid slope data.
        /// </summary>
        /// <remarks>
        /// Further points idea consists in constructing a horizontal or vertical surface with three points.
        /// The fourth point has to be measured to verify the accuracy and it has to match the pre-calculated location.
        /// Measurements have to be slightly different in order to decrease the uncertainty value and ensure the accuracy.
        /// </remarks>
        /// <param name="p_Line"></param>
        /// <param name="p_Outline"></param>
        private void BuildHorVertSurface(CLine p_Line, COutlineBuilder p_Outline)
        {
            // A single line is enough here. An accepted line completes the surface at once, while
            // a rejected one is deleted and measuring restarts from its start point.
            _Parent.CloseViewfinder();

            if (IsHorizontalEnough(p_Line))
            {
                p_Outline.AddBorderLine(p_Line);
                CompleteHorVerticalSurface(p_Outline);
                ShowFurtherPointsAssistant();
            }
            else
            {
                // The advice popup is shown synchronously, so the line is only removed after the
                // user has dismissed it.
                CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_LineNotHorizontal);
                RestartReference(p_Line);
            }
        }

        private bool IsHorizontalEnough(CLine p_Line)
        {
            // Passes when the absolute slope angle exceeds the 70 limit and the signed angle is
            // below 110, both converted with GradToRad. For example, GradToRad(90) passes,
            // GradToRad(45) and GradToRad(120) fail, and GradToRad(-80) passes.
            double vRadAngle = p_Line.GetSlopeAngle();

            return Math.Abs(vRadAngle) > CUnitConverter.GradToRad(_MaxHorAngle) && vRadAngle < CUnitConverter.GradToRad(110);
        }

        /// <summary>
        /// Replaces the outline by the projection surface of its border lines.
        /// </summary>
        /// <param name="p_Outline">The outline</param>
        /// <param name="p_NewMeasurements">Measurements to add with the surface</param>
        /// <param name="p_Undoable">True, to set an undo point</param>
        private void CompleteOutline(COutlineBuilder p_Outline, List<CMeasurement> p_NewMeasurements, bool p_Undoable = false)
        {
            // The builder is removed from every memento of the file, so undo cannot bring it back
            // beside the new surface.
            CMeasurementFile vMeasurementFile = _Parent.MeasurementFile;

            vMeasurementFile.PermanentlyDeleteMeasurementFromAllMementos(p_Outline);

            // The surface is built with the current _Orientation and stored in the same
            // AddMeasurements call as any extra measurements, such as a newly created closing
            // line.
            p_NewMeasurements.Add(p_Outline.ToProjectionSurface(_Orientation));
            vMeasurementFile.AddMeasurements(p_NewMeasurements, p_Undoable, false);

            // Clearing the cache makes the status icon switch to its second-step variant (2 or 4)
            // on the following UpdateToolState.
            _Outline = null;

            // Since the surface is now the last one in the file, UpdateProjection picks up its
            // projection.
            UpdateProjection();
            UpdateToolState();
        }

        /// <summary>
        /// Makes the horizontal or vertical projection surface of the outline's horizontal line.
        /// </summary>
        /// <param name="p_Outline">The outline holding the line</param>
        private void CompleteHorVerticalSurface(COutlineBuilder p_Outline)
        {
            // No extra measurements and no undo point: the horizontal line is already in the
            // outline.
            CompleteOutline(p_Outline, new List<CMeasurement>());
        }

        /// <summary>
        /// Takes out a line that can't define the surface: the next point is measured from its start point again.
        /// </summary>
        /// <param name="p_Line">The line</param>
        private void RestartReference(CLine p_Line)
        {
            CMeasurementFile vMeasurementFile = _Parent.MeasurementFile;

            // The line is deleted and its start point made active, so the next measurement starts
            // from the same point; reopening the viewfinder is queued rather than awaited.
            vMeasurementFile.DeleteMeasurement(p_Line, false);
            vMeasurementFile.ActivateMeasurement(p_Line.StartPoint, _Parent.IsNotActivable);
            _Parent.UpdateActiveElements();

            _WorkItemQueue.QueueWorkItem("RefereneController open viewfinder", _Parent.OpenViewfinderAsync, true);
        }

        /// <summary>
        /// Shows the next reference point assistant if it is enabled.
        /// </summary>
        private void ShowFurtherPointsAssistant()
        {
            // Slope is the default, so orientation None also shows the slope assistant.
            uint vPopupId = CPopupId.Assistant_FurtherReferencePointsSlope;

            switch (_Orientation)
            {
                case ESurfaceOrientation.Horizontal:
                    vPopupId = CPopupId.Assistant_FurtherReferencePointsHorizontal;
                    break;

                case ESurfaceOrientation.Vertical:
                    vPopupId = CPopupId.Assistant_FurtherReferencePointsVertical;
                    break;
            }

            CPopupHelper.ShowAssistantIfEnabledAsync(this, vPopupId);
        }

        internal override bool GetProposedLineEnabled()
        {
            // Reading Outline may create a builder when there is no surface; with a surface it is
            // true only while the file still holds a builder.
            return Outline != null;
        }

        internal override void UpdateToolState()
        {
            // Slot indices match InitTools: 1 close outline, 2 and 3 previous and next, 4 go to
            // alignment (only once a surface exists), 7 cut line, 8 undo or redo, 9 clear; slots 5
            // and 6 are empty.
            _Tools[1].Enabled = GetEnableCloseOutline();
            _Tools[2].Enabled = _Parent.GetBaseEnableMovePrev();
            _Tools[3].Enabled = _Parent.GetBaseEnableMoveNext();
            _Tools[4].Enabled = ProjectionSurface != null;

            _Tools[7].Enabled = GetEnableCutLine();
            _Tools[8].Locked = _Parent.GetBaseIsLockedUndoRedo();
            _Tools[8].Enabled = _Parent.GetBaseEnableUndoRedo();
            _Tools[9].Enabled = GetEnableClearLine() || GetEnableClearPoint();

            // Always last, so the icon reflects the orientation that the ProjectionSurface read
            // above may have just resynced.
            UpdateDistStateIcon();
        }

        private void UpdateDistStateIcon()
        {
            // Another special controller owns the waiting icon, so it is left unchanged.
            if (_Parent.IsSpecialControllerWaitingForMeasurement()) return;

            Image vImageOn;
            Image vImageOff;

            // The icon choice depends on the cached _Outline field, not the Outline property, so
            // it follows the last read or reset of that cache. Unknown orientation values throw.
            if (_Measuring == false)
            {
                vImageOn = null;
                vImageOff = null;
            }
            else if (_Outline != null)
            {
                switch (_Orientation)
                {
                    case ESurfaceOrientation.None:
                        vImageOn = null;
                        vImageOff = null;
                        break;

                    case ESurfaceOrientation.Slope:
                        vImageOn = _Reference1PointIconOn;
                        vImageOff = _Reference1PointIconOff;
                        break;

                    case ESurfaceOrientation.Horizontal:
                    case ESurfaceOrientation.Vertical:
                        vImageOn = _Reference3PointIconOn;
                        vImageOff = _Reference3PointIconOff;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                switch (_Orientation)
                {
                    case ESurfaceOrientation.None:
                        vImageOn = null;
                        vImageOff = null;
                        break;

                    case ESurfaceOrientation.Slope:
                        vImageOn = _Reference2PointIconOn;
                        vImageOff = _Reference2PointIconOff;
                        break;

                    case ESurfaceOrientation.Horizontal:
                    case ESurfaceOrientation.Vertical:
                        vImageOn = _Reference4PointIconOn;
                        vImageOff = _Reference4PointIconOff;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // No icon for this state (not measuring, or orientation None), so the waiting display
            // is cleared.
            if (vImageOn == null && vImageOff == null)
            {
                _Parent.ClearWaitingForMeasurement();
                return;
            }

            _Parent.SetWaitingForMeasurement(vImageOn, vImageOff);
        }

        #region Enable properties

        /// <summary>
        /// Only before a surface exists; enabled for a valid outline or one with more than two
        /// border lines, e.g. three lines that are not yet valid.
        /// </summary>
        private bool GetEnableCloseOutline()
        {
            return (ProjectionSurface == null)
                   && (Outline.IsValid || Outline.BorderLines.Count > 2);
        }

        /// <summary>
        /// While an outline exists, a point can be cleared if no line is active or the active line
        /// itself can be cleared, and never when the point is an inner vertex of the outline. Once
        /// a surface exists, it can be cleared if it touches no border line, or if the active line
        /// is not a border line.
        /// </summary>
        private bool GetEnableClearPoint()
        {
            // Get the last point (whether being active or not)
            CPoint vLastPoint = _Parent.ActivePoint;

            if (vLastPoint == null) { return false; }

            // Active
            CLine vActiveLine = _Parent.ActiveMeasurement as CLine;

            if (Outline != null)
            {
                return (GetEnableClearLine() || vActiveLine == null)
                       && !Outline.IsInnerVertex(vLastPoint);
            }

            CProjectionSurface vProjectionSurface = ProjectionSurface;

            return (vActiveLine == null && !IsInLines(vLastPoint, vProjectionSurface.BorderLines))
                   || (vActiveLine != null && vProjectionSurface != null
                       && !vProjectionSurface.BorderLines.Contains(vActiveLine));
        }

        /// <summary>
        /// A point counts as on a line only when it equals that line's start or end point; an empty
        /// sequence gives false.
        /// </summary>
        private bool IsInLines(CPoint p_Point, IEnumerable<CLine> p_Lines)
        {
            foreach (CLine vLine in p_Lines)
            {
                if (vLine.StartPoint.Equals(p_Point) || vLine.EndPoint.Equals(p_Point))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Disabled while grid analysis is in any state other than Undefined. Otherwise cutting
        /// needs an active line, an existing surface, and a line that is not one of the surface's
        /// borders.
        /// </summary>
        internal bool GetEnableCutLine()
        {
            if (_Parent.AnalizeGridState != EAnalizeGridState.Undefined)
            {
                return false;
            }

            CLine vActiveLine = _Parent.ActiveMeasurement as CLine;

            if (vActiveLine == null) { return false; }

            CProjectionSurface vProjectionSurface = ProjectionSurface;

            return vProjectionSurface != null && !vProjectionSurface.BorderLines.Contains(vActiveLine);
        }

        /// <summary>
        /// Same gating as GetEnableCutLine. Without a surface, only the outline's first or last
        /// line or a line outside the outline may be cleared, so lines in the middle of the chain
        /// are excluded.
        /// </summary>
        private bool GetEnableClearLine()
        {
            if (_Parent.AnalizeGridState != EAnalizeGridState.Undefined)
            {
                return false;
            }

            CLine vActiveLine = _Parent.ActiveMeasurement as CLine;
            
            if (vActiveLine == null) { return false; }

            CProjectionSurface vProjectionSurface = ProjectionSurface;

            if (vProjectionSurface != null)
            {
                return !vProjectionSurface.BorderLines.Contains(vActiveLine);
            }

            COutlineBuilder vOutline = Outline;

            CLine vStartLine = vOutline.GetStartLine();
            CLine vLastLine = vOutline.GetLastLine();

            // An outline without a start or last line has no protected lines, so any active line
            // may be cleared.
            if (vStartLine == null || vLastLine == null)
            {
                return true;
            }

            return vActiveLine.Equals(vStartLine) || vActiveLine.Equals(vLastLine) || !vOutline.Contains(vActiveLine);
        }

        #endregion

        #region Tool functions

        /// <summary>
        /// Invalid outlines are ignored. An open outline is closed with a line that joins its free
        /// ends: an existing line between those points is reused, or a new one is created and
        /// stored with the surface.
        /// </summary>
        private void ToolCloseOutline()
        {
            COutlineBuilder vOutline = Outline;

            if (vOutline.IsValid)
            {
                List<CMeasurement> vNewMeasurements = new List<CMeasurement>();
                if (!vOutline.IsClosed)
                {
                    CTemporaryLine vFinalLine = vOutline.GetClosingLine();
                    if (vFinalLine != null)
                    {
                        CLine vClosingLine = _Parent.MeasurementFile.Measurements.GetLine(vFinalLine.StartPoint,
                            vFinalLine.EndPoint, true);
                        if (vClosingLine == null)
                        {
                            vClosingLine = new CLine(vFinalLine);
                            vNewMeasurements.Add(vClosingLine);
                        }

                        // The undo point is set before the closing line goes into the outline, so
                        // undo returns to the open outline.
                        _Parent.MeasurementFile.SetUndoPoint();
                        vOutline.AddBorderLine(vClosingLine);

                        CompleteOutline(vOutline, vNewMeasurements);
                    }
                    else
                    {
                        // Returns before the assistant, so no further-points hint follows a failed
                        // close.
                        _Logger.Warn("Trying to close invalid outline!");
                        return;
                    }
                }
                else
                {
                    // An already closed outline is completed with an undo point set by
                    // CompleteOutline itself.
                    CompleteOutline(vOutline, vNewMeasurements, true);
                }

                // The slope assistant is shown for every orientation on this path.
                CPopupHelper.ShowAssistantIfEnabledAsync(this, CPopupId.Assistant_FurtherReferencePointsSlope);
            }
        }

        private void ToolClearLine()
        {
            // The outline and surface are reconciled afterwards because cutting may remove lines
            // they reference.
            _Parent.BaseCutLine(true);

            CheckOutline();
            CheckSurface();
            UpdateToolState();
        }

        private void ToolUndoRedo()
        {
            // The tool's locked state marks that redo is pending, so one button toggles between
            // redo and undo.
            if (_Tools[8].Locked)
            {
                _Parent.BaseRedo();
            }
            else
            {
                _Parent.BaseUndo();
            }

            UpdateToolState();
        }

        private void ToolClear()
        {
            // Only the point and line entries follow the current enable rules; the other options
            // are passed as disabled.
            CClearPopup vClearPopup = new CClearPopup(
                this,
                "clear.clear",
                GetEnableClearPoint(),
                GetEnableClearLine(),
                false,
                false,
                false,
                false,
                false);

            // Blocks this work item until the user picks an entry; the entry is identified by its
            // text key.
            SyncObject<CMessageResult> vAsyncResult = CDispatcher.Instance.SendMessageAsync(vClearPopup);
            vAsyncResult.Synchronize();

            CMessageResultList vResult = (CMessageResultList)vAsyncResult.Result;

            if (vResult.Result.Text == "popups.4100.list_clear_line")
            {
                ToolClearLine();
            }
            else if (vResult.Result.Text == "popups.4100.list_clear_point")
            {
                _Parent.BaseClearPoint();
            }

            // Runs even when nothing was chosen, so outline and surface stay consistent with the
            // file.
            CheckOutline();
            CheckSurface();
            UpdateToolState();
        }

        /// <summary>
        /// The reference is defined: go on with the alignment.
        /// </summary>
        private void ToolNext()
        {
            // Measuring is switched off before the icon update so the waiting icon is cleared
            // before alignment starts.
            _Measuring = false;
            UpdateDistStateIcon();

            _Parent.CloseViewfinder();
            _Parent.StartAlign();
        }

        #endregion

        #endregion

        protected override void InitTools()
        {
            // Slots 5 and 6 stay null; UpdateToolState touches only the filled slots.
            _Tools = new CAppTool[CAppTool.MaxTools];

            _Tools[1] = new CAppTool(CImageLoader.Load("./images/app/projector/tool", "projector_1.png"), ToolCloseOutline, _WorkItemQueue);
            _Tools[2] = new CAppTool(CImageLoader.Load("./images/app/projector/tool", "projector_2.png"), _Parent.ToolBaseMovePrev, _WorkItemQueue);
            _Tools[3] = new CAppTool(CImageLoader.Load("./images/app/projector/tool", "projector_3.png"), _Parent.ToolBaseMoveNext, _WorkItemQueue);
            _Tools[4] = new CAppTool(CImageLoader.Load("./images/app/projector/tool", "projector_4.png"), ToolNext, _WorkItemQueue);
            _Tools[5] = null;
            _Tools[6] = null;
            _Tools[7] = new CAppTool(CImageLoader.Load("./images/app/projector/tool", "projector_7.png"), ToolClearLine, _WorkItemQueue);
            // The second image is the locked variant that ToolUndoRedo reads as redo mode.
            _Tools[8] = new CAppTool(CImageLoader.Load("./images/app/projector/tool", "projector_8.png"), ToolUndoRedo, CImageLoader.Load("./images/app/projector/tool", "projector_8lock.png"), _WorkItemQueue);
            _Tools[9] = new CAppTool(CImageLoader.Load("./images/app/projector/tool", "projector_9.png"), ToolClear, _WorkItemQueue);
        }

        #region Projection Update

        /// <summary>
        /// This method just sets the projection which is needed now to get the proper points for the laser.
        /// It doesn't mean that the outline is completed.
        /// </summary>
        private void UpdateProjection()
        {
            // Sets the projection only; a surface, once present, takes precedence over any open
            // outline.
            ITransformation3DTo2D vProjection;

            if (ProjectionSurface != null)
            {
                vProjection = ProjectionSurface.Projection;
            }
            else
            {
                COutlineBuilder vOutlineBuilder = Outline;

                // Reading Outline here may create and store a new builder when neither a surface
                // nor a builder exists yet.
                vProjection = vOutlineBuilder.GetProjection(-1);
            }

            _Parent.Projection = vProjection;
        }

        #endregion

        private void CheckOutline()
        {
            COutlineBuilder vOutlineBuilder = Outline;
            CMeasurementFile vMeasurementFile = _Parent.MeasurementFile;

            if (vOutlineBuilder != null)
            {
                // Missing lines are collected first and removed afterwards, so BorderLines is not
                // changed while it is being enumerated.
                List<CLine> vMissingLines = new List<CLine>();
                foreach (CLine vTempLine in vOutlineBuilder.BorderLines)
                {
                    CLine vLine = (CLine)vMeasurementFile.FindInCurrentMemento(vTempLine);
                    // A line is dropped when the current memento no longer holds it or holds it as
                    // deleted, e.g. after an undo or a cut.
                    if (vLine == null || vLine.Deleted)
                    {
                        vMissingLines.Add(vTempLine);
                    }
                }

                if (vMissingLines.Count > 0)
                {
                    foreach (CLine vLine in vMissingLines)
                    {
                        vOutlineBuilder.RemoveBorderLine(vLine, false);
                    }

                    // Listeners are notified only when at least one line was removed.
                    vMeasurementFile.NotifyModelChanged();
                }
            }
        }

        private void CheckSurface()
        {
            CProjectionSurface vSurface = ProjectionSurface;
            CMeasurementFile vMeasurementFile = _Parent.MeasurementFile;

            List<CLine> vNewBorderLines = new List<CLine>();
            if (vSurface != null)
            {
                foreach (CLine vTempLine in vSurface.BorderLines)
                {
                    CLine vLine = (CLine) vMeasurementFile.FindInCurrentMemento(vTempLine);
                    if (vLine != null && !vLine.Deleted)
                    {
                        vNewBorderLines.Add(vLine);
                    }
                }

                // If any border line is gone, the surface is deleted and replaced by a new builder
                // holding the remaining lines. For example, a surface with four border lines, one
                // of them undone, becomes an open outline of three lines.
                if (vNewBorderLines.Count < vSurface.BorderLines.Count)
                {
                    vMeasurementFile.DeleteMeasurement(vSurface, false, false);
                    _Outline = new COutlineBuilder();
                    if (vMeasurementFile.CurrentSensorLocation != null)
                    {
                        _Outline.SensorLocation = vMeasurementFile.CurrentSensorLocation.Location;
                    }
                    foreach (CLine vNewBorderLine in vNewBorderLines)
                    {
                        _Outline.AddBorderLine(vNewBorderLine);
                    }

                    // Added to the file so the Outline property finds this builder as the last
                    // one.
                    vMeasurementFile.AddMeasurement(_Outline);
                }
            }
        }
    }
}
