using System;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// This class represents a plane in the 3-dimensional model frame (East, North, Up) in the
	/// Hesse form: Normal * X + Distance = 0. A plane built from a point and a normal holds the unit
	/// normal, so Distance is the signed distance of the origin from the plane (negative on the side
	/// the normal points to).
	/// </summary>
	public class CPlane : CIdentifiedObject
	{
		#region Variables
		private CVector _Normal;
		private double _Distance;
		#endregion

		#region Properties
		/// <summary>
		/// Gets/sets the normal vector of the plane.
		/// </summary>
		public virtual CVector Normal
		{
			get { return _Normal; }
			set { _Normal = value; }
		}

		/// <summary>
		/// Gets/sets the distance parameter of the plane (Normal * X + Distance = 0).
		/// </summary>
		public virtual double Distance
		{
			get { return _Distance; }
			set { _Distance = value; }
		}

		/// <summary>
		/// True if the plane is level (its normal is vertical).
		/// </summary>
		public virtual bool IsHorizontal
		{
			get
			{
				double horizontal = Math.Sqrt(_Normal.DeltaEast * _Normal.DeltaEast + _Normal.DeltaNorth * _Normal.DeltaNorth);
				return horizontal / _Normal.Length < CMathConstants.SmallValue;
			}
		}

		/// <summary>
		/// True if the plane is upright (its normal is horizontal).
		/// </summary>
		public virtual bool IsVertical
		{
			get { return Math.Abs(_Normal.DeltaH) / _Normal.Length < CMathConstants.SmallValue; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates an undefined plane; Normal and Distance are set afterwards.
		/// </summary>
		public CPlane()
		{
		}

		/// <summary>
		/// Creates the plane through a point perpendicular to a normal vector.
		/// </summary>
		/// <param name="p_Point">Point on the plane.</param>
		/// <param name="p_Normal">Normal vector; it is stored with length 1.</param>
		public CPlane(CModelPoint p_Point, CVector p_Normal)
		{
			_Normal = (1.0 / p_Normal.Length) * p_Normal;
			_Distance = -(_Normal.DeltaEast * p_Point.East + _Normal.DeltaNorth * p_Point.North + _Normal.DeltaH * p_Point.H);
		}

		/// <summary>
		/// Creates the plane Normal * X + Distance = 0.
		/// </summary>
		public CPlane(CVector p_Normal, double p_Distance)
		{
			_Normal = p_Normal;
			_Distance = p_Distance;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Returns the signed distance of a point from the plane in meters, positive on the side the
		/// normal points to.
		/// </summary>
		public virtual double GetDistance(CModelPoint p_Point)
		{
			return (_Normal.DeltaEast * p_Point.East + _Normal.DeltaNorth * p_Point.North + _Normal.DeltaH * p_Point.H + _Distance) / _Normal.Length;
		}

		/// <summary>
		/// Returns the orthogonal projection (foot point) of a point onto the plane.
		/// </summary>
		public virtual CModelPoint GetPointProjection(CModelPoint p_Point)
		{
			double factor = -GetDistance(p_Point) / _Normal.Length;
			return new CModelPoint(p_Point, factor * _Normal);
		}

		/// <summary>
		/// Returns the slope of the plane as the zenith angle of its line of steepest descent:
		/// PI/2 for a level plane, PI for an upright one.
		/// </summary>
		public virtual double GetSlope()
		{
			double angle = Math.PI / 2 - _Normal.GetAngle(new CVector(0, 0, 1));
			return Math.PI - Math.Abs(angle);
		}

		/// <summary>
		/// Returns the unit vector of steepest ascent within the plane (the vertical unit vector
		/// projected onto the plane); a level plane has none (NaN components).
		/// </summary>
		public virtual CVector GetGradient()
		{
			CVector up = new CVector(0, 0, 1);
			CVector normal = (1.0 / _Normal.Length) * _Normal;
			CVector gradient = up - CVector.ScalarProduct(up, normal) * normal;
			return (1.0 / gradient.Length) * gradient;
		}

		/// <summary>
		/// Returns the angle (0 to 2 PI) from the first to the second vector, both taken within the
		/// plane, counterclockwise seen from the tip of the normal.
		/// </summary>
		public virtual double GetVectorAngle(CVector p_V1, CVector p_V2)
		{
			CVector normal = (1.0 / _Normal.Length) * _Normal;
			CVector v1 = p_V1 - CVector.ScalarProduct(p_V1, normal) * normal;
			CVector v2 = p_V2 - CVector.ScalarProduct(p_V2, normal) * normal;
			return CAngle.NormalAbsolute(Math.Atan2(CVector.ScalarProduct(CVector.CrossProduct(v1, v2), normal), CVector.ScalarProduct(v1, v2)));
		}

		/// <summary>
		/// Returns the common point of this and two other planes, null if there is none.
		/// </summary>
		public virtual CModelPoint Intersection(CPlane p_Plane2, CPlane p_Plane3)
		{
			CVector n23 = CVector.CrossProduct(p_Plane2._Normal, p_Plane3._Normal);
			double det = CVector.ScalarProduct(_Normal, n23);
			if (Math.Abs(det) < CMathConstants.SmallValue * _Normal.Length * p_Plane2._Normal.Length * p_Plane3._Normal.Length)
			{
				return null;
			}
			CVector n31 = CVector.CrossProduct(p_Plane3._Normal, _Normal);
			CVector n12 = CVector.CrossProduct(_Normal, p_Plane2._Normal);
			CVector point = (-1.0 / det) * (_Distance * n23 + p_Plane2._Distance * n31 + p_Plane3._Distance * n12);
			return new CModelPoint(point.DeltaEast, point.DeltaNorth, point.DeltaH);
		}

		/// <summary>
		/// Returns the point where a line meets the plane, null if the line is parallel to the plane.
		/// </summary>
		/// <param name="p_Point">Point on the line.</param>
		/// <param name="p_Direction">Direction of the line.</param>
		/// <param name="p_BothDirections">If false, only the half line from p_Point in p_Direction counts.</param>
		public virtual CModelPoint Intersection(CModelPoint p_Point, CVector p_Direction, bool p_BothDirections)
		{
			double denominator = CVector.ScalarProduct(_Normal, p_Direction);
			if (Math.Abs(denominator) < CMathConstants.SmallValue * _Normal.Length * p_Direction.Length)
			{
				return null;
			}
			double t = -GetDistance(p_Point) * _Normal.Length / denominator;
			if (!p_BothDirections && t < 0.0)
			{
				return null;
			}
			return new CModelPoint(p_Point, t * p_Direction);
		}

		/// <summary>
		/// Checks if the ray from the sensor in the given direction hits the plane.
		/// </summary>
		/// <param name="p_SensorLocation">Initial point of the ray.</param>
		/// <param name="p_SensorDirection">Direction of the ray.</param>
		/// <param name="p_Distance">Distance from the initial point to the hit point, NaN if not hit.</param>
		public virtual bool IsHitByRay(CSensorLocation p_SensorLocation, CSensorDirection p_SensorDirection, out double p_Distance)
		{
			p_Distance = double.NaN;
			CVector direction = p_SensorLocation.GetSensorDirectionVector(p_SensorDirection);
			double denominator = CVector.ScalarProduct(_Normal, direction);
			if (Math.Abs(denominator) < CMathConstants.SmallValue * _Normal.Length)
			{
				return false;
			}
			double distance = -GetDistance(p_SensorLocation.Location) * _Normal.Length / denominator;
			if (distance <= 0.0)
			{
				return false;
			}
			p_Distance = distance;
			return true;
		}

		/// <summary>
		/// Returns the deviations of a measured point from a targeted point: within the plane (between
		/// both foot points) and from the plane (signed distance of the measured point).
		/// Both are NaN if a point is missing.
		/// </summary>
		public virtual void GetDeviation(CModelPoint p_TargetedPoint, CModelPoint p_MeasuredPoint, out double p_DeviationOnPlane, out double p_DeviationFromPlane)
		{
			if (p_TargetedPoint == null || p_MeasuredPoint == null)
			{
				p_DeviationOnPlane = double.NaN;
				p_DeviationFromPlane = double.NaN;
				return;
			}
			p_DeviationFromPlane = GetDistance(p_MeasuredPoint);
			p_DeviationOnPlane = GetPointProjection(p_MeasuredPoint).GetSlopeDist(GetPointProjection(p_TargetedPoint));
		}

		/// <summary>
		/// Returns the 3D-2D projection of this plane.
		/// </summary>
		public virtual CProjection GetProjection()
		{
			return new CProjection(this);
		}

		/// <summary>
		/// Returns the 3D-2D projection of this plane seen from the instrument.
		/// </summary>
		public virtual CProjection GetProjection(CModelPoint p_SensorLocation)
		{
			return new CProjection(this, p_SensorLocation);
		}

		/// <summary>
		/// Returns the 3D-2D projection of this plane seen from the instrument.
		/// </summary>
		/// <param name="p_SensorLocation">instrument position</param>
		/// <param name="p_MaxSlopeForGroundView">see CProjection</param>
		public virtual CProjection GetProjection(CModelPoint p_SensorLocation, double p_MaxSlopeForGroundView)
		{
			return new CProjection(this, p_SensorLocation, p_MaxSlopeForGroundView);
		}

		/// <summary>
		/// Creates a copy of this plane with a copy of its normal.
		/// </summary>
		public virtual object Clone()
		{
			return new CPlane(_Normal.Clone(), _Distance);
		}

		/// <summary>
		/// Returns the plane with its normal pointing upwards (the same plane).
		/// </summary>
		public static CPlane UpRightPlane(CPlane p_Plane)
		{
			if (p_Plane._Normal.DeltaH < 0.0)
			{
				return new CPlane(-1.0 * p_Plane._Normal, -p_Plane._Distance);
			}
			return p_Plane;
		}

		/// <summary>
		/// Returns the plane through the three of the given points that span the greatest triangle,
		/// null if all points lie on one line.
		/// </summary>
		public static CPlane PlaneOfGreatestSurface(CModelPoint[] p_Points)
		{
			CVector greatestNormal = null;
			int first = -1;
			for (int i = 0; i < p_Points.Length; i++)
			{
				for (int j = i + 1; j < p_Points.Length; j++)
				{
					for (int k = j + 1; k < p_Points.Length; k++)
					{
						CVector normal = CVector.CrossProduct(new CVector(p_Points[i], p_Points[j]), new CVector(p_Points[i], p_Points[k]));
						if (greatestNormal == null || normal.Length > greatestNormal.Length)
						{
							greatestNormal = normal;
							first = i;
						}
					}
				}
			}
			if (greatestNormal == null || greatestNormal.Length < CMathConstants.SmallValue)
			{
				return null;
			}
			return new CPlane(p_Points[first], greatestNormal);
		}

		/// <summary>
		/// Returns the normal of the plane a slope scan sweeps: the plane through the sensor and both
		/// points, oriented so that the turn from the start point to the end point is positive.
		/// </summary>
		public static CVector GetSlopeScanPlaneNormal(CModelPoint p_StartPoint, CModelPoint p_EndPoint, CModelPoint p_SensorLocation)
		{
			return CVector.CrossProduct(new CVector(p_SensorLocation, p_StartPoint), new CVector(p_SensorLocation, p_EndPoint));
		}
		#endregion
	}
}
