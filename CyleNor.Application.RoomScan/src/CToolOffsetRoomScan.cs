namespace CyleNor.Application.RoomScan
{
    /// <summary>
    /// Positions of the ROOMSCAN tools in the tool bar of CRoomScanController (5 and 6 stay empty).
    /// </summary>
    internal static class CToolOffsetRoomScan
    {
        public const int Autoscan = 0;
        public const int Unfold = 1;
        public const int MeasureLinePoint = 2;
        public const int Prev = 3;
        public const int Next = 4;
        public const int Generate = 7;
        public const int UndoRedo = 8;
        public const int Clear = 9;
    }
}
