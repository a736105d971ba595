/*
 * Pairs a residual value with a flag that marks it as an outlier.
 */
namespace CyleNor.Core.GeoMath
{
    public struct ResidualT
    {
        public double Value;
        public bool Outlier;
    }
}
