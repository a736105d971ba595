/*
 * Holds a line segment as a start point and an end point, and compares it with another segment,
 * optionally ignoring direction.
 */
namespace CyleNor.Core.GeoMath
{
	public class CImportedLine : CIdentifiedObject
	{
		private CPoint2D _StartPoint;
		private CPoint2D _EndPoint;
		
		public virtual CPoint2D StartPoint
		{
			get
			{
				return _StartPoint;
			}
			set
			{
				_StartPoint = value;
			}
		}
		
		public virtual CPoint2D EndPoint
		{
			get
			{
				return _EndPoint;
			}
			set
			{
				_EndPoint = value;
			}
		}
		
		public CImportedLine ()
		{
		}
		
		
		public CImportedLine (CPoint2D p_StartPoint, CPoint2D p_EndPoint)
		{
			_StartPoint = p_StartPoint;
			_EndPoint = p_EndPoint;
		}
		
		
		public virtual bool IsSame (CImportedLine p_Line, bool p_BothDirections)
		{
			// && binds tighter than ||, so the swapped-endpoint match counts only when
			// p_BothDirections is true; A→B then equals B→A.
			return	_StartPoint.IsSamePoint (p_Line.StartPoint) && _EndPoint.IsSamePoint (p_Line.EndPoint) ||
					p_BothDirections && _StartPoint.IsSamePoint (p_Line.EndPoint) && _EndPoint.IsSamePoint (p_Line.StartPoint);
		}
	}
}
