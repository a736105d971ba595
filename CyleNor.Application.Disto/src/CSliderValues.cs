/*
 * Builds a fixed table of zoom factors with display tags and finds the table position of a given
 * factor.
 */
using System;
using CyleNor.Core.Messaging;
using CyleNor.Core.Imaging;
using System.Drawing;

namespace CyleNor.Application.Disto
{
    class CSliderValues
    {
        private readonly CTaggedValueCollection _ZoomMultiplicators;

        public CSliderValues()
        {
            Image zoomall = CImageLoader.Load("images/popup/slider/zoomall.png");
            // Index 0 holds factor 0 tagged with the zoomall image; indexes 1 to 6 hold powers of
            // two with text labels.
            _ZoomMultiplicators = new CTaggedValueCollection(new double[] { 0d, 1d, 2d, 4d, 8d, 16d, 32d }, new object[] { zoomall, "1x", "2x", "4x", "8x", "16x", "32x" });
        }

        public CTaggedValueCollection GetZoomMultiplicators()
        {
            return _ZoomMultiplicators;
        }

        public int GetZoomMultiplicatorIndex(double p_Multiplicator)
        {
            for (int l_I = 0; l_I < this._ZoomMultiplicators.TaggedValues.Length; l_I++)
            {
                // A factor matches a step when it is within 0.00001 of it; an unlisted factor such
                // as 3 returns 0.
                if (Math.Abs(p_Multiplicator - _ZoomMultiplicators.TaggedValues[l_I].Value) < 0.00001)
                {
                    return (l_I);
                }
            }
            return (0);
        }
    }
}
