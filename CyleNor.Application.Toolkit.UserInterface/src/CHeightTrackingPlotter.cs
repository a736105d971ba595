/*
 * Sizes the height tracking view by centering the base dimension on the first line's center point,
 * or on the sensor location when there are no lines.
 */
using System.Collections.Generic;

using CyleNor.Core.GeoMath;

namespace CyleNor.Application.Toolkit.UserInterface
{
    internal class CHeightTrackingPlotter : CToolPlotter
    {
        internal CHeightTrackingPlotter() {}

        public override void Paint(CToolController p_Controller)
        {
            var controller = (CHeightTrackingController)p_Controller;
        }

        public override CDimension2D GetDimension(IList<CSensorPointLine> p_Lines, CPoint2D p_SensorLocation)
        {
            var dimension = base.GetDimension(p_Lines, p_SensorLocation);

            CPoint2D centerPoint;

            // Unlike the plumbing plotter, which centers on the last line, this centers on the
            // first one, p_Lines[0].
            if (p_Lines.Count > 0)
            {
                centerPoint = p_Lines[0].GetCenterPoint();
            }
            else
            {
                centerPoint = p_SensorLocation;
            }

            return CDimension2D.CreateCenteredDimension(dimension, centerPoint);
        }
    }
}
