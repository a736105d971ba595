namespace CyleNor.Targeting.RoomScanEngine {

    public delegate void ScanCompletingHandler(CRoomScanEngineInterface p_Sender);
    
    internal enum EActionIdentifiers
    {
        PositionSensor = 0,
        MeasurePolar = 1,
        ImageSnap = 2,
        FindProjectionPoint = 3,
        CancelStopProjectionPoint = 4,
    }
}
