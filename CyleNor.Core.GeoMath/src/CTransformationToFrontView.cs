namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// This is the transformation of all 3 dimensional model points into a 2 dimensional view. 
	/// In this case it is the projetion of model coordinates into the east and hight axes. (view from front. projection of north and plane rotation is set to zero)
	/// </summary>
	public class CTransformationToFrontView : ITransformation3DTo2D
	{
		#region ITransformation3DTo2D Members
		public bool IsGroundView
		{
			get { return false; }
		}
		/// <summary>
		/// Gets the transformed 2D point from the model point according to transformation settings. 
		/// </summary>
		public CPoint2D Transform(CModelPoint p_Point)
		{
			CPoint2D result = new CPoint2D(p_Point.East, p_Point.H);
			return result;
		}

		public bool IsInProjection(CModelPoint p_Point)
		{
			return true;
		}

		public bool IsSame(ITransformation3DTo2D p_Other)
		{
			return p_Other is CTransformationToFrontView;
		}
		#endregion

		public void SetOverviewMode(bool p_Overview) { }
	}
}
