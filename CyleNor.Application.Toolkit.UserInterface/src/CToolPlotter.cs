/*
 * Maps measurement coordinates in world units to panel pixels and paints the plot's symbols with
 * GDI+. Initialize must run before any Plot call, because it stores the Graphics, the world extent
 * and the panel size and derives one zoom (world units per pixel) and pixel offsets that centre
 * the extent inside the margins. The public Plot methods convert world points through
 * ScreenCoordintes and pass the pixel positions to private Draw routines, which draw pre-rendered
 * symbol images, lines, arrowheads and text. Pens, brushes, fonts and symbol bitmaps are built
 * once in the constructor from the configuration and shared by every paint, while subclasses
 * supply Paint and may reshape GetDimension.
 */
using CyleNor.Core.Configuration;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.GeoMath;
using System.Drawing.Drawing2D;
using CyleNor.Core.Imaging;
using System.IO;
using CyleNor.Core.Localization;

namespace CyleNor.Application.Toolkit.UserInterface
{
	internal abstract class CToolPlotter
	{
		/// <summary>
		/// Arrow geometry in pixels used by InitActiveLinePen: the head is 10 px wide and reaches 8
		/// px beyond the active point's outline.
		/// </summary>
		private const float _ActiveLineWidth = 3f;
		private const int _ActiveLineArrowWidth = 10;
		private const int _ActiveLineArrowLength = 8;

		private const string _SensorImagePath = "./images/app/disto";

		#region members

		protected Graphics _Graphics;
		protected CDimension2D _Dimension;
		protected Size _PanelSize;
		protected Padding _Margin;

		/// <summary>
		/// World units per pixel, zero until Initialize succeeds with a dimension; Paint
		/// implementations check it before drawing.
		/// </summary>
		private double _ZoomFactor;

		private int _PointSize;
		private int _PointBorder = 2;
		private int _ActivePointSize;
		/// <summary>
		/// Pixel distances from the panel's left edge and from its bottom edge to the extent's
		/// Left/Bottom corner; the Y offset is counted up from the bottom because screen Y grows
		/// downward.
		/// </summary>
		private int _OffsetX;
		private int _OffsetY;

		protected Color _BackColor;
		protected Pen _LinePen;
		protected Pen _DashedLinePen;
		protected Pen _ActiveLinePen;
		protected Brush _ActiveLineBrush;

		private Image _BmpSensorGround;
		private Image _BmpSensorSide;
		private Image _BmpReferenceHeightGround;
		private Image _BmpReferenceHeightSide;
		private Image _BmpElevation;
		private Image _BmpPoint;
		private Image _BmpActivePoint;

		/// <summary>
		/// Arrowhead triangle in a local frame whose +X axis runs along the line towards its end
		/// point; DrawLineEndCap rotates and moves a copy of it.
		/// </summary>
		private Point[] _ActiveLineEndCapPoints;
		private Font _Font;
		private Brush _TextBrushFore;
		private Brush _TextBrushBack;
		private Brush _LabelBrush;
		private Point _TextOffset;
		#endregion
		public double ZoomFactor
		{
			get { return _ZoomFactor; }
		}


		protected CToolPlotter()
		{
			_BackColor = CConfiguration.Instance.GetColor(CColorID.OutputBackground);
			_PointSize = CConfiguration.Instance.SystemSettings.PlotPointDia;
			_ActivePointSize = CConfiguration.Instance.SystemSettings.PlotActivePointDia;

			_LinePen = new Pen(CConfiguration.Instance.GetColor(CColorID.ForeHighlight));
			_DashedLinePen = new Pen(CConfiguration.Instance.GetColor(CColorID.ForeHighlight));
			_DashedLinePen.DashPattern = new float[] { 7.0F, 3.0F };
			_DashedLinePen.DashStyle = DashStyle.Custom;
			// Must come after _ActivePointSize is read, since the arrowhead is set back by the
			// active point's diameter.
			InitActiveLinePen();

			_BmpPoint = CSymbolGenerator.CreatePoint(
					_PointSize, 
					CConfiguration.Instance.GetColor(CColorID.Fore), 
					_PointBorder, 
					_BackColor);

			_BmpActivePoint = CSymbolGenerator.CreatePoint(
					_ActivePointSize, 
					CConfiguration.Instance.GetColor(CColorID.Fore), 
					_PointBorder, 
					_BackColor);

			_BmpSensorGround = CImageLoader.Load(Path.Combine(_SensorImagePath, "sensor_ground.png"));
			_BmpSensorSide = CImageLoader.Load(Path.Combine(_SensorImagePath, "sensor_view.png"));

			int height = CConfiguration.Instance.SystemSettings.PlotReferenceHeightSymbolDia;
			_BmpReferenceHeightGround = CSymbolGenerator.CreateReferenceHeightGround(
				height, CConfiguration.Instance.GetColor(CColorID.Fore), _PointBorder, _BackColor);

			_BmpReferenceHeightSide = CSymbolGenerator.CreateReferenceHeightSide(
				height, CConfiguration.Instance.GetColor(CColorID.Fore), _PointBorder, _BackColor);

			_BmpElevation = CSymbolGenerator.CreateElevationSide(
				height, CConfiguration.Instance.GetColor(CColorID.Fore), _PointBorder, _BackColor);

			_Font = CConfiguration.Instance.SystemSettings.PlotFontSmall;
			_TextOffset = CConfiguration.Instance.SystemSettings.PlotTextOffset;
			_TextBrushFore = new SolidBrush(CConfiguration.Instance.GetColor(CColorID.Fore));
			_TextBrushBack = new SolidBrush(CConfiguration.Instance.GetColor(CColorID.OutputBackground));
			_LabelBrush = new SolidBrush(CConfiguration.Instance.GetColor(CColorID.ForeHighlight));
		}

		#region Init
		/// <summary>
		/// Takes the larger of the two world-per-pixel ratios so the whole extent fits with equal
		/// scale on both axes, then centres the shorter axis. Example: a 20 x 5 extent on a 220 x
		/// 120 panel with 10 px margins gives a 200 x 100 frame, zoomX 0.1 and zoomY 0.05, so zoom
		/// 0.1, _OffsetX 10 and _OffsetY 10 + (100 - 50) / 2 = 35. Returns false when no dimension
		/// is given or the zoom is not above 1E-5.
		/// </summary>
		public bool Initialize(Graphics p_Graphics, CDimension2D p_Dimension, Size p_PanelSize, Padding p_Margin )
		{
			_Font = CConfiguration.Instance.SystemSettings.PlotFontSmall;

			_Graphics = p_Graphics;
			_Dimension = p_Dimension;
			_PanelSize = p_PanelSize;
			_Margin = p_Margin;
			double zoomFactor = 0.0;

			if (_Dimension != null)
			{
				int frameWidth = p_PanelSize.Width - _Margin.Left - _Margin.Right;
				int frameHeight = p_PanelSize.Height - _Margin.Top - _Margin.Bottom;

				double zoomX = _Dimension.Width / frameWidth;
				double zoomY = _Dimension.Height / frameHeight;

				if (zoomX > zoomY)
				{
					zoomFactor = zoomX;
					_OffsetX = _Margin.Left;
					_OffsetY = _Margin.Bottom + ((frameHeight - (int)(_Dimension.Height / zoomFactor))/ 2);

				}
				else
				{
					zoomFactor = zoomY;
					_OffsetX = _Margin.Left + ((frameWidth - (int)(_Dimension.Width / zoomFactor)) / 2);
					_OffsetY = _Margin.Bottom;

				}
			}

			if (zoomFactor != _ZoomFactor)
			{
				_ZoomFactor = zoomFactor;
			}

			return (_ZoomFactor > 1E-5);
		}
		#endregion

		#region Transformations
		/// <summary>
		/// Scales the distance from the extent's Left/Bottom by the zoom and flips Y, because world
		/// Y grows upward while screen Y grows downward. With the Initialize example, world (20, 5)
		/// maps to X = 10 + 200 = 210 and Y = 120 - 35 - 50 = 35. The int casts truncate, so
		/// Point2D does not recover the exact world value.
		/// </summary>
		public Point ScreenCoordintes(CPoint2D p_Point2D)
		{
			return new Point()
			{
				X = _OffsetX + (int)((p_Point2D.X - _Dimension.Left) / _ZoomFactor),
				Y =_PanelSize.Height - _OffsetY - (int)((p_Point2D.Y - _Dimension.Bottom) / _ZoomFactor)
			};
		}

		/// <summary>
		/// Inverse of ScreenCoordintes, turning a panel pixel back into world coordinates; it needs
		/// the same Initialize state.
		/// </summary>
		public CPoint2D Point2D(Point p_ScreenPoint)
		{
			double x = (p_ScreenPoint.X - _OffsetX) * _ZoomFactor + _Dimension.Left;
			double y = (_PanelSize.Height - p_ScreenPoint.Y - _OffsetY) * _ZoomFactor + _Dimension.Bottom;

			return new CPoint2D(x,y);
		}
		#endregion
		public void PlotLine(CPoint2D p_P1, CPoint2D p_P2, bool p_IsActive)
		{
			DrawLine(ScreenCoordintes(p_P1), ScreenCoordintes(p_P2), p_IsActive);
		}

		public void PlotLine(CPoint2D p_P1, CPoint2D p_P2, bool p_IsActive, bool p_Dashed)
		{
			DrawLine(ScreenCoordintes(p_P1), ScreenCoordintes(p_P2), p_IsActive, p_Dashed);
		}

		public void PlotPoint(CPoint2D p_Point, bool p_IsActive)
		{
			DrawPoint(ScreenCoordintes(p_Point), p_IsActive);
		}

		public void PlotPoint(CPoint2D p_Point, bool p_IsActive, string p_Label)
		{
			Point point = ScreenCoordintes(p_Point);
			DrawPoint(point, p_IsActive);

			DrawLabel(point, p_Label, 0);
		}
		public void PlotSensor(CPoint2D p_Point, bool p_GroundView)
		{
			DrawSensor(ScreenCoordintes(p_Point), p_GroundView);
		}

		/// <summary>
		/// The symbol and its label are shifted right by half the symbol size plus two point
		/// diameters so they sit beside the measured point instead of covering it; symbol 16 and
		/// point 6 give 8 + 12 = 20 px.
		/// </summary>
		public void PlotReferenceHeight(CPoint2D p_Point, string p_Label, bool p_GroundView)
		{
			int height = CConfiguration.Instance.SystemSettings.PlotReferenceHeightSymbolDia;
			int xOffset = height / 2 + 2 * CConfiguration.Instance.SystemSettings.PlotPointDia;
			DrawReferenceHeight(ScreenCoordintes(p_Point), p_GroundView, xOffset);
			PlotText(p_Point, p_Label, xOffset);
		}

		/// <summary>
		/// Uses the same right shift as PlotReferenceHeight, so elevation labels line up with the
		/// reference-height label.
		/// </summary>
		public void PlotElevation(CPoint2D p_Point, string p_Label)
		{
			int height = CConfiguration.Instance.SystemSettings.PlotReferenceHeightSymbolDia;
			int xOffset = height / 2 + 2 * CConfiguration.Instance.SystemSettings.PlotPointDia;
			DrawElevationLine(ScreenCoordintes(p_Point), xOffset);
			PlotText(p_Point, p_Label, xOffset);
		}

		public void PlotText(CPoint2D p_Point, string p_Text, int p_XOffset)
		{
			DrawText(ScreenCoordintes(p_Point), p_Text, p_XOffset);
		}

		/// <summary>
		/// The X position is capped at the panel width minus the measured text width, so a label
		/// near the right edge is moved left rather than cut off.
		/// </summary>
		private void DrawText(Point p_Point, string p_Text, int p_XOffset)
		{
			Point textLocation = GetTextLocation(p_Point, p_XOffset);
			int textLength = CLocalization.Instance.TextUtility.GetTextWidth(p_Text, _Font);

			int x = Math.Min(textLocation.X + _TextOffset.X, _PanelSize.Width - textLength);
			_Graphics.DrawString(p_Text, _Font, _TextBrushFore, x, textLocation.Y);
		}

		private void DrawLabel(Point p_Point, string p_Label, int p_XOffset)
		{
			Point textLocation = GetTextLocation(p_Point, p_XOffset);
			int textLength = CLocalization.Instance.TextUtility.GetTextWidth(p_Label, _Font);
			int x = Math.Min(textLocation.X + _TextOffset.X, _PanelSize.Width - textLength);
			_Graphics.DrawString(p_Label, _Font, _LabelBrush, x, textLocation.Y);
		}

		private void DrawArrowText(Point p_Point, string p_Text)
		{
			_Graphics.DrawString(p_Text, _Font, _TextBrushBack, p_Point.X, p_Point.Y);
		}

		private Point GetTextLocation(Point p_Point, int p_XOffset)
		{
			return new Point(p_Point.X + _TextOffset.X + p_XOffset, p_Point.Y + _TextOffset.Y);
		}

 		private Point GetArrowLocation(Point p_Point, double p_Angle, int p_ArrowLength)
		{
			Point offset = new Point(-p_ArrowLength/2, -p_ArrowLength/2);
			int x = (int)(offset.X * Math.Cos(p_Angle) - offset.Y * Math.Sin(p_Angle));
			int y = (int)(offset.X * Math.Sin(p_Angle) + offset.Y * Math.Cos(p_Angle));

			return new Point(p_Point.X + x, p_Point.Y + y);
		}

		private Point GetArrowTextLocation(Point p_ArrowLocation, double p_Angle, int p_ArrowLength)
		{
			Point offset;
			if (Math.Cos(p_Angle) > 0)
			{
				offset = new Point(0, -_Font.Height/2);
			}
			else
			{
				offset = new Point(-p_ArrowLength, -_Font.Height/2);
			}
			return new Point(p_ArrowLocation.X + offset.X, p_ArrowLocation.Y + offset.Y);
		}

		private int GetTextLength(string p_Label)
		{
			int labelLength = p_Label.Length;
			int charWidth = (int)Math.Ceiling(_Font.GetHeight());
			return (charWidth * labelLength) / 2;
		}

		private Point GetArrowOffset(int arrowLength, double p_Angle)
		{
			Point offset = new Point(-arrowLength / 2, arrowLength / 2);
			int x = (int)(offset.X * Math.Cos(p_Angle) - offset.Y * Math.Sin(p_Angle));
			int y = (int)(offset.X * Math.Sin(p_Angle) + offset.Y * Math.Cos(p_Angle));

			return new Point(x, y);
		}
		
		#region low level painting routines

		/// <summary>
		/// Symbols are centred on the point by subtracting half the image width on both axes; the
		/// extra X offset then moves the symbol right.
		/// </summary>
		private void DrawReferenceHeight(Point p_Point, bool p_GroundView, int p_XOffset)
		{
			Image image = p_GroundView ? _BmpReferenceHeightGround : _BmpReferenceHeightSide;
			int offset = image.Width / 2;

			_Graphics.DrawImage(image, p_Point.X - offset + p_XOffset, p_Point.Y - offset);

		}

		private void DrawElevationLine(Point p_Point, int p_XOffset)
		{
			Image image = _BmpElevation;
			int offset = image.Width / 2;

			_Graphics.DrawImage(image, p_Point.X - offset + p_XOffset, p_Point.Y - offset);
		}

		/// <summary>
		/// Only an active line gets the thick pen and a filled arrowhead at p_P2, so the argument
		/// order decides which end carries the head.
		/// </summary>
		private void DrawLine(Point p_P1, Point p_P2, bool p_IsActive)
		{
			Pen pen = null;
			pen = p_IsActive ? _ActiveLinePen : _LinePen;

			_Graphics.DrawLine(pen, p_P1, p_P2);
			if (p_IsActive)
			{
				DrawLineEndCap(p_P1, p_P2, _ActiveLineEndCapPoints, _ActiveLineBrush);
			}
		}

		/// <summary>
		/// The dashed pen replaces both the normal and the active pen, yet an active dashed line
		/// still gets its arrowhead.
		/// </summary>
		private void DrawLine(Point p_P1, Point p_P2, bool p_IsActive, bool p_Dashed)
		{
			Pen pen = null;

			if (!p_Dashed)
			{
				pen = p_IsActive ? _ActiveLinePen : _LinePen;
			}
			else
                pen = _DashedLinePen;

			_Graphics.DrawLine(pen, p_P1, p_P2);
			if (p_IsActive)
			{
				DrawLineEndCap(p_P1, p_P2, _ActiveLineEndCapPoints, _ActiveLineBrush);
			}
		}

		private void DrawPoint(Point p_Point, bool p_IsActive)
		{
			Image image = p_IsActive ? _BmpActivePoint : _BmpPoint;
			int offset = image.Width / 2;

			_Graphics.DrawImage(image, p_Point.X - offset, p_Point.Y - offset);
		}


		private void DrawSensor(Point p_Point, bool p_GroundView)
		{
			int offset = _BmpSensorGround.Width / 2;

			if (p_GroundView)
			{
				_Graphics.DrawImage(_BmpSensorGround, 
					p_Point.X - offset, 
					p_Point.Y - offset, 
					_BmpSensorGround.Width, 
					_BmpSensorGround.Height);
			}
			else
			{
				_Graphics.DrawImage(_BmpSensorSide, 
					p_Point.X - offset, 
					p_Point.Y - offset,
					_BmpSensorSide.Width, 
					_BmpSensorSide.Height);
			}
		}

		/// <summary>
		/// Builds the unit direction from start to end, rotates each template vertex by it (x along
		/// the line, y across it) and moves the result to the end point, so the head always points
		/// along the line. For a line going right, ux = 1 and uy = 0 and the template is only
		/// moved; for a line going straight down, ux = 0 and uy = 1, so vertex (x, y) becomes (-y,
		/// x). The template itself is left unchanged.
		/// </summary>
		private void DrawLineEndCap(Point p_StartPoint, Point p_EndPoint, Point[] p_Polygon, Brush p_Brush)
		{
			int dx = p_EndPoint.X - p_StartPoint.X;
			int dy = p_EndPoint.Y - p_StartPoint.Y;

			double length = Math.Sqrt(dx * dx + dy * dy);
			double ux = dx / length;
			double uy = dy / length;

			Point[] polygon = new Point[p_Polygon.Length];

			for (int i = 0; i < p_Polygon.Length; i++)
			{
				int x = p_Polygon[i].X;
				int y = p_Polygon[i].Y;

				polygon[i] = new Point(
					p_EndPoint.X + (int)(x * ux - y * uy),
					p_EndPoint.Y + (int)(x * uy + y * ux));

			}
			_Graphics.FillPolygon(p_Brush, polygon);
		}

		#endregion

		/// <summary>
		/// Places the arrow tip at the active point's outline and its base one arrow length further
		/// back. With active diameter 10 and border 2: tip x = -12 / 2 = -6 and xMin = -10 - 2 - 8
		/// = -20, so the base corners are (-26, 5) and (-26, -5).
		/// </summary>
		private void InitActiveLinePen()
		{
			_ActiveLinePen = new Pen(CConfiguration.Instance.GetColor(CColorID.ForeHighlight), _ActiveLineWidth);

			int xOffset = (-_ActivePointSize - _PointBorder)/2;
			int xMin = -_ActivePointSize - _PointBorder - _ActiveLineArrowLength;
			int halfWidth = _ActiveLineArrowWidth/2;
			int yMax = +halfWidth;
			int yMin = -halfWidth;

			_ActiveLineEndCapPoints = new Point[3] 
			{
				new Point(xOffset, 0), 
				new Point(xMin + xOffset, yMax), 
				new Point(xMin + xOffset, yMin)
			};
			
			_ActiveLineBrush = new SolidBrush(CConfiguration.Instance.GetColor(CColorID.ForeHighlight));
		
		}
		/// <summary>
		/// Accumulates the extent of every line and of the sensor position with the CDimension2D +
		/// operator, starting from null; with no lines and no sensor location it returns null,
		/// which makes Initialize return false.
		/// </summary>
		public virtual CDimension2D GetDimension(IList<CSensorPointLine> p_Lines, CPoint2D p_SensorLocation)
		{
			CDimension2D dimension = null;

			if (p_Lines != null)
			{
				for (int i = 0; i < p_Lines.Count; i++)
				{
					dimension += p_Lines[i].GetDimension();
				}
			}

			if (p_SensorLocation != null)
			{
				dimension += p_SensorLocation.GetDimension();
			}

			return dimension;
		}

		public abstract void Paint(CToolController p_Controller);
	}
}
