/*
 * Angle helpers in radians that normalize an angle and find the signed shortest turn between two
 * angles.
 */
using System;

namespace CyleNor.Core.GeoMath
{
	public class CAngle
	{
		public static double NormalAbsolute (double p_Angle)
		{
			// C# % keeps the dividend's sign, so the remainder lies in (-2π, 2π) and a negative
			// one is shifted by one turn into [0, 2π).
			p_Angle = p_Angle % (2 * Math.PI);
			if (p_Angle < 0)
			{
				return p_Angle + 2 * Math.PI;
			}
			
			return p_Angle;
		}
		
		
		public static double NormalRelative (double p_Angle)
		{
			p_Angle = p_Angle % (2 * Math.PI);
			if (p_Angle < 0)
			{
				if (p_Angle < -Math.PI)
				{
					return p_Angle + 2 * Math.PI;
				}
			}
			else
			{
				if (p_Angle >= Math.PI)
				{
					return p_Angle - 2 * Math.PI;
				}
			}
			
			return p_Angle;
		}
		
		
		public static double GetShortest (double p_From, double p_To)
		{
			p_From = NormalAbsolute (p_From);
			p_To = NormalAbsolute (p_To);
			
			if (Math.Abs (p_To - p_From) < Math.PI)
			{
				return p_To - p_From;
			}
			
			// Going the other way round is shorter: From 0.1 and To 6.0 give -(2π - 5.9), about
			// -0.38.
			return Math.Sign (p_From - p_To) * (2 * Math.PI - Math.Abs (p_To - p_From));
		}
	}
}
