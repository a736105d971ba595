namespace CyleNor.Core.GeoMath
{
    public enum EObservationTypeT
    {
        /// <summary>
        /// Direction from observed azimuth,
        /// vertical angle and slope distance
        /// </summary>
        OT_Raw,			
        /// <summary>
        /// Direction from observed Direction,
        /// horizontal distance and height difference
        /// </summary>
        OT_Reduced		
    }
}
