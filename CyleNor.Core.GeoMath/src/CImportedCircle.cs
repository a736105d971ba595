/*
 * Holds a circle as a center and a radius, compares two circles and reports the axis-aligned
 * square that encloses one.
 */
namespace CyleNor.Core.GeoMath
{
	public class CImportedCircle : CIdentifiedObject
	{
		private CPoint2D _Center;
		private double _Radius;
		
		public virtual CPoint2D Center
		{
			get
			{
				return _Center;
			}
			set
			{
				_Center = value;
			}
		}
		
		public virtual double Radius
		{
			get
			{
				return _Radius;
			}
			set
			{
				_Radius = value;
			}
		}
		
		public CImportedCircle ()
		{
		}
		
		
		public CImportedCircle (CPoint2D p_Center, double p_Radius)
		{
			Center = p_Center;
			Radius = p_Radius;
		}
		
		
		public virtual bool IsSame (CImportedCircle p_Circle)
		{
			// Centers are compared with IsSamePoint, but radii must match exactly through Equals.
			return _Center.IsSamePoint (p_Circle._Center) && _Radius.Equals (p_Circle.Radius);
		}
		
		public virtual CDimension2D GetDimension ()
		{
			// Center (5, 5) with radius 2 gives 3, 3, 4, 4: the center minus the radius on each
			// axis, then the diameter twice.
			return new CDimension2D (Center.X - Radius, Center.Y - Radius, Radius * 2, Radius * 2);
		}
	}
}
