/*
 * Carries out GSI POSIT commands that turn the sensor. Absolute targets are moved from the
 * station's oriented frame into sensor angles, and relative moves pass their offsets straight to
 * the sensor. Offsets from the last measurement are added to that point's angles before an
 * absolute move. The model-relative variant measures a base point and waits for the controller's
 * point finder to reach a target at the given offsets. Sensor error codes become GSI return codes
 * in CreateResponse.
 */
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Gsi.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System;

namespace CyleNor.Application.Gsi
{
   internal class CGsiPosit
   {
      private CGsiController _Parent;

      public CGsiPosit(CGsiController p_Parent)
      {
         _Parent = p_Parent;
      }

      internal CGsiResponse PositionAbsolute(CGsiCommandPosit p_Command)
      {
         // Subtracting R reverses the orientation that GET adds to Hz. For example, a requested
         // 100 with R 70 moves the sensor to 30.
         double hz = p_Command.First - _Parent.GetCurrentSensorLocation().R;
         double v = p_Command.Second;
         int result = PositionAbsolute(hz, v);
         return CreateResponse(p_Command, result);
      }

      private int PositionAbsolute(double p_Hz, double p_V)
      {
         return CCommonSensorCommands.MoveAbsolute(_Parent.Logger, _Parent.Sensor, p_Hz, p_V, false);
      }

      internal CGsiResponse PositionRelative(CGsiCommandPosit p_Command)
      {
         int errorCode = CCommonSensorCommands.MoveRelative(_Parent.Logger, _Parent.Sensor, p_Command.First, p_Command.Second, false);
         return CreateResponse(p_Command, errorCode);
      }

      internal CGsiResponse PositionRelativeToLastMeasurement(CGsiCommandPosit p_Command, CGsiInterfaceModel p_Model)
      {
         // LastSensorPoint throws when no point has been recorded, and that exception is not
         // caught inside this method.
         double hz = p_Model.LastSensorPoint.Hz + p_Command.First;
         double v = p_Model.LastSensorPoint.V + p_Command.Second;
         int errorCode = PositionAbsolute(hz, v);
         return CreateResponse(p_Command, errorCode);
      }

      /// <summary>
      /// Any failure, from the base measurement or from the point finder, is logged and answered
      /// with GeneralError.
      /// </summary>
      internal CGsiResponse PositionRelativeModel(CGsiCommandPosit p_GsiPosit)
      {
         try
         {
            ExecutePointFinder(p_GsiPosit);
            return new CGsiResponse(p_GsiPosit);
         }
         catch(Exception e)
         {
            _Parent.Logger.Error(string.Format("failed to execute {0}", p_GsiPosit.ToString()), e);
            return new CGsiResponse(EGsiReturnCode.GeneralError, ECodeType.Error, p_GsiPosit);
         }
      }

      private void ExecutePointFinder(CGsiCommandPosit p_GsiPosit)
      {
         CSensorPoint basePoint = null;
         int errorCode = CCommonSensorCommands.MeasurePolar(_Parent.Logger, _Parent.Sensor, false, out basePoint);
         if(errorCode == 0)
         {
            double horDelta = p_GsiPosit.First;
            double vertDelta = p_GsiPosit.Second;
            // Large offsets get a fixed tolerance of 0.2, and smaller ones get half the offset,
            // but never less than 0.025. For example, 0.5 gives 0.2, 0.1 gives 0.05, and 0.03
            // gives 0.025.
            double tolerance = Math.Abs(horDelta) >= 0.2 ? 0.2 : Math.Max(Math.Abs(horDelta) * 0.5, 0.025);
            try
            {
               SyncObject sync = _Parent.GetPointFinder().FindTargetPoint(basePoint, horDelta, vertDelta, tolerance);
               // Blocks until the point finder's asynchronous search has finished, so the response
               // is sent only after the move ends.
               sync.Synchronize();
            }
            catch(Exception e)
            {
               _Parent.Logger.Error(string.Format("failed to find target basePoint={0} horDelta={1} vertDelta={2}", basePoint.ToString(), horDelta, vertDelta), e);
               // After a failed search the sensor is turned back to the base point's angles, and
               // then the exception is rethrown.
               CCommonSensorCommands.MoveAbsolute(_Parent.Logger, _Parent.Sensor, basePoint.Hz, basePoint.V, false);
               throw e;
            }
         }
         else
         {
            // A non-zero error code from the base measurement means there is nothing to offset
            // from, so the command fails and PositionRelativeModel reports GeneralError.
            throw new ArgumentException(string.Format("no valid base point for {0}", p_GsiPosit.ToString()));
         }
      }

      /// <summary>
      /// Error code 0 means success. Hz or V out-of-range codes give PositionOutOfRange, and every
      /// other code is reported as MotorizationError.
      /// </summary>
      private CGsiResponse CreateResponse(CGsiCommandPosit p_Command, int p_ErrorCode)
      {
         CGsiResponse response;
         if(p_ErrorCode == 0)
         {
            response = new CGsiResponse(p_Command);
         }
         else if(p_ErrorCode == ESensorError.HzOutOfRange || p_ErrorCode == ESensorError.VOutOfRange)
         {
            response = new CGsiResponse(EGsiReturnCode.PositionOutOfRange, ECodeType.Error, p_Command);
         }
         else
         {
            response = new CGsiResponse(EGsiReturnCode.MotorizationError, ECodeType.Error, p_Command);
         }
         return response;
      }
   }
}
