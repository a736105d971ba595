using System;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// Rounds drawing scales and ruler lengths to values of the 1-2-5 series (1, 2, 5, 10, 20, 50, ...).
	/// Callers: CDxfApplicationTransformer.GetMaxScale (NormedScale), CPnlStatusRuler.SetRulerLength (RulerValue).
	/// </summary>
	public static class CScalingHelper
	{
		private static readonly double[] _Steps = { 1.0, 2.0, 5.0, 10.0 };

		/// <summary>
		/// The smallest scale of the 1-2-5 series that is not below the given one, so the drawing still fits.
		/// </summary>
		/// <param name="p_Scale">model units per paper unit (e.g. m per mm)</param>
		/// <param name="p_Factor">factor to the scale number on the drawing (1000 for m per mm, 39.37 for m per inch)</param>
		/// <returns>the normed scale in model units per paper unit, e.g. 0.0172 m/mm with factor 1000 -> 0.02 (1:20)</returns>
		public static double NormedScale(double p_Scale, double p_Factor)
		{
			double value = p_Scale * p_Factor;
			if (value <= 0)
			{
				return p_Scale;
			}
			double decade = Math.Pow(10, Math.Floor(Math.Log10(value)));
			foreach (double step in _Steps)
			{
				if (step * decade >= value * (1 - 1e-9))
				{
					return step * decade / p_Factor;
				}
			}
			return 10 * decade / p_Factor;
		}

		/// <summary>
		/// The largest ruler length of the 1-2-5 series that is at most p_MaxLength pixels long at the given zoom.
		/// </summary>
		/// <param name="p_MaxLength">the longest ruler in pixels</param>
		/// <param name="p_ZoomFactor">units per pixel</param>
		/// <returns>the ruler length in units, e.g. 60 pixels at 0.04 -> 2</returns>
		public static double RulerValue(double p_MaxLength, double p_ZoomFactor)
		{
			double value = p_MaxLength * p_ZoomFactor;
			if (value <= 0)
			{
				return 0;
			}
			double decade = Math.Pow(10, Math.Floor(Math.Log10(value)));
			double ret = decade;
			foreach (double step in _Steps)
			{
				if (step * decade <= value * (1 + 1e-9))
				{
					ret = step * decade;
				}
			}
			return ret;
		}
	}
}
