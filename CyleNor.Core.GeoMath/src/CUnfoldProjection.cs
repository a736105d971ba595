using System;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// 3D to 2D projection onto the upright plane through a horizontal line (for instance the foot
	/// line of a wall), as the sensor sees it: X runs along the line from its start point to the
	/// viewer's right, Y is the height. A point belongs to the projection when it lies within the
	/// depth in front of or behind the plane and no further than the overwidth beyond the ends of
	/// the line.
	/// </summary>
	public class CUnfoldProjection : ITransformation3DTo2D
	{
		/// <summary>
		/// Start point of the line.
		/// </summary>
		private readonly CModelPoint _StartPoint;

		/// <summary>
		/// End point of the line.
		/// </summary>
		private readonly CModelPoint _EndPoint;

		/// <summary>
		/// Horizontal unit vector along the X axis of the view.
		/// </summary>
		private readonly CVector _XAxis;

		/// <summary>
		/// Upright plane through the line.
		/// </summary>
		private readonly CPlane _Plane;

		/// <summary>
		/// Allowed distance of a point from the plane.
		/// </summary>
		private readonly double _Depth;

		/// <summary>
		/// Allowed distance of a point beyond the ends of the line.
		/// </summary>
		private readonly double _Overwidth;

		/// <summary>
		/// overview mode
		/// </summary>
		private bool _Overview;

		/// <summary>
		/// Creates the projection.
		/// </summary>
		/// <param name="p_StartPoint">Start point of the line.</param>
		/// <param name="p_EndPoint">End point of the line.</param>
		/// <param name="p_SensorLocation">Location of the instrument looking at the plane.</param>
		/// <param name="p_Depth">Allowed distance of a point from the plane in meters.</param>
		/// <param name="p_Overwidth">Allowed distance of a point beyond the ends of the line in meters.</param>
		public CUnfoldProjection(CModelPoint p_StartPoint, CModelPoint p_EndPoint, CModelPoint p_SensorLocation, double p_Depth, double p_Overwidth)
		{
			_StartPoint = p_StartPoint;
			_EndPoint = p_EndPoint;
			_Depth = p_Depth;
			_Overwidth = p_Overwidth;

			CVector direction = new CVector(p_EndPoint.East - p_StartPoint.East, p_EndPoint.North - p_StartPoint.North, 0.0);
			direction = (1.0 / direction.Length) * direction;
			_Plane = new CPlane(p_StartPoint, new CVector(direction.DeltaNorth, -direction.DeltaEast, 0.0));

			// The normal points to the right of the line seen from above. A viewer on that side
			// has the line's direction to the right, a viewer on the other side to the left.
			_XAxis = (p_SensorLocation == null || _Plane.GetDistance(p_SensorLocation) >= 0.0) ? direction : -1.0 * direction;
		}

		/// <summary>
		/// The projection never looks at the ground plane.
		/// </summary>
		public bool IsGroundView
		{
			get { return false; }
		}

		/// <summary>
		/// Transforms a 3D point onto the 2D view.
		/// </summary>
		public CPoint2D Transform(CModelPoint p_Point)
		{
			CVector fromStart = new CVector(_StartPoint, p_Point);
			return new CPoint2D(CVector.ScalarProduct(fromStart, _XAxis), p_Point.H);
		}

		/// <summary>
		/// Determines if the given point is within the projection.
		/// </summary>
		public bool IsInProjection(CModelPoint p_Point)
		{
			if (_Overview)
			{
				return true;
			}

			double along = CVector.ScalarProduct(new CVector(_StartPoint, p_Point), _XAxis);
			double end = CVector.ScalarProduct(new CVector(_StartPoint, _EndPoint), _XAxis);
			return Math.Abs(_Plane.GetDistance(p_Point)) < _Depth
				&& along >= Math.Min(0.0, end) - _Overwidth
				&& along <= Math.Max(0.0, end) + _Overwidth;
		}

		/// <summary>
		/// Check if the given other transformation represents the same transformation.
		/// </summary>
		public bool IsSame(ITransformation3DTo2D p_Other)
		{
			CUnfoldProjection other = p_Other as CUnfoldProjection;
			if (null == other)
			{
				return false;
			}
			return _StartPoint.IsSamePoint(other._StartPoint)
				&& _EndPoint.IsSamePoint(other._EndPoint)
				&& CVector.ScalarProduct(_XAxis, other._XAxis) > 0.0
				&& _Depth == other._Depth
				&& _Overwidth == other._Overwidth;
		}

		/// <summary>
		/// Set the overview mode to the given status; in overview mode every point is in the projection.
		/// </summary>
		public void SetOverviewMode(bool p_Overview)
		{
			_Overview = p_Overview;
		}
	}
}
