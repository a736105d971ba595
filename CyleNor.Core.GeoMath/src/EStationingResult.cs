namespace CyleNor.Core.GeoMath
{
    public enum EStationingResult
    {
        /// <summary>
        /// One solution found
        /// </summary>
        OneSolution,
        /// <summary>
        /// Two solutions found
        /// </summary>
        TwoSolutions,
        /// <summary>
        /// No solution found
        /// </summary>
        NoSolution		
    }
}
