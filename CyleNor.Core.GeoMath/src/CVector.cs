using System;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// This class represents a vector (a displacement) in the 3-dimensional topocentric frame of
	/// the model points (East, North, Up), in meters.
	/// </summary>
	public class CVector : CIdentifiedObject
	{
		#region Variables
		private double _DeltaEast;
		private double _DeltaNorth;
		private double _DeltaH;
		#endregion

		#region Properties
		/// <summary>
		/// Gets/sets the east component in meters.
		/// </summary>
		public virtual double DeltaEast
		{
			get { return _DeltaEast; }
			set { _DeltaEast = value; }
		}

		/// <summary>
		/// Gets/sets the north component in meters.
		/// </summary>
		public virtual double DeltaNorth
		{
			get { return _DeltaNorth; }
			set { _DeltaNorth = value; }
		}

		/// <summary>
		/// Gets/sets the height component in meters.
		/// </summary>
		public virtual double DeltaH
		{
			get { return _DeltaH; }
			set { _DeltaH = value; }
		}

		/// <summary>
		/// Gets the length of the vector in meters.
		/// </summary>
		public virtual double Length
		{
			get { return Math.Sqrt(_DeltaEast * _DeltaEast + _DeltaNorth * _DeltaNorth + _DeltaH * _DeltaH); }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Constructor with all components set to NaN (used by the persistence).
		/// </summary>
		protected CVector() : this(double.NaN, double.NaN, double.NaN)
		{
		}

		/// <summary>
		/// Constructor with all components.
		/// </summary>
		public CVector(double p_DeltaEast, double p_DeltaNorth, double p_DeltaH)
		{
			_DeltaEast = p_DeltaEast;
			_DeltaNorth = p_DeltaNorth;
			_DeltaH = p_DeltaH;
		}

		/// <summary>
		/// Constructor of the vector from a start point to an end point.
		/// </summary>
		/// <param name="p_StartPoint">Start point.</param>
		/// <param name="p_EndPoint">End point.</param>
		public CVector(CModelPoint p_StartPoint, CModelPoint p_EndPoint)
			: this(p_EndPoint.East - p_StartPoint.East, p_EndPoint.North - p_StartPoint.North, p_EndPoint.H - p_StartPoint.H)
		{
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Returns the cross product p_V1 x p_V2 (right handed).
		/// </summary>
		public static CVector CrossProduct(CVector p_V1, CVector p_V2)
		{
			return new CVector(
				p_V1._DeltaNorth * p_V2._DeltaH - p_V1._DeltaH * p_V2._DeltaNorth,
				p_V1._DeltaH * p_V2._DeltaEast - p_V1._DeltaEast * p_V2._DeltaH,
				p_V1._DeltaEast * p_V2._DeltaNorth - p_V1._DeltaNorth * p_V2._DeltaEast);
		}

		/// <summary>
		/// Returns the sum of all products of processive vector elements.
		/// </summary>
		public static double ScalarProduct(CVector p_V1, CVector p_V2)
		{
			return p_V1._DeltaEast * p_V2._DeltaEast + p_V1._DeltaNorth * p_V2._DeltaNorth + p_V1._DeltaH * p_V2._DeltaH;
		}

		/// <summary>
		/// Checks whether two vectors are parallel within an angle tolerance.
		/// </summary>
		/// <param name="p_V1">First vector.</param>
		/// <param name="p_V2">Second vector.</param>
		/// <param name="p_Tolerance">Maximum angle between the vectors in radians.</param>
		/// <param name="p_SameDirection">If true, opposite vectors are not parallel.</param>
		public static bool AreParallel(CVector p_V1, CVector p_V2, double p_Tolerance, bool p_SameDirection)
		{
			double angle = p_V1.GetAngle(p_V2);
			if (!p_SameDirection)
			{
				angle = Math.Min(angle, Math.PI - angle);
			}
			return angle <= p_Tolerance;
		}

		/// <summary>
		/// Returns the angle between this and another vector in radians (0 to PI).
		/// </summary>
		public virtual double GetAngle(CVector p_Vector)
		{
			// Atan2 of the cross product length and the scalar product stays exact for small angles.
			return Math.Atan2(CrossProduct(this, p_Vector).Length, ScalarProduct(this, p_Vector));
		}

		/// <summary>
		/// Returns the angle (-PI to PI) by which p_FirstPoint has to be rotated about this vector, as an
		/// axis through p_Origin, to get to the direction of p_SecondPoint. Counterclockwise seen from
		/// the tip of this vector is positive, as RotatePoint turns.
		/// </summary>
		public virtual double GetAngle(CModelPoint p_Origin, CModelPoint p_FirstPoint, CModelPoint p_SecondPoint)
		{
			CVector axis = (1.0 / Length) * this;
			CVector v1 = new CVector(p_Origin, p_FirstPoint);
			CVector v2 = new CVector(p_Origin, p_SecondPoint);
			// only the parts perpendicular to the axis count
			v1 = v1 - ScalarProduct(v1, axis) * axis;
			v2 = v2 - ScalarProduct(v2, axis) * axis;
			return Math.Atan2(ScalarProduct(CrossProduct(v1, v2), axis), ScalarProduct(v1, v2));
		}

		/// <summary>
		/// Rotates a point about this vector as an axis through the origin (Rodrigues' formula).
		/// A positive angle turns counterclockwise seen from the tip of this vector.
		/// </summary>
		/// <param name="p_Point">Point to rotate.</param>
		/// <param name="p_Angle">Angle in radians.</param>
		public virtual CModelPoint RotatePoint(CModelPoint p_Point, double p_Angle)
		{
			CVector k = (1.0 / Length) * this;
			CVector v = new CVector(p_Point.East, p_Point.North, p_Point.H);
			double cos = Math.Cos(p_Angle);
			double sin = Math.Sin(p_Angle);
			CVector r = cos * v + sin * CrossProduct(k, v) + (ScalarProduct(k, v) * (1.0 - cos)) * k;
			return new CModelPoint(r._DeltaEast, r._DeltaNorth, r._DeltaH);
		}

		/// <summary>
		/// Returns this vector rotated about the vertical axis; a positive angle turns from east to north.
		/// </summary>
		/// <param name="p_Angle">Angle in radians.</param>
		public virtual CVector RotateAroundZ(double p_Angle)
		{
			double cos = Math.Cos(p_Angle);
			double sin = Math.Sin(p_Angle);
			return new CVector(_DeltaEast * cos - _DeltaNorth * sin, _DeltaEast * sin + _DeltaNorth * cos, _DeltaH);
		}

		/// <summary>
		/// Checks whether another vector points to the same side as this one (angle below PI/2).
		/// </summary>
		public virtual bool HasSameDirection(CVector p_Vector)
		{
			return ScalarProduct(this, p_Vector) > 0.0;
		}

		/// <summary>
		/// Checks whether this and the following vector form a corner, i.e. their directions differ
		/// by more than 3 degrees.
		/// </summary>
		public virtual bool IsCorner(CVector p_Vector)
		{
			return !AreParallel(this, p_Vector, 3.0 * Math.PI / 180.0, true);
		}

		/// <summary>
		/// Classifies the corner between the wall with this normal and a new wall: none if both
		/// normals are parallel within 3 degrees; otherwise outer or inner by the side the sensor
		/// is on, and a shadow corner if the new normal is turned by PI or more (all angles taken
		/// within the scan plane).
		/// </summary>
		/// <param name="p_Last">Last point on this wall, next to the corner.</param>
		/// <param name="p_NewWallNormal">Normal of the new wall.</param>
		/// <param name="p_Plane">Scan plane.</param>
		/// <param name="p_SensorOnPlane">Sensor location projected onto the scan plane.</param>
		public virtual ECornerType GetCornerType(CModelPoint p_Last, CVector p_NewWallNormal, CPlane p_Plane, CModelPoint p_SensorOnPlane)
		{
			if (!IsCorner(p_NewWallNormal))
			{
				return ECornerType.None;
			}
			double wallAngle = p_Plane.GetVectorAngle(this, p_NewWallNormal);
			double sensorAngle = p_Plane.GetVectorAngle(this, new CVector(p_Last, p_SensorOnPlane));
			if (wallAngle < Math.PI)
			{
				return sensorAngle <= Math.PI ? ECornerType.Outer : ECornerType.Inner;
			}
			return sensorAngle <= Math.PI ? ECornerType.OuterShadow : ECornerType.InnerShadow;
		}

		/// <summary>
		/// Creates a copy of this vector (with its own identifier).
		/// </summary>
		public virtual CVector Clone()
		{
			return new CVector(_DeltaEast, _DeltaNorth, _DeltaH);
		}

		#endregion

		#region Operators
		/// <summary>
		/// Scales a vector.
		/// </summary>
		public static CVector operator *(double p_Number, CVector p_V)
		{
			return new CVector(p_Number * p_V._DeltaEast, p_Number * p_V._DeltaNorth, p_Number * p_V._DeltaH);
		}

		/// <summary>
		/// Scales a vector.
		/// </summary>
		public static CVector operator *(CVector p_V, double p_Number)
		{
			return p_Number * p_V;
		}

		/// <summary>
		/// Adds two vectors.
		/// </summary>
		public static CVector operator +(CVector p_V1, CVector p_V2)
		{
			return new CVector(p_V1._DeltaEast + p_V2._DeltaEast, p_V1._DeltaNorth + p_V2._DeltaNorth, p_V1._DeltaH + p_V2._DeltaH);
		}

		/// <summary>
		/// Subtracts one vector from another.
		/// </summary>
		public static CVector operator -(CVector p_V1, CVector p_V2)
		{
			return new CVector(p_V1._DeltaEast - p_V2._DeltaEast, p_V1._DeltaNorth - p_V2._DeltaNorth, p_V1._DeltaH - p_V2._DeltaH);
		}
		#endregion
	}
}
