namespace CyleNor.Core.GeoMath
{
    public enum EReferenceHeightT
    {
        /// <summary>
        /// Height above Measure Height
        /// </summary>
        RH_MeasHeight,		
        /// <summary>
        /// Height above sea level
        /// </summary>
        RH_SeaLevel			
    }
}
