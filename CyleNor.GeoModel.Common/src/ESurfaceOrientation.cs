/*
 * Surface orientation class: none, slope, horizontal or vertical.
 */
namespace CyleNor.GeoModel.Common
{
    public enum ESurfaceOrientation
    {
        None,
        Slope,
        Horizontal,
        Vertical
    }
}
