namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// This is the transformation of all 3 dimensional model points into a 2 dimensional view. 
	/// In this case it is the projetion of model coordinates into the east and north axes. (view from top. projection of z and plane rotation is set to zero)
	/// </summary>
	public class CTransformationToGroundView : ITransformation3DTo2D
	{
		private static readonly CTransformationToGroundView _Default = new CTransformationToGroundView();
		public static CTransformationToGroundView Default
		{
			get { return CTransformationToGroundView._Default; }
		}
		#region ITransformation3DTo2D Members
		public bool IsGroundView
		{
			get { return true; }
		}
		/// <summary>
		/// Gets the transformed 2D point from the model point according to transformation settings. 
		/// </summary>
		public CPoint2D Transform(CModelPoint p_Point)
		{
			CPoint2D result = new CPoint2D(p_Point.East, p_Point.North);
			return result;
		}

		public bool IsInProjection(CModelPoint p_Point)
		{
			return true;
		}

		public bool IsSame(ITransformation3DTo2D p_Other)
		{
			return p_Other is CTransformationToGroundView;
		}
		#endregion

		public void SetOverviewMode(bool p_Overview) { }
	}
}
