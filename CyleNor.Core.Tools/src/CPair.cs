/*
 * Two values kept together, e.g. an allowed input range (upper and lower bound), a snapped point
 * with its distance, or a projection with the measurement it belongs to. Both values are set in
 * the constructor and read through First and Second.
 */
namespace CyleNor.Core.Tools
{
    /// <summary>
    /// Pair of two values
    /// </summary>
    /// <typeparam name="TFirst">type of the first value</typeparam>
    /// <typeparam name="TSecond">type of the second value</typeparam>
    public class CPair<TFirst, TSecond>
    {
        private readonly TFirst _First;

        private readonly TSecond _Second;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_First">first value</param>
        /// <param name="p_Second">second value</param>
        public CPair(TFirst p_First, TSecond p_Second)
        {
            _First = p_First;
            _Second = p_Second;
        }

        /// <summary>
        /// First value
        /// </summary>
        public TFirst First
        {
            get { return _First; }
        }

        /// <summary>
        /// Second value
        /// </summary>
        public TSecond Second
        {
            get { return _Second; }
        }
    }
}
