namespace CyleNor.Core.GeoMath
{
    /// <summary>
    /// Vertices of Inclined Plane
    /// </summary>
    public enum ECornerType{
        None,
        /// <summary>
        /// Inner InclinedPlane
        /// </summary>
        Inner,
        /// <summary>
        /// Inner Shadow corners
        /// </summary>
        InnerShadow,
        /// <summary>
        /// Outer InclinedPlane
        /// </summary>
        Outer,
        /// <summary>
        /// Outer Shadow corners
        /// </summary>
        OuterShadow
    }
}
