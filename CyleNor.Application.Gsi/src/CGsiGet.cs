/*
 * Answers GSI GET requests, either straight from the interface model or after triggering a new
 * sensor measurement. Measured picks a polar measurement when any requested word needs a distance,
 * otherwise an angle measurement when any word needs an angle. It stores the result through the
 * controller and then calls Immediate with the model marked as current. Immediate builds one value
 * and input mode per requested word, in request order, and wraps them in a GET response. Both
 * methods catch their exceptions and turn them into GSI error responses.
 */
using CyleNor.Application.Common;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Tools;
using CyleNor.Gsi.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System;
using System.Reflection;

namespace CyleNor.Application.Gsi
{
   internal class CGsiGet
   {
      /// <summary>
      /// The controller gives access to the sensor, the logger, the interface model and the shared
      /// LastError state.
      /// </summary>
      private CGsiController _Parent;

      public CGsiGet(CGsiController p_Parent)
      {
         _Parent = p_Parent;
      }

      /// <summary>
      /// Measures only as much as the request needs, then builds the response from the freshly
      /// updated model. A failed sensor result gives EdmError rather than stale data.
      /// </summary>
      internal CGsiResponse Measured(CGsiCommandGet p_Command)
      {
         CGsiResponse response;
         EGsiWordIndex[] indexes;
         CSensorPoint basePoint = null;
         CSensorDirection direction = null;
         try
         {
            indexes = p_Command.Specs;
            // The progress indicator shown here is hidden in the finally block, so it disappears
            // on every path, including exceptions.
            _Parent.BaseShowProgress();
            // The distance check comes first, so a request that mixes distance and angle words
            // gets a single polar measurement and no separate angle measurement.
            if(ContainsDistance(indexes))
            {
               _Parent.LastError = CCommonSensorCommands.MeasurePolar(_Parent.Logger, _Parent.Sensor, false, out basePoint);
               _Parent.CloseViewfinder(false);
               if(_Parent.LastMeasurementOk)
               {
                  _Parent.ProcessMeasurement(basePoint, EGsiInputMode.OriginalMeasured);
                  // Passing true makes Immediate read the model without measuring again, which
                  // keeps Measured and Immediate from calling each other in a loop.
                  response = Immediate(p_Command, true);
               }
               else
               {
                  response = new CGsiResponse(EGsiReturnCode.EdmError, ECodeType.Error, p_Command);
               }
            }
            else if(ContainsAngle(indexes))
            {
               _Parent.LastError = CCommonSensorCommands.MeasureAngle(_Parent.Logger, _Parent.Sensor, false, out direction);
               _Parent.CloseViewfinder(false);
               if(_Parent.LastMeasurementOk)
               {
                  _Parent.ProcessMeasurement(direction);
                  response = Immediate(p_Command, true);
               }
               else
               {
                  response = new CGsiResponse(EGsiReturnCode.EdmError, ECodeType.Error, p_Command);
               }
            }
            else
            {
               // No distance or angle word was requested, so values come from the model.
               // Immediate's re-measure branch needs an angle word, which this branch has ruled
               // out, so it cannot call back into Measured.
               response = Immediate(p_Command, false);
            }
         }
         catch(Exception e)
         {
            _Parent.Logger.Error(string.Format("failed to execute {0}", p_Command.ToString()), e);
            // -1 records a failure that did not come from a sensor call's own error code.
            _Parent.LastError = -1;
            EGsiReturnCode returnCode = EGsiReturnCode.GeneralError;
            ECodeType codetype = ECodeType.Error;
            // Invalid-state exceptions are reported as an EDM error with warning severity. Every
            // other exception becomes a general error.
            if(e is ExceptionInvalidState)
            {
               returnCode = EGsiReturnCode.EdmError;
               codetype = ECodeType.Warning;
            }
            response = new CGsiResponse(returnCode, codetype, p_Command);
         }
         finally
         {
            _Parent.BaseHideProgress();
         }
         return response;
      }

      /// <summary>
      /// When the model is not known to be current and an angle word is requested, this hands off
      /// to Measured to get fresh angles. Requests with distance words but no angle word are served
      /// from the last stored point without measuring.
      /// </summary>
      internal CGsiResponse Immediate(CGsiCommandGet p_Command, bool p_InterfaceModelUpToDate)
      {
         CGsiResponse response;
         if(!p_InterfaceModelUpToDate && ContainsAngle(p_Command.Specs))
         {
            response = Measured(p_Command);
         }
         else
         {
            try
            {
               CGsiInterfaceModel model = _Parent.GetInterfaceModel();
               CPair<object, EGsiInputMode>[] result = CollectData(p_Command.Specs, model, _Parent.Sensor);
               // Info data counts as available for any level mode other than Disabled.
               bool infoDataAvailable = !(_Parent.Sensor.SensorData.LevelMode == ELevelMode.Disabled);
               response = new CGsiResponseGet(result, infoDataAvailable, p_Command);
            }
            catch(Exception e)
            {
               // The model's point getters throw until a point has been recorded, and GetValue
               // throws on unsupported words. Either case fails the whole request with DataError
               // instead of returning partial values.
               _Parent.Logger.Warn(string.Format("requested data for {0} not available (yet)", p_Command.ToString()), e);
               response = new CGsiResponse(EGsiReturnCode.DataError, ECodeType.Error, p_Command);
            }
         }
         return response;
      }

      /// <summary>
      /// True as soon as one word needs a distance measurement. Target coordinates count because
      /// they are computed from the measured point.
      /// </summary>
      private bool ContainsDistance(EGsiWordIndex[] p_Codes)
      {
         for(int i = 0; i < p_Codes.Length; i++)
         {
            switch(p_Codes[i])
            {
            case EGsiWordIndex.SlopeDistance:
            case EGsiWordIndex.HorizontalDistance:
            case EGsiWordIndex.HeightDifference:
            case EGsiWordIndex.TargetEasting:
            case EGsiWordIndex.TargetNorthing:
            case EGsiWordIndex.TargetElevation:
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// True as soon as one word is a horizontal or vertical angle.
      /// </summary>
      private bool ContainsAngle(EGsiWordIndex[] p_Codes)
      {
         for(int i = 0; i < p_Codes.Length; i++)
         {
            switch(p_Codes[i])
            {
            case EGsiWordIndex.HorizontalAngle:
            case EGsiWordIndex.VerticalAngle:
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Returns one pair per requested word at the same index. For example, specs [PointNumber,
      /// SlopeDistance] give [(point number, Undefined), (slope distance, last point's input
      /// mode)].
      /// </summary>
      private CPair<object, EGsiInputMode>[] CollectData(EGsiWordIndex[] p_Specs, CGsiInterfaceModel p_Model, ISensor p_Sensor)
      {
         CPair<object, EGsiInputMode>[] result = new CPair<object, EGsiInputMode>[p_Specs.Length];
         for(int i = 0; i < p_Specs.Length; i++)
         {
            GetValue(p_Specs[i], p_Model, p_Sensor, ref result[i]);
         }
         return result;
      }

      /// <summary>
      /// Maps one word index to its value and the input mode that says how that value was obtained,
      /// writing the pair into the caller's array slot.
      /// </summary>
      private void GetValue(EGsiWordIndex p_WordIndex, CGsiInterfaceModel p_Model, ISensor p_Sensor, ref CPair<object, EGsiInputMode> value)
      {
         object data;
         EGsiInputMode inputMode;
         switch(p_WordIndex)
         {
         case EGsiWordIndex.PointNumber:
            data = p_Model.PointNumber;
            inputMode = CGsiInterfaceModel.InputModeUndefined;
            break;
         case EGsiWordIndex.SerialNumber:
            data = p_Sensor.SensorData.SerialNumber;
            inputMode = CGsiInterfaceModel.InputModeUndefined;
            break;
         case EGsiWordIndex.InstrumentType:
            data = "3DDISTO";
            inputMode = CGsiInterfaceModel.InputModeUndefined;
            break;
         case EGsiWordIndex.SlopeDistance:
            data = p_Model.LastSensorPoint.Dist;
            inputMode = p_Model.LastSensorPointInputMode;
            break;
         case EGsiWordIndex.HorizontalDistance:
            // Horizontal distance and height difference are computed from the stored point, so
            // they are flagged SpecialFunction instead of taking the point's own input mode.
            data = p_Model.LastSensorPoint.GetHorDist();
            inputMode = EGsiInputMode.SpecialFunction;
            break;
         case EGsiWordIndex.HeightDifference:
            data = p_Model.LastSensorPoint.GetVertDist();
            inputMode = EGsiInputMode.SpecialFunction;
            break;
         case EGsiWordIndex.HorizontalAngle:
            // The reported horizontal angle adds the station orientation R to the sensor's own Hz.
            // For example, Hz 30 with R 70 reports 100; CGsiPut.HorizontalAngle chooses R so that
            // this sum equals the requested orientation.
            data = p_Model.ActualSensorDirection.Hz + p_Model.SensorLocation.R;
            inputMode = p_Model.ActualSensorDirectionInputMode;
            break;
         case EGsiWordIndex.VerticalAngle:
            data = p_Model.ActualSensorDirection.V;
            inputMode = p_Model.ActualSensorDirectionInputMode;
            break;
         case EGsiWordIndex.TargetEasting:
            data = p_Model.LastModelPoint.East;
            inputMode = p_Model.LastSensorPointInputMode;
            break;
         case EGsiWordIndex.TargetNorthing:
            data = p_Model.LastModelPoint.North;
            inputMode = p_Model.LastSensorPointInputMode;
            break;
         case EGsiWordIndex.TargetElevation:
            data = p_Model.LastModelPoint.H;
            inputMode = p_Model.LastSensorPointInputMode;
            break;
         case EGsiWordIndex.StationEasting:
            data = p_Model.SensorLocation.Location.East;
            inputMode = p_Model.SensorLocationInputMode;
            break;
         case EGsiWordIndex.StationNorthing:
            data = p_Model.SensorLocation.Location.North;
            inputMode = p_Model.SensorLocationInputMode;
            break;
         case EGsiWordIndex.StationElevation:
            data = p_Model.SensorLocation.Location.H;
            inputMode = p_Model.SensorLocationInputMode;
            break;
         case EGsiWordIndex.ReflectorHeight:
         case EGsiWordIndex.InstrumentHeight:
            // Reflector and instrument heights are always reported as 0.0 with an undefined input
            // mode.
            data = 0.0;
            inputMode = CGsiInterfaceModel.InputModeUndefined;
            break;
         case EGsiWordIndex.SwVersionApplication:
            // The version reported is the version of the assembly that contains this code.
            data = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            inputMode = CGsiInterfaceModel.InputModeUndefined;
            break;
         default:
            // The message carries the numeric word index, and Immediate turns this exception into
            // a DataError response.
            throw new ArgumentException(string.Format("unsupported word index in GET: WI{0}", (int)p_WordIndex));
         }
         value = new CPair<object, EGsiInputMode>(data, inputMode);
      }
   }
}
