/*
 * Two stationing choices: checking a station or relocating it.
 */
namespace CyleNor.GeoModel.Common
{
    public enum EStationingType
    {
        StationCheck,
        RelocateStation
    }
}
