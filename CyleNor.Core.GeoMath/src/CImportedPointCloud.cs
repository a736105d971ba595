using System;
using System.Collections.Generic;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// Point cloud imported from a file (CSV or DXF): points, lines and circles in the drawing's 2D
	/// coordinates. The cloud origin is the drawing point that lies on the alignment's base point;
	/// on the projection a cloud point p shows at base point + (p - origin), turned about the base
	/// point by the orientation.
	/// </summary>
	public class CImportedPointCloud : CPointCloud
	{
		private string _FileName;
		private CPoint2D _CloudOrigin;
		private IList<CPoint2D> _ImportedCloudPoints = new List<CPoint2D>();
		private IList<CImportedLine> _ImportedLines = new List<CImportedLine>();
		private IList<CImportedCircle> _ImportedCircles = new List<CImportedCircle>();

		/// <summary>
		/// Full name of the imported file.
		/// </summary>
		public virtual string FileName
		{
			get { return _FileName; }
			set { _FileName = value; }
		}

		/// <summary>
		/// Drawing point that lies on the base point.
		/// </summary>
		public virtual CPoint2D CloudOrigin
		{
			get { return _CloudOrigin; }
			set { _CloudOrigin = value; }
		}

		/// <summary>
		/// Imported points (drawing coordinates).
		/// </summary>
		protected virtual IList<CPoint2D> ImportedCloudPoints
		{
			get { return _ImportedCloudPoints; }
			set { _ImportedCloudPoints = value; }
		}

		/// <summary>
		/// Imported lines (drawing coordinates).
		/// </summary>
		protected virtual IList<CImportedLine> ImportedLines
		{
			get { return _ImportedLines; }
			set { _ImportedLines = value; }
		}

		/// <summary>
		/// Imported circles (drawing coordinates).
		/// </summary>
		protected virtual IList<CImportedCircle> ImportedCircles
		{
			get { return _ImportedCircles; }
			set { _ImportedCircles = value; }
		}

		/// <summary>
		/// Sets the imported points; the cloud origin is the drawing's origin.
		/// </summary>
		public virtual void SetPointCloud(List<CPoint2D> p_Points)
		{
			SetPointCloud(p_Points, new List<CImportedLine>(), new List<CImportedCircle>());
		}

		/// <summary>
		/// Sets the imported points, lines and circles; the cloud origin is the drawing's origin.
		/// </summary>
		public virtual void SetPointCloud(List<CPoint2D> p_Points, List<CImportedLine> p_Lines, List<CImportedCircle> p_Circles)
		{
			_ImportedCloudPoints = p_Points;
			_ImportedLines = p_Lines;
			_ImportedCircles = p_Circles;
			_CloudOrigin = new CPoint2D(0.0, 0.0);
		}

		/// <summary>
		/// Returns the imported points (drawing coordinates).
		/// </summary>
		public virtual IList<CPoint2D> GetCloudPoints()
		{
			return _ImportedCloudPoints;
		}

		public override CPoint2D GetCloudOrigin()
		{
			return _CloudOrigin ?? base.GetCloudOrigin();
		}

		/// <summary>
		/// Moves the cloud origin by the given distances (drawing coordinates).
		/// </summary>
		public override bool MoveOrigin(double p_Dx, double p_Dy)
		{
			CPoint2D origin = GetCloudOrigin();
			_CloudOrigin = new CPoint2D(origin.X + p_Dx, origin.Y + p_Dy);
			return true;
		}

		public override int GetPointCount()
		{
			return _ImportedCloudPoints.Count;
		}

		/// <summary>
		/// Returns the extent of the imported points and circles (drawing coordinates).
		/// </summary>
		public override CDimension2D GetDimension()
		{
			CDimension2D dimension = null;
			foreach (CPoint2D point in _ImportedCloudPoints)
			{
				dimension += point.GetDimension();
			}
			foreach (CImportedCircle circle in _ImportedCircles)
			{
				dimension += circle.GetDimension();
			}
			return dimension;
		}

		/// <summary>
		/// Returns the points on the projection that lie in the reference dimension, or without one
		/// in the surface polygon.
		/// </summary>
		public override CPoint2D[] GetPoints2D(CPoint2D[] p_SurfacePolygon, CDimension2D p_ReferenceDimension, CPoint2D p_Basepoint, double p_Orientation)
		{
			List<CPoint2D> result = new List<CPoint2D>();
			foreach (CPoint2D point in _ImportedCloudPoints)
			{
				CPoint2D point2D = ToProjection(point, p_Basepoint, p_Orientation);
				if ((p_ReferenceDimension != null) ? p_ReferenceDimension.Contains(point2D) : point2D.IsInPolygon(p_SurfacePolygon))
				{
					result.Add(point2D);
				}
			}
			return result.ToArray();
		}

		/// <summary>
		/// Returns the lines on the projection whose ends both lie in the surface polygon.
		/// </summary>
		public override List<CImportedLine> GetLines2D(CPoint2D[] p_SurfacePolygon, CPoint2D p_Basepoint, double p_Orientation)
		{
			List<CImportedLine> result = new List<CImportedLine>();
			foreach (CImportedLine line in _ImportedLines)
			{
				CPoint2D start = ToProjection(line.StartPoint, p_Basepoint, p_Orientation);
				CPoint2D end = ToProjection(line.EndPoint, p_Basepoint, p_Orientation);
				if (start.IsInPolygon(p_SurfacePolygon) && end.IsInPolygon(p_SurfacePolygon))
				{
					result.Add(new CImportedLine(start, end));
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the circles on the projection whose centers lie in the surface polygon.
		/// </summary>
		public override List<CImportedCircle> GetCircles2D(CPoint2D[] p_SurfacePolygon, CPoint2D p_Basepoint, double p_Orientation)
		{
			List<CImportedCircle> result = new List<CImportedCircle>();
			foreach (CImportedCircle circle in _ImportedCircles)
			{
				CPoint2D center = ToProjection(circle.Center, p_Basepoint, p_Orientation);
				if (center.IsInPolygon(p_SurfacePolygon))
				{
					result.Add(new CImportedCircle(center, circle.Radius));
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the extent of the points on the projection; null if there are none.
		/// </summary>
		public override CDimension2D GetDimension2D(CPoint2D[] p_SurfacePolygon, CDimension2D p_ReferenceDimension, CPoint2D p_Basepoint, double p_Orientation)
		{
			return CGrid.GetPolygonDimension(GetPoints2D(p_SurfacePolygon, p_ReferenceDimension, p_Basepoint, p_Orientation));
		}

		/// <summary>
		/// Places a drawing point on the projection.
		/// </summary>
		private CPoint2D ToProjection(CPoint2D p_Point, CPoint2D p_Basepoint, double p_Orientation)
		{
			CPoint2D origin = GetCloudOrigin();
			CPoint2D moved = new CPoint2D(p_Basepoint.X + p_Point.X - origin.X, p_Basepoint.Y + p_Point.Y - origin.Y);
			return moved.Rotate(p_Basepoint, p_Orientation);
		}
	}
}
