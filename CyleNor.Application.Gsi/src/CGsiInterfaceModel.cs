/*
 * Holds the state that GSI answers are built from: the last sensor point and its model point, the
 * current sensor direction, the point number, and how each value was obtained. The constructor
 * seeds this state from the last point in a measurement file. SetLastSensorPoint,
 * SetActualSensorDirection and SetSensorLocation then update it as commands run. The station
 * location is read from and written to the measurement file rather than kept here. The point
 * getters throw while nothing has been recorded, and CGsiGet.Immediate turns that into a DataError
 * response.
 */
using CyleNor.Core.GeoMath;
using CyleNor.Gsi.CommandInterface;
using CyleNor.GeoModel.Common;
using System;

namespace CyleNor.Application.Gsi
{
   internal class CGsiInterfaceModel
   {
      /// <summary>
      /// Marks a value that has no known source. LastSensorPointInputMode also treats it as the
      /// sign that no point exists.
      /// </summary>
      internal const EGsiInputMode InputModeUndefined = EGsiInputMode.Undefined;

      /// <summary>
      /// A station at the model origin with orientation 0.0, shared by all instances.
      /// </summary>
      private static CSensorLocation _DefaultStation = new CSensorLocation(CModelPoint.Origin, 0.0);
      /// <summary>
      /// The next point number to hand out. It is static, so it is shared by every instance, and
      /// each constructor call resets it.
      /// </summary>
      private static int _PointCounter = 0;

      private CMeasurementFile _MeasurementFile;
      private CSensorPoint _LastSensorPoint;
      private EGsiInputMode _LastSensorPointInputMode;
      private CSensorDirection _ActualSensorDirection;
      private EGsiInputMode _ActualSensorDirectionInputMode;
      private CModelPoint _LastModelPoint;
      private EGsiInputMode _SensorLocationInputMode;
      /// <summary>
      /// Stays 0 for a file with no points until SetLastSensorPoint assigns a number.
      /// </summary>
      private int _PointNumber;

      public static CSensorLocation DefaultStation
      {
         get
         {
            return _DefaultStation;
         }
      }

      public int PointNumber
      {
         get
         {
            return _PointNumber;
         }
      }

      public CSensorPoint LastSensorPoint
      {
         get
         {
            if(_LastSensorPoint == null)
            {
               throw new MemberAccessException("no last sensor point available");
            }
            return _LastSensorPoint;
         }
      }

      public EGsiAutoIndexInfo CurrentAutoIndexAngles
      {
         get
         {
            // Reports Operating only when a direction exists and its compensator state is not 5.
            // With no direction, or with state 5, it reports Off.
            if(_ActualSensorDirection != null && _ActualSensorDirection.CompensatorState != 5)
            {
               return EGsiAutoIndexInfo.Operating;
            }
            else
            {
               return EGsiAutoIndexInfo.Off;
            }
         }
      }

      public EGsiAutoIndexInfo CurrentAutoIndex
      {
         get
         {
            return EGsiAutoIndexInfo.Off;
         }
      }

      public EGsiInputMode LastSensorPointInputMode
      {
         get
         {
            if(_LastSensorPointInputMode == InputModeUndefined)
            {
               throw new MemberAccessException("no last sensor point available - input mode is undefined");
            }
            return _LastSensorPointInputMode;
         }
      }

      /// <summary>
      /// Always OriginalMeasured, however the last point was actually entered.
      /// </summary>
      public EGsiInputMode LastModelPointInputMode
      {
         get
         {
            return EGsiInputMode.OriginalMeasured;
         }
      }

      public CModelPoint LastModelPoint
      {
         get
         {
            if(_LastModelPoint == null)
            {
               throw new MemberAccessException("no last model point available");
            }
            return _LastModelPoint;
         }
      }

      public CSensorDirection ActualSensorDirection
      {
         get
         {
            return _ActualSensorDirection;
         }
      }

      public EGsiInputMode ActualSensorDirectionInputMode
      {
         get
         {
            return _ActualSensorDirectionInputMode;
         }
      }

      internal EGsiInputMode SensorLocationInputMode
      {
         get
         {
            return _SensorLocationInputMode;
         }
      }

      /// <summary>
      /// Reads through to the measurement file on every call, so a location set on the file is
      /// visible here at once.
      /// </summary>
      internal CSensorLocation SensorLocation
      {
         get
         {
            return _MeasurementFile.CurrentSensorLocation;
         }
      }

      public CGsiInterfaceModel(CMeasurementFile p_MeasurementFile)
      {
         _MeasurementFile = p_MeasurementFile;
         CPoint lastPoint = _MeasurementFile.GetLastMeasurement<CPoint>();
         if(lastPoint == null)
         {
            _LastSensorPoint = null;
            _LastSensorPointInputMode = InputModeUndefined;
            _ActualSensorDirection = null;
            _ActualSensorDirectionInputMode = InputModeUndefined;
            _LastModelPoint = null;
            _SensorLocationInputMode = EGsiInputMode.SpecialFunction;
            // For an empty file, numbering continues from CPoint.Counter + 1. The station is
            // flagged SpecialFunction because nothing has been entered by hand.
            _PointCounter = CPoint.Counter + 1;
            return;
         }
         _LastSensorPoint = lastPoint.SensorPoint;
         _LastSensorPointInputMode = EGsiInputMode.OriginalMeasured;
         _ActualSensorDirection = _LastSensorPoint.ToSensorDirection();
         _ActualSensorDirectionInputMode = _LastSensorPointInputMode;
         _LastModelPoint = lastPoint.ModelPoint;
         // int.Parse throws a FormatException if the stored measurement number is not integer
         // text. For example, "7" gives point number 7 and sets the next counter to 8.
         _PointNumber = int.Parse(lastPoint.GetMeasurementNumber());
         _PointCounter = _PointNumber + 1;
      }

      /// <summary>
      /// Stores the station in the file and marks it as manual input. The model point is then
      /// rebuilt from the last sensor point, so target coordinates follow the new station.
      /// </summary>
      internal void SetSensorLocation(CSensorLocation p_SensorLocation)
      {
         _MeasurementFile.SetCurrentSensorLocation(p_SensorLocation);
         _SensorLocationInputMode = EGsiInputMode.ManualInput;
         if(_LastSensorPoint != null)
         {
            _LastModelPoint = new CModelPoint(_LastSensorPoint, SensorLocation);
         }
      }

      public void SetLastSensorPoint(CSensorPoint p_SensorPoint, EGsiInputMode p_InputMode)
      {
         _LastSensorPoint = p_SensorPoint;
         _LastSensorPointInputMode = p_InputMode;
         _ActualSensorDirection = _LastSensorPoint.ToSensorDirection();
         _ActualSensorDirectionInputMode = _LastSensorPointInputMode;
         _LastModelPoint = new CModelPoint(p_SensorPoint, SensorLocation);
         // Post-increment: with the counter at 8, this point gets number 8 and the counter moves
         // to 9.
         _PointNumber = _PointCounter++;
      }

      /// <summary>
      /// Updates only the direction and its mode. The last point, the model point and the point
      /// number are left unchanged.
      /// </summary>
      public void SetActualSensorDirection(CSensorDirection p_Direction)
      {
         _ActualSensorDirection = p_Direction;
         _ActualSensorDirectionInputMode = EGsiInputMode.OriginalMeasured;
      }
   }
}
