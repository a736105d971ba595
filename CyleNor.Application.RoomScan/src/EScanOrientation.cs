namespace CyleNor.Application.RoomScan
{
    /// <summary>
    /// Enumeration of scan orientations.
    /// </summary>
    internal enum EScanOrientation
    {
        /// <summary>
        /// No scan orientation yet.
        /// </summary>
        None = 0, 

        /// <summary>
        /// Horizontal scan.
        /// </summary>
        Horizontal = 1,

        /// <summary>
        /// Vertical scan.
        /// </summary>
        Vertical = 2,

    }
}
