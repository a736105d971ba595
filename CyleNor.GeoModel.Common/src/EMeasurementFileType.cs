/*
 * Kinds of measurement file: none, basic, area or volume.
 */
namespace CyleNor.GeoModel.Common
{
    public enum EMeasurementFileType
    {
        None,
        Basic,
        Area,
        Volume
    }
}
