using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	///  Alignment of a point cloud on a projection surface
	/// </summary>
	public class CAlignment : CMeasurement
	{
		/// <summary>The aligned point cloud</summary>
		private CPointCloud		_PointCloud;
		/// <summary>The base point of the cloud</summary>
		private CModelPoint		_BasePoint;
		/// <summary>Cached 2D points of the cloud</summary>
		private CPoint2D[]		_CloudPoints2D;
		/// <summary>Reference dimension</summary>
		private CDimension2D	_ReferenceDimension;
		/// <summary>Active projection point</summary>
		private CModelPoint		_ActiveProjectionPoint;
		/// <summary>The surface the cloud is aligned on</summary>
		private CProjectionSurface _ProjectionSurface;
		/// <summary>Orientation of the cloud</summary>
		private double			_Orientation;
		/// <summary>Counter of created alignments</summary>
		private static int		_GridAlignementCounter;
		/// <summary>Deactivation flag</summary>
		private bool			_IsDeActive;
		/// <summary>Projected points</summary>
		private readonly List<CModelPoint> _ProjectedPoints = new List<CModelPoint>();

		/// <summary>
		/// The aligned point cloud
		/// </summary>
		public virtual CPointCloud PointCloud
		{
			get { return _PointCloud; }
			set
			{
				_PointCloud = value;
				_CloudPoints2D = null;
			}
		}

		/// <summary>
		/// The surface the cloud is aligned on
		/// </summary>
		public virtual CProjectionSurface ProjectionSurface
		{
			get { return _ProjectionSurface; }
			set
			{
				_ProjectionSurface = value;
				_CloudPoints2D = null;
			}
		}

		/// <summary>
		/// The base point of the cloud
		/// </summary>
		public virtual CModelPoint BasePoint
		{
			get { return _BasePoint; }
			set
			{
				_BasePoint = value;
				_CloudPoints2D = null;
			}
		}

		/// <summary>
		/// The 2D points of the cloud; calculated on demand
		/// </summary>
		public virtual CPoint2D[] GridPoints2D
		{
			get { return _CloudPoints2D ?? (_CloudPoints2D = GetPoints2D()); }
		}

		/// <summary>
		/// The reference dimension
		/// </summary>
		public virtual CDimension2D ReferenceDimension
		{
			get { return _ReferenceDimension; }
			set
			{
				if ((_ReferenceDimension == null) || (!_ReferenceDimension.IsSame(value)))
				{
					_ReferenceDimension = value;
					_CloudPoints2D = null;
				}
			}
		}

		/// <summary>
		/// The active projection point
		/// </summary>
		public virtual CModelPoint ActiveProjectionPoint
		{
			get { return _ActiveProjectionPoint; }
			set { _ActiveProjectionPoint = value; }
		}

		/// <summary>
		/// The projected points
		/// </summary>
		public virtual List<CModelPoint> ProjectedPoints
		{
			get { return _ProjectedPoints; }
		}

		/// <summary>
		/// Orientation of the cloud
		/// </summary>
		public virtual double Orientation
		{
			get { return _Orientation; }
			set
			{
				_Orientation = value;
				_CloudPoints2D = null;
			}
		}

		/// <summary>
		/// The start point of the first border line of the surface
		/// </summary>
		public virtual CPoint ReferencePoint
		{
			get { return _ProjectionSurface.BorderLines[0].StartPoint; }
		}

		/// <summary>
		/// Deactivation flag
		/// </summary>
		public virtual bool IsDeActive
		{
			get { return _IsDeActive; }
			set { _IsDeActive = value; }
		}

		/// <summary>
		/// Protected constructor for using of "Abstract Factory" pattern
		/// </summary>
		protected CAlignment()
		{
		}

		/// <summary>
		/// Creates an alignment
		/// </summary>
		/// <param name="p_ProjectionSurface">the surface</param>
		/// <param name="p_PointCloud">the point cloud</param>
		/// <param name="p_BasePoint">the base point</param>
		/// <param name="p_Orientation">the orientation</param>
		public CAlignment(	CProjectionSurface p_ProjectionSurface,
							CPointCloud p_PointCloud,
							CModelPoint p_BasePoint,
							double p_Orientation)
			: base(DateTime.UtcNow)
		{
			_PointCloud = p_PointCloud;
			_ProjectionSurface = p_ProjectionSurface;
			_BasePoint = p_BasePoint;
			_Orientation = p_Orientation;
			_CloudPoints2D = GetPoints2D();
		}

		/// <summary>
		/// Sets the type specific alignment counter which serves as part of the ID
		/// </summary>
		/// <param name="p_Value">The value of the type specific alignment counter. </param>
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_GridAlignementCounter = p_Value;
		}

		/// <summary>
		/// Returns a string which is added to the general ID string and guarantees unambiguity of the measurement ID.
		/// </summary>
		/// <returns>Alignment specific part of the measurement ID string.</returns>
		protected override string GetTypeSpecificId()
		{
			return "_GA_" + (++_GridAlignementCounter).ToString("0000");
		}

		/// <summary>
		/// Tests if two measurements are the same
		/// </summary>
		/// <param name="p_Measurement">the second measurement</param>
		/// <returns>boolean</returns>
		public override bool IsSame(CMeasurement p_Measurement)
		{
			CAlignment alignment = p_Measurement as CAlignment;
			if ((alignment == null) || (!base.IsSame(p_Measurement)) ||
				(!_PointCloud.Equals(alignment._PointCloud)) ||
				(!_ProjectionSurface.Equals(alignment._ProjectionSurface)) ||
				(!_BasePoint.Equals(alignment._BasePoint)) ||
				(Math.Abs(_Orientation - alignment._Orientation) > 1e-05))
			{
				return false;
			}

			return true;
		}

		/// <summary> 
		///  Evaluates the dimension of the measurement within
		///  a projection.
		/// </summary>
		/// <param name="p_Transformation">the projection the measurement is resolved in</param>
		/// <returns>The measurements dimension</returns>
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			return _ProjectionSurface.GetDimension2D(p_Transformation);
		}

		/// <summary>
		/// Sets the nested measuremens. The lists to search
		/// is given by the measurements itself.
		/// </summary>
		/// <param name="p_Measurements">the measurements to search</param>
		public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
		{
			_ProjectionSurface = FindInList(_ProjectionSurface.Id, p_Measurements) as CProjectionSurface;
		}

		/// <summary>
		/// Evaluates the dimension of the measurement
		/// </summary>
		/// <returns>always null</returns>
		public override CDimension3D GetDimension()
		{
			return null;
		}

		/// <summary>
		/// Checks if the measurement or parts of it are contained with in
		/// a projection.
		/// </summary>
		/// <param name="p_Projection">the projection to check</param>
		/// <param name="p_Measurements">the measurments known</param>
		/// <returns>always true</returns>
		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			return true;
		}

		/// <summary>
		/// Evaluates the 2D dimension of the point cloud
		/// </summary>
		/// <param name="p_Projection">the projection to resolve the base point</param>
		/// <returns>the dimension of the cloud</returns>
		public CDimension2D GetCloudDimension2D(ITransformation3DTo2D p_Projection)
		{
			CPoint2D[] vertices = _ProjectionSurface.GetAllVertices2D();
			CPoint2D basePoint = _BasePoint.ToPoint2D(p_Projection);
			return _PointCloud.GetDimension2D(vertices, _ReferenceDimension, basePoint, _Orientation);
		}

		/// <summary>
		/// Moves the base point to the next grid point in the given direction
		/// </summary>
		/// <param name="p_Direction">the scroll direction</param>
		public void ScrollNextGridPoint(EScrollDirection p_Direction)
		{
			try
			{
				CProjection projection = ProjectionSurface.Projection;
				CPoint2D basePoint = BasePoint.ToPoint2D(projection);
				CModelPoint nextPoint = PointCloud.GetNextGridPoint(basePoint, p_Direction, projection, GridPoints2D);
				if (nextPoint != null)
				{
					CPoint2D nextPoint2D = nextPoint.ToPoint2D(projection);
					nextPoint2D = nextPoint2D.Rotate(basePoint, -Orientation);
					if (_PointCloud.MoveOrigin(nextPoint2D.X - basePoint.X, nextPoint2D.Y - basePoint.Y))
					{
						BasePoint = nextPoint;
						_CloudPoints2D = GetPoints2D();
					}
					else
					{
						_BasePoint = nextPoint;
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sets a new base point and moves the origin of the cloud accordingly
		/// </summary>
		/// <param name="p_NewPoint">the new base point</param>
		public void SetBasePoint(CPoint2D p_NewPoint)
		{
			CProjection projection = _ProjectionSurface.Projection;
			CPoint2D basePoint = _BasePoint.ToPoint2D(projection);
			CPoint2D rotated = p_NewPoint.Rotate(basePoint, -_Orientation);
			_PointCloud.MoveOrigin(rotated.X - basePoint.X, rotated.Y - basePoint.Y);
			_BasePoint = projection.GetPoint3D(p_NewPoint);
			_CloudPoints2D = null;
		}

		/// <summary>
		/// Gets the grid points in meander order
		/// </summary>
		/// <returns>the grid points</returns>
		public CPoint2D[] GetMeanderGrid()
		{
			CGrid grid = _PointCloud as CGrid;
			if (grid == null)
			{
				throw new ArgumentException("Point cloud is not a grid!!!");
			}

			CPoint2D[] vertices = _ProjectionSurface.GetAllVertices2D();
			CPoint2D basePoint = _BasePoint.ToPoint2D(_ProjectionSurface.Projection);
			CLine borderLine = _ProjectionSurface.BorderLines[0];
			CPoint2D startPoint = borderLine.StartPoint.ModelPoint.ToPoint2D(_ProjectionSurface.Projection);
			CPoint2D endPoint = borderLine.EndPoint.ModelPoint.ToPoint2D(_ProjectionSurface.Projection);
			return grid.GetPoints2DMeander(vertices, basePoint, _Orientation, startPoint, endPoint);
		}

		/// <summary>
		/// Calculates the 2D points of the cloud
		/// </summary>
		/// <returns>the points; can be empty</returns>
		private CPoint2D[] GetPoints2D()
		{
			if ((_ProjectionSurface == null) || (_PointCloud == null) || (_BasePoint == null))
			{
				return new CPoint2D[0];
			}

			try
			{
				CPoint2D[] vertices = _ProjectionSurface.GetAllVertices2D();
				CPoint2D basePoint = _BasePoint.ToPoint2D(_ProjectionSurface.Projection);
				return _PointCloud.GetPoints2D(vertices, _ReferenceDimension, basePoint, _Orientation);
			}
			catch
			{
				return new CPoint2D[0];
			}
		}

		/// <summary>
		/// Calculates the 2D lines of the cloud
		/// </summary>
		/// <returns>the lines; can be empty</returns>
		public List<CImportedLine> GetLines2D()
		{
			if ((_ProjectionSurface == null) || (_PointCloud == null) || (_BasePoint == null))
			{
				return new List<CImportedLine>();
			}

			try
			{
				CPoint2D[] vertices = _ProjectionSurface.GetAllVertices2D();
				CPoint2D basePoint = _BasePoint.ToPoint2D(_ProjectionSurface.Projection);
				return _PointCloud.GetLines2D(vertices, basePoint, _Orientation);
			}
			catch
			{
				return new List<CImportedLine>();
			}
		}

		/// <summary>
		/// Calculates the 2D circles of the cloud
		/// </summary>
		/// <returns>the circles; can be empty</returns>
		public List<CImportedCircle> GetCircles2D()
		{
			if ((_ProjectionSurface == null) || (_PointCloud == null) || (_BasePoint == null))
			{
				return new List<CImportedCircle>();
			}

			try
			{
				CPoint2D[] vertices = _ProjectionSurface.GetAllVertices2D();
				CPoint2D basePoint = _BasePoint.ToPoint2D(_ProjectionSurface.Projection);
				return _PointCloud.GetCircles2D(vertices, basePoint, _Orientation);
			}
			catch
			{
				return new List<CImportedCircle>();
			}
		}

		/// <summary>
		/// Setter of _GridAlignementCounter 
		/// </summary>
		/// <param name="p_Value">the new counter value</param>
		internal static void SetCounter(int p_Value)
		{
			_GridAlignementCounter = p_Value;
		}

		/// <summary>
		/// Creates a builder holding the data of this alignment
		/// </summary>
		/// <returns>the builder</returns>
		public CAlignmentBuilder ToAlignementBuilder()
		{
			return new CAlignmentBuilder(_PointCloud, _ProjectionSurface, _BasePoint, _Orientation);
		}
	}
}
