/*
 * Draws the levelling tool's view from its controller's targeted lines, active point and sensor
 * location, and sizes the view around the sensor. Paint casts the controller to
 * CComfortLevellingController, so any other controller type throws InvalidCastException.
 */
using System.Collections.Generic;
using CyleNor.Core.GeoMath;

namespace CyleNor.Application.Toolkit.UserInterface
{
    internal class CComforLevellingPlotter : CToolPlotter
    {
        internal CComforLevellingPlotter() {}

        public override void Paint(CToolController p_Controller)
        {
            var controller = (CComfortLevellingController)p_Controller;

            var points = controller.TargetedPoints;
            var activePoint = controller.ActivePoint;
            var sensorLocation = controller.SensorLocation;

            if (ZoomFactor > 0 && points != null)
            {
                // With no lines yet but an active point, the sensor is drawn at the origin and the
                // active point straight along Y at its GetHorDist value, so a value of 4.2 gives
                // (0, 4.2).
                if (points.Count == 0 && activePoint != null)
                {
                    var centeredSensor = new CPoint2D(0, 0);

                    PlotSensor(centeredSensor, true);

                    var centeredActivePoint = new CPoint2D(0, activePoint.GetHorDist());

                    PlotPoint(centeredActivePoint, true);
                }
                else
                {
                    // This branch also runs when the list is empty and there is no active point,
                    // in which case only the sensor is plotted.
                    PlotSensor(sensorLocation, true);

                    foreach (var line in points)
                        PlotLine(line.StartPt2D, line.EndPt2D, line.EndPt == activePoint);

                    // Points are plotted after every line: the first line's start once, then each
                    // line's end, each highlighted when it equals the active point.
                    if (points.Count > 0)
                        PlotPoint(points[0].StartPt2D, points[0].StartPt == activePoint);

                    foreach (var line in points)
                        PlotPoint(line.EndPt2D, line.EndPt == activePoint);
                }
            }
        }

        public override CDimension2D GetDimension(IList<CSensorPointLine> p_Lines, CPoint2D p_SensorLocation)
        {
            var dimension = base.GetDimension(p_Lines, p_SensorLocation);

            return CDimension2D.CreateCenteredDimension(dimension, p_SensorLocation);
        }
    }
}
