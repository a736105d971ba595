/*
 * Maps measured points to pixel positions on a live image. A pixel converter is built from the
 * zoom and the image geometry. When a sensor direction is given, the converter is also aligned
 * with it and the image orientation. The optional list of all points and the active point both
 * pass through that converter.
 */
using System.Collections.Generic;
using System.Drawing;
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
    public class TargetCheckHelper
    {
        public static void GetTargetCheckPoints(int p_Zoom, CLiveImageGeometry p_ImageGeometry, int p_ImageOrientation, CSensorDirection p_SensorDirection, CMeasurementFile p_MeasurementFile, bool p_AllPoints, CPoint p_ActivePoint, out List<Point> p_TargetPoints, out Point p_TargetActivePoint)
        {
            p_TargetPoints = new List<Point>();
            p_TargetActivePoint = Point.Empty;
            // Without a file the list stays empty and the active point stays Point.Empty.
            if (p_MeasurementFile == null)
            {
                return;
            }
            CLiveImagePixelConverter converter = new CLiveImagePixelConverter(p_Zoom, p_ImageGeometry);
            if (p_SensorDirection != null)
            {
                converter.Init(p_SensorDirection, p_ImageOrientation);
            }

            CSensorLocation currentLocation = p_MeasurementFile.CurrentSensorLocation;
            if (p_AllPoints)
            {
                foreach (CMeasurement m in p_MeasurementFile.Measurements)
                {
                    CPoint p = m as CPoint;
                    if (p != null && !p.Deleted)
                    {
                        CSensorPoint sensorPoint = p.SensorPoint;
                        // Points with no sensor location, or taken at the current one, are
                        // projected.
                        if (p.SensorLocation == null || p.SensorLocation == currentLocation)
                        {
                            if (sensorPoint != null)
                            {
                                Point temp = converter.ToImagePoint(sensorPoint);
                                // Only pixels inside the view image are kept; for a width of 640,
                                // x from 0 to 639 passes.
                                if (temp.X >= 0 && temp.X < p_ImageGeometry.ViewImageSize.Width && temp.Y >= 0 && temp.Y < p_ImageGeometry.ViewImageSize.Height)
                                {
                                    p_TargetPoints.Add(temp);
                                }
                            }
                        }
                    }
                }
            }
            // The active point is not bounds-checked, so its pixel may lie outside the image.
            if (p_ActivePoint != null && !p_ActivePoint.IsDummy && (p_ActivePoint.SensorLocation == null || p_ActivePoint.SensorLocation == currentLocation) && p_ActivePoint.SensorPoint != null)
            {
                p_TargetActivePoint = converter.ToImagePoint(p_ActivePoint.SensorPoint);
            }
        }
    }
}
