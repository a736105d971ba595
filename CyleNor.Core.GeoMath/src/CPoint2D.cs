/*
 * Represents a 2D point and supplies distance, direction and turning angles, rotation, and
 * containment tests against a polygon, a circle and a line segment. Tolerances differ: coincidence
 * allows 1E-05 per axis, and line membership combines a cross-product check against the infinite
 * line with a bounding-rectangle check from the segment's CDimension2D. Equals compares
 * coordinates exactly, and GetHashCode rounds each coordinate up to an integer so that equal
 * points share a hash. Empty is one shared instance at (0, 0).
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CyleNor.Core.GeoMath
{
	/// <summary> 
	/// This class represents a Point in 2 dimensions (X and Y).
	/// </summary>  
	public class CPoint2D : CIdentifiedObject
	{

		private double _X;
		private double _Y;
		/// <summary> 
		/// Gets/sets the X value of a point in meters.
		/// </summary> 
		public virtual double X
		{
			get { return _X; }
			set { _X = value; }
		}
		/// <summary> 
		/// Gets/sets the Y value of a point in meters.
		/// </summary> 
		public virtual double Y
		{
			get { return _Y; }
			set { _Y = value; }
		}

		#region "Constructors"
		/// <summary>
		/// Leaves X and Y at 0, unlike CModelPoint, whose parameterless constructor uses NaN.
		/// </summary>
		public CPoint2D()
		{
		}
		/// <summary>
		/// Every read of Empty returns this same instance, so setting its X or Y is seen by all
		/// callers.
		/// </summary>
		private static readonly CPoint2D _Empty = new CPoint2D(0, 0);
		/// <summary> 
		/// Get the point origin (0, 0). 
		/// </summary>  
		public static CPoint2D Empty
		{
			get { return _Empty; }
		}
		/// <summary>
		/// Creates a copy from a CPoint2D
		/// </summary>
		public CPoint2D(CPoint2D p_PointToClone) : this(p_PointToClone._X, p_PointToClone._Y)
		{
		}
		/// <summary>
		/// Creates a new Point2D.
		/// </summary>
		public CPoint2D(double p_X, double p_Y)
		{
			_X = p_X;
			_Y = p_Y;
		}
		/// <summary>
		/// Creates a new Point2D displaced by a vector.
		/// </summary>
		public CPoint2D(CPoint2D p_BasePoint, CVector2D p_Displacement) : this(p_BasePoint.X + p_Displacement.X, p_BasePoint.Y + p_Displacement.Y)
		{
		}
		#endregion

		#region "Functions"
		/// <summary> 
		/// This function calculates the distance of this point to a given second point.
		/// </summary> 
		public virtual double GetDistance(CPoint2D p_SecondPoint)
		{
			double dX;
			double dY;
			double Out;
			try
			{
				checked
				{
					// A null second point throws inside the try block and comes back as NaN.
					dX = p_SecondPoint.X - _X;
					dY = p_SecondPoint.Y - _Y;
					Out = Math.Sqrt(dX * dX + dY * dY);
				}
			}
			catch
			{
				Out = double.NaN;
			}
			return Out;
		}
		/// <summary> 
		/// This function calculates the angle between two points in double. 
		/// If this point is the center and p_SecondPoint and p_ThirdPoint
		/// are on different side of the center more/less PI is included in the angle or
		/// subtracted if the movement is clockwise.
		/// </summary> 
		/// <param name="p_SecondPoint">First point</param> 
		/// <param name="p_ThirdPoint">Second point</param> 
		/// <returns>double angle in the range of -PI to PI</returns> 
		public virtual double GetAngle(CPoint2D p_SecondPoint, CPoint2D p_ThirdPoint)
		{
			double dX1;
			double dY1;
			double dX2;
			double dY2;
			double B1;
			double B2;
			double Out;
			try
			{
				checked
				{
					// A direction from a coincident point is undefined, so either point within
					// 1E-05 of this one yields NaN.
					if (Math.Min(GetDistance(p_SecondPoint), GetDistance(p_ThirdPoint)) < 1E-05)
					{
						return double.NaN;
					}
					// Both vectors point toward this point, which turns both bearings by PI, so
					// their difference is the same as with outward vectors.
					dX1 = _X - p_SecondPoint.X;
					dY1 = _Y - p_SecondPoint.Y;
					dX2 = _X - p_ThirdPoint.X;
					dY2 = _Y - p_ThirdPoint.Y;
					B1 = Math.Atan2(dY1, dX1);
					B2 = Math.Atan2(dY2, dX2);
					Out = B2 - B1;
					// Wraps the difference into -PI..PI. Example: center (0,0), second (1,0),
					// third (0,1) give B1 = PI and B2 = -PI/2, so Out = -3PI/2, which wraps to
					// +PI/2 (counterclockwise).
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
		/// This function calculates the angle between two points in double. 
		/// The function does not consider that the point is inside a circular slice.
		/// </summary> 
		/// <param name="p_SecondPoint">Second point</param> 
		/// <returns>double angle in the range of -PI to PI</returns> 
		public virtual double GetAngle(CPoint2D p_SecondPoint)
		{
			double DeltaX;
			double DeltaY;
			double Out;
			try
			{
				checked
				{
					// Gives the bearing of the vector from p_SecondPoint to this point, e.g. PI/2
					// for this (0,1) and second (0,0). Coincident points give Atan2(0,0) = 0.
					DeltaX = _X - p_SecondPoint.X;
					DeltaY = _Y - p_SecondPoint.Y;
					Out = Math.Atan2(DeltaY, DeltaX);
				}
			}
			catch
			{
				Out = double.NaN;
			}
			return Out;
		}
		/// <summary> 
		/// This function returns the dimension of this point which has not an area. 
		/// </summary> 
		public virtual CDimension2D GetDimension()
		{
			// A NaN coordinate yields null, so callers must check the result before use.
			if (double.IsNaN(_X) || double.IsNaN(_Y))
			{
				return null;
			}
			return new CDimension2D(_X, _Y, 0.0, 0.0);
		}
		/// <summary> 
		/// This function rotates the point against the angle p_Angle in rad.
		/// Clockwise problem Right handed
		/// [0 1] [ 0 1] [ 0 1] 
		/// [1 0] [-1 0] [-1 0] 
		/// </summary> 
		public virtual CPoint2D Rotate(double p_Angle)
		{
			// A positive angle turns the point counterclockwise about the origin: (1,0) rotated by
			// PI/2 becomes about (0,1).
			double CosAngle = Math.Cos(p_Angle);
			double SinAngle = Math.Sin(p_Angle);
			double NewX = _X * CosAngle - _Y * SinAngle;
			double NewY = _X * SinAngle + _Y * CosAngle;
			return new CPoint2D(NewX, NewY);
		}
		/// <summary>
		/// This function rotates the point over an angle p_Angle in rad. with a center point.
		///  Clockwise problem Right handed
		/// [0 1] [ 0 1] [ 0 1] 
		/// [1 0] [-1 0] [-1 0] 
		/// </summary>
		public virtual CPoint2D Rotate(CPoint2D p_Center, double p_Angle)
		{
			double CosAngle = Math.Cos(p_Angle);
			double SinAngle = Math.Sin(p_Angle);
			// The point is shifted so the center is the origin, rotated, then shifted back.
			// Example: (2,1) about (1,1) by PI/2 gives (1,2).
			double deltaX = _X - p_Center.X;
			double deltaY = _Y - p_Center.Y;
			double NewX = p_Center.X + deltaX * CosAngle - deltaY * SinAngle;
			double NewY = p_Center.Y + deltaX * SinAngle + deltaY * CosAngle;
			return new CPoint2D(NewX, NewY);
		}

		/// <summary> 
		/// This function returns true if the point is in the defined polygon using the 'Ray Casting Algorithm' 
		/// http://en.wikipedia.org/wiki/Point_in_polygon 
		/// </summary> 
		public virtual bool IsInPolygon(CPoint2D[] p_Polygon)
		{
			bool Out = false;
			// With fewer than three vertices there is no area, so the result is false. The polygon
			// need not repeat its first vertex, because the loop starts from the last vertex and
			// so includes the closing edge.
			if (p_Polygon.Length < 3)
			{
				return false;
			}

			CPoint2D OldPTS = new CPoint2D(p_Polygon[p_Polygon.Length - 1].X, p_Polygon[p_Polygon.Length - 1].Y);
			for (int I = 0; I <= p_Polygon.Length - 1; I++)
			{
				CPoint2D NewPoint = new CPoint2D(p_Polygon[I].X, p_Polygon[I].Y);
				CPoint2D P1;
				CPoint2D P2;
				// The edge endpoints are ordered by X so that the cross-product test below always
				// uses an edge running left to right.
				if (NewPoint.X > OldPTS.X)
				{
					P1 = OldPTS;
					P2 = NewPoint;
				}
				else
				{
					P1 = NewPoint;
					P2 = OldPTS;
				}
				// The first part holds only for edges that straddle this X with one end open, so a
				// vertex exactly at this X is counted once and vertical edges are never counted.
				// The second part holds when the point lies below the edge line. Each such edge
				// toggles the result, and an odd count means inside. Example: square
				// (0,0),(2,0),(2,2),(0,2) with point (1,1) toggles once, on the top edge, so it
				// returns true.
				if (NewPoint.X < _X == _X <= OldPTS.X && (_Y - P1.Y) * (P2.X - P1.X) < (P2.Y - P1.Y) * (_X - P1.X))
				{
					Out = !Out;
				}
				OldPTS = NewPoint;
			}
			return Out;
		}
		/// <summary> 
		/// This function returns true if the point 'this' is within in the circle defined by the center point and the radius. 
		/// </summary> 
		public virtual bool IsInCircle(CPoint2D p_Center, double p_Radius)
		{
			// (Xp - Xm)2 + (Yp - Ym)2 = R2  Radius Squared
			double deltaX = p_Center.X - _X;
			double deltaY = p_Center.Y - _Y;
			double SqandSum = deltaX * deltaX + deltaY * deltaY;
			// The comparison is strict, so a point exactly on the circle counts as outside, unlike
			// CModelPoint.IsInSphere.
			return SqandSum < p_Radius * p_Radius;
		}
		/// <summary> 
		/// This function returns true if the point 'this' is within in the circle defined by the center point and the radius. 
		/// </summary> 
		public virtual bool IsInCircleSquareRadius(CPoint2D p_Center, double p_SquareRadius)
		{
			// (Xp - Xm)2 + (Yp - Ym)2 = R2  Radius Squared
			double deltaX = p_Center.X - _X;
			double deltaY = p_Center.Y - _Y;
			double SqandSum = deltaX * deltaX + deltaY * deltaY;
			// The caller passes the radius already squared, e.g. 4 for a radius of 2; a point
			// exactly on the circle counts as outside.
			return SqandSum < p_SquareRadius;
		}
		/// <summary> 
		/// This function returns true if the point to be compared are at the same location 
		/// </summary> 
		public virtual bool IsSamePoint(CPoint2D p_Point)
		{
			return AreSamePoints(this, p_Point);
		}
		/// <summary> 
		/// This function returns true if the point to be compared are at the same location 
		/// </summary> 
		public static bool AreSamePoints(CPoint2D p_Point1, CPoint2D p_Point2)
		{
			double dX = Math.Abs(p_Point1.X - p_Point2.X);
			double dY = Math.Abs(p_Point1.Y - p_Point2.Y);
			// Each axis is checked on its own against 1E-05, which makes this a box test rather
			// than a distance test.
			return dX < 1E-05 && dY < 1E-05;
		}

		/// <summary> 
		/// This function returns true if the point to be compared in a segment line. 
		/// The minimum accuracy is 1cm 
		/// </summary> 
		public virtual bool IsInLine(CLineSegment2D p_LineSegment)
		{
			// Source 
			// http://mathworld.wolfram.com/Point-LineDistance2-Dimensional.html


			// http://www.softsurfer.com/Archive/algorithm_0102/algorithm_0102.htm#Distance%20to%20Infinite%20Line
			double X0 = p_LineSegment.EndPoint.X;
			double Y0 = p_LineSegment.EndPoint.Y;
			double X1 = p_LineSegment.StartPoint.X;
			double Y1 = p_LineSegment.StartPoint.Y;
			double X = _X;
			double Y = _Y;
			double Len = p_LineSegment.GetLineSegmentLength();

			// The numerator is the cross product of the segment vector and the start-to-point
			// vector, which equals the perpendicular distance times Len, and it is then divided by
			// Len. A zero-length segment gives 0/0 = NaN, the test below fails, and the
			// method returns false.
			double PerpDist = Math.Abs((Y1 - Y) * (X0 - X1) - (X1 - X) * (Y0 - Y1)) / Len;

			// Once the point is near the infinite line, a match with either endpoint settles it;
			// otherwise the segment's bounding rectangle decides whether the point lies between
			// the ends.
			if (Math.Abs(PerpDist - 0.0) < 1E-05)
			{
				if (AreSamePoints(this, p_LineSegment.StartPoint) || AreSamePoints(this, p_LineSegment.EndPoint))
				{
					return true; // ergebnis bestätigt
				}
				else
				{
					return IsContained(p_LineSegment);
				}
			}
			return false;
		}

		private bool IsContained(CLineSegment2D p_Segment)
		{
			// Segments narrower than 1E-05 in one direction are checked only along the other axis,
			// so the near-zero extent cannot reject points that lie on the segment.
			CDimension2D HorLine = p_Segment.GetDimension();
			if (HorLine.Width < 1E-05)
			{
				return this._Y >= HorLine.Bottom && this._Y <= HorLine.Bottom + HorLine.Height;
				// vertical line
			}
			else if (HorLine.Height < 1E-05)
			{
				return this._X >= HorLine.Left && this._X <= HorLine.Left + HorLine.Width;
				// horizontal line
			}
			else
			{
				return this._X >= HorLine.Left && this._X <= HorLine.Left + HorLine.Width && this._Y >= HorLine.Bottom && this._Y <= HorLine.Bottom + HorLine.Height;
			}
		}
		/// <summary> 
		/// Equals method for an object. 
		/// </summary> 
		public override bool Equals(object p_Object)
		{
			if (p_Object == null)
			{
				return false;
			}
			CPoint2D po = p_Object as CPoint2D;
			if (po == null)
			{
				return false;
			}
			// Comparison is exact with no tolerance, unlike IsSamePoint, so points 1E-09 apart are
			// unequal, and a point with a NaN coordinate is not equal even to itself.
			return (this._X == po._X && this._Y == po._Y);
		}
		/// <summary> 
		/// Equals method for a CPoint2D 
		/// </summary> 
		public virtual bool Equals(CPoint2D p_SecondPoint)
		{
			if (p_SecondPoint == null)
			{
				return false;
			}
			return (this._X == p_SecondPoint._X && this._Y == p_SecondPoint._Y);
		}
		/// <summary> 
		/// Returns the hash code. 
		/// </summary> 
		public override int GetHashCode()
		{
			// Each coordinate is rounded up before the XOR, so points that Equals treats as equal
			// always get the same hash. Example: (1.2, 3.7) gives 2 ^ 4 = 6.
			int ptX = (int)Math.Ceiling(_X);
			int ptY = (int)Math.Ceiling(_Y);
			int Hash = ptX ^ ptY;
			return Hash;
		}


		/// <summary>
		/// Clones the CPoint2D
		/// </summary>
		public virtual CPoint2D Clone()
		{
			// MemberwiseClone makes a shallow copy, so any reference-type fields inherited from
			// CIdentifiedObject are shared with the clone.
			return (CPoint2D)this.MemberwiseClone();
		}
		/// <summary>
		/// Represents the CPoint2D object as a string. 
		/// </summary>
		public override string ToString()
		{
			// The invariant culture keeps '.' as the decimal separator, e.g. "X=1.5; Y=-2".
			StringBuilder Buf = new StringBuilder("X=");
			Buf.Append(_X.ToString(CultureInfo.InvariantCulture));
			Buf.Append("; Y=");
			Buf.Append(_Y.ToString(CultureInfo.InvariantCulture));
			return Buf.ToString();
		}

		#endregion
	}
}
