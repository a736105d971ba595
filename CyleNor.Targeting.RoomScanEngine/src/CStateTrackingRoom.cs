namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateTrackingRoom.
    /// </summary>
    internal abstract class CStateTrackingRoom : CStateProcessing
    {
    }
}
