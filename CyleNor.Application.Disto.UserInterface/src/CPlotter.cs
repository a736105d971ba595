/*
 * Draws the measurement sketch of the DISTO views onto the plot box: points, lines, circles,
 * areas, sequences, scans, projector clouds, dimensions and the construction lines of the CAD
 * builders. Initialize must run before any Plot call: it stores the Graphics, the world extent of
 * the sketch and the panel size and derives the zoom (world units per pixel) that fits the extent
 * into the margins, divided by the user's zoom multiplicator. The view centre is the centre of the
 * extent moved by the panning offset, so zooming keeps the centre and panning moves it. A change
 * of the zoom factor is reported through ZoomFactorChanged (the status ruler follows it). Pens,
 * brushes, fonts and symbol bitmaps are built once in the constructor from the configuration.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.GeoModel.Common;

namespace CyleNor.Application.Disto.UserInterface
{
    /// <summary>
    /// Called with the new zoom factor (world units per pixel; 0 when nothing is plotted).
    /// </summary>
    public delegate void ZoomFactorChangedHandler(double p_ZoomFactor);

    public class CPlotter
    {
        private const string _SensorImagePath = "./images/app/disto";
        /// <summary>
        /// Arrow geometry in pixels of the active line, as in the toolkit plotter.
        /// </summary>
        private const float _ActiveLineWidth = 3f;
        private const int _ActiveLineArrowWidth = 10;
        private const int _ActiveLineArrowLength = 8;
        private const int _PointBorder = 2;
        /// <summary>
        /// Smallest world extent per pixel at a multiplicator of 1, so a sketch that collapses to
        /// one spot still gets a scale (0.1 mm per pixel).
        /// </summary>
        private const double _MinimumZoomFactor = 0.0001;
        /// <summary>
        /// Largest radius in pixels of an angle pie and length in pixels of a slope arrow.
        /// </summary>
        private const int _AnglePieRadius = 30;
        private const int _SlopeArrowLength = 30;
        private const int _DimensionTickLength = 8;

        #region members
        private Graphics _Graphics;
        private Graphics _ProposedLineGraphics;
        private CDimension2D _Dimension;
        private Size _PanelSize;
        private Padding _Margin;

        /// <summary>
        /// World units per pixel, zero until Initialize succeeds with a dimension.
        /// </summary>
        private double _ZoomFactor;
        private double _ZoomMultiplicator = 1d;
        private bool _ZoomAll;
        /// <summary>
        /// World offset of the view centre from the centre of the extent.
        /// </summary>
        private double _PanningX;
        private double _PanningY;
        private double _ViewCenterX;
        private double _ViewCenterY;

        private readonly Color _BackColor;
        private readonly Color _ForeColor;
        private readonly Color _HighlightColor;
        private readonly Pen _LinePen;
        private readonly Pen _AutomaticLinePen;
        private readonly Pen _ActiveLinePen;
        private readonly Brush _ActiveLineBrush;
        private readonly Pen _ProposedLinePen;
        private readonly Pen _DragLinePen;
        private readonly Pen _ConstructionLinePen;
        private readonly Pen _SequenceLinePen;
        private readonly Pen _CloudLinePen;
        private readonly Pen _ActiveCloudLinePen;
        private readonly Pen _DimensionLinePen;
        private readonly Brush _AreaBrush;
        private readonly Brush _ActiveAreaBrush;
        private readonly Brush _VolumeBrush;
        private readonly Brush _AnglePieBrush;
        private readonly Brush _TextBrushFore;
        private readonly Brush _TextBrushHighlight;
        private readonly Brush _TextBrushBack;
        private readonly Point[] _ActiveLineEndCapPoints;

        private readonly Image _BmpSensorGround;
        private readonly Image _BmpSensorSide;
        private readonly Image _BmpReferenceHeightGround;
        private readonly Image _BmpReferenceHeightSide;
        private readonly Image _BmpReferenceHeightBuilder;
        private readonly Image _BmpPoint;
        private readonly Image _BmpInnerPoint;
        private readonly Image _BmpActivePoint;
        private readonly Image _BmpAutomaticPoint;
        private readonly Image _BmpSecurePoint;
        private readonly Image _BmpInvalidSecurePoint;
        private readonly Image _BmpSequenceAddition;
        private readonly Image _BmpSequenceSubtraction;
        private readonly Image _BmpCloudPoint;
        private readonly Image _BmpImportedCloudPoint;
        private readonly Image _BmpFailedCloudPoint;
        private readonly Image _BmpCloudBasePoint;
        private readonly Image _BmpMarkedBasePoint;
        private readonly Image _BmpConstructedPoint;
        private Font _Font;
        private Font _LabelFont;
        private readonly Point _TextOffset;
        #endregion

        public event ZoomFactorChangedHandler ZoomFactorChanged;

        public CPlotter()
        {
            CSystemSettings settings = CConfiguration.Instance.SystemSettings;
            _BackColor = CConfiguration.Instance.GetColor(CColorID.OutputBackground);
            _ForeColor = CConfiguration.Instance.GetColor(CColorID.Fore);
            _HighlightColor = CConfiguration.Instance.GetColor(CColorID.ForeHighlight);

            _LinePen = new Pen(_ForeColor);
            _AutomaticLinePen = new Pen(_ForeColor);
            _AutomaticLinePen.DashStyle = DashStyle.Dot;
            _ProposedLinePen = new Pen(_HighlightColor, 2f);
            _ProposedLinePen.DashPattern = new float[] { 4f, 2f };
            _DragLinePen = new Pen(_ForeColor, 2f);
            _DragLinePen.DashPattern = new float[] { 2f, 2f };
            _ConstructionLinePen = new Pen(_ForeColor);
            _ConstructionLinePen.DashPattern = new float[] { 7f, 3f };
            _SequenceLinePen = new Pen(_HighlightColor, 2f);
            _CloudLinePen = new Pen(Color.FromArgb(128, _ForeColor));
            _ActiveCloudLinePen = new Pen(_HighlightColor, 2f);
            _DimensionLinePen = new Pen(_ForeColor);
            _ActiveLinePen = new Pen(_HighlightColor, _ActiveLineWidth);
            _ActiveLineBrush = new SolidBrush(_HighlightColor);
            _AreaBrush = new SolidBrush(Color.FromArgb(48, _ForeColor));
            _ActiveAreaBrush = new SolidBrush(Color.FromArgb(64, _HighlightColor));
            _VolumeBrush = new HatchBrush(HatchStyle.BackwardDiagonal, Color.FromArgb(96, _ForeColor), Color.Transparent);
            _AnglePieBrush = new SolidBrush(Color.FromArgb(96, _HighlightColor));
            _TextBrushFore = new SolidBrush(_ForeColor);
            _TextBrushHighlight = new SolidBrush(_HighlightColor);
            _TextBrushBack = new SolidBrush(_BackColor);
            _Font = settings.PlotFontSmall;
            _LabelFont = settings.PlotFontMedium;
            _TextOffset = settings.PlotTextOffset;

            // Arrow tip at the active point's outline and its base one arrow length further back,
            // in a frame whose +X runs along the line towards its end point.
            int activePointSize = settings.PlotActivePointDia;
            int xOffset = (-activePointSize - _PointBorder) / 2;
            int xMin = -activePointSize - _PointBorder - _ActiveLineArrowLength;
            int halfWidth = _ActiveLineArrowWidth / 2;
            _ActiveLineEndCapPoints = new Point[]
            {
                new Point(xOffset, 0),
                new Point(xMin + xOffset, halfWidth),
                new Point(xMin + xOffset, -halfWidth)
            };

            // A point is a ring with an inner mark; the inner marks are drawn in a second pass so
            // no ring covers them. Active points are filled in the highlight colour.
            int pointSize = settings.PlotPointDia;
            _BmpPoint = CSymbolGenerator.CreatePoint(pointSize, _BackColor, _PointBorder, _ForeColor);
            _BmpInnerPoint = CSymbolGenerator.CreatePoint(Math.Max(pointSize / 2, 1), _ForeColor, 0, _ForeColor);
            _BmpActivePoint = CSymbolGenerator.CreatePoint(activePointSize, _HighlightColor, _PointBorder, _BackColor);
            _BmpAutomaticPoint = CSymbolGenerator.CreatePoint(Math.Max(pointSize / 2, 1), _ForeColor, 0, _ForeColor);
            _BmpConstructedPoint = CSymbolGenerator.CreatePoint(activePointSize, _BackColor, _PointBorder, _HighlightColor);
            _BmpSecurePoint = CSymbolGenerator.CreateSecurePointSymbol(settings.PlotSecurePointWidth, settings.PlotSecurePointHeight, settings.PlotSecurePointDia, _ForeColor);
            _BmpInvalidSecurePoint = CSymbolGenerator.CreateSecurePointSymbol(settings.PlotSecurePointWidth, settings.PlotSecurePointHeight, settings.PlotSecurePointDia, _HighlightColor);
            _BmpSequenceAddition = CSymbolGenerator.CreateSequenceAdditionSymbol(settings.PlotSequenceSymbolDia, _HighlightColor, _PointBorder, _BackColor);
            _BmpSequenceSubtraction = CSymbolGenerator.CreateSequenceSubtractionSymbol(settings.PlotSequenceSymbolDia, _HighlightColor, _PointBorder, _BackColor);
            _BmpCloudPoint = CSymbolGenerator.CreatePoint(pointSize, Color.FromArgb(160, _ForeColor), 0, _BackColor);
            _BmpImportedCloudPoint = CSymbolGenerator.CreatePoint(Math.Max(pointSize / 2, 1), Color.FromArgb(160, _ForeColor), 0, _BackColor);
            _BmpFailedCloudPoint = CSymbolGenerator.CreateCrossedPoint(activePointSize + 2 * _PointBorder, pointSize, _HighlightColor, _PointBorder, _BackColor);
            _BmpCloudBasePoint = CSymbolGenerator.CreatePoint(activePointSize, _ForeColor, _PointBorder, _BackColor);
            _BmpMarkedBasePoint = CSymbolGenerator.CreateCrossedPoint(activePointSize + 2 * _PointBorder, activePointSize, _ForeColor, _PointBorder, _BackColor);

            _BmpSensorGround = CImageLoader.Load(Path.Combine(_SensorImagePath, "sensor_ground.png"));
            _BmpSensorSide = CImageLoader.Load(Path.Combine(_SensorImagePath, "sensor_view.png"));
            int height = settings.PlotReferenceHeightSymbolDia;
            _BmpReferenceHeightGround = CSymbolGenerator.CreateReferenceHeightGround(height, _ForeColor, _PointBorder, _BackColor);
            _BmpReferenceHeightSide = CSymbolGenerator.CreateReferenceHeightSide(height, _ForeColor, _PointBorder, _BackColor);
            _BmpReferenceHeightBuilder = CSymbolGenerator.CreateReferenceHeightGround(height, _HighlightColor, _PointBorder, _BackColor);
        }

        #region Properties
        /// <summary>
        /// World units per pixel of the last Initialize; 0 when there is nothing to plot.
        /// </summary>
        public double CurrentZoomFactor
        {
            get { return _ZoomFactor; }
        }

        /// <summary>
        /// The screen snap radius (pixels, from the system settings) in world units at the current
        /// zoom. Example: 3 px at 0.05 m per pixel gives 0.15 m.
        /// </summary>
        public double CurrentSnapRadius
        {
            get { return CConfiguration.Instance.SystemSettings.ScreenSnapRadius * _ZoomFactor; }
        }

        /// <summary>
        /// 1 shows the whole extent; 2 shows half of it in each direction, and so on.
        /// </summary>
        public double ZoomMultiplicator
        {
            get { return _ZoomMultiplicator; }
        }

        /// <summary>
        /// Set by the zoom-all choice: the extent then takes in every measurement.
        /// </summary>
        public bool ZoomAll
        {
            get { return _ZoomAll; }
        }
        #endregion

        #region Init, zoom and panning
        /// <summary>
        /// Takes the larger of the two world-per-pixel ratios so the whole extent fits the frame
        /// inside the margins with equal scale on both axes, and divides it by the multiplicator.
        /// Example: a 20 x 10 extent on a 240 x 140 panel with 20 px margins gives a 200 x 100
        /// frame and 0.1 m per pixel; with the multiplicator 2, 0.05 m per pixel. Returns false
        /// when no dimension is given or the frame is empty.
        /// </summary>
        public bool Initialize(Graphics p_Graphics, CDimension2D p_Dimension, Size p_PanelSize, Padding p_Margin)
        {
            _Font = CConfiguration.Instance.SystemSettings.PlotFontSmall;
            _LabelFont = CConfiguration.Instance.SystemSettings.PlotFontMedium;
            _Graphics = p_Graphics;
            _Dimension = p_Dimension;
            _PanelSize = p_PanelSize;
            _Margin = p_Margin;
            double zoomFactor = 0d;

            int frameWidth = p_PanelSize.Width - p_Margin.Left - p_Margin.Right;
            int frameHeight = p_PanelSize.Height - p_Margin.Top - p_Margin.Bottom;
            if (_Dimension != null && frameWidth > 0 && frameHeight > 0)
            {
                double fitZoomFactor = Math.Max(_Dimension.Width / frameWidth, _Dimension.Height / frameHeight);
                zoomFactor = Math.Max(fitZoomFactor, _MinimumZoomFactor) / _ZoomMultiplicator;
                _ViewCenterX = _Dimension.Left + _Dimension.Width / 2d + _PanningX;
                _ViewCenterY = _Dimension.Bottom + _Dimension.Height / 2d + _PanningY;
            }

            if (zoomFactor != _ZoomFactor)
            {
                _ZoomFactor = zoomFactor;
                if (ZoomFactorChanged != null)
                {
                    ZoomFactorChanged(_ZoomFactor);
                }
            }
            return _ZoomFactor > 0d;
        }

        /// <summary>
        /// Zoom-all shows the whole extent with every measurement, so it uses the multiplicator 1
        /// and drops the panning, as the multiplicator 1 does; any other multiplicator zooms about
        /// the current view centre. Takes effect at the next Initialize.
        /// </summary>
        public void SetZoom(double p_Multiplicator, bool p_ZoomAll)
        {
            _ZoomAll = p_ZoomAll;
            _ZoomMultiplicator = (p_ZoomAll || p_Multiplicator <= 1d) ? 1d : p_Multiplicator;
            if (_ZoomMultiplicator == 1d)
            {
                _PanningX = 0d;
                _PanningY = 0d;
            }
        }

        /// <summary>
        /// Back to the whole extent, centred.
        /// </summary>
        public void ResetZoom()
        {
            _ZoomMultiplicator = 1d;
            _PanningX = 0d;
            _PanningY = 0d;
        }

        /// <summary>
        /// Moves the view by a pointer offset in pixels (previous minus current position): the
        /// sketch follows the pointer. Example: at 0.05 m per pixel, (10, -4) moves the view centre
        /// 0.5 m to the right and 0.2 m up, so the sketch moves left and down.
        /// </summary>
        public void Panning(int p_DeltaX, int p_DeltaY)
        {
            _PanningX += p_DeltaX * _ZoomFactor;
            _PanningY -= p_DeltaY * _ZoomFactor;
            _ViewCenterX += p_DeltaX * _ZoomFactor;
            _ViewCenterY -= p_DeltaY * _ZoomFactor;
        }

        /// <summary>
        /// Centres the view on a world point, only while zoomed in; at the multiplicator 1 the
        /// whole extent is in view and stays centred.
        /// </summary>
        public void Panning(CPoint2D p_Center)
        {
            if (p_Center == null || _Dimension == null || _ZoomMultiplicator <= 1d)
            {
                return;
            }
            _PanningX = p_Center.X - (_Dimension.Left + _Dimension.Width / 2d);
            _PanningY = p_Center.Y - (_Dimension.Bottom + _Dimension.Height / 2d);
            _ViewCenterX = p_Center.X;
            _ViewCenterY = p_Center.Y;
        }
        #endregion

        #region Transformations
        /// <summary>
        /// World to panel pixels: the view centre maps to the centre of the frame inside the
        /// margins, and Y is flipped because world Y grows upward and screen Y downward.
        /// </summary>
        private PointF ScreenPoint(CPoint2D p_Point)
        {
            double frameCenterX = _Margin.Left + (_PanelSize.Width - _Margin.Left - _Margin.Right) / 2d;
            double frameCenterY = _Margin.Top + (_PanelSize.Height - _Margin.Top - _Margin.Bottom) / 2d;
            double x = frameCenterX + (p_Point.X - _ViewCenterX) / _ZoomFactor;
            double y = frameCenterY - (p_Point.Y - _ViewCenterY) / _ZoomFactor;
            // far-away points are held where GDI+ still draws the line towards them
            return new PointF((float)Math.Max(-1E6, Math.Min(1E6, x)), (float)Math.Max(-1E6, Math.Min(1E6, y)));
        }

        private Point ScreenCoordinates(CPoint2D p_Point)
        {
            return Point.Round(ScreenPoint(p_Point));
        }

        /// <summary>
        /// Inverse of the world-to-pixel mapping; needs the same Initialize state. Example: with
        /// the Initialize example (20 x 10 extent, 0.1 m per pixel) the frame centre (120, 70) is
        /// the world point (10, 5) and the pixel (20, 20) the world point (0, 10).
        /// </summary>
        public CPoint2D Point2D(Point p_ScreenPoint)
        {
            double frameCenterX = _Margin.Left + (_PanelSize.Width - _Margin.Left - _Margin.Right) / 2d;
            double frameCenterY = _Margin.Top + (_PanelSize.Height - _Margin.Top - _Margin.Bottom) / 2d;
            double x = _ViewCenterX + (p_ScreenPoint.X - frameCenterX) * _ZoomFactor;
            double y = _ViewCenterY - (p_ScreenPoint.Y - frameCenterY) * _ZoomFactor;
            return new CPoint2D(x, y);
        }

        private bool IsInView(CPoint2D p_Point)
        {
            PointF point = ScreenPoint(p_Point);
            return point.X >= 0 && point.Y >= 0 && point.X < _PanelSize.Width && point.Y < _PanelSize.Height;
        }
        #endregion

        #region Measurements
        public void PlotSensor(CPoint2D p_Point, bool p_GroundView)
        {
            DrawImageCentered(p_GroundView ? _BmpSensorGround : _BmpSensorSide, ScreenCoordinates(p_Point), 0);
        }

        /// <summary>
        /// The symbol and its label are shifted right by half the symbol size plus two point
        /// diameters so they sit beside the measured point instead of covering it.
        /// </summary>
        public void PlotReferenceHeight(CPoint2D p_Point, string p_Label, bool p_GroundView)
        {
            int xOffset = GetReferenceHeightOffset();
            Point point = ScreenCoordinates(p_Point);
            DrawImageCentered(p_GroundView ? _BmpReferenceHeightGround : _BmpReferenceHeightSide, point, xOffset);
            DrawText(point, p_Label, xOffset, _TextBrushFore);
        }

        /// <summary>
        /// A reference height still being defined: the ground symbol in the highlight colour.
        /// </summary>
        public void PlotReferenceHeightBuilder(CPoint2D p_Point, string p_Label)
        {
            int xOffset = GetReferenceHeightOffset();
            Point point = ScreenCoordinates(p_Point);
            DrawImageCentered(_BmpReferenceHeightBuilder, point, xOffset);
            DrawText(point, p_Label, xOffset, _TextBrushHighlight);
        }

        /// <summary>
        /// The outer symbol and the label; automatic (scanned) points get a small dot and no label.
        /// </summary>
        public void PlotPoint(CPoint2D p_Point, bool p_IsActive, string p_Label, bool p_IsAutomatic)
        {
            Point point = ScreenCoordinates(p_Point);
            if (p_IsActive)
            {
                DrawImageCentered(_BmpActivePoint, point, 0);
                DrawText(point, p_Label, 0, _TextBrushHighlight);
            }
            else if (p_IsAutomatic)
            {
                DrawImageCentered(_BmpAutomaticPoint, point, 0);
            }
            else
            {
                DrawImageCentered(_BmpPoint, point, 0);
                DrawText(point, p_Label, 0, _TextBrushFore);
            }
        }

        public void PlotInnerPoint(CPoint2D p_Point, bool p_IsAutomatic)
        {
            if (!p_IsAutomatic)
            {
                DrawImageCentered(_BmpInnerPoint, ScreenCoordinates(p_Point), 0);
            }
        }

        /// <summary>
        /// Only an active line gets the thick pen and an arrowhead at its end point; lines of
        /// automatic measurements are dotted.
        /// </summary>
        public void PlotLine(CPoint2D p_Start, CPoint2D p_End, bool p_IsActive, bool p_IsAutomatic)
        {
            PointF start = ScreenPoint(p_Start);
            PointF end = ScreenPoint(p_End);
            if (p_IsActive)
            {
                _Graphics.DrawLine(_ActiveLinePen, start, end);
                DrawLineEndCap(start, end);
            }
            else
            {
                _Graphics.DrawLine(p_IsAutomatic ? _AutomaticLinePen : _LinePen, start, end);
            }
        }

        public void PlotCircle(CPoint2D p_Center, double p_Radius, bool p_IsActive)
        {
            PointF center = ScreenPoint(p_Center);
            float radius = (float)(p_Radius / _ZoomFactor);
            _Graphics.DrawEllipse(p_IsActive ? _ActiveLinePen : _LinePen, center.X - radius, center.Y - radius, 2f * radius, 2f * radius);
        }

        /// <summary>
        /// A line of an open or active sequence, with the plus or minus symbol at its middle.
        /// </summary>
        public void PlotSequenceLine(CPoint2D p_Start, CPoint2D p_End, ESequenceOperation p_Operation)
        {
            PointF start = ScreenPoint(p_Start);
            PointF end = ScreenPoint(p_End);
            _Graphics.DrawLine(_SequenceLinePen, start, end);
            Point middle = Point.Round(new PointF((start.X + end.X) / 2f, (start.Y + end.Y) / 2f));
            if (p_Operation == ESequenceOperation.eAdd)
            {
                DrawImageCentered(_BmpSequenceAddition, middle, 0);
            }
            else if (p_Operation == ESequenceOperation.eSubtract)
            {
                DrawImageCentered(_BmpSequenceSubtraction, middle, 0);
            }
        }

        /// <summary>
        /// Fills the outline (hatched when it has a volume), highlights the active area and, for
        /// a slope orientation of 0 or more (radians clockwise from north), draws the downhill
        /// arrow from the centre; the label goes to the centre.
        /// </summary>
        public void PlotAreaVolume(CPoint2D[] p_Points, bool p_HasVolume, bool p_IsActive, double p_SlopeOrientation, string p_Label)
        {
            PlotPolygon(p_Points, p_IsActive, p_SlopeOrientation, p_Label);
            if (p_HasVolume && p_Points.Length > 2)
            {
                _Graphics.FillPolygon(_VolumeBrush, ScreenPoints(p_Points));
            }
        }

        public void PlotProjectionSurface(CPoint2D[] p_Points, bool p_IsActive, double p_SlopeOrientation)
        {
            PlotPolygon(p_Points, p_IsActive, p_SlopeOrientation, string.Empty);
        }

        public void PlotSurfaceScan(CPoint2D[] p_Points, bool p_IsActive, double p_SlopeOrientation, string p_Label)
        {
            PlotPolygon(p_Points, p_IsActive, p_SlopeOrientation, p_Label);
        }

        /// <summary>
        /// Pie at the start of the active line from its direction (radians from +X towards +Y) over
        /// the angle to a neighbour line; the radius stays inside the shorter of both lines. The
        /// left and right angles to one neighbour add up to a full turn, so only an angle of up to
        /// half a turn is drawn: 90 degrees left and -270 degrees right give one quarter pie.
        /// </summary>
        public void PlotAnglePie(CPoint2D p_Center, double p_Direction, double p_Angle, double p_LineLength, double p_OtherLength)
        {
            PointF center = ScreenPoint(p_Center);
            float radius = (float)Math.Min(_AnglePieRadius, Math.Min(p_LineLength, p_OtherLength) / _ZoomFactor / 2d);
            if (radius < 1f || Math.Abs(p_Angle) > Math.PI)
            {
                return;
            }
            // screen angles run clockwise because screen Y points down
            float startAngle = (float)(-p_Direction * 180d / Math.PI);
            float sweepAngle = (float)(-p_Angle * 180d / Math.PI);
            _Graphics.FillPie(_AnglePieBrush, center.X - radius, center.Y - radius, 2f * radius, 2f * radius, startAngle, sweepAngle);
        }

        public void PlotSecurePoint(CPoint2D p_Point, bool p_IsValid)
        {
            DrawImageCentered(p_IsValid ? _BmpSecurePoint : _BmpInvalidSecurePoint, ScreenCoordinates(p_Point), 0);
        }

        public void PlotScanLine(CPoint2D p_Start, CPoint2D p_End, bool p_IsActive, bool p_IsAutomatic)
        {
            Pen pen = p_IsActive ? _SequenceLinePen : (p_IsAutomatic ? _AutomaticLinePen : _LinePen);
            _Graphics.DrawLine(pen, ScreenPoint(p_Start), ScreenPoint(p_End));
        }

        public void PlotScanId(CPoint2D p_Center, string p_Text)
        {
            DrawCenteredText(ScreenPoint(p_Center), p_Text, _TextBrushHighlight);
        }

        public void PlotOutlineBuilderLine(CPoint2D p_Start, CPoint2D p_End)
        {
            _Graphics.DrawLine(_SequenceLinePen, ScreenPoint(p_Start), ScreenPoint(p_End));
        }
        #endregion

        #region Proposed and drag lines
        /// <summary>
        /// The proposed and drag lines go onto the composed buffer, not onto the cached
        /// measurement layer that Initialize received.
        /// </summary>
        public void SetProposedLineGraphics(Graphics p_Graphics)
        {
            _ProposedLineGraphics = p_Graphics;
        }

        public void PlotProposedLine(CPoint2D p_Start, CPoint2D p_End)
        {
            if (_ZoomFactor > 0d)
            {
                _ProposedLineGraphics.DrawLine(_ProposedLinePen, ScreenPoint(p_Start), ScreenPoint(p_End));
            }
        }

        public void PlotDragLine(CPoint2D p_Start, CPoint2D p_End)
        {
            if (_ZoomFactor > 0d)
            {
                _ProposedLineGraphics.DrawLine(_DragLinePen, ScreenPoint(p_Start), ScreenPoint(p_End));
            }
        }
        #endregion

        #region CAD builders
        /// <summary>
        /// The infinite line through both points, drawn from edge to edge of the panel.
        /// </summary>
        public void PlotStraightLineOverScreen(CPoint2D p_Point1, CPoint2D p_Point2)
        {
            PointF point1 = ScreenPoint(p_Point1);
            PointF point2 = ScreenPoint(p_Point2);
            double dx = point2.X - point1.X;
            double dy = point2.Y - point1.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length < 1E-9)
            {
                return;
            }
            dx /= length;
            dy /= length;
            // from the point of the line nearest to the panel centre, half the panel's girth to
            // both sides reaches past every edge
            double centerX = _PanelSize.Width / 2d;
            double centerY = _PanelSize.Height / 2d;
            double t = (centerX - point1.X) * dx + (centerY - point1.Y) * dy;
            double footX = point1.X + t * dx;
            double footY = point1.Y + t * dy;
            double reach = _PanelSize.Width + _PanelSize.Height;
            _Graphics.DrawLine(_ConstructionLinePen, (float)(footX - reach * dx), (float)(footY - reach * dy), (float)(footX + reach * dx), (float)(footY + reach * dy));
        }

        /// <summary>
        /// Point shift: from the point on the line to the shifted point. Returns true when the
        /// shifted point lies out of view.
        /// </summary>
        public bool PlotPointShift(CPoint2D p_Start, CPoint2D p_PointOnLine, CPoint2D p_ShiftedPoint)
        {
            _Graphics.DrawLine(_ProposedLinePen, ScreenPoint(p_PointOnLine), ScreenPoint(p_ShiftedPoint));
            DrawImageCentered(_BmpInnerPoint, ScreenCoordinates(p_PointOnLine), 0);
            DrawImageCentered(_BmpConstructedPoint, ScreenCoordinates(p_ShiftedPoint), 0);
            return !IsInView(p_ShiftedPoint) || !IsInView(p_PointOnLine);
        }

        /// <summary>
        /// The direction the shift would take: p_Direction holds the north component in X and the
        /// east component in Y, as the plot box builds it from the 3D direction.
        /// </summary>
        public bool PlotPointShiftProposedDirection(CPoint2D p_Start, CPoint2D p_PointOnLine, CVector2D p_Direction)
        {
            CPoint2D directionPoint = new CPoint2D(p_PointOnLine.X + p_Direction.Y, p_PointOnLine.Y + p_Direction.X);
            PointF pointOnLine = ScreenPoint(p_PointOnLine);
            PointF direction = ScreenPoint(directionPoint);
            double dx = direction.X - pointOnLine.X;
            double dy = direction.Y - pointOnLine.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length > 1E-9)
            {
                double reach = _PanelSize.Width + _PanelSize.Height;
                _Graphics.DrawLine(_ProposedLinePen, pointOnLine, new PointF((float)(pointOnLine.X + reach * dx / length), (float)(pointOnLine.Y + reach * dy / length)));
            }
            DrawImageCentered(_BmpConstructedPoint, Point.Round(pointOnLine), 0);
            return !IsInView(p_PointOnLine);
        }

        public bool PlotPointShiftOnLine(CPoint2D p_Start, CPoint2D p_PointOnLine)
        {
            _Graphics.DrawLine(_ProposedLinePen, ScreenPoint(p_Start), ScreenPoint(p_PointOnLine));
            DrawImageCentered(_BmpConstructedPoint, ScreenCoordinates(p_PointOnLine), 0);
            return !IsInView(p_PointOnLine);
        }

        /// <summary>
        /// The reference line across the screen and the perpendicular from the point to be footed
        /// to the footing point. Returns true when the footing point lies out of view.
        /// </summary>
        public bool PlotFootingPoint(CPoint2D p_CloserPoint, CPoint2D p_OtherPoint, CPoint2D p_ConstructedPoint, CPoint2D p_PointToBeFooted)
        {
            PlotStraightLineOverScreen(p_CloserPoint, p_OtherPoint);
            _Graphics.DrawLine(_ProposedLinePen, ScreenPoint(p_PointToBeFooted), ScreenPoint(p_ConstructedPoint));
            DrawImageCentered(_BmpConstructedPoint, ScreenCoordinates(p_ConstructedPoint), 0);
            return !IsInView(p_ConstructedPoint);
        }

        /// <summary>
        /// The first line across the screen and both lines run on to their intersection. Returns
        /// true when the intersection lies out of view.
        /// </summary>
        public bool PlotLineIntersection(CPoint2D p_Start, CPoint2D p_End, CPoint2D p_FirstStartPoint, CPoint2D p_SecondStartPoint, CPoint2D p_ConstructedPoint)
        {
            PlotStraightLineOverScreen(p_Start, p_End);
            _Graphics.DrawLine(_ProposedLinePen, ScreenPoint(p_FirstStartPoint), ScreenPoint(p_ConstructedPoint));
            _Graphics.DrawLine(_ProposedLinePen, ScreenPoint(p_SecondStartPoint), ScreenPoint(p_ConstructedPoint));
            DrawImageCentered(_BmpConstructedPoint, ScreenCoordinates(p_ConstructedPoint), 0);
            return !IsInView(p_ConstructedPoint);
        }

        /// <summary>
        /// A valid extension is drawn from the line's end to the new end point; otherwise the line
        /// itself is highlighted. Returns true when a valid new end point lies out of view.
        /// </summary>
        public bool PlotLineExtension(CPoint2D p_Start, CPoint2D p_End, bool p_IsValid)
        {
            if (!p_IsValid)
            {
                _Graphics.DrawLine(_SequenceLinePen, ScreenPoint(p_Start), ScreenPoint(p_End));
                return false;
            }
            _Graphics.DrawLine(_ProposedLinePen, ScreenPoint(p_Start), ScreenPoint(p_End));
            DrawImageCentered(_BmpConstructedPoint, ScreenCoordinates(p_End), 0);
            return !IsInView(p_End);
        }
        #endregion

        #region Projector clouds
        public void PlotCloudLine(CPoint2D p_Start, CPoint2D p_End)
        {
            _Graphics.DrawLine(_CloudLinePen, ScreenPoint(p_Start), ScreenPoint(p_End));
        }

        public void PlotCloudCircle(CPoint2D p_Center, double p_Radius)
        {
            PointF center = ScreenPoint(p_Center);
            float radius = (float)(p_Radius / _ZoomFactor);
            _Graphics.DrawEllipse(_CloudLinePen, center.X - radius, center.Y - radius, 2f * radius, 2f * radius);
        }

        public void PlotActiveCloudLine(CPoint2D p_Start, CPoint2D p_End, bool p_IsImportedCloud)
        {
            _Graphics.DrawLine(_ActiveCloudLinePen, ScreenPoint(p_Start), ScreenPoint(p_End));
        }

        /// <summary>
        /// Grid or imported points (imported clouds are dense: smaller dots), the failed points
        /// crossed in the highlight colour, and the base point, when given, as a larger dot.
        /// </summary>
        public void PlotCloudPoints(CPoint2D[] p_Points, CPoint2D[] p_FailedPoints, CPoint2D p_BasePoint, bool p_IsImportedCloud)
        {
            Image image = p_IsImportedCloud ? _BmpImportedCloudPoint : _BmpCloudPoint;
            if (p_Points != null)
            {
                foreach (CPoint2D point in p_Points)
                {
                    DrawImageCentered(image, ScreenCoordinates(point), 0);
                }
            }
            if (p_FailedPoints != null)
            {
                foreach (CPoint2D point in p_FailedPoints)
                {
                    DrawImageCentered(_BmpFailedCloudPoint, ScreenCoordinates(point), 0);
                }
            }
            if (p_BasePoint != null)
            {
                DrawImageCentered(_BmpCloudBasePoint, ScreenCoordinates(p_BasePoint), 0);
            }
        }

        /// <summary>
        /// The two phases of the blinking active projection point: filled highlight, then ring.
        /// </summary>
        public void PlotActiveProjectionPoint(CPoint2D p_Point, bool p_BlinkFlag)
        {
            DrawImageCentered(p_BlinkFlag ? _BmpActivePoint : _BmpConstructedPoint, ScreenCoordinates(p_Point), 0);
        }

        public void PlotMarkedBasePoint(CPoint2D p_Point)
        {
            DrawImageCentered(_BmpMarkedBasePoint, ScreenCoordinates(p_Point), 0);
        }

        public void PlotCloudBasePoint(CPoint2D p_Point)
        {
            DrawImageCentered(_BmpCloudBasePoint, ScreenCoordinates(p_Point), 0);
        }
        #endregion

        #region Dimensions
        /// <summary>
        /// A dimension line with arrowheads at both ends. When the foot lies beyond the measured
        /// segment, the segment's nearer end (p_FixedPoint) is joined to the foot by a dashed
        /// line. p_EndsOnLine marks the end point with a tick across the dimension line, along the
        /// line it ends on.
        /// </summary>
        public void PlotDimensionLine(CPoint2D p_From, CPoint2D p_To, CPoint2D p_FixedPoint, bool p_EndsOnLine)
        {
            PointF from = ScreenPoint(p_From);
            PointF to = ScreenPoint(p_To);
            if (p_FixedPoint != null)
            {
                _Graphics.DrawLine(_ConstructionLinePen, ScreenPoint(p_FixedPoint), to);
            }
            _Graphics.DrawLine(_DimensionLinePen, from, to);
            double dx = to.X - from.X;
            double dy = to.Y - from.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length < 1E-9)
            {
                return;
            }
            DrawArrowHead(from, to, dx / length, dy / length);
            DrawArrowHead(to, from, -dx / length, -dy / length);
            if (p_EndsOnLine)
            {
                float tickX = (float)(-dy / length * _DimensionTickLength);
                float tickY = (float)(dx / length * _DimensionTickLength);
                _Graphics.DrawLine(_DimensionLinePen, to.X - tickX, to.Y - tickY, to.X + tickX, to.Y + tickY);
            }
        }

        /// <summary>
        /// The text centred on the location; with a background it is drawn as a framed label that
        /// can be tapped. Returns the label's rectangle in panel pixels.
        /// </summary>
        public Rectangle PlotDimensionText(CPoint2D p_Location, string p_Text, bool p_DrawBackground)
        {
            PointF location = ScreenPoint(p_Location);
            SizeF size = _Graphics.MeasureString(p_Text, _LabelFont);
            RectangleF rect = new RectangleF(location.X - size.Width / 2f, location.Y - size.Height / 2f, size.Width, size.Height);
            if (p_DrawBackground)
            {
                _Graphics.FillRectangle(_TextBrushBack, rect);
                _Graphics.DrawRectangle(_DimensionLinePen, rect.X, rect.Y, rect.Width, rect.Height);
            }
            _Graphics.DrawString(p_Text, _LabelFont, _TextBrushFore, rect.X, rect.Y);
            return Rectangle.Round(rect);
        }
        #endregion

        #region low level painting routines
        private int GetReferenceHeightOffset()
        {
            return CConfiguration.Instance.SystemSettings.PlotReferenceHeightSymbolDia / 2 + 2 * CConfiguration.Instance.SystemSettings.PlotPointDia;
        }

        private PointF[] ScreenPoints(CPoint2D[] p_Points)
        {
            PointF[] points = new PointF[p_Points.Length];
            for (int index = 0; index < p_Points.Length; index++)
            {
                points[index] = ScreenPoint(p_Points[index]);
            }
            return points;
        }

        private void PlotPolygon(CPoint2D[] p_Points, bool p_IsActive, double p_SlopeOrientation, string p_Label)
        {
            if (p_Points == null || p_Points.Length < 2)
            {
                return;
            }
            PointF[] points = ScreenPoints(p_Points);
            if (points.Length > 2)
            {
                _Graphics.FillPolygon(p_IsActive ? _ActiveAreaBrush : _AreaBrush, points);
            }
            _Graphics.DrawPolygon(p_IsActive ? _SequenceLinePen : _LinePen, points);

            // centre of the vertices
            float centerX = 0f;
            float centerY = 0f;
            foreach (PointF point in points)
            {
                centerX += point.X / points.Length;
                centerY += point.Y / points.Length;
            }
            PointF center = new PointF(centerX, centerY);
            if (p_SlopeOrientation >= 0d)
            {
                // clockwise from north: east is screen +X, north screen -Y
                PointF tip = new PointF(
                    centerX + (float)(Math.Sin(p_SlopeOrientation) * _SlopeArrowLength),
                    centerY - (float)(Math.Cos(p_SlopeOrientation) * _SlopeArrowLength));
                _Graphics.DrawLine(_ActiveLinePen, center, tip);
                DrawLineEndCap(center, tip);
            }
            if (!string.IsNullOrEmpty(p_Label))
            {
                DrawCenteredText(center, p_Label, p_IsActive ? _TextBrushHighlight : _TextBrushFore);
            }
        }

        /// <summary>
        /// Symbols are centred on the point; the extra X offset moves the symbol right.
        /// </summary>
        private void DrawImageCentered(Image p_Image, Point p_Point, int p_XOffset)
        {
            _Graphics.DrawImage(p_Image, p_Point.X - p_Image.Width / 2 + p_XOffset, p_Point.Y - p_Image.Height / 2, p_Image.Width, p_Image.Height);
        }

        /// <summary>
        /// Label at the configured text offset from the point; the X position is capped at the
        /// panel width minus the text width, so a label near the right edge moves left rather
        /// than being cut off.
        /// </summary>
        private void DrawText(Point p_Point, string p_Text, int p_XOffset, Brush p_Brush)
        {
            if (string.IsNullOrEmpty(p_Text))
            {
                return;
            }
            int textLength = CLocalization.Instance.TextUtility.GetTextWidth(p_Text, _Font);
            int x = Math.Min(p_Point.X + _TextOffset.X + p_XOffset, _PanelSize.Width - textLength);
            _Graphics.DrawString(p_Text, _Font, p_Brush, x, p_Point.Y + _TextOffset.Y);
        }

        private void DrawCenteredText(PointF p_Center, string p_Text, Brush p_Brush)
        {
            if (string.IsNullOrEmpty(p_Text))
            {
                return;
            }
            SizeF size = _Graphics.MeasureString(p_Text, _LabelFont);
            _Graphics.DrawString(p_Text, _LabelFont, p_Brush, p_Center.X - size.Width / 2f, p_Center.Y - size.Height / 2f);
        }

        /// <summary>
        /// Rotates the arrowhead template by the line's unit direction (x along the line, y across
        /// it) and moves it to the end point, so the head always points along the line.
        /// </summary>
        private void DrawLineEndCap(PointF p_Start, PointF p_End)
        {
            double dx = p_End.X - p_Start.X;
            double dy = p_End.Y - p_Start.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);
            if (length < 1E-9)
            {
                return;
            }
            double ux = dx / length;
            double uy = dy / length;
            PointF[] polygon = new PointF[_ActiveLineEndCapPoints.Length];
            for (int index = 0; index < polygon.Length; index++)
            {
                int x = _ActiveLineEndCapPoints[index].X;
                int y = _ActiveLineEndCapPoints[index].Y;
                polygon[index] = new PointF((float)(p_End.X + x * ux - y * uy), (float)(p_End.Y + x * uy + y * ux));
            }
            _Graphics.FillPolygon(_ActiveLineBrush, polygon);
        }

        /// <summary>
        /// A small open arrowhead at p_Tip for a line running in the unit direction (p_Ux, p_Uy)
        /// towards it.
        /// </summary>
        private void DrawArrowHead(PointF p_Start, PointF p_Tip, double p_Ux, double p_Uy)
        {
            const double size = 6d;
            _Graphics.DrawLine(_DimensionLinePen, p_Tip, new PointF((float)(p_Tip.X - size * p_Ux + size / 2d * p_Uy), (float)(p_Tip.Y - size * p_Uy - size / 2d * p_Ux)));
            _Graphics.DrawLine(_DimensionLinePen, p_Tip, new PointF((float)(p_Tip.X - size * p_Ux - size / 2d * p_Uy), (float)(p_Tip.Y - size * p_Uy + size / 2d * p_Ux)));
        }
        #endregion
    }
}
