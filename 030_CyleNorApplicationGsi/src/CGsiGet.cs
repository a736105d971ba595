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
      private CGsiController _Parent;

      public CGsiGet(CGsiController p_Parent)
      {
         _Parent = p_Parent;
      }

      internal CGsiResponse Measured(CGsiCommandGet p_Command)
      {
         CGsiResponse response;
         EGsiWordIndex[] indexes;
         CSensorPoint basePoint = null;
         CSensorDirection direction = null;
         try
         {
            indexes = p_Command.Specs;
            _Parent.BaseShowProgress();
            if(ContainsDistance(indexes))
            {
               _Parent.LastError = CCommonSensorCommands.MeasurePolar(_Parent.Logger, _Parent.Sensor, false, ref basePoint);
               _Parent.CloseViewfinder(false);
               if(_Parent.LastMeasurementOk)
               {
                  _Parent.ProcessMeasurement(basePoint, EGsiInputMode.Measured);
                  response = Immediate(p_Command, true);
               }
               else
               {
                  response = new CGsiResponse(EGsiReturnCode.MeasurementErrorGeneral, ECodeType.PositiveNak, p_Command);
               }
            }
            else if(ContainsAngle(indexes))
            {
               _Parent.LastError = CCommonSensorCommands.MeasureAngle(_Parent.Logger, _Parent.Sensor, false, ref direction);
               _Parent.CloseViewfinder(false);
               if(_Parent.LastMeasurementOk)
               {
                  _Parent.ProcessMeasurement(direction);
                  response = Immediate(p_Command, true);
               }
               else
               {
                  response = new CGsiResponse(EGsiReturnCode.MeasurementErrorGeneral, ECodeType.PositiveNak, p_Command);
               }
            }
            else
            {
               response = Immediate(p_Command, false);
            }
         }
         catch(Exception e)
         {
            _Parent.Logger.Error(string.Format("failed to execute {0}", p_Command.ToString()), e);
            _Parent.LastError = -1;
            EGsiReturnCode returnCode = EGsiReturnCode.AbortedCommandError;
            ECodeType codetype = ECodeType.PositiveNak;
            if(e is ExceptionInvalidState)
            {
               returnCode = EGsiReturnCode.NoEDM;
               codetype = ECodeType.WarningNak;
            }
            response = new CGsiResponse(returnCode, codetype, p_Command);
         }
         finally
         {
            _Parent.BaseHideProgress();
         }
         return response;
      }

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
               bool infoDataAvailable = !(_Parent.Sensor.SensorData.LevelMode == ELevelMode.Off);
               response = new CGsiResponseGet(result, infoDataAvailable, p_Command);
            }
            catch(Exception e)
            {
               _Parent.Logger.Warn(string.Format("requested data for {0} not available (yet)", p_Command.ToString()), e);
               response = new CGsiResponse(EGsiReturnCode.NoData, ECodeType.PositiveNak, p_Command);
            }
         }
         return response;
      }

      private bool ContainsDistance(EGsiWordIndex[] p_Codes)
      {
         for(int i = 0; i < p_Codes.Length; i++)
         {
            switch(p_Codes[i])
            {
            case EGsiWordIndex.SlopeDistance:
            case EGsiWordIndex.HorizontalDistance:
            case EGsiWordIndex.VerticalDistance:
            case EGsiWordIndex.East:
            case EGsiWordIndex.North:
            case EGsiWordIndex.Height:
               return true;
            }
         }
         return false;
      }

      private bool ContainsAngle(EGsiWordIndex[] p_Codes)
      {
         for(int i = 0; i < p_Codes.Length; i++)
         {
            switch(p_Codes[i])
            {
            case EGsiWordIndex.Hz:
            case EGsiWordIndex.V:
               return true;
            }
         }
         return false;
      }

      private CPair<object, EGsiInputMode>[] CollectData(EGsiWordIndex[] p_Specs, CGsiInterfaceModel p_Model, ISensor p_Sensor)
      {
         CPair<object, EGsiInputMode>[] result = new CPair<object, EGsiInputMode>[p_Specs.Length];
         for(int i = 0; i < p_Specs.Length; i++)
         {
            GetValue(p_Specs[i], p_Model, p_Sensor, ref result[i]);
         }
         return result;
      }

      private void GetValue(EGsiWordIndex p_WordIndex, CGsiInterfaceModel p_Model, ISensor p_Sensor, ref CPair<object, EGsiInputMode> value)
      {
         object data;
         EGsiInputMode inputMode;
         switch(p_WordIndex)
         {
         case EGsiWordIndex.PointId:
            data = p_Model.PointNumber;
            inputMode = CGsiInterfaceModel.InputModeUndefined;
            break;
         case EGsiWordIndex.InstrumentId:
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
            data = p_Model.LastSensorPoint.GetHorDist();
            inputMode = EGsiInputMode.Calculated;
            break;
         case EGsiWordIndex.VerticalDistance:
            data = p_Model.LastSensorPoint.GetVertDist();
            inputMode = EGsiInputMode.Calculated;
            break;
         case EGsiWordIndex.Hz:
            data = p_Model.ActualSensorDirection.Hz + p_Model.SensorLocation.R;
            inputMode = p_Model.ActualSensorDirectionInputMode;
            break;
         case EGsiWordIndex.V:
            data = p_Model.ActualSensorDirection.V;
            inputMode = p_Model.ActualSensorDirectionInputMode;
            break;
         case EGsiWordIndex.East:
            data = p_Model.LastModelPoint.East;
            inputMode = p_Model.LastSensorPointInputMode;
            break;
         case EGsiWordIndex.North:
            data = p_Model.LastModelPoint.North;
            inputMode = p_Model.LastSensorPointInputMode;
            break;
         case EGsiWordIndex.Height:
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
         case EGsiWordIndex.StationHeight:
            data = p_Model.SensorLocation.Location.H;
            inputMode = p_Model.SensorLocationInputMode;
            break;
         case EGsiWordIndex.PrismConstant:
         case EGsiWordIndex.RefractionAndEarthCurvature:
            data = 0.0;
            inputMode = CGsiInterfaceModel.InputModeUndefined;
            break;
         case EGsiWordIndex.SoftwareVersion:
            data = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            inputMode = CGsiInterfaceModel.InputModeUndefined;
            break;
         default:
            throw new ArgumentException(string.Format("unsupported word index in GET: WI{0}", (int)p_WordIndex));
         }
         value = new CPair<object, EGsiInputMode>(data, inputMode);
      }
   }
}
