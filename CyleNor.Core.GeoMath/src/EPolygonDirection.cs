/*
 * Names a polygon's winding order, with Unknown as the default value.
 */
namespace CyleNor.Core.GeoMath
{
    public enum EPolygonDirection{
        Unknown,
        Clockwise,
        CounterClockwise
    }
}
