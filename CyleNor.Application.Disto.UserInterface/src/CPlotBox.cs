/*
 * Renders the measurement sketch inside a Windows Forms control and turns pointer input into
 * selection, dragging, snapping and panning. OnPaint draws through two off-screen bitmaps: the
 * measurement layer is redrawn only when no drag is in progress, then copied into the main buffer
 * where the proposed or drag line is drawn on top, and the result is copied to the screen. Touch
 * and pen events are converted into synthetic left-button MouseEventArgs whose Clicks field
 * carries a negative sentinel, so one set of mouse handlers serves every device and the snap
 * radius can be widened for coarser pointers. Mouse-down hit-tests in a fixed priority and may
 * start a drag; mouse-move updates snap candidates or pans; mouse-up commits the snap through the
 * controller and clears the drag state. One timer turns a still press into a right-click, and
 * another toggles a blink flag for the active projection point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using log4net;
using Windows7.Multitouch;
using Windows7.Multitouch.WinForms;
using CyleNor.Application.Common;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.UserInterface.Common;

namespace CyleNor.Application.Disto.UserInterface
{
    /// <summary>
    /// Owns the plotter, both bitmap buffers and the drag state; the controller is not stored but
    /// looked up through the parent IView each time it is needed, so drawing and input depend on
    /// being hosted in such a parent.
    /// </summary>
    public class CPlotBox : UserControl
    {
        /// <summary>
        /// Pointer travel in pixels, per axis, that still counts as holding still; moving farther
        /// stops the long-press timer. Example: press at (100,100), move to (104,100) gives a delta
        /// of 4 &gt; 3, so no synthetic right-click follows.
        /// </summary>
        private const int _MaxPointerMove = 3;
        /// <summary>
        /// Sentinels written into MouseEventArgs.Clicks by the touch and pen adapters and copied to
        /// _DownPointer on mouse-down; real mouse presses carry a positive click count, so
        /// GetSnapRadiusFactor and OnMouseUp can tell the device apart.
        /// </summary>
        private const int _TouchDown = -1;
        private const int _PenDown = -2;

        /// <summary>
        /// Created only when the platform reports multi-touch support; otherwise it stays null and
        /// only the plain mouse events are wired.
        /// </summary>
        private TouchHandler _TouchHandler;
        /// <summary>
        /// Device of the current press: _TouchDown, _PenDown or a real click count; reset to 0 on
        /// every mouse-up, which brings the snap factor back to 1.
        /// </summary>
        private int _DownPointer;
        private CPlotter _Plotter;
        /// <summary>
        /// Fetched from the controller on every paint that reaches the plotting branch and kept for
        /// the hit tests in the input handlers that run between paints; null until the first such
        /// paint.
        /// </summary>
        private CProjectedMeasurementCollection _ProjectedMeasurements;
        private readonly ILog _Logger;
        /// <summary>
        /// _BackBuffer holds the composed frame; _MeasurementsBackBuffer caches the measurement
        /// layer so it need not be redrawn on every pointer move during a drag. Both are recreated
        /// at the client size on each resize.
        /// </summary>
        private Image _BackBuffer;
        private Image _MeasurementsBackBuffer;
        private ITransformation3DTo2D _Projection;
        private EDragMode _DragMode;
        /// <summary>
        /// Start and current drag positions are in plot coordinates, converted from pixels by
        /// _Plotter.Point2D, and are compared with the plotter's snap radius in those units.
        /// </summary>
        private CPoint2D _StartDragLocation;
        private CPoint2D _CurrentDragLocation;
        private CMeasurement _DraggingMeasurement;
        /// <summary>
        /// Points under the pointer during a point or line drag; only the first entry is drawn as
        /// the target, while the whole list goes to the controller on release. Null means nothing
        /// to snap to.
        /// </summary>
        private List<CPoint> _SnapPoints;
        /// <summary>
        /// Cloud point under the pointer during a cloud-point drag; null when none is near or when
        /// it equals the builder's line start.
        /// </summary>
        private CPoint2D _SnapCloudPoint;
        /// <summary>
        /// Pixel position of the press; during panning it is moved to the latest pointer position
        /// after every step, so each pan applies only the offset since the previous move.
        /// </summary>
        private Point _MouseDownStartLocation;
        private Point _MouseLocation;
        /// <summary>
        /// Set when a left press is accepted and cleared on release; a second press while it is set
        /// is ignored.
        /// </summary>
        private bool _IsLeftMouseDown;
        private bool _IsPanningActive;
        /// <summary>
        /// Rectangle returned by the plotter for the distance label drawn in PaintDimensionToLine;
        /// a release inside it, while an alignment builder exists, is reported to the controller.
        /// </summary>
        private Rectangle _DimensionTextRect;
        /// <summary>
        /// Flipped by the blink timer and passed to the plotter, so the active projection point and
        /// the marked base point alternate between two appearances.
        /// </summary>
        private bool _ProjectionPointBlinkFlag;
        private IContainer components;
        private Timer _MouseDownTimer;
        private Timer _BlinkTimer;

        /// <summary>
        /// Setting a different transformation repaints the control; assigning the instance already
        /// held does nothing, since interface operands are compared by reference.
        /// </summary>
        public ITransformation3DTo2D Projection
        {
            get { return _Projection; }
            set
            {
                if (_Projection != value)
                {
                    _Projection = value;
                    ModelChanged();
                }
            }
        }

        public CPlotter Plotter
        {
            get { return _Plotter; }
        }

        /// <summary>
        /// Cleared when the user pans while zoomed so automatic panning to the active item does not
        /// undo the manual view; set again when the zoom multiplicator returns to 1.
        /// </summary>
        private bool _IsAutomaticPanningEnabled = true;

        public CPlotBox()
        {
            InitializeComponent();
            // Inset of the plotting frame in pixels, used for the empty frame in OnPaint and
            // passed to the plotter on every Initialize.
            Margin = new Padding(20, 20, 20, 20);
            // Creates the two bitmaps for the initial size so OnPaint has buffers before any
            // Resize event arrives.
            OnPlotBoxResize(this, null);
            // Without a configuration instance the long-press delay keeps the 500 ms set in
            // InitializeComponent and no input handlers are attached at all.
            if (CConfiguration.Instance != null)
            {
                _MouseDownTimer.Interval = CConfiguration.Instance.SystemSettings.TimerLongPressDelay;
                SetupEventHandlers(CConfiguration.Instance.Platform.IsMultiTouchReady);
            }
            _Logger = LogManager.GetLogger(EPackages.Application.ToString());
        }

        /// <summary>
        /// Touch and pen events are translated into mouse events and forwarded to the same handlers
        /// the mouse uses; the mouse events are wired in either case.
        /// </summary>
        private void SetupEventHandlers(bool p_HasMultitouch)
        {
            if (p_HasMultitouch)
            {
                _TouchHandler = Factory.CreateHandler<TouchHandler>(this);
                _TouchHandler.TouchDown += OnTouchDownHandler;
                _TouchHandler.TouchMove += OnTouchMoveHandler;
                _TouchHandler.TouchUp += OnTouchUpHandler;
                _TouchHandler.PenDown += OnPenDown;
                _TouchHandler.PenUp += OnPenUp;
            }
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            Click += OnClick;
        }

        /// <summary>
        /// When raised off the UI thread, Invoke re-enters this method on the control's thread
        /// before any control, timer or controller state is touched.
        /// </summary>
        private void OnPenDown(object p_Sender, PenEventArgs p_EventArgs)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler<PenEventArgs>(OnPenDown), p_Sender, p_EventArgs);
                return;
            }
            // GetMouseEventArgs ignores the pen arguments and uses the cursor position converted
            // to client coordinates.
            OnMouseDown(p_Sender, GetMouseEventArgs(p_EventArgs));
        }

        private void OnPenUp(object p_Sender, PenEventArgs p_EventArgs)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler<PenEventArgs>(OnPenUp), p_Sender, p_EventArgs);
                return;
            }
            OnMouseUp(p_Sender, GetMouseEventArgs(p_EventArgs));
        }

        /// <summary>
        /// Forwards a touch contact as a left-button press carrying the _TouchDown sentinel; touch
        /// up and move below are forwarded the same way.
        /// </summary>
        private void OnTouchDownHandler(object p_Sender, TouchEventArgs p_TouchEventArgs)
        {
            OnMouseDown(p_Sender, GetMouseEventArgs(p_TouchEventArgs));
        }

        private void OnTouchUpHandler(object p_Sender, TouchEventArgs p_TouchEventArgs)
        {
            OnMouseUp(p_Sender, GetMouseEventArgs(p_TouchEventArgs));
        }

        private void OnTouchMoveHandler(object p_Sender, TouchEventArgs p_TouchEventArgs)
        {
            OnMouseMove(p_Sender, GetMouseEventArgs(p_TouchEventArgs));
        }

        /// <summary>
        /// Builds a left-button event whose Clicks is _PenDown; none of the pen event's own data is
        /// read.
        /// </summary>
        private MouseEventArgs GetMouseEventArgs(PenEventArgs p_PenEventArgs)
        {
            Point location = GetCurrentMouseLocation();
            return new MouseEventArgs(MouseButtons.Left, _PenDown, location.X, location.Y, 0);
        }

        /// <summary>
        /// Converts the screen cursor position into client coordinates by subtracting the control's
        /// screen origin. Example: cursor at (500,300) with the control's origin at (200,100) gives
        /// (300,200).
        /// </summary>
        private Point GetCurrentMouseLocation()
        {
            Point origin = PointToScreen(Point.Empty);
            int x = MousePosition.X - origin.X;
            int y = MousePosition.Y - origin.Y;
            return new Point(x, y);
        }

        /// <summary>
        /// Touch coordinates are divided by a factor derived from the handler's DPI before use.
        /// Example: DpiX 120 gives a factor of 0.8, so a touch at x 240 becomes 300.
        /// </summary>
        private MouseEventArgs GetMouseEventArgs(TouchEventArgs p_TouchEventArgs)
        {
            int x = (int)(p_TouchEventArgs.Location.X / GetScalingFactor(_TouchHandler.DpiX));
            int y = (int)(p_TouchEventArgs.Location.Y / GetScalingFactor(_TouchHandler.DpiY));
            return new MouseEventArgs(MouseButtons.Left, _TouchDown, x, y, 0);
        }

        /// <summary>
        /// Returns 1 when the DPI exceeds 100 by less than 0.1, otherwise (100 - excess) / 100.
        /// Examples: 96 gives a negative excess and therefore 1; 144 gives an excess of 44 and a
        /// factor of 0.56.
        /// </summary>
        private float GetScalingFactor(float p_Dpi)
        {
            float excess = p_Dpi - 100f;
            if (excess < 0.1)
            {
                return 1f;
            }
            return (100f - excess) / 100f;
        }

        /// <summary>
        /// Multiplier for the plotter's snap radius: 5 for touch, 3 for pen and 1 for the mouse, so
        /// coarser pointers hit items from farther away. It reflects the device only between a
        /// press and its release, since mouse-up resets _DownPointer.
        /// </summary>
        private int GetSnapRadiusFactor()
        {
            if (_DownPointer == _TouchDown)
            {
                return 5;
            }
            if (_DownPointer == _PenDown)
            {
                return 3;
            }
            return 1;
        }

        /// <summary>
        /// Left empty so the background is not erased before painting; OnPaint covers the whole
        /// client area with the buffered image.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs p_EventArgs)
        {
        }

        protected override void OnPaint(PaintEventArgs p_EventArgs)
        {
            CDistoController controller = GetController();
            CMeasurementFile measurementFile = controller.MeasurementFile;
            // Without a plotter or a measurement file the buffers are bypassed and the control is
            // painted directly.
            if (_Plotter == null || measurementFile == null)
            {
                Pen pen = new Pen(Color.Black);
                p_EventArgs.Graphics.Clear(BackColor);
                // Without a plotter only a frame inset by Margin is drawn; with a plotter but no
                // file the area is only cleared.
                if (_Plotter == null)
                {
                    p_EventArgs.Graphics.DrawLine(pen, Margin.Left, Margin.Top, Width - Margin.Right, Margin.Top);
                    p_EventArgs.Graphics.DrawLine(pen, Width - Margin.Right, Margin.Top, Width - Margin.Right, Height - Margin.Bottom);
                    p_EventArgs.Graphics.DrawLine(pen, Width - Margin.Right, Height - Margin.Bottom, Margin.Left, Height - Margin.Bottom);
                    p_EventArgs.Graphics.DrawLine(pen, Margin.Left, Height - Margin.Bottom, Margin.Left, Margin.Top);
                }
                pen.Dispose();
                return;
            }

            using (Graphics backBufferGraphics = Graphics.FromImage(_BackBuffer))
            {
                // Fetched anew on every paint and stored in the field so the input handlers
                // hit-test against what was last drawn.
                _ProjectedMeasurements = controller.GetProjectedMeasurements();
                // Holds the collection's monitor while both the measurement layer and the proposed
                // line read it.
                lock (_ProjectedMeasurements)
                {
                    CMeasurement activeMeasurement = controller.ActiveMeasurement;
                    CPoint activePoint = controller.ActivePoint;
                    CTemporaryLine proposedLine = controller.ProposedLine;
                    // During a drag the measurement layer stays as last painted, so each pointer
                    // move only recombines the cached layer with the drag line.
                    if (_DragMode == EDragMode.None)
                    {
                        using (Graphics measurementsGraphics = Graphics.FromImage(_MeasurementsBackBuffer))
                        {
                            PaintMeasurements(measurementsGraphics, controller, measurementFile, activePoint, activeMeasurement);
                        }
                    }
                    // The cached layer is copied first so the proposed or drag line is drawn over
                    // it in the composed buffer and never enters the cache.
                    backBufferGraphics.DrawImageUnscaled(_MeasurementsBackBuffer, 0, 0);
                    PaintProposedLine(backBufferGraphics, activeMeasurement, activePoint, proposedLine);
                }
                p_EventArgs.Graphics.DrawImageUnscaled(_BackBuffer, 0, 0);
            }
        }

        /// <summary>
        /// Draws the whole measurement layer in one of three layouts: a reference-height-only view,
        /// a view of the first baseline point, or the full sketch. In the full sketch the call
        /// order sets the stacking: sensor and reference heights, areas, lines and circles,
        /// projector items, angles, secure points, then the open builder or active item, and points
        /// last.
        /// </summary>
        private void PaintMeasurements(Graphics p_Graphics, CDistoController p_Controller, CMeasurementFile p_MeasurementFile, CPoint p_ActivePoint, CMeasurement p_ActiveMeasurement)
        {
            CSensorLocation sensorLocation = p_MeasurementFile.CurrentSensorLocation;
            CReferenceHeight referenceHeight = p_MeasurementFile.GetFirstMeasurement<CReferenceHeight>();
            CReferenceHeightBuilder referenceHeightBuilder = p_MeasurementFile.GetFirstMeasurement<CReferenceHeightBuilder>();
            CMeasurementBuilder openBuilder = p_Controller.OpenMeasurementBuilder;
            bool isCloudPointSelectable = p_MeasurementFile.IsCloudPointSelectable;
            p_Graphics.Clear(BackColor);
            int realMeasurementCount = _ProjectedMeasurements.RealMeasurementCount;
            int pointCount = _ProjectedMeasurements.GetMeasurementCount(typeof(CPoint));

            // Ground view with no points yet but a reference height or its builder: only the
            // sensor and the height marker are drawn.
            if (pointCount == 0 && (referenceHeight != null || referenceHeightBuilder != null) && _Projection.IsGroundView)
            {
                PaintOnlyReferenceHeight(p_Graphics, referenceHeight, referenceHeightBuilder);
                return;
            }

            // With a single point and no sensor location yet, the sensor position is rebuilt from
            // that point's own sensor reading.
            if (pointCount == 1 && sensorLocation == null)
            {
                PaintFirstPointOfBaseline(p_Graphics, referenceHeight, p_ActiveMeasurement);
                return;
            }

            if (realMeasurementCount > 0)
            {
                // The extent of everything to show comes from the controller, which also receives
                // the plotter's ZoomAll state and whether cloud points are selectable.
                CDimension2D sketchDimension = p_Controller.GetSketchDimension(_ProjectedMeasurements, _Projection, sensorLocation, isCloudPointSelectable, _Plotter.ZoomAll);
                // Nothing further is plotted when Initialize returns false, and the layer stays
                // cleared.
                if (_Plotter.Initialize(p_Graphics, sketchDimension, Size, Margin))
                {
                    // Runs after Initialize so the pan to the active item uses the scale just
                    // computed.
                    if (_IsAutomaticPanningEnabled)
                    {
                        AutomaticPan(p_ActivePoint, p_ActiveMeasurement);
                    }
                    if (sensorLocation != null)
                    {
                        PaintSensor(sensorLocation);
                    }
                    if (referenceHeight != null)
                    {
                        PaintReferenceHeight(referenceHeight);
                    }
                    if (referenceHeightBuilder != null)
                    {
                        PaintReferenceHeightBuilder(referenceHeightBuilder);
                    }
                    if (p_Controller.IsAreaVolVisible)
                    {
                        PaintAreaAndVolumes(p_Controller.IsAreaSlopeVisible);
                    }
                    PaintLinesAndCircles(p_ActiveMeasurement);
                    PaintProjectorItems(p_ActiveMeasurement, p_ActivePoint, isCloudPointSelectable, _ProjectedMeasurements.GetDimension2D(_Projection, false));
                    if (p_Controller.IsAngleVisible)
                    {
                        PaintAngle(p_ActiveMeasurement);
                    }
                    PaintSecurePoints();
                    // An open builder takes precedence over the active measurement, and only one
                    // of a sequence, outline or CAD builder is drawn.
                    if (openBuilder != null)
                    {
                        if (openBuilder is CSequenceBuilder)
                        {
                            PaintSequence(((CSequenceBuilder)openBuilder).Items);
                        }
                        else if (openBuilder is COutlineBuilder)
                        {
                            PaintOutlineBuilder((COutlineBuilder)openBuilder);
                        }
                        else if (openBuilder is CCadBuilder)
                        {
                            PaintCadBuilder((CCadBuilder)openBuilder);
                        }
                    }
                    else if (p_ActiveMeasurement is CSequence)
                    {
                        PaintSequence(((CSequence)p_ActiveMeasurement).Items);
                    }
                    else if (p_ActiveMeasurement is CScan)
                    {
                        PaintScan((CScan)p_ActiveMeasurement);
                    }
                    else if (p_ActiveMeasurement is CProjectionSetOut)
                    {
                        PaintSurfaceScan((CProjectionSetOut)p_ActiveMeasurement);
                    }
                    else if (p_ActiveMeasurement is CAreaVol)
                    {
                        PaintActiveArea((CAreaVol)p_ActiveMeasurement, p_Controller.IsAreaSlopeVisible);
                    }
                    // Points are drawn last so they stay on top of lines, areas and clouds.
                    PaintPoints(_ProjectedMeasurements, p_ActivePoint);
                }
            }
            else
            {
                // With no real measurements the plotter is still initialised, with no extent, over
                // the cleared layer.
                _Plotter.Initialize(p_Graphics, null, Size, Margin);
            }
        }

        /// <summary>
        /// Pans to the first of: the active point, or the centre of an active area, scan or
        /// set-out; any other active measurement leaves the view unchanged.
        /// </summary>
        private void AutomaticPan(CPoint p_ActivePoint, CMeasurement p_ActiveMeasurement)
        {
            if (p_ActivePoint != null)
            {
                _Plotter.Panning(p_ActivePoint.ModelPoint.ToPoint2D(_Projection));
                return;
            }
            if (p_ActiveMeasurement is CAreaVol)
            {
                CPoint2D center = ((CAreaVol)p_ActiveMeasurement).GetCenter(_Projection);
                _Plotter.Panning(center);
                return;
            }
            if (p_ActiveMeasurement is CScan)
            {
                CPoint2D center = ((CScan)p_ActiveMeasurement).GetCenter(_Projection);
                _Plotter.Panning(center);
                return;
            }
            if (p_ActiveMeasurement is CProjectionSetOut)
            {
                CPoint2D center = ((CProjectionSetOut)p_ActiveMeasurement).GetCenter(_Projection);
                _Plotter.Panning(center);
            }
        }

        /// <summary>
        /// The second argument selects the ground-view sensor symbol in the plotter.
        /// </summary>
        private void PaintSensor(CSensorLocation p_SensorLocation)
        {
            _Plotter.PlotSensor(p_SensorLocation.Location.ToPoint2D(_Projection), _Projection.IsGroundView);
        }

        /// <summary>
        /// Skipped while the reference height has no model point; the builder variant below follows
        /// the same rule.
        /// </summary>
        private void PaintReferenceHeight(CReferenceHeight p_ReferenceHeight)
        {
            if (p_ReferenceHeight.ModelPoint != null)
            {
                string text = CLocalization.Instance.GetLocalizedReferenceHeight(p_ReferenceHeight.ReferenceHeight, false);
                _Plotter.PlotReferenceHeight(p_ReferenceHeight.ModelPoint.ToPoint2D(_Projection), text, _Projection.IsGroundView);
            }
        }

        private void PaintReferenceHeightBuilder(CReferenceHeightBuilder p_ReferenceHeightBuilder)
        {
            if (p_ReferenceHeightBuilder.ModelPoint != null)
            {
                string text = CLocalization.Instance.GetLocalizedReferenceHeight(p_ReferenceHeightBuilder.ReferenceHeight, false);
                _Plotter.PlotReferenceHeightBuilder(p_ReferenceHeightBuilder.ModelPoint.ToPoint2D(_Projection), text);
            }
        }

        /// <summary>
        /// Draws every non-deleted line and circle, passing whether it equals the active
        /// measurement; lines also pass their automatic-measurement flag.
        /// </summary>
        private void PaintLinesAndCircles(CMeasurement p_ActiveMeasurement)
        {
            foreach (CMeasurement measurement in _ProjectedMeasurements)
            {
                if (measurement.Deleted)
                {
                    continue;
                }
                if (measurement is CLine)
                {
                    CLine line = (CLine)measurement;
                    CPoint2D start = line.StartPoint.ModelPoint.ToPoint2D(_Projection);
                    CPoint2D end = line.EndPoint.ModelPoint.ToPoint2D(_Projection);
                    _Plotter.PlotLine(start, end, line.Equals(p_ActiveMeasurement), line.IsAutomaticMeasurement);
                }
                else if (measurement is CCircle)
                {
                    CCircle circle = (CCircle)measurement;
                    CPoint2D center = circle.Center.ModelPoint.ToPoint2D(_Projection);
                    _Plotter.PlotCircle(center, circle.Radius, circle.Equals(p_ActiveMeasurement));
                }
            }
        }

        /// <summary>
        /// Hands every projection surface to the per-surface overload, which returns early for all
        /// but the active one.
        /// </summary>
        private void PaintProjectionSurface(CMeasurement p_ActiveMeasurement)
        {
            foreach (CMeasurement measurement in _ProjectedMeasurements)
            {
                CProjectionSurface surface = measurement as CProjectionSurface;
                if (surface != null)
                {
                    PaintProjectionSurface(surface, surface.Equals(p_ActiveMeasurement));
                }
            }
        }

        /// <summary>
        /// An alignment builder without a set-out builder shows its cloud and, when cloud points
        /// are selectable, the distances from the base point to the active point and the active
        /// line. With a set-out builder the cloud is drawn from its alignment unless that alignment
        /// is missing or deactivated. The alignment-builder and deactivated branches stop the blink
        /// timer; the set-out overload of PaintCloud starts or stops it itself.
        /// </summary>
        private void PaintProjectorItems(CMeasurement p_ActiveMeasurement, CPoint p_ActivePoint, bool p_IsBasePointSelectable, CDimension2D p_ReferenceDimension)
        {
            PaintProjectionSurface(p_ActiveMeasurement);
            CAlignmentBuilder alignmentBuilder = _ProjectedMeasurements.GetLastMeasurement<CAlignmentBuilder>();
            CProjectionSetOutBuilder setOutBuilder = _ProjectedMeasurements.GetLastMeasurement<CProjectionSetOutBuilder>();
            // An alignment builder is used only when no set-out builder exists; if both exist, the
            // set-out path wins.
            if (alignmentBuilder != null && setOutBuilder == null)
            {
                _BlinkTimer.Enabled = false;
                PaintCloud(alignmentBuilder, p_ReferenceDimension);
                if (p_IsBasePointSelectable)
                {
                    PaintDimensionToPoint(p_ActivePoint, alignmentBuilder.BasePoint);
                    PaintDimensionToLine(p_ActiveMeasurement, alignmentBuilder.BasePoint, true);
                    PaintBasePoint(alignmentBuilder.BasePoint.ToPoint2D(_Projection));
                }
            }
            else if (setOutBuilder != null)
            {
                CAlignment alignment = setOutBuilder.Alignement;
                if (alignment != null && !alignment.IsDeActive)
                {
                    PaintCloud(setOutBuilder, p_IsBasePointSelectable);
                    if (p_IsBasePointSelectable)
                    {
                        PaintBasePoint(alignment.BasePoint.ToPoint2D(_Projection));
                    }
                }
                else
                {
                    _BlinkTimer.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Draws the perpendicular from the base point to the active line and labels it with the
        /// distance. The foot point lies on the infinite line; when it falls outside the segment,
        /// the nearer endpoint is passed as fixedPoint. Example: segment (0,0)–(10,0) with base
        /// (15,5) gives foot (15,0), distances 15 and 5; 15 exceeds the length 10, so end (10,0) is
        /// fixed and the label reads 5.
        /// </summary>
        private void PaintDimensionToLine(CMeasurement p_ActiveMeasurement, CModelPoint p_BasePoint, bool p_DrawBackground)
        {
            CLine line = p_ActiveMeasurement as CLine;
            if (line == null)
            {
                return;
            }
            CPoint2D start = line.StartPoint.ModelPoint.ToPoint2D(_Projection);
            CPoint2D end = line.EndPoint.ModelPoint.ToPoint2D(_Projection);
            double lineLength = start.GetDistance(end);
            CLine2D line2D = new CLine2D(start, end);
            CPoint2D basePoint = p_BasePoint.ToPoint2D(_Projection);
            double distanceToLine = line2D.GetDistance(basePoint);
            CLine2D orthogonal = line2D.GetOrthogonal(basePoint);
            CPoint2D footPoint = orthogonal.IntersectionWith(line2D);
            double distanceToStart = footPoint.GetDistance(start);
            double distanceToEnd = footPoint.GetDistance(end);
            CPoint2D fixedPoint = null;
            if (distanceToStart > lineLength || distanceToEnd > lineLength)
            {
                fixedPoint = distanceToStart < distanceToEnd ? start : end;
            }
            _Plotter.PlotDimensionLine(basePoint, footPoint, fixedPoint, true);
            string text = CLocalization.Instance.Units.GetFormattedDimensionValue(distanceToLine);
            CPoint2D intersection = orthogonal.IntersectionWith(line2D);
            // The label sits halfway between the base point and the foot point.
            CPoint2D textLocation = new CPoint2D((intersection.X + basePoint.X) / 2d, (intersection.Y + basePoint.Y) / 2d);
            // The returned rectangle is kept so a release on the label can be recognised in
            // OnMouseUp.
            _DimensionTextRect = _Plotter.PlotDimensionText(textLocation, text, p_DrawBackground);
        }

        /// <summary>
        /// Draws a labelled line from the base point to the active point; nothing is drawn without
        /// an active point.
        /// </summary>
        private void PaintDimensionToPoint(CPoint p_ActivePoint, CModelPoint p_BasePoint)
        {
            CPoint2D basePoint = p_BasePoint.ToPoint2D(_Projection);
            if (p_ActivePoint == null)
            {
                return;
            }
            CPoint2D activePoint = p_ActivePoint.ModelPoint.ToPoint2D(_Projection);
            double distance = basePoint.GetDistance(activePoint);
            string text = CLocalization.Instance.Units.GetFormattedDimensionValue(distance);
            // No line is drawn when the formatted distance has no digit 1–9, meaning it rounds to
            // zero in the current units.
            if (!IsZero(text))
            {
                _Plotter.PlotDimensionLine(basePoint, activePoint, null, false);
                CPoint2D textLocation = new CPoint2D((activePoint.X + basePoint.X) / 2d, (activePoint.Y + basePoint.Y) / 2d);
                _Plotter.PlotDimensionText(textLocation, text, false);
            }
        }

        /// <summary>
        /// Treats the text as zero when no character is a digit 1–9; signs, separators and unit
        /// letters are ignored. Example: "0.000 m" gives true, "0.010 m" gives false.
        /// </summary>
        private bool IsZero(string p_NumberText)
        {
            for (int index = 0; index < p_NumberText.Length; index++)
            {
                if (p_NumberText[index] >= '1' && p_NumberText[index] <= '9')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Draws an alignment builder's cloud: imported clouds also show their lines and circles, a
        /// chosen line is highlighted, and the points come last. Any exception is logged so the
        /// rest of the layer still paints.
        /// </summary>
        public void PaintCloud(CAlignmentBuilder p_AlignmentBuilder, CDimension2D p_ReferenceDimension)
        {
            try
            {
                CProjection projection = p_AlignmentBuilder.ProjectionSurface.Projection;
                // The points are fitted against the reference dimension passed by
                // PaintProjectorItems, the extent of the projected measurements.
                CPoint2D[] points = p_AlignmentBuilder.GetPoints2D(p_ReferenceDimension);
                bool isImportedCloud = p_AlignmentBuilder.PointCloud is CImportedPointCloud;
                if (isImportedCloud)
                {
                    List<CImportedLine> lines = p_AlignmentBuilder.GetLines2D();
                    List<CImportedCircle> circles = p_AlignmentBuilder.GetCircles2D();
                    foreach (CImportedLine line in lines)
                    {
                        _Plotter.PlotCloudLine(line.StartPoint, line.EndPoint);
                    }
                    foreach (CImportedCircle circle in circles)
                    {
                        _Plotter.PlotCloudCircle(circle.Center, circle.Radius);
                    }
                }
                if (p_AlignmentBuilder.LineStartPoint != null && p_AlignmentBuilder.LineEndPoint != null)
                {
                    _Plotter.PlotActiveCloudLine(p_AlignmentBuilder.LineStartPoint, p_AlignmentBuilder.LineEndPoint, isImportedCloud);
                }
                // Uses the cloud's own projection, not the sketch projection; surface-scan
                // builders get no base point.
                CPoint2D basePoint = p_AlignmentBuilder.ForSurfaceScan ? null : p_AlignmentBuilder.BasePoint.ToPoint2D(projection);
                _Plotter.PlotCloudPoints(points, null, basePoint, isImportedCloud);
            }
            catch (Exception exception)
            {
                _Logger.Error("Failed to paint point cloud", exception);
            }
        }

        /// <summary>
        /// Draws a finished alignment's grid, without an exception guard. While cloud points are
        /// selectable and a projection point is active the blink timer runs; otherwise it is
        /// stopped here.
        /// </summary>
        public void PaintCloud(CAlignment p_Alignment, bool p_IsCloudPointSelectable)
        {
            CProjection projection = p_Alignment.ProjectionSurface.Projection;
            bool isImportedCloud = p_Alignment.PointCloud is CImportedPointCloud;
            CPoint2D[] gridPoints = p_Alignment.GridPoints2D;
            CPoint2D basePoint = p_IsCloudPointSelectable ? p_Alignment.BasePoint.ToPoint2D(projection) : null;
            if (isImportedCloud)
            {
                List<CImportedLine> lines = p_Alignment.GetLines2D();
                List<CImportedCircle> circles = p_Alignment.GetCircles2D();
                foreach (CImportedLine line in lines)
                {
                    _Plotter.PlotCloudLine(line.StartPoint, line.EndPoint);
                }
                foreach (CImportedCircle circle in circles)
                {
                    _Plotter.PlotCloudCircle(circle.Center, circle.Radius);
                }
            }
            if (p_IsCloudPointSelectable && p_Alignment.ActiveProjectionPoint != null)
            {
                if (!_BlinkTimer.Enabled)
                {
                    _BlinkTimer.Enabled = true;
                }
                CPoint2D activeProjectionPoint = p_Alignment.ActiveProjectionPoint.ToPoint2D(p_Alignment.ProjectionSurface.Projection);
                _Plotter.PlotActiveProjectionPoint(activeProjectionPoint, _ProjectionPointBlinkFlag);
                // The marked base point is hidden only in the blink-on phase when it lies within
                // 0.001 of the active projection point, so at a shared location the display
                // alternates between the two symbols.
                if (!_ProjectionPointBlinkFlag || !p_Alignment.BasePoint.ToPoint2D(projection).IsInCircle(activeProjectionPoint, 0.001))
                {
                    _Plotter.PlotMarkedBasePoint(p_Alignment.BasePoint.ToPoint2D(projection));
                }
            }
            else if (_BlinkTimer.Enabled)
            {
                _BlinkTimer.Enabled = false;
            }
            _Plotter.PlotCloudPoints(gridPoints, null, basePoint, isImportedCloud);
        }

        /// <summary>
        /// Set-out variant: with selectable cloud points the full grid is drawn, otherwise the
        /// alignment's meander grid; points the set-out reports as failed are passed to the plotter
        /// alongside the grid.
        /// </summary>
        public void PaintCloud(CProjectionSetOutBuilder p_SetOut, bool p_IsCloudPointSelectable)
        {
            CAlignment alignment = p_SetOut.Alignement;
            CProjection projection = alignment.ProjectionSurface.Projection;
            bool isImportedCloud = alignment.PointCloud is CImportedPointCloud;
            CPoint2D[] gridPoints = p_IsCloudPointSelectable ? alignment.GridPoints2D : alignment.GetMeanderGrid();
            CPoint2D[] failedPoints = p_SetOut.GetFailedCloudPoints();
            CPoint2D basePoint = p_IsCloudPointSelectable ? alignment.BasePoint.ToPoint2D(projection) : null;
            if (isImportedCloud)
            {
                List<CImportedLine> lines = alignment.GetLines2D();
                List<CImportedCircle> circles = alignment.GetCircles2D();
                foreach (CImportedLine line in lines)
                {
                    _Plotter.PlotCloudLine(line.StartPoint, line.EndPoint);
                }
                foreach (CImportedCircle circle in circles)
                {
                    _Plotter.PlotCloudCircle(circle.Center, circle.Radius);
                }
            }
            if (p_IsCloudPointSelectable && alignment.ActiveProjectionPoint != null)
            {
                if (!_BlinkTimer.Enabled)
                {
                    _BlinkTimer.Enabled = true;
                }
                CPoint2D activeProjectionPoint = alignment.ActiveProjectionPoint.ToPoint2D(alignment.ProjectionSurface.Projection);
                _Plotter.PlotActiveProjectionPoint(activeProjectionPoint, _ProjectionPointBlinkFlag);
                // Same blink rule as the alignment overload: the base point is hidden only when
                // the flag is on and it coincides with the active projection point.
                if (!_ProjectionPointBlinkFlag || !alignment.BasePoint.ToPoint2D(projection).IsInCircle(activeProjectionPoint, 0.001))
                {
                    _Plotter.PlotMarkedBasePoint(alignment.BasePoint.ToPoint2D(projection));
                }
            }
            else if (_BlinkTimer.Enabled)
            {
                _BlinkTimer.Enabled = false;
            }
            _Plotter.PlotCloudPoints(gridPoints, failedPoints, basePoint, isImportedCloud);
        }

        public void PaintBasePoint(CPoint2D p_BasePoint)
        {
            _Plotter.PlotCloudBasePoint(p_BasePoint);
        }

        /// <summary>
        /// Draws every non-deleted secure point together with its validity flag.
        /// </summary>
        private void PaintSecurePoints()
        {
            foreach (CMeasurement measurement in _ProjectedMeasurements)
            {
                if (!measurement.Deleted && measurement is CSecurePoint)
                {
                    CSecurePoint securePoint = (CSecurePoint)measurement;
                    CPoint2D location = securePoint.ModelPoint.ToPoint2D(_Projection);
                    _Plotter.PlotSecurePoint(location, securePoint.IsValid);
                }
            }
        }

        /// <summary>
        /// Draws only the line items of the active scan, each guarded separately so one broken line
        /// is logged and skipped, then labels the scan's centre with its index string.
        /// </summary>
        private void PaintScan(CScan p_Scan)
        {
            IList<CMeasurement> items = p_Scan.Items;
            foreach (CMeasurement item in items)
            {
                CLine line = item as CLine;
                if (line == null)
                {
                    continue;
                }
                try
                {
                    CPoint2D start = line.StartPoint.ModelPoint.ToPoint2D(_Projection);
                    CPoint2D end = line.EndPoint.ModelPoint.ToPoint2D(_Projection);
                    _Plotter.PlotScanLine(start, end, true, line.IsAutomaticMeasurement);
                }
                catch (Exception exception)
                {
                    _Logger.Error("Invalid scan!", exception);
                }
            }
            string scanId = p_Scan.GetTypeSpecificIndexString();
            _Plotter.PlotScanId(p_Scan.GetCenter(_Projection), scanId);
        }

        /// <summary>
        /// Only the active surface is drawn; a failure while projecting its vertices is logged
        /// instead of aborting the layer.
        /// </summary>
        private void PaintProjectionSurface(CProjectionSurface p_Surface, bool p_IsActive)
        {
            if (!p_IsActive)
            {
                return;
            }
            try
            {
                CPoint[] vertices = p_Surface.GetAllVertices();
                CPoint2D[] points = new CPoint2D[vertices.Length];
                for (int index = 0; index < vertices.Length; index++)
                {
                    points[index] = vertices[index].ModelPoint.ToPoint2D(_Projection);
                }
                _Plotter.PlotProjectionSurface(points, p_IsActive, p_Surface.GetSlopeOrientation());
            }
            catch (Exception exception)
            {
                _Logger.Error("Failed to paint projection surface", exception);
            }
        }

        /// <summary>
        /// Draws the set-out's alignment surface as active and labels it with the set-out's index
        /// string; failures are logged.
        /// </summary>
        private void PaintSurfaceScan(CProjectionSetOut p_SurfaceScan)
        {
            string text = p_SurfaceScan.GetTypeSpecificIndexString();
            CProjectionSurface surface = p_SurfaceScan.Alignment.ProjectionSurface;
            try
            {
                CPoint[] vertices = surface.GetAllVertices();
                CPoint2D[] points = new CPoint2D[vertices.Length];
                for (int index = 0; index < vertices.Length; index++)
                {
                    points[index] = vertices[index].ModelPoint.ToPoint2D(_Projection);
                }
                _Plotter.PlotSurfaceScan(points, true, surface.GetSlopeOrientation(), text);
            }
            catch (Exception exception)
            {
                _Logger.Error("Failed to paint active surface scan", exception);
            }
        }

        /// <summary>
        /// Draws the builder's border lines; the first failure stops the remaining lines and is
        /// logged.
        /// </summary>
        private void PaintOutlineBuilder(COutlineBuilder p_OutlineBuilder)
        {
            try
            {
                foreach (CLine line in p_OutlineBuilder.BorderLines)
                {
                    CPoint2D start = line.StartPoint.ModelPoint.ToPoint2D(_Projection);
                    CPoint2D end = line.EndPoint.ModelPoint.ToPoint2D(_Projection);
                    _Plotter.PlotOutlineBuilderLine(start, end);
                }
            }
            catch (Exception exception)
            {
                _Logger.Error("Failed to paint OutlineBuilder", exception);
            }
        }

        /// <summary>
        /// Dispatches to the painter for the concrete builder, each of which returns whether the
        /// construction fell out of view. The zoom is reset only when the builder also reports a
        /// modification, read through GetAndResetModified on every paint, so an out-of-view result
        /// alone does not reset the zoom on each repaint.
        /// </summary>
        private void PaintCadBuilder(CCadBuilder p_Builder)
        {
            bool isOutOfView = false;
            bool isModified = p_Builder.GetAndResetModified();
            if (p_Builder is CLineExtensionBuilder)
            {
                isOutOfView = PaintLineExtensionBuilder((CLineExtensionBuilder)p_Builder);
            }
            else if (p_Builder is CLineIntersectionBuilder)
            {
                isOutOfView = PaintLineIntersectionBuilder((CLineIntersectionBuilder)p_Builder);
            }
            else if (p_Builder is CFootingPointBuilder)
            {
                isOutOfView = PaintFootingPointBuilder((CFootingPointBuilder)p_Builder);
            }
            else if (p_Builder is CPointShiftBuilder)
            {
                isOutOfView = PaintPointShiftBuilder((CPointShiftBuilder)p_Builder);
            }
            if (isModified && isOutOfView)
            {
                GetController().ResetZoomMultiplicatorAsync();
            }
        }

        /// <summary>
        /// Works in stages: with only a start line the line is drawn across the screen; once a
        /// point on the line exists, either the finished shifted point, a proposed direction or
        /// just the point on the line is drawn. Returns the plotter's result, or false before a
        /// point on the line exists.
        /// </summary>
        private bool PaintPointShiftBuilder(CPointShiftBuilder p_PointShiftBuilder)
        {
            bool result = false;
            if (p_PointShiftBuilder.StartLine != null)
            {
                CLine startLine = p_PointShiftBuilder.StartLine;
                CPoint2D start = startLine.StartPoint.ModelPoint.ToPoint2D(_Projection);
                CPoint2D end = startLine.EndPoint.ModelPoint.ToPoint2D(_Projection);
                _Plotter.PlotStraightLineOverScreen(start, end);
                if (p_PointShiftBuilder.ConstructedPointOnLine != null)
                {
                    CPoint2D pointOnLine = p_PointShiftBuilder.ConstructedPointOnLine.ToPoint2D(_Projection);
                    _Plotter.PlotStraightLineOverScreen(start, end);
                    if (p_PointShiftBuilder.ConstructedShiftedPoint != null)
                    {
                        result = _Plotter.PlotPointShift(start, pointOnLine, p_PointShiftBuilder.ConstructedShiftedPoint.ToPoint2D(_Projection));
                    }
                    else
                    {
                        CModelPoint rotatedPoint = p_PointShiftBuilder.ExtendAndRotate(1d);
                        if (rotatedPoint != null)
                        {
                            // The proposed direction runs from the point on the line to
                            // ExtendAndRotate(1d) and is reduced to 2D with north as the first
                            // component and east as the second.
                            CVector direction = new CVector(p_PointShiftBuilder.ConstructedPointOnLine, rotatedPoint);
                            CVector2D direction2D = new CVector2D(direction.DeltaNorth, direction.DeltaEast);
                            result = _Plotter.PlotPointShiftProposedDirection(start, pointOnLine, direction2D);
                        }
                        else
                        {
                            result = _Plotter.PlotPointShiftOnLine(start, pointOnLine);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Before a constructed point exists only the reference line is drawn across the screen;
        /// afterwards GetCloserPoint returns the closer line point and fills fartherPoint through
        /// the ref argument, and the footing construction is drawn. Returns false until then.
        /// </summary>
        private bool PaintFootingPointBuilder(CFootingPointBuilder p_FootingPointBuilder)
        {
            bool result = false;
            CPoint fartherPoint = null;
            if (p_FootingPointBuilder.Line != null)
            {
                if (p_FootingPointBuilder.ConstructedPoint == null)
                {
                    CPoint2D start = p_FootingPointBuilder.Line.StartPoint.ModelPoint.ToPoint2D(_Projection);
                    CPoint2D end = p_FootingPointBuilder.Line.EndPoint.ModelPoint.ToPoint2D(_Projection);
                    _Plotter.PlotStraightLineOverScreen(start, end);
                }
                else
                {
                    CPoint2D closerPoint = p_FootingPointBuilder.GetCloserPoint(out fartherPoint).ModelPoint.ToPoint2D(_Projection);
                    CPoint2D otherPoint = fartherPoint.ModelPoint.ToPoint2D(_Projection);
                    CPoint2D constructedPoint = p_FootingPointBuilder.ConstructedPoint.ToPoint2D(_Projection);
                    CPoint2D pointToBeFooted = p_FootingPointBuilder.PointToBeFooted.ModelPoint.ToPoint2D(_Projection);
                    result = _Plotter.PlotFootingPoint(closerPoint, otherPoint, constructedPoint, pointToBeFooted);
                }
            }
            return result;
        }

        /// <summary>
        /// The full intersection is drawn only when a second start point and a constructed point
        /// both exist; otherwise just the first line across the screen. Without a first line
        /// nothing is drawn and false is returned.
        /// </summary>
        private bool PaintLineIntersectionBuilder(CLineIntersectionBuilder p_LineIntersectionBuilder)
        {
            bool result = false;
            CPoint firstStartPoint = p_LineIntersectionBuilder.GetFirstStartPoint();
            CPoint secondStartPoint = p_LineIntersectionBuilder.GetSecondStartPoint();
            CModelPoint constructedPoint = p_LineIntersectionBuilder.ConstructedPoint;
            if (p_LineIntersectionBuilder.FirstLine != null)
            {
                CPoint2D start = p_LineIntersectionBuilder.FirstLine.StartPoint.ModelPoint.ToPoint2D(_Projection);
                CPoint2D end = p_LineIntersectionBuilder.FirstLine.EndPoint.ModelPoint.ToPoint2D(_Projection);
                if (secondStartPoint == null || constructedPoint == null)
                {
                    _Plotter.PlotStraightLineOverScreen(start, end);
                }
                else
                {
                    result = _Plotter.PlotLineIntersection(start, end, firstStartPoint.ModelPoint.ToPoint2D(_Projection), secondStartPoint.ModelPoint.ToPoint2D(_Projection), constructedPoint.ToPoint2D(_Projection));
                }
            }
            return result;
        }

        /// <summary>
        /// With a valid length the segment from the line's end to the extended end point is drawn;
        /// otherwise the original line itself, with the validity flag passed as false.
        /// </summary>
        private bool PaintLineExtensionBuilder(CLineExtensionBuilder p_LineExtension)
        {
            CPoint2D start = p_LineExtension.IsValidLength() ? p_LineExtension.Line.EndPoint.ModelPoint.ToPoint2D(_Projection) : p_LineExtension.Line.StartPoint.ModelPoint.ToPoint2D(_Projection);
            CPoint2D end = p_LineExtension.IsValidLength() ? p_LineExtension.GetEndPoint(p_LineExtension.Line, p_LineExtension.Length).ToPoint2D(_Projection) : p_LineExtension.Line.EndPoint.ModelPoint.ToPoint2D(_Projection);
            return _Plotter.PlotLineExtension(start, end, p_LineExtension.IsValidLength());
        }

        /// <summary>
        /// Draws every non-deleted area as inactive, passing height &gt; 0 as a flag, with the
        /// slope height used when slope display is on. A failure on one area is logged and the
        /// others are still drawn.
        /// </summary>
        private void PaintAreaAndVolumes(bool p_IsAreaSlopeVisible)
        {
            foreach (CMeasurement measurement in _ProjectedMeasurements)
            {
                if (measurement.Deleted)
                {
                    continue;
                }
                CAreaVol areaVol = measurement as CAreaVol;
                if (areaVol == null)
                {
                    continue;
                }
                try
                {
                    CPoint[] vertices = areaVol.GetAllVertices();
                    CPoint2D[] points = new CPoint2D[vertices.Length];
                    for (int index = 0; index < vertices.Length; index++)
                    {
                        points[index] = vertices[index].ModelPoint.ToPoint2D(_Projection);
                    }
                    double height = p_IsAreaSlopeVisible ? areaVol.SlopeHeight : areaVol.Height;
                    _Plotter.PlotAreaVolume(points, height > 0d, false, -1d, string.Empty);
                }
                catch (Exception exception)
                {
                    _Logger.Error("Invalid AreaVol!", exception);
                }
            }
        }

        private void PaintActiveArea(CAreaVol p_Area, bool p_IsAreaSlopeVisible)
        {
            CPoint[] vertices = p_Area.GetAllVertices();
            CPoint2D[] points = new CPoint2D[vertices.Length];
            for (int index = 0; index < vertices.Length; index++)
            {
                points[index] = vertices[index].ModelPoint.ToPoint2D(_Projection);
            }
            // Slope orientation is passed only when slope display is on; otherwise -1, the value
            // the inactive areas always pass.
            double orientation = p_IsAreaSlopeVisible ? p_Area.GetSlopeOrientation() : -1d;
            double height = p_IsAreaSlopeVisible ? p_Area.SlopeHeight : p_Area.Height;
            _Plotter.PlotAreaVolume(points, height > 0d, true, orientation, p_Area.GetTypeSpecificIndexString());
        }

        /// <summary>
        /// Shows the angles between the active line and its neighbours; a NaN angle means that side
        /// has none, and two NaN angles draw nothing. Both pies are anchored at the active line's
        /// start and begin at its direction, receiving the line's length and the distance to the
        /// neighbour's other end.
        /// </summary>
        private void PaintAngle(CMeasurement p_ActiveMeasurement)
        {
            double firstAngle = 0d;
            double secondAngle = 0d;
            CLine firstLine = null;
            CLine secondLine = null;
            if (p_ActiveMeasurement == null || !(p_ActiveMeasurement is CLine))
            {
                return;
            }
            CLine line = (CLine)p_ActiveMeasurement;
            line.GetNeighbourLinesAndAngles(_ProjectedMeasurements, _Projection, out firstLine, out firstAngle, out secondLine, out secondAngle);
            if (double.IsNaN(firstAngle) && double.IsNaN(secondAngle))
            {
                return;
            }
            CPoint endPoint = line.EndPoint;
            CPoint startPoint = line.StartPoint;
            CPoint2D start = startPoint.ModelPoint.ToPoint2D(_Projection);
            CPoint2D end = endPoint.ModelPoint.ToPoint2D(_Projection);
            double deltaX = end.X - start.X;
            double deltaY = end.Y - start.Y;
            // Direction in radians from Atan2 of the projected delta, measured from +X toward +Y.
            // Example: start (0,0), end (0,5) gives π/2.
            double direction = Math.Atan2(deltaY, deltaX);
            double length = start.GetDistance(end);
            if (!double.IsNaN(firstAngle))
            {
                // If the neighbour's end point equals the active line's start, its start point is
                // taken as the other end; otherwise its end point is.
                CPoint otherPoint = firstLine.EndPoint.Equals(line.StartPoint) ? firstLine.StartPoint : firstLine.EndPoint;
                CPoint2D other = otherPoint.ModelPoint.ToPoint2D(_Projection);
                _Plotter.PlotAnglePie(start, direction, firstAngle, length, start.GetDistance(other));
            }
            if (!double.IsNaN(secondAngle))
            {
                CPoint otherPoint = secondLine.EndPoint.Equals(line.StartPoint) ? secondLine.StartPoint : secondLine.EndPoint;
                CPoint2D other = otherPoint.ModelPoint.ToPoint2D(_Projection);
                _Plotter.PlotAnglePie(start, direction, secondAngle, length, start.GetDistance(other));
            }
        }

        /// <summary>
        /// Draws into the composed buffer rather than the cached layer, so it runs on every paint,
        /// including during drags. A point drag links the active point to the first snap candidate,
        /// or to the pointer when nothing snaps; a line drag does the same from both ends; a cloud
        /// drag starts at the builder's line start. With no drag the controller's proposed line is
        /// drawn.
        /// </summary>
        private void PaintProposedLine(Graphics p_Graphics, CMeasurement p_ActiveMeasurement, CPoint p_ActivePoint, CTemporaryLine p_ProposedLine)
        {
            _Plotter.SetProposedLineGraphics(p_Graphics);
            switch (_DragMode)
            {
                case EDragMode.PointDrag:
                    if (p_ActivePoint != null)
                    {
                        CPoint2D activeLocation = p_ActivePoint.ModelPoint.ToPoint2D(_Projection);
                        if (_SnapPoints != null)
                        {
                            _Plotter.PlotProposedLine(activeLocation, _SnapPoints[0].ModelPoint.ToPoint2D(_Projection));
                        }
                        else if (_CurrentDragLocation != null)
                        {
                            _Plotter.PlotDragLine(activeLocation, _CurrentDragLocation);
                        }
                    }
                    break;
                case EDragMode.LineDrag:
                    if (p_ActiveMeasurement is CLine)
                    {
                        CLine line = (CLine)p_ActiveMeasurement;
                        CPoint2D start = line.StartPoint.ModelPoint.ToPoint2D(_Projection);
                        CPoint2D end = line.EndPoint.ModelPoint.ToPoint2D(_Projection);
                        if (_SnapPoints != null)
                        {
                            _Plotter.PlotProposedLine(start, _SnapPoints[0].ModelPoint.ToPoint2D(_Projection));
                            _Plotter.PlotProposedLine(end, _SnapPoints[0].ModelPoint.ToPoint2D(_Projection));
                        }
                        else if (_CurrentDragLocation != null)
                        {
                            _Plotter.PlotDragLine(start, _CurrentDragLocation);
                            _Plotter.PlotDragLine(end, _CurrentDragLocation);
                        }
                    }
                    else
                    {
                        // If the active measurement is not a line during a line drag, the drag is
                        // ended.
                        ResetDragging();
                    }
                    break;
                case EDragMode.CloudPointDrag:
                    CAlignmentBuilder alignmentBuilder = _ProjectedMeasurements.GetLastMeasurement<CAlignmentBuilder>();
                    if (_SnapCloudPoint != null)
                    {
                        _Plotter.PlotProposedLine(alignmentBuilder.LineStartPoint, _SnapCloudPoint);
                    }
                    else if (_CurrentDragLocation != null)
                    {
                        _Plotter.PlotDragLine(alignmentBuilder.LineStartPoint, _CurrentDragLocation);
                    }
                    break;
                default:
                    if (p_ProposedLine != null)
                    {
                        CPoint2D start = p_ProposedLine.StartPoint.ModelPoint.ToPoint2D(_Projection);
                        CPoint2D end = p_ProposedLine.EndPoint.ModelPoint.ToPoint2D(_Projection);
                        _Plotter.PlotProposedLine(start, end);
                    }
                    break;
            }
        }

        /// <summary>
        /// Two passes: outer symbols with labels for all points, then inner marks for all, so every
        /// inner mark is drawn after all outer symbols. The active point is drawn once more at the
        /// end to sit on top.
        /// </summary>
        private void PaintPoints(IList<CMeasurement> p_Measurements, CPoint p_ActivePoint)
        {
            foreach (CMeasurement measurement in p_Measurements)
            {
                if (measurement is CPoint && !measurement.Deleted)
                {
                    CPoint point = (CPoint)measurement;
                    _Plotter.PlotPoint(point.ModelPoint.ToPoint2D(_Projection), point.Equals(p_ActivePoint), point.GetMeasurementNumber(), point.IsAutomaticMeasurement);
                }
            }
            foreach (CMeasurement measurement in p_Measurements)
            {
                if (measurement is CPoint && !measurement.Deleted)
                {
                    CPoint point = (CPoint)measurement;
                    _Plotter.PlotInnerPoint(point.ModelPoint.ToPoint2D(_Projection), point.IsAutomaticMeasurement);
                }
            }
            if (p_ActivePoint != null)
            {
                _Plotter.PlotPoint(p_ActivePoint.ModelPoint.ToPoint2D(_Projection), true, p_ActivePoint.GetMeasurementNumber(), p_ActivePoint.IsAutomaticMeasurement);
            }
        }

        /// <summary>
        /// Looks up each item's line by id in the projected collection; a missing id or a non-line
        /// item throws inside the per-item guard and is logged, while the other items are still
        /// drawn.
        /// </summary>
        private void PaintSequence(IEnumerable<CSequenceItem> p_SequenceItems)
        {
            foreach (CSequenceItem item in p_SequenceItems)
            {
                try
                {
                    CLine line = (CLine)_ProjectedMeasurements.Find(item.LineId);
                    CPoint2D start = line.StartPoint.ModelPoint.ToPoint2D(_Projection);
                    CPoint2D end = line.EndPoint.ModelPoint.ToPoint2D(_Projection);
                    _Plotter.PlotSequenceLine(start, end, item.SequenceOperation);
                }
                catch (Exception exception)
                {
                    _Logger.Error("Invalid sequence!", exception);
                }
            }
        }

        /// <summary>
        /// Frames the single point and the sensor rebuilt from its reading (padded by 0.1 at the
        /// sensor), resets the zoom, then draws the sensor, an optional reference height, the point
        /// as active and any circles centred on it.
        /// </summary>
        private void PaintFirstPointOfBaseline(Graphics p_Graphics, CReferenceHeight p_RefHeight, CMeasurement p_ActiveMeasurement)
        {
            CPoint firstPoint = (CPoint)_ProjectedMeasurements.GetFirstMeasurement(typeof(CPoint));
            CModelPoint modelPoint = firstPoint.ModelPoint;
            CSensorPoint sensorPoint = firstPoint.SensorPoint;
            double horizontalDistance = sensorPoint.GetHorDist();
            double verticalDistance = sensorPoint.GetVertDist();
            // The sensor sits back from the point by the horizontal and vertical distances along
            // the second and third axes. Example: horizontal 4 and vertical 1.5 give sensor =
            // point + (0, -4, -1.5).
            CVector toSensor = new CVector(0d, -horizontalDistance, -verticalDistance);
            CModelPoint sensorModelPoint = new CModelPoint(modelPoint, toSensor);
            CPoint2D pointLocation = modelPoint.ToPoint2D(_Projection);
            CPoint2D sensorLocation = sensorModelPoint.ToPoint2D(_Projection);
            CDimension2D pointDimension = new CDimension2D(pointLocation.X, pointLocation.Y, 0d, 0d);
            CDimension2D sensorDimension = new CDimension2D(sensorLocation.X, sensorLocation.Y, 0.1, 0.1);
            CDimension2D dimension = pointDimension + sensorDimension;
            _Plotter.ResetZoom();
            _Plotter.Initialize(p_Graphics, dimension, Size, Margin);
            if (_IsAutomaticPanningEnabled)
            {
                _Plotter.Panning(pointLocation);
            }
            _Plotter.PlotSensor(sensorLocation, _Projection.IsGroundView);
            if (p_RefHeight != null)
            {
                CSensorPoint refSensorPoint = p_RefHeight.SensorPoint;
                double refHorizontalDistance = refSensorPoint.GetHorDist();
                double refVerticalDistance = refSensorPoint.GetVertDist();
                // The reference height is placed from the sensor using its own distances, rotated
                // by the difference of the two Hz values taken as radians by Math.Sin and
                // Math.Cos. Example: equal Hz gives angle 0 and the vector (0, h, v), pointing the
                // same way as the first point.
                double angle = refSensorPoint.Hz - sensorPoint.Hz;
                CVector toReference = new CVector(refHorizontalDistance * Math.Sin(angle), refHorizontalDistance * Math.Cos(angle), refVerticalDistance);
                CModelPoint referenceModelPoint = new CModelPoint(sensorModelPoint, toReference);
                CPoint2D referenceLocation = referenceModelPoint.ToPoint2D(_Projection);
                string text = CLocalization.Instance.GetLocalizedReferenceHeight(p_RefHeight.ReferenceHeight, false);
                _Plotter.PlotReferenceHeight(referenceLocation, text, true);
            }
            _Plotter.PlotPoint(pointLocation, true, firstPoint.GetMeasurementNumber(), false);
            foreach (CMeasurement measurement in _ProjectedMeasurements)
            {
                if (measurement.Deleted)
                {
                    continue;
                }
                CCircle circle = measurement as CCircle;
                if (circle != null && circle.Center.Equals(firstPoint))
                {
                    CPoint2D center = circle.Center.ModelPoint.ToPoint2D(_Projection);
                    _Plotter.PlotCircle(center, circle.Radius, circle.Equals(p_ActiveMeasurement));
                }
            }
        }

        /// <summary>
        /// Places the reference marker at the model origin and the sensor back from it by the
        /// reading's distances, then resets the zoom and frames both. A finished reference height
        /// takes precedence over its builder; the caller reaches this only when one of them is
        /// non-null.
        /// </summary>
        private void PaintOnlyReferenceHeight(Graphics p_Graphics, CReferenceHeight p_RefHeight, CReferenceHeightBuilder p_RefHeightBuilder)
        {
            string text;
            CSensorPoint sensorPoint;
            if (p_RefHeight != null)
            {
                text = CLocalization.Instance.GetLocalizedReferenceHeight(p_RefHeight.ReferenceHeight, false);
                sensorPoint = p_RefHeight.SensorPoint;
            }
            else
            {
                text = CLocalization.Instance.GetLocalizedReferenceHeight(p_RefHeightBuilder.ReferenceHeight, false);
                sensorPoint = p_RefHeightBuilder.SensorPoint;
            }
            CModelPoint origin = new CModelPoint(0d, 0d, 0d);
            double horizontalDistance = sensorPoint.GetHorDist();
            double verticalDistance = sensorPoint.GetVertDist();
            CVector toSensor = new CVector(0d, -horizontalDistance, -verticalDistance);
            CModelPoint sensorModelPoint = new CModelPoint(origin, toSensor);
            CPoint2D originLocation = origin.ToPoint2D(_Projection);
            CPoint2D sensorLocation = sensorModelPoint.ToPoint2D(_Projection);
            CDimension2D originDimension = new CDimension2D(originLocation.X, originLocation.Y, 0d, 0d);
            CDimension2D sensorDimension = new CDimension2D(sensorLocation.X, sensorLocation.Y, 0d, 0d);
            CDimension2D dimension = originDimension + sensorDimension;
            _Plotter.ResetZoom();
            _Plotter.Initialize(p_Graphics, dimension, Size, Margin);
            // Passes true for the ground-view flag; this path is only reached in ground view.
            _Plotter.PlotSensor(sensorLocation, true);
            if (p_RefHeight != null)
            {
                _Plotter.PlotReferenceHeight(originLocation, text, true);
                return;
            }
            _Plotter.PlotReferenceHeightBuilder(originLocation, text);
        }

        /// <summary>
        /// Replaces both buffers with bitmaps of the new client size, disposing the old ones first,
        /// and requests a full repaint.
        /// </summary>
        private void OnPlotBoxResize(object p_Sender, EventArgs p_EventArgs)
        {
            if (_BackBuffer != null)
            {
                _BackBuffer.Dispose();
                _BackBuffer = null;
            }
            if (_MeasurementsBackBuffer != null)
            {
                _MeasurementsBackBuffer.Dispose();
                _MeasurementsBackBuffer = null;
            }
            _BackBuffer = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            _MeasurementsBackBuffer = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            Invalidate();
        }

        /// <summary>
        /// Ignored during a drag. Otherwise it hides the result selection, clears the snap state
        /// and, for an accepted left press, starts the long-press timer and hit-tests at the press
        /// in a fixed order: point, cloud point, cloud line, line, then area or circle. The first
        /// hit decides and returns; a press on empty space starts panning.
        /// </summary>
        private void OnMouseDown(object p_Sender, MouseEventArgs p_EventArgs)
        {
            if (_DragMode != EDragMode.None)
            {
                return;
            }
            try
            {
                CMessageHideResultSelection hideMessage = new CMessageHideResultSelection(this);
                // The hide message is sent asynchronously and then awaited through Synchronize
                // before any hit-testing.
                CDispatcher.Instance.SendMessageAsync(hideMessage).Synchronize();
                _SnapPoints = null;
                _SnapCloudPoint = null;
                // Rejects non-left buttons and a second press before release; the zoom test is
                // written as !(> 0) so a NaN zoom factor is rejected too.
                if (!(_Plotter.CurrentZoomFactor > 0d) || p_EventArgs.Button != MouseButtons.Left || _IsLeftMouseDown)
                {
                    return;
                }
                // A press on the distance label does nothing here; the matching release reports it
                // in OnMouseUp.
                if (IsInDimensionTextRect(p_EventArgs.Location))
                {
                    return;
                }
                _IsLeftMouseDown = true;
                // Stores the device sentinel before any snap radius is computed from it.
                _DownPointer = p_EventArgs.Clicks;
                CDistoController controller = GetController();
                _MouseDownTimer.Start();
                _MouseDownStartLocation = p_EventArgs.Location;
                _StartDragLocation = _Plotter.Point2D(_MouseDownStartLocation);

                // The snap radius scales with the device: with a snap radius of 2 plot units,
                // touch searches 10, pen 6 and the mouse 2.
                CPoint point = _ProjectedMeasurements.FindPoint(_StartDragLocation, _Plotter.CurrentSnapRadius * GetSnapRadiusFactor(), _Projection);
                if (point != null)
                {
                    controller.MeasurementSelected(point);
                    CMeasurementBuilder openBuilder = controller.OpenMeasurementBuilder;
                    // The point is selected in every case, but a drag starts only when editing is
                    // allowed and no builder, or only an outline builder, is open.
                    if (controller.IsEditingAllowed() && (openBuilder == null || openBuilder is COutlineBuilder))
                    {
                        StartDragging(EDragMode.PointDrag, point);
                        _CurrentDragLocation = _Plotter.Point2D(p_EventArgs.Location);
                        Cursor.Current = Cursors.Cross;
                    }
                    return;
                }

                // Cloud points and cloud lines are searched with twice the normal snap radius.
                CPoint2D cloudPoint = _ProjectedMeasurements.FindCloudPoint(_StartDragLocation, _Plotter.CurrentSnapRadius * 2d * GetSnapRadiusFactor(), _Projection);
                if (cloudPoint != null)
                {
                    CAlignmentBuilder alignmentBuilder = _ProjectedMeasurements.GetLastMeasurement<CAlignmentBuilder>();
                    // For a builder that is not a surface scan, the hit becomes both base point
                    // and start of a new line that the drag will end; otherwise the last alignment
                    // only moves its base point.
                    if (alignmentBuilder != null && !alignmentBuilder.ForSurfaceScan)
                    {
                        alignmentBuilder.SetBasePoint(cloudPoint);
                        alignmentBuilder.LineStartPoint = cloudPoint;
                        if (controller != null)
                        {
                            controller.UpdateToolState();
                        }
                        StartDragging(EDragMode.CloudPointDrag, null);
                        _CurrentDragLocation = _Plotter.Point2D(p_EventArgs.Location);
                        Cursor.Current = Cursors.Cross;
                    }
                    else
                    {
                        CAlignment alignment = _ProjectedMeasurements.GetLastMeasurement<CAlignment>();
                        if (alignment != null)
                        {
                            alignment.SetBasePoint(cloudPoint);
                        }
                    }
                    Invalidate();
                    return;
                }

                CImportedLine cloudLine = _ProjectedMeasurements.FindCloudLine(_StartDragLocation, _Plotter.CurrentSnapRadius * 2d * GetSnapRadiusFactor(), _Projection);
                if (cloudLine != null)
                {
                    CAlignmentBuilder alignmentBuilder = _ProjectedMeasurements.GetLastMeasurement<CAlignmentBuilder>();
                    if (alignmentBuilder != null)
                    {
                        // A cloud-line hit uses the endpoint nearer to the press as base point and
                        // line start and the other as line end; no drag starts.
                        bool isStartCloser = _StartDragLocation.GetDistance(cloudLine.StartPoint) < _StartDragLocation.GetDistance(cloudLine.EndPoint);
                        CPoint2D nearPoint = isStartCloser ? cloudLine.StartPoint : cloudLine.EndPoint;
                        CPoint2D farPoint = isStartCloser ? cloudLine.EndPoint : cloudLine.StartPoint;
                        alignmentBuilder.SetBasePoint(nearPoint);
                        alignmentBuilder.LineStartPoint = nearPoint;
                        alignmentBuilder.LineEndPoint = farPoint;
                        if (controller != null)
                        {
                            controller.UpdateToolState();
                        }
                    }
                    else
                    {
                        CAlignment alignment = _ProjectedMeasurements.GetLastMeasurement<CAlignment>();
                        if (alignment != null)
                        {
                            alignment.SetBasePoint(cloudLine.StartPoint);
                        }
                    }
                    return;
                }

                CLine line = _ProjectedMeasurements.FindLine(_StartDragLocation, _Plotter.CurrentSnapRadius * GetSnapRadiusFactor(), _Projection);
                if (line != null)
                {
                    controller.MeasurementSelected(line);
                    if (controller.IsDraggingAllowed(line))
                    {
                        StartDragging(EDragMode.LineDrag, line);
                        _CurrentDragLocation = _Plotter.Point2D(p_EventArgs.Location);
                        Cursor.Current = Cursors.Cross;
                    }
                    return;
                }

                CMeasurement measurement = null;
                if (controller.IsAreaVolVisible)
                {
                    measurement = _ProjectedMeasurements.FindArea(_StartDragLocation, _Projection);
                }
                if (measurement == null && controller.IsCircleVisible)
                {
                    measurement = _ProjectedMeasurements.FindCircle(_StartDragLocation, _Plotter.CurrentSnapRadius * GetSnapRadiusFactor(), _Projection);
                }
                if (measurement != null)
                {
                    controller.MeasurementSelected(measurement);
                }
                else
                {
                    // Nothing was hit, so the press starts panning and OnMouseMove moves the view.
                    _IsPanningActive = true;
                }
            }
            catch (Exception exception)
            {
                _Logger.Error("Handling mouse down failed", exception);
            }
        }

        /// <summary>
        /// The label rectangle is meaningful only while an alignment builder exists, since only
        /// that path draws the line dimension.
        /// </summary>
        private bool IsInDimensionTextRect(Point p_ClickPos)
        {
            if (_ProjectedMeasurements.GetLastMeasurement<CAlignmentBuilder>() == null)
            {
                return false;
            }
            return _DimensionTextRect.Contains(p_ClickPos);
        }

        /// <summary>
        /// Repeats at the same pixel and moves without the left button are ignored. Moving more
        /// than _MaxPointerMove on either axis cancels the long press. The move then either pans
        /// or, during a drag, updates the drag location and snap candidates and repaints.
        /// </summary>
        private void OnMouseMove(object p_Sender, MouseEventArgs p_EventArgs)
        {
            if (_MouseLocation == p_EventArgs.Location)
            {
                return;
            }
            _MouseLocation = p_EventArgs.Location;
            if (p_EventArgs.Button != MouseButtons.Left)
            {
                return;
            }
            if (Math.Abs(_MouseDownStartLocation.X - _MouseLocation.X) > _MaxPointerMove || Math.Abs(_MouseDownStartLocation.Y - _MouseLocation.Y) > _MaxPointerMove)
            {
                _MouseDownTimer.Stop();
            }
            try
            {
                if (_Plotter == null || !(_Plotter.CurrentZoomFactor > 0d))
                {
                    return;
                }
                if (_IsPanningActive)
                {
                    // Panning while zoomed turns off automatic panning so later paints keep the
                    // user's view.
                    if (_Plotter.ZoomMultiplicator != 1d)
                    {
                        _IsAutomaticPanningEnabled = false;
                    }
                    DrawPanning();
                    return;
                }
                _CurrentDragLocation = _Plotter.Point2D(_MouseLocation);
                int snapRadiusFactor = GetSnapRadiusFactor();
                switch (_DragMode)
                {
                    case EDragMode.PointDrag:
                    case EDragMode.LineDrag:
                        // Candidates are searched only after the pointer has left the start by
                        // more than the scaled snap radius, so a drag does not snap back onto the
                        // item it began on. Example: radius 2 with the touch factor 5 gives no
                        // candidates within 10 plot units.
                        _SnapPoints = _CurrentDragLocation.GetDistance(_StartDragLocation) > _Plotter.CurrentSnapRadius * snapRadiusFactor
                            ? _ProjectedMeasurements.FindPoints(_CurrentDragLocation, _Plotter.CurrentSnapRadius * snapRadiusFactor, _Projection)
                            : null;
                        Invalidate(ClientRectangle);
                        break;
                    case EDragMode.CloudPointDrag:
                        _SnapCloudPoint = _ProjectedMeasurements.FindCloudPoint(_CurrentDragLocation, 2d * _Plotter.CurrentSnapRadius * snapRadiusFactor, _Projection);
                        CAlignmentBuilder alignmentBuilder = _ProjectedMeasurements.GetLastMeasurement<CAlignmentBuilder>();
                        // A cloud point equal to the line start is dropped so the line cannot end
                        // where it begins.
                        if (_SnapCloudPoint != null && alignmentBuilder != null && alignmentBuilder.LineStartPoint != null && _SnapCloudPoint.IsSamePoint(alignmentBuilder.LineStartPoint))
                        {
                            _SnapCloudPoint = null;
                        }
                        Invalidate(ClientRectangle);
                        break;
                }
            }
            catch (Exception exception)
            {
                _Logger.Error("Handling mouse move failed", exception);
            }
        }

        /// <summary>
        /// Clears the device sentinel, stops the long-press timer and finishes panning. A snap
        /// target commits the drag according to the mode; without one, a real click on the distance
        /// label is reported. Drag state is then always reset and the whole control repainted.
        /// </summary>
        private void OnMouseUp(object p_Sender, MouseEventArgs p_E)
        {
            _DownPointer = 0;
            try
            {
                _MouseDownTimer.Stop();
                _IsLeftMouseDown = false;
                if (_IsPanningActive)
                {
                    DrawPanning();
                    _IsPanningActive = false;
                }
                if (_SnapPoints != null || _SnapCloudPoint != null)
                {
                    switch (_DragMode)
                    {
                        case EDragMode.PointDrag:
                            // Commits only when the dragged point is still the controller's active
                            // point; the whole candidate list is handed over.
                            if (_DraggingMeasurement.Equals(GetController().ActivePoint))
                            {
                                GetController().AddLineFromActivePoint(_SnapPoints);
                            }
                            break;
                        case EDragMode.LineDrag:
                            GetController().ReplaceActiveLine(_SnapPoints);
                            break;
                        case EDragMode.CloudPointDrag:
                            CAlignmentBuilder alignmentBuilder = _ProjectedMeasurements.GetLastMeasurement<CAlignmentBuilder>();
                            alignmentBuilder.LineEndPoint = _SnapCloudPoint;
                            GetController().UpdateToolState();
                            break;
                    }
                }
                else if (p_E.Clicks > 0 && IsInDimensionTextRect(p_E.Location))
                {
                    GetController().DimensionTextRectSelected();
                }
                ResetDragging();
                Invalidate();
            }
            catch (Exception exception)
            {
                _Logger.Error("Hanndling mouse up failed", exception);
            }
        }

        /// <summary>
        /// Handles only right clicks, real or made by the long-press timer: finds a point within
        /// the device's snap radius, else a line within three times the plain radius, and passes
        /// the hit to the controller's right-click handling.
        /// </summary>
        private void OnClick(object p_Sender, EventArgs p_EventArgs)
        {
            if (!(_Plotter.CurrentZoomFactor > 0d))
            {
                return;
            }
            try
            {
                // The cast expects MouseEventArgs; the long-press path passes one directly, and a
                // failing cast is caught and logged.
                MouseEventArgs mouseEventArgs = (MouseEventArgs)p_EventArgs;
                if (mouseEventArgs.Button == MouseButtons.Right)
                {
                    CPoint2D location = _Plotter.Point2D(mouseEventArgs.Location);
                    CMeasurement measurement = _ProjectedMeasurements.FindPoint(location, _Plotter.CurrentSnapRadius * GetSnapRadiusFactor(), _Projection);
                    if (measurement == null)
                    {
                        measurement = _ProjectedMeasurements.FindLine(location, _Plotter.CurrentSnapRadius * 3d, _Projection);
                    }
                    if (measurement != null)
                    {
                        GetController().HandleRightClick(measurement);
                    }
                    ResetDragging();
                }
            }
            catch (Exception exception)
            {
                _Logger.Error("Handling mouse click failed", exception);
            }
        }

        /// <summary>
        /// Runs after the configured delay and does nothing while a builder is open. The timer is
        /// stopped so it fires once per press, and a right-click is made at the press position only
        /// if the pointer stayed near it. Example: start (50,50) and current (52,53) give |dx| 2
        /// ≤ 3 and |dy| 3 ≤ 3, so it fires.
        /// </summary>
        private void OnMouseDownTimerTick(object p_Sender, EventArgs p_EventArgs)
        {
            if (_MouseDownTimer.Enabled && GetController().OpenMeasurementBuilder == null)
            {
                _MouseDownTimer.Stop();
                int deltaX = _MouseDownStartLocation.X - _MouseLocation.X;
                int deltaY = _MouseDownStartLocation.Y - _MouseLocation.Y;
                if (Math.Abs(deltaX) <= _MaxPointerMove && Math.Abs(deltaY) <= _MaxPointerMove)
                {
                    MouseEventArgs rightClick = new MouseEventArgs(MouseButtons.Right, 1, _MouseDownStartLocation.X, _MouseDownStartLocation.Y, 0);
                    OnClick(this, rightClick);
                }
            }
        }

        /// <summary>
        /// The plotter exists only outside design mode, created on Load; the background colour from
        /// configuration replaces the one set in InitializeComponent.
        /// </summary>
        private void OnPlotBoxLoad(object p_Sender, EventArgs p_EventArgs)
        {
            if (!DesignMode)
            {
                _Plotter = new CPlotter();
                BackColor = CConfiguration.Instance.GetColor(CColorID.OutputBackground);
            }
        }

        /// <summary>
        /// Pans by the pixel offset from the previous position, then makes the current position the
        /// new reference so consecutive moves add up. Example: previous (100,100), current (90,105)
        /// gives Panning(10, -5).
        /// </summary>
        private void DrawPanning()
        {
            int deltaX = _MouseDownStartLocation.X - _MouseLocation.X;
            int deltaY = _MouseDownStartLocation.Y - _MouseLocation.Y;
            if (deltaX != 0 || deltaY != 0)
            {
                _Plotter.Panning(deltaX, deltaY);
                Invalidate();
            }
            _MouseDownStartLocation = _MouseLocation;
        }

        public void LocalizationChanged()
        {
            Invalidate();
        }

        /// <summary>
        /// Zoom-all first switches the controller's projection to overview mode and hands it to the
        /// measurement file, then scales the plotter; a multiplicator of 1 re-enables automatic
        /// panning. The control always repaints.
        /// </summary>
        internal void ChangeZoomMultiplicator(double p_Multiplicator, bool p_ZoomAll)
        {
            if (_Plotter != null)
            {
                if (p_ZoomAll)
                {
                    GetController().Projection.SetOverviewMode(true);
                    GetController().MeasurementFile.SetProjection(GetController().Projection);
                }
                _Plotter.SetZoom(p_Multiplicator, p_ZoomAll);
                if (p_Multiplicator == 1d)
                {
                    _IsAutomaticPanningEnabled = true;
                }
            }
            Invalidate();
        }

        public void ModelChanged()
        {
            Invalidate();
        }

        /// <summary>
        /// Skips the repaint when the new active measurement or point is not in the collection from
        /// the last paint; before the first paint it always repaints.
        /// </summary>
        public void ActiveItemsChanged()
        {
            CDistoController controller = GetController();
            CMeasurement activeMeasurement = controller.ActiveMeasurement;
            CPoint activePoint = controller.ActivePoint;
            if (_ProjectedMeasurements != null)
            {
                if (activeMeasurement != null && _ProjectedMeasurements.Find(activeMeasurement) == null)
                {
                    return;
                }
                if (activePoint != null && _ProjectedMeasurements.Find(activePoint) == null)
                {
                    return;
                }
            }
            Invalidate();
        }

        /// <summary>
        /// Looks the controller up through the parent on every call; returns null when the parent
        /// does not implement IView.
        /// </summary>
        private CDistoController GetController()
        {
            IView view = Parent as IView;
            if (view != null)
            {
                return (CDistoController)view.GetController();
            }
            return null;
        }

        /// <summary>
        /// Acts only after a first paint; each tick repaints and flips the flag, so the projection
        /// point changes appearance once per interval.
        /// </summary>
        private void OnTimerProjectionTick(object p_Sender, EventArgs p_EventArgs)
        {
            if (_ProjectedMeasurements != null)
            {
                Invalidate();
                _ProjectionPointBlinkFlag = !_ProjectionPointBlinkFlag;
            }
        }

        /// <summary>
        /// Drag mode and dragged measurement are always set and cleared together.
        /// </summary>
        private void ResetDragging()
        {
            _DragMode = EDragMode.None;
            _DraggingMeasurement = null;
        }

        private void StartDragging(EDragMode p_DragMode, CMeasurement p_DraggingMeasurement)
        {
            _DragMode = p_DragMode;
            _DraggingMeasurement = p_DraggingMeasurement;
        }

        /// <summary>
        /// Disposing the container releases both timers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both timers start disabled: the 500 ms long-press interval is replaced from
        /// configuration in the constructor when one exists, and the blink timer is switched on
        /// only by the cloud painters.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            _MouseDownTimer = new Timer(components);
            _BlinkTimer = new Timer(components);
            SuspendLayout();
            _MouseDownTimer.Interval = 500;
            _MouseDownTimer.Tick += OnMouseDownTimerTick;
            _BlinkTimer.Interval = 1000;
            _BlinkTimer.Tick += OnTimerProjectionTick;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(255, 255, 192);
            Name = "CPlotBox";
            Load += OnPlotBoxLoad;
            Resize += OnPlotBoxResize;
            ResumeLayout(false);
        }

        /// <summary>
        /// Kind of drag in progress; while it is None, OnPaint refreshes the cached measurement
        /// layer.
        /// </summary>
        private enum EDragMode
        {
            None = 0,
            PointDrag = 1,
            LineDrag = 2,
            CloudPointDrag = 3,
        }
    }
}
