using CyleNor.Core.Messaging;

namespace CyleNor.Application.Viewfinder
{
    /// <summary>
    /// CSliderValues holds all necessary values and brightness tag values.
    /// </summary>
    internal class CSliderValues
    {
        #region Fields
        private CTaggedValueCollection _TaggedBrightnesses;
        #endregion

        #region Properties

        /// <summary>
        /// Brightness's tag and actual value.
        /// </summary>
        public CTaggedValueCollection TaggedBrightnesses
        {
            get { return _TaggedBrightnesses; }
            set { _TaggedBrightnesses = value; }
        }

        #endregion

        #region Construction/Deconstruction

        /// <summary>
        /// Default constructor
        /// </summary>
        public CSliderValues()
        {
            _TaggedBrightnesses = new CTaggedValueCollection(
                new double[] { 0.0, 1.0, 2.0, 3.0, 4.0 },
                new string[] { "-2", "-1",  "0", "+1", "+2" }
                );
        }
        #endregion
    }

}
