/*
 * Numbers five sensor actions; the first three match the scan engine's action IDs.
 */
namespace CyleNor.Targeting.RoomScanEngine {

    internal enum EActionIdentifiers
    {
        PositionSensor = 0,
        MeasurePolar = 1,
        ImageSnap = 2,
        FindProjectionPoint = 3,
        CancelStopProjectionPoint = 4,
    }
}
