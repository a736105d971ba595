namespace CyleNor.Core.GeoMath
{
    public enum EVertexType
    {
        /// <summary>
        /// Not really an error if enumeration is undefined
        /// </summary>
        ErrorPoint,		
        /// <summary>
        /// Convex point of a polygon
        /// </summary>
        ConvexPoint,		
        /// <summary>
        /// Concave point of a polygon
        /// </summary>
        ConcavePoint		
    }
}
