/*
 * Represents a point in east, north and height metres and turns instrument observations
 * (horizontal angle, vertical angle, distance) into such points, either relative to the instrument
 * or offset by a sensor location's position and rotation R. Points are compared with a 1 mm
 * tolerance on each axis or with a squared-radius sphere test. Distances and angles come from
 * coordinate differences and return NaN when an exception is caught, for example on a null
 * argument. Angles between three points are measured in 2D after each point goes through the same
 * caller-supplied ITransformation3DTo2D. FirstPoint reads static defaults that SetFirstPoint
 * overwrites for every caller.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CyleNor.Core.GeoMath
{
	/// <summary> 
	/// This class represents a Point in a 3-dimensional space.
	/// All geometric calculations are performed in a topocentric frame (East,North,Up), similar
	/// to en-Systems of cartographic applications. A model point exists always in a global coordinate frame, 
	/// calculated from the sensorpoint in combination with a sensorlocation, see the an-System.
	/// </summary>  
	public class CModelPoint : CIdentifiedObject
	{

		#region "Constants"
		/// <summary>
		/// Tolerance in metres, applied per axis by IsSamePoint and as the distance threshold in
		/// IsColinear.
		/// </summary>
		private const double _MinDist = 0.001; // 1mm
		#endregion

		#region "Constructors "

		private double _East;
		private double _North;
		private double _H;
		/// <summary> 
		/// Gets/sets the East value of a point in meters.
		/// </summary> 
		public virtual double East
		{
			get { return _East; }
			set { _East = value; }
		}
		/// <summary> 
		/// Gets/sets the North value of a point in meters.
		/// </summary> 
		public virtual double North
		{
			get { return _North; }
			set { _North = value; }
		}
		/// <summary> 
		/// Gets/sets the uphill height value H of a point in meters.
		/// </summary> 
		public virtual double H
		{
			get { return _H; }
			set { _H = value; }
		}

		/// <summary>
		/// These static values are shared process-wide; FirstPoint returns whatever SetFirstPoint
		/// last stored, as a new instance on every read.
		/// </summary>
		private static double _East1 = 250.0;
		private static double _North1 = 450.0;
		private static double _H1 = 650.0;
		/// <summary> 
		/// Get the model point (250m, 450m, 650m) 
		/// </summary>  
		public static CModelPoint FirstPoint
		{
			get { return new CModelPoint(_East1, _North1, _H1); }
		}
		/// <summary> 
		/// Get the model point origin (0, 0, 0). 
		/// </summary>  
		public static CModelPoint Origin
		{
			get { return new CModelPoint(0, 0, 0); }
		}

		/// <summary> 
		/// Constructor with all coordinates set to NaN.
		/// </summary>  
		public CModelPoint() : this(double.NaN,  double.NaN,  double.NaN)
		{
		}
		/// <summary> 
		/// Constructor with all coordinates.
		/// </summary>  
		public CModelPoint(double p_East, double p_North, double p_H)
		{
			_East = p_East;
			_North = p_North;
			_H = p_H;
		}
		/// <summary> 
		/// Constructor of a model point from a sensor point assuming the instrument height is 0.0 and the 
		/// nominal distance has been reduced by the instrument- and prismoffset.
		/// </summary>
		/// <param name="p_SensorPoint"></param>
		public CModelPoint(CSensorPoint p_SensorPoint)
		{
			// Hz works as an azimuth from north: sine gives the east part and cosine the north
			// part, so a horizontal distance of 10 at Hz = PI/2 yields East 10 and North about 0.
			_East = p_SensorPoint.GetHorDist() * Math.Sin(p_SensorPoint.Hz); // azimut is defined differently
			 _North = p_SensorPoint.GetHorDist() * Math.Cos(p_SensorPoint.Hz);
			// V acts as a zenith angle on the slope distance: Dist 10 at V = PI/3 gives H = 5, and
			// V = PI/2 (level) gives H = 0.
			_H = p_SensorPoint.Dist * Math.Cos(p_SensorPoint.V);
		}
		/// <summary> 
		/// Constructor of a model point or Location (Northing,Easting,Height.) 
		/// from a SensorPoint and a SensorLocation.
		/// The sensorpoint has been reduced by the instrumentheight
		/// to the ground and the prism offset.
		/// </summary>
		/// <param name="p_SensorPoint"></param>
		/// <param name="p_SensorLocation"></param>
		public CModelPoint(CSensorPoint p_SensorPoint, CSensorLocation p_SensorLocation)
		{
			// Adding the location's R rotates the instrument-frame angle into the site frame
			// before the location's coordinates are added. Example: location (100, 200, 50), Hz +
			// R = 0 and horizontal distance 10 give East 100 and North 210.
			double Hz = p_SensorPoint.Hz + p_SensorLocation.R;
			_East = p_SensorLocation.Location.East + p_SensorPoint.GetHorDist() * Math.Sin(Hz);
			_North = p_SensorLocation.Location.North + p_SensorPoint.GetHorDist() * Math.Cos(Hz);
			_H = p_SensorLocation.Location.H + p_SensorPoint.Dist * Math.Cos(p_SensorPoint.V);
		}
		/// <summary> 
		/// Constructor of a model point or Location (Northing,Easting,Height.) 
		/// from a SensorPoint in raw system and a SensorLocation.
		/// </summary>
		/// <param name="p_SensorPoint"></param>
		/// <param name="p_SensorLocation"></param>
		public static CModelPoint CreateModelPointFromNiAngles(CSensorPoint p_SensorPoint, CSensorLocation p_SensorLocation)
		{
			// Starts from an all-NaN point and writes the fields directly, using the same formulas
			// as the two-argument constructor but taking NiHz and NiV instead of Hz and V.
			CModelPoint p = new CModelPoint();

			double Hz = p_SensorPoint.NiHz + p_SensorLocation.R;
			p._East = p_SensorLocation.Location.East + p_SensorPoint.GetHorDist() * Math.Sin(Hz);
			p._North = p_SensorLocation.Location.North + p_SensorPoint.GetHorDist() * Math.Cos(Hz);
			p._H = p_SensorLocation.Location.H + p_SensorPoint.Dist * Math.Cos(p_SensorPoint.NiV);
			return p;
		}
		/// <summary> 
		/// Constructor of a model point from a given point and a vector displacement.
		/// </summary>
		/// <param name="p_Point"></param>
		/// <param name="p_Vector"></param>
		public CModelPoint(CModelPoint p_Point, CVector p_Vector) : this(p_Point.East + p_Vector.DeltaEast, p_Point.North + p_Vector.DeltaNorth, p_Point.H + p_Vector.DeltaH)
		{
		}
		/// <summary>
		/// Creates a copy from a model point.
		/// </summary>
		public CModelPoint(CModelPoint p_PointToBeCopied) : this(p_PointToBeCopied.East, p_PointToBeCopied.North, p_PointToBeCopied.H)
		{
		}
		#endregion

		#region Functions

		/// <summary> 
		/// Compares this modelpoint with a given secondpoint in all dimensions. 
		/// </summary> 
		public virtual bool IsSamePoint(CModelPoint p_SecondPoint)
		{
			// Each axis is checked on its own, which makes this a box test: points 0.9 mm apart on
			// every axis (about 1.56 mm in 3D) still count as the same.
			double dE = p_SecondPoint.East - _East;
			double dN = p_SecondPoint.North - _North;
			double dH = p_SecondPoint.H - _H;
			return Math.Abs(dE) < _MinDist && Math.Abs(dN) < _MinDist && Math.Abs(dH) < _MinDist;
		}
		/// <summary> 
		/// Compares this 3D modelpoint with a given secondpoint in all dimensions 
		/// within the range of a given radius. 
		/// </summary> 
		public virtual bool IsInSphere(CModelPoint p_SecondPoint, double p_Radius)
		{
			double dE = p_SecondPoint.East - _East;
			double dN = p_SecondPoint.North - _North;
			double dH = p_SecondPoint.H - _H;
			// Squared distance is compared with the squared radius, so no square root is needed
			// and a point exactly on the sphere counts as inside.
			double DistSqr = dE * dE + dN * dN + dH * dH;
			return DistSqr <= p_Radius * p_Radius;
		}
		/// <summary> 
		/// Colinear detection return true if this point is on a line from p_P1 to p_P2 (3D). 
		/// </summary> 
		public virtual bool IsColinear(CModelPoint p_P1, CModelPoint p_P2)
		{
			// The point is projected onto the plane built from p_P1 and the P1-to-P2 vector, and
			// it counts as colinear when that projection lies within 1 mm of p_P1.
			CVector v = new CVector(p_P1, p_P2);
			CPlane plane = new CPlane(p_P1, v);
			CModelPoint pnt = plane.GetPointProjection(this);

			double dist = pnt.GetSlopeDist(p_P1);
			return dist < _MinDist;
		}
		/// <summary> 
		/// Returns the horizontal distance from this point to a given second point 
		/// in meters. 'double.NaN' can be returned if the distance 
		/// could not be evaluated because of errors. 
		/// </summary> 
		public virtual double GetHorDist(CModelPoint p_SecondPoint)
		{
			double dE;
			double dN;
			double Out;
			try
			{
				// A null second point throws inside the try block and is turned into NaN rather
				// than passed on to the caller.
				checked
				{
					dE = p_SecondPoint.East - _East;
					dN = p_SecondPoint.North - _North;
					Out = Math.Sqrt(dE * dE + dN * dN);
				}
			}
			catch
			{
				Out = double.NaN;
			}
			return Out;
		}
		/// <summary> 
		/// Returns the vertical (height) distance from this point to a given second point 
		/// in meters. 'double.NaN' can be returned if the distance 
		/// could not be evaluated because of errors. 
		/// </summary> 
		public virtual double GetVertDist(CModelPoint p_SecondPoint)
		{
			try
			{
				checked
				{
					// The result is signed and positive when the second point is higher; a null
					// second point yields NaN.
					return p_SecondPoint.H - _H;
				}
			}
			catch
			{
				return double.NaN;
			}
		}
		/// <summary> 
		/// Returns the 3d distance from this point to a given second point 
		/// in meters. 'double.NaN' can be returned if the distance 
		/// could not be evaluated because of errors. 
		/// </summary> 
		public virtual double GetSlopeDist(CModelPoint p_SecondPoint)
		{
			double dE;
			double dN;
			double dH;
			double Out;
			try
			{
				checked
				{
					dE = p_SecondPoint.East - _East;
					dN = p_SecondPoint.North - _North;
					dH = p_SecondPoint.H - _H;
					Out = Math.Sqrt(dE * dE + dN * dN + dH * dH);
				}
			}
			catch
			{
				Out = double.NaN;
			}
			return Out;
		}
		/// <summary> 
		/// Returns the slope angle from this point to a given second point 
		/// in radian. 'double.NaN' can be returned if the distance 
		/// could not be evaluated because of errors. 
		/// </summary> 
		public virtual double GetSlopeAngle(CModelPoint p_SecondPoint)
		{
			double Out, Sin;
			try
			{
				checked
				{
					// The sine of the elevation is the height difference over the slope distance,
					// and PI/2 minus its arcsine gives a zenith angle. Example: dH 5 over slope
					// distance 10 gives asin 0.5 = PI/6, so the result is PI/3. Coincident points
					// give 0/0 = NaN, which Asin passes through without throwing.
					Sin = GetVertDist(p_SecondPoint) / GetSlopeDist(p_SecondPoint);
					Out = Math.PI/2.0 - Math.Asin(Sin);
					if (Math.Abs(Out) > Math.PI)
					{
						Out -= Math.Sign(Out) * 2.0 * Math.PI;
					}
				}
			}
			catch
			{
				Out = double.NaN;
			}
			return Out;
		}
		/// <summary> 
		/// This function calculates the angle between three points in double in the range of -PI to PI.
		/// When this point is the center with a movement clockwise the angle is negative.
		/// </summary> 
		/// <param name="p_SecondPoint">A point already crated with a user defined transformation</param> 
		/// <param name="p_ThirdPoint">A point already crated with a user defined transformation</param> 
		public virtual double GetAngle(CModelPoint p_SecondPoint, CModelPoint p_ThirdPoint, ITransformation3DTo2D p_Transformation)
		{
			double Out;
			try
			{
				checked
				{
					// All three points go through the same transformation, so the angle depends on
					// that projection. A null transformation throws here and yields NaN.
					CPoint2D p0 = ToPoint2D(p_Transformation);
					CPoint2D p1 = p_SecondPoint.ToPoint2D(p_Transformation);
					CPoint2D p2 = p_ThirdPoint.ToPoint2D(p_Transformation);
					Out = p0.GetAngle(p1, p2);
				}
			}
			catch
			{
				Out = double.NaN;
			}
			return Out;
		}

		/// <summary> 
		/// Transform a 3D Point to a 2D point with an a transfromation definition 
		/// </summary> 
		public virtual CPoint2D ToPoint2D(ITransformation3DTo2D p_Transformation)
		{
			return p_Transformation.Transform(this);
		}

		/// <summary> 
		/// Represents the ModelPoint object as a string in meter. 
		/// </summary> 
		public override string ToString()
		{
			// The invariant culture keeps '.' as the decimal separator whatever the machine
			// locale, e.g. "E=250.5 N=450 H=650".
			StringBuilder Buf = new StringBuilder("E=");
			Buf.Append(_East.ToString(CultureInfo.InvariantCulture));
			Buf.Append(" N=");
			Buf.Append(_North.ToString(CultureInfo.InvariantCulture));
			Buf.Append(" H=");
			Buf.Append(_H.ToString(CultureInfo.InvariantCulture));
			return Buf.ToString();
		}

		public virtual CModelPoint Clone()
		{
			// MemberwiseClone makes a shallow copy, so the clone shares any reference-type fields
			// inherited from CIdentifiedObject.
			return (CModelPoint)this.MemberwiseClone();
		}

		#endregion

		#region "SetRefPoint"
		/// <summary> 
		/// This function is used for tests to set the first point for default calculations.
		/// </summary> 
		/// <param name="p_East"></param>
		/// <param name="p_North"></param>
		/// <param name="p_Height"></param>
		public static void SetFirstPoint(double p_East, double p_North, double p_Height)
		{
			// The new values affect every later read of FirstPoint in the process, including
			// points already expected to be (250, 450, 650).
			_East1 = p_East;
			_North1 = p_North;
			_H1 = p_Height;
		}
		#endregion

	}
}
