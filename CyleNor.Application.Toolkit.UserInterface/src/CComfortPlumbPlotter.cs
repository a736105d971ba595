/*
 * Draws the plumbing tool's view as a vertical drop from the most recent targeted line and sizes
 * the view around that line. Paint uses only the last entry of TargetedPoints, despite the local
 * name first, and plots the sensor unhighlighted.
 */
using System.Collections.Generic;

using CyleNor.Core.GeoMath;

namespace CyleNor.Application.Toolkit.UserInterface
{
    internal class CComfortPlumbPlotter : CToolPlotter
    {
        internal CComfortPlumbPlotter() {}

        public override void Paint(CToolController p_Controller)
        {
            var controller = (CComfortPlumbingController)p_Controller;

            var points = controller.TargetedPoints;
            var activePoint = controller.ActivePoint;
            var sensorLocation = controller.SensorLocation;

            if (ZoomFactor > 0 && points != null)
            {
                PlotSensor(sensorLocation, false);

                if (points.Count > 0)
                {
                    var first = points[points.Count - 1];

                    // The corner keeps the start's X and the end's Y, so start (2, 5) and end (3,
                    // 1) give (2, 1); equal endpoints skip the drop and plot only the start.
                    if (first.StartPt != first.EndPt)
                    {
                        var second = new CPoint2D(first.StartPt2D.X, first.EndPt2D.Y);

                        PlotLine(first.StartPt2D, second, true);

                        PlotPoint(second, true);
                    }
                    PlotPoint(first.StartPt2D, true);
                }
            }
        }

        public override CDimension2D GetDimension(IList<CSensorPointLine> p_Lines, CPoint2D p_SensorLocation)
        {
            var dimension = base.GetDimension(p_Lines, p_SensorLocation);

            CPoint2D centerPoint;

            // Centers on the last line's center point, or on the sensor location when there are no
            // lines.
            if (p_Lines.Count > 0)
            {
                var line = p_Lines[p_Lines.Count - 1];

                centerPoint = line.GetCenterPoint();
            }
            else
            {
                centerPoint = p_SensorLocation;
            }

            return CDimension2D.CreateCenteredDimension(dimension, centerPoint);
        }
    }
}
