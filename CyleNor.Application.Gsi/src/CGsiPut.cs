/*
 * Applies GSI PUT values to the station. Each method reads the controller's current sensor
 * location, builds a new location from it, changes one component and hands it back through
 * SetCurrentSensorLocation. Setting the horizontal angle first measures the current direction, so
 * the orientation can be chosen to make the present pointing read as the requested value.
 */
using CyleNor.Application.Common;
using CyleNor.Application.Gsi;
using CyleNor.Core.GeoMath;
using CyleNor.Gsi.CommandInterface;
using System;

namespace CyleNor.Application.Gsi
{
   internal class CGsiPut
   {
      private CGsiController _Parent;

      public CGsiPut(CGsiController p_Parent)
      {
         _Parent = p_Parent;
      }

      /// <summary>
      /// Sets R to the requested orientation minus the measured Hz. For example, orientation 100
      /// with Hz 30 gives R 70, so a later GET reports 30 + 70 = 100 for this pointing.
      /// </summary>
      internal void HorizontalAngle(double p_Orientation, CGsiCommand p_Command)
      {
         CSensorLocation current = _Parent.GetCurrentSensorLocation();
         CSensorLocation location = new CSensorLocation(current);
         CSensorDirection direction = GetCurrentDirection();
         // A null direction is treated as a failed measurement, and the controller's LastError is
         // included in the message.
         if (direction == null)
         {
            throw new InvalidOperationException(string.Format("angle measurement failed: {0}", _Parent.LastError));
         }
         location.R = p_Orientation - direction.Hz;
         _Parent.SetCurrentSensorLocation(location);
      }

      /// <summary>
      /// Measures the current angle and records it through the controller only when the measurement
      /// succeeded. It returns the direction the sensor call produced either way.
      /// </summary>
      private CSensorDirection GetCurrentDirection()
      {
         CSensorDirection direction = null;
         _Parent.LastError = CCommonSensorCommands.MeasureAngle(_Parent.Logger, _Parent.Sensor, false, out direction);
         if (_Parent.LastMeasurementOk)
         {
            _Parent.ProcessMeasurement(direction);
         }
         return direction;
      }

      internal void StationEasting(double p_StationEasting, CGsiCommand p_Command)
      {
         CSensorLocation current = _Parent.GetCurrentSensorLocation();
         CSensorLocation location = new CSensorLocation(current);
         location.Location.East = p_StationEasting;
         _Parent.SetCurrentSensorLocation(location);
      }

      internal void StationNorthing(double p_StationNorthing, CGsiCommand p_Command)
      {
         CSensorLocation current = _Parent.GetCurrentSensorLocation();
         CSensorLocation location = new CSensorLocation(current);
         location.Location.North = p_StationNorthing;
         _Parent.SetCurrentSensorLocation(location);
      }

      internal void StationElevation(double p_StationElevation, CGsiCommand p_Command)
      {
         CSensorLocation current = _Parent.GetCurrentSensorLocation();
         CSensorLocation location = new CSensorLocation(current);
         location.Location.H = p_StationElevation;
         _Parent.SetCurrentSensorLocation(location);
      }
   }
}
