/*
 * How a measurement arose; CPointShiftBuilder marks its output Cad.
 */
namespace CyleNor.GeoModel.Common
{
    public enum EMeasurementKind
    {
        Manual,
        Automatic,
        Cad,
        OffsetRuler,
        OffsetCustomRuler,
        OffsetVerticalRuler
    }
}
