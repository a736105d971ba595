/*
 * Draws the targeting tool's view of the targeted lines and active point, and always centers its
 * dimension on the origin. Unlike the levelling plotter it never plots the sensor, and a null
 * TargetedPoints is handled like an empty list.
 */
using System.Collections.Generic;
using CyleNor.Core.GeoMath;

namespace CyleNor.Application.Toolkit.UserInterface
{
    internal class CComfortTargetPlotter : CToolPlotter
    {
        internal CComfortTargetPlotter() {}

        public override void Paint(CToolController p_Controller)
        {
            var controller = (CComfortTargetingController)p_Controller;

            var points = controller.TargetedPoints;
            var activePoint = controller.ActivePoint;
            var sensorLocation = controller.SensorLocation;

            if (ZoomFactor > 0 )
            {
                if (points != null && points.Count > 0)
                {
                    foreach (var pair in points)
                        PlotLine(pair.StartPt2D, pair.EndPt2D, pair.EndPt == activePoint);

                    // Points are plotted after all lines, starting with the first line's start,
                    // each highlighted when it equals the active point via ==.
                    PlotPoint(points[0].StartPt2D, points[0].StartPt == activePoint);

                    foreach (var line in points)
                        PlotPoint(line.EndPt2D, line.EndPt == activePoint);
                }
                else
                {
                    // With no lines, an active point is shown alone at the origin; with neither,
                    // nothing is drawn.
                    if (activePoint != null)
                        PlotPoint(new CPoint2D(0, 0), true);
                }
            }
        }

        public override CDimension2D GetDimension(IList<CSensorPointLine> p_Lines, CPoint2D p_SensorLocation)
        {
            CDimension2D dimension;

            var centerPoint = new CPoint2D(0, 0);

            // Without lines, base.GetDimension is skipped and a fixed dimension of (0, 0, 0.05,
            // 0.05) is used instead.
            if (p_Lines != null && p_Lines.Count > 0)
            {
                dimension = base.GetDimension(p_Lines, p_SensorLocation);
            }
            else
            {
                dimension = new CDimension2D(0, 0, 0.05, 0.05);
            }

            return CDimension2D.CreateCenteredDimension(dimension, centerPoint);
        }
    }
}
