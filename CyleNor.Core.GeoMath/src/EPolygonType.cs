/*
 * Classifies a polygon as convex or concave, with Unknown as the default.
 */
namespace CyleNor.Core.GeoMath
{
    public enum EPolygonType{
        Unknown,
        Convex,
        Concave
    }
}
