namespace CyleNor.Core.Platform
{
    using System.Reflection;

    /// <summary>
    /// Comparer Versions (notation: Major, Minor, Build, Revison)
    /// </summary>
    public class CVersionComparer
    {
        #region static functions

        /// <summary>
        /// Checks if candidate is newer than current.
        /// Rule: (candidate > current) or (current.Revision != 0 and candidate >= current)
        /// </summary>
        public static bool IsUpdateAllowed(System.Version p_Current, System.Version p_Candidate)
        {
            return (p_Candidate > p_Current) || ((p_Current.Revision != 0) && (p_Candidate >= p_Current));
        }

        /// <summary>
        /// Checks if candidate is newer than current assembly
        /// Rule: (candidate > current) or (current.Revision != 0 and candidate >= current)
        /// </summary>
        public static bool IsUpdateAllowed(System.Version p_Candidate)
        {
            System.Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            return IsUpdateAllowed(currentVersion, p_Candidate);
        }

        #endregion
    }
}
