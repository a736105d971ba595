/*
 * Models a directed 2D segment between two points on top of the line from which it inherits. It
 * can classify which side of the segment a point lies on, build a parallel copy shifted sideways,
 * clip line intersections to the segment and test whether two segments cross. StartPoint and
 * EndPoint are mutable state: ChangeLineDirection swaps them.
 */
using System;

namespace CyleNor.Core.GeoMath
{
	public class CLineSegment2D : CLine2D
	{
		private CPoint2D _StartPoint;
		private CPoint2D _EndPoint;
		public CPoint2D StartPoint { get { return _StartPoint; } }
		public CPoint2D EndPoint { get { return _EndPoint; } }
		public CLineSegment2D(CPoint2D p_StartPoint, CPoint2D p_EndPoint)
			: base(p_StartPoint, p_EndPoint)
		{
			_StartPoint = p_StartPoint;
			_EndPoint = p_EndPoint;
		}
		/// <summary>
		/// Swaps the endpoints in place; the length does not change.
		/// </summary>
		public void ChangeLineDirection()
		{
			CPoint2D tempPoint = _StartPoint;
			_StartPoint = _EndPoint;
			_EndPoint = tempPoint;
		}
		public double GetLineSegmentLength()
		{
			return _StartPoint.GetDistance(_EndPoint);
		}
		/// <summary>
		/// Returns 0 when the point lies on the line within 1e-05, and otherwise 1 or -1 for the
		/// two sides.
		/// </summary>
		public int GetPointLocation(CPoint2D p_Point)
		{
			double endX = _EndPoint.X;
			double endY = _EndPoint.Y;
			double startX = _StartPoint.X;
			double startY = _StartPoint.Y;
			double pointX = p_Point.X;
			double pointY = p_Point.Y;
			// For a horizontal segment the side is decided by Y alone: a point below StartPoint
			// gives 1 and a point above gives -1.
			if (IsHorizontalLine())
			{
				if (Math.Abs(startY - pointY) < 1e-05)
				{
					return 0;
				}
				else if (startY > pointY)
				{
					return 1;
				}
				else
				{
					return -1;
				}
			}
			// The order is normalised in the locals only, so this instance keeps its direction.
			if (endY < startY)
			{
				double tempX = startX; startX = endX; endX = tempX;
				double tempY = startY; startY = endY; endY = tempY;
			}
			double lineLength = GetLineSegmentLength();
			// This is a cross product divided by the squared length. For (0,0)-(0,2), the point
			// (1,1) gives 2/4 = 0.5, so the result is -1, and the point (-1,1) gives -0.5, so the
			// result is 1.
			double location = ((startY - pointY) * (endX - startX) - (startX - pointX) * (endY - startY)) / (lineLength * lineLength);
			if (Math.Abs(location - 0) < 1e-05)
			{
				return 0;
			}
			else if (location > 0)
			{
				return -1;
			}
			else
				return 1;
		}
		public CDimension2D GetDimension()
		{
			return _StartPoint.GetDimension() + _EndPoint.GetDimension();
		}
		public bool IsInLine(CLineSegment2D p_LongerLineSegment)
		{
			return _StartPoint.IsInLine(p_LongerLineSegment) && _EndPoint.IsInLine(p_LongerLineSegment);
		}
		/// <summary>
		/// Keeps the base line intersection only if it lies on this segment, and returns null
		/// otherwise; only this segment's bounds are checked.
		/// </summary>
		public override CPoint2D IntersectionWith(CLine2D p_Line)
		{
			CPoint2D intersectionPoint = base.IntersectionWith(p_Line);
			if (intersectionPoint != null && intersectionPoint.IsInLine(this))
			{
				return intersectionPoint;
			}
			else
				return null;
		}
		/// <summary>
		/// Returns a new segment, leaving this one unchanged. Each offset is taken as an absolute
		/// value, so p_RightOrUp alone picks the side, except for horizontal segments, where the
		/// sign of p_Distance is applied directly.
		/// </summary>
		public CLineSegment2D OffsetLine(double p_Distance, Boolean p_RightOrUp)
		{
			CLineSegment2D _entityData;
			CPoint2D startPoint = new CPoint2D();
			CPoint2D endPoint = new CPoint2D();
			double angle;
			angle = GetLineAngle();
			if (p_RightOrUp)
			{
				if (IsHorizontalLine())
				{
					startPoint.X = _StartPoint.X;
					startPoint.Y = _StartPoint.Y + p_Distance;
					endPoint.X = _EndPoint.X;
					endPoint.Y = _EndPoint.Y + p_Distance;
					_entityData = new CLineSegment2D(startPoint, endPoint);
				}
				else if (Math.Sin(angle) > 0)
				{
					startPoint.X = _StartPoint.X + Math.Abs(p_Distance * Math.Sin(angle));
					startPoint.Y = _StartPoint.Y - Math.Abs(p_Distance * Math.Cos(angle));
					endPoint.X = _EndPoint.X + Math.Abs(p_Distance * Math.Sin(angle));
					endPoint.Y = _EndPoint.Y - Math.Abs(p_Distance * Math.Cos(angle));
					_entityData = new CLineSegment2D(startPoint, endPoint);
				}
				else
				{
					startPoint.X = _StartPoint.X + Math.Abs(p_Distance * Math.Sin(angle));
					startPoint.Y = _StartPoint.Y + Math.Abs(p_Distance * Math.Cos(angle));
					endPoint.X = _EndPoint.X + Math.Abs(p_Distance * Math.Sin(angle));
					endPoint.Y = _EndPoint.Y + Math.Abs(p_Distance * Math.Cos(angle));
					_entityData = new CLineSegment2D(startPoint, endPoint);
				}
			}
			else if (IsHorizontalLine())
			{
				startPoint.X = _StartPoint.X;
				startPoint.Y = _StartPoint.Y - p_Distance;
				endPoint.X = _EndPoint.X;
				endPoint.Y = _EndPoint.Y - p_Distance;
				_entityData = new CLineSegment2D(startPoint, endPoint);
			}
			else if (Math.Sin(angle) >= 0)
			{
				startPoint.X = _StartPoint.X - Math.Abs(p_Distance * Math.Sin(angle));
				startPoint.Y = _StartPoint.Y + Math.Abs(p_Distance * Math.Cos(angle));
				endPoint.X = _EndPoint.X - Math.Abs(p_Distance * Math.Sin(angle));
				endPoint.Y = _EndPoint.Y + Math.Abs(p_Distance * Math.Cos(angle));
				_entityData = new CLineSegment2D(startPoint, endPoint);
			}
			else
			{
				startPoint.X = _StartPoint.X - Math.Abs(p_Distance * Math.Sin(angle));
				startPoint.Y = _StartPoint.Y - Math.Abs(p_Distance * Math.Cos(angle));
				endPoint.X = _EndPoint.X - Math.Abs(p_Distance * Math.Sin(angle));
				endPoint.Y = _EndPoint.Y - Math.Abs(p_Distance * Math.Cos(angle));
				_entityData = new CLineSegment2D(startPoint, endPoint);
			}
			return _entityData;
		}
		/// <summary>
		/// Uses the parametric form: k1 is the position along this segment and k2 the position
		/// along p_Line. For (0,0)-(2,2) against (0,2)-(2,0), the denominator is -8 and both
		/// numerators are -4, so k1 = k2 = 0.5 and the result is true.
		/// </summary>
		public Boolean IsIntersectedWith(CLineSegment2D p_Line)
		{
			bool res = false;
			double x1 = _StartPoint.X;
			double y1 = _StartPoint.Y;
			double x2 = _EndPoint.X;
			double y2 = _EndPoint.Y;
			double x3 = p_Line._StartPoint.X;
			double y3 = p_Line._StartPoint.Y;
			double x4 = p_Line._EndPoint.X;
			double y4 = p_Line._EndPoint.Y;
			double denominator = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);
			// A near-zero denominator means the segments are parallel, and the result stays false.
			// The tolerance is absolute, so it does not scale with the coordinates.
			if (Math.Abs(denominator) >= 1e-05)
			{
				double n1 = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
				double n2 = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);
				if (Math.Abs(n1) < 1e-05 && Math.Abs(n2) < 1e-05)
				{
					// coincident lines
				}
				else
				{
					double k1 = n1 / denominator;
					double k2 = n2 / denominator;
					// The strict bounds mean that segments which only touch at an endpoint do not
					// count as intersecting.
					res = ((k1 > 0) && (k1 < 1) && (k2 > 0) && (k2 < 1));
				}
			}
			return res;
		}
	}
}
