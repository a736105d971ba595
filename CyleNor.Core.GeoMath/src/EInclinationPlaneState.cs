namespace CyleNor.Core.GeoMath  
{
    /// <summary>
    /// Enum describing inclined plane state
    /// </summary>
    public enum EInclinationPlaneState
    {
        /// <summary>
        /// Inclined plane is up to date
        /// </summary>
        UpToDate,	
        /// <summary>
        /// Inclined plane is identical
        /// </summary>
        Identical,	
        /// <summary>
        /// Inclined plane is obsolete
        /// </summary>
        Obsolete,		
        /// <summary>
        /// Inclined plane has changed
        /// </summary>
        Changed,		
        /// <summary>
        /// Inclined plane is undefined
        /// </summary>
        Undefined,							
        /// <summary>
        /// Inclined plane is disabled
        /// </summary>
        Disabled,		
        /// <summary>
        /// Inclined plane is unstable
        /// </summary>
        Unstable		
    };
}
