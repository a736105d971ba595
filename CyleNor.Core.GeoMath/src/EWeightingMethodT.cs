/*
 * Picks least-squares or robust weighting; the default value is least-squares.
 */
namespace CyleNor.Core.GeoMath
{
    public enum EWeightingMethodT
    {
        WM_LeastSquare,
        WM_Robust
    }
}
