namespace CyleNor.Application.Projector
{
    /// <summary>
    /// Plane type to project points from outside pli on.
    /// </summary>
    public enum EProjectorPlaneType
    {
        /// <summary>
        /// Horizontal plane, project down.
        /// </summary>
        Horizontal,
        /// <summary>
        /// No specific plane, project normally.
        /// </summary>
        Free,
        /// <summary>
        /// Plane determined by several control points, project ortogonal.
        /// </summary>
        Vertical,
        /// <summary>
        /// Not determined plane.
        /// </summary>
        Undefined
    }
}
