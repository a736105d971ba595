using System;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// Conversions between the units the program shows and the units it computes in (meters,
	/// radians). Feet, inches and yards are the international ones (1 ft = 0.3048 m exactly);
	/// "Grad" is the degree (360 per circle), "Gon" the gradian (400 per circle). Slopes are given
	/// as the angle from the horizon.
	/// </summary>
	public static class CUnitConverter
	{
		private const double _FootToMeter = CMathConstants.FootIntToMeter;
		private const double _InchToMeter = 0.0254;
		private const double _YardToMeter = 0.9144;

		#region Distances
		public static double MmToMeter(double p_Mm)
		{
			return p_Mm * CMathConstants.MillimeterToMeter;
		}

		public static double CmToMeter(double p_Cm)
		{
			return p_Cm * CMathConstants.CentimeterToMeter;
		}

		public static double InToMeter(double p_In)
		{
			return p_In * _InchToMeter;
		}

		public static double FtToMeter(double p_Ft)
		{
			return p_Ft * _FootToMeter;
		}

		public static double YdToMeter(double p_Yd)
		{
			return p_Yd * _YardToMeter;
		}

		public static double MeterToMm(double p_Meter)
		{
			return p_Meter * 1000.0;
		}

		public static double MeterToCm(double p_Meter)
		{
			return p_Meter * 100.0;
		}

		public static double MeterToIn(double p_Meter)
		{
			return p_Meter / _InchToMeter;
		}

		public static double MeterToFt(double p_Meter)
		{
			return p_Meter / _FootToMeter;
		}

		public static double MeterToYd(double p_Meter)
		{
			return p_Meter / _YardToMeter;
		}

		public static double MmToIn(double p_Mm)
		{
			return p_Mm / 25.4;
		}
		#endregion

		#region Areas and volumes
		public static double SqMeterToSqFt(double p_SqMeter)
		{
			return p_SqMeter / (_FootToMeter * _FootToMeter);
		}

		public static double SqMeterToSqYd(double p_SqMeter)
		{
			return p_SqMeter / (_YardToMeter * _YardToMeter);
		}

		public static double CuMeterToCuFt(double p_CuMeter)
		{
			return p_CuMeter / (_FootToMeter * _FootToMeter * _FootToMeter);
		}

		public static double CuMeterToCuYd(double p_CuMeter)
		{
			return p_CuMeter / (_YardToMeter * _YardToMeter * _YardToMeter);
		}

		public static double CuMeterToLiter(double p_CuMeter)
		{
			return p_CuMeter * 1000.0;
		}
		#endregion

		#region Angles and slopes
		public static double GradToRad(double p_Grad)
		{
			return p_Grad * Math.PI / 180.0;
		}

		public static double RadToGrad(double p_Rad)
		{
			return p_Rad * 180.0 / Math.PI;
		}

		public static double GonToRad(double p_Gon)
		{
			return p_Gon * Math.PI / 200.0;
		}

		public static double RadToGon(double p_Rad)
		{
			return p_Rad * 200.0 / Math.PI;
		}

		/// <summary>
		/// Slope in percent: 100 * rise / run.
		/// </summary>
		public static double RadToSlopePercent(double p_Rad)
		{
			return 100.0 * Math.Tan(p_Rad);
		}

		/// <summary>
		/// Slope as 1 : N, N being the run for a rise of 1.
		/// </summary>
		public static double RadToSlope1toN(double p_Rad)
		{
			return 1.0 / Math.Tan(p_Rad);
		}

		/// <summary>
		/// Slope in inches of rise per foot of run.
		/// </summary>
		public static double RadToSlopeInToFt(double p_Rad)
		{
			return 12.0 * Math.Tan(p_Rad);
		}
		#endregion
	}
}
