using System;

using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.GeoMath
{
    public struct CMathConstants{
        public const double SmallValue = 0.00001; 
        public const double BigValue = 99999.99999; 
        public const double Pi2 = 6.2831853071795864769252867665590058; 
        public const double Pi = 3.1415926535897932384626433832795029; 
        public const double PiHalf = 1.5707963267948966192313216916397514;
        public const double EarthRadius = 6378000.0;
        public const double MillimeterToMeter = 0.001;
        public const double CentimeterToMeter = 0.01;
        public const double FootUssToMeter = 0.3048006096012192;
        public const double YardToMeter = 0.91439966;
        public const double FootIntToMeter = 0.3048;
        public const double FootSqUssToMeterSq = 0.09290341161327482;
        public const double YardSqToMeterSq = 0.8361267382081154;
        public const double FootSqIntToMeterSq = 0.09290304;
        public const double FootCuUssToMeterCu = 0.028317016493759152;	
        public const double YardCuToMeterCu = 0.7645540051344097;		
        public const double FootCuIntToMeterCu = 0.028316846592000004;

	    //The maximum value under which an angle is considered to be almost horizontal.
	    public const double AlmostHorizontalSlope = 3.0 * Math.PI / 180.0;
    }

    internal struct GM_PARAMETER_FLAGS
    {
        public short    nEFlag;                                                  // Flag for variable adjustment check
        public short    nNFlag;                                                  // Flag for variable adjustment check
        public short    nOFlag;                                                  // Flag for orientation/scale adjustment.
        public short    nSFlag;                                                  // Flag for target distance influence check
    }

    public struct GM_POINT
    {
        public double dE;
        public double dN;
        public double dHeight;
        public bool   bHeightValid;
    }

    public struct GM_MEAN_STDDEV
    {
        public double   dMeanValue;
        public double   dStdvOfMean;
        public double   dStdvOfAnyValue;
    }

    internal struct GM_RAW_MEASUREMENTS
    {
        public double           dDirn;
        public double           dZenithDist;
        public double           dSlopeDist;
	    public double		    dHi;
	    public double		    dHt;
        public short            nSlopeDistFlag;
        public double		    dRefractionCoeff;
        public double		    dPpmProjection;
        public double		    dPpmHeightReduction;
    }

    public struct GM_REDUCED_MEASUREMENTS
    {
        public double			dDirn;
        public double			dHorzDist;
        public double			dHeightDiff;
    }

    public interface ITransformation{
        CModelPoint Transform(CModelPoint p_Point);
    }

    public interface ITransformation3DTo2D{
        CPoint2D Transform(CModelPoint p_Point);

        bool IsGroundView { get; }

        /// <summary>
        /// Check whether this transformation is in the same projection as the passed point
        /// </summary>
        /// <param name="p_Point">Point to veryfy against this transformation</param>
        /// <returns>Same</returns>
        bool IsInProjection(CModelPoint p_Point);

        /// <summary>
        /// Evaluates if two transformations are pretty much the same (except for the design parameters lnoked somewhere else)
        /// </summary>
        /// <param name="p_Other">Other instance</param>
        /// <returns>If the transformations are pretty much the same</returns>
        bool IsSame(ITransformation3DTo2D p_Other);

        void SetOverviewMode(bool p_Overview);

    } 
}
