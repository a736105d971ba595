/*
 * Applies GSI SET parameters. Each method accepts a few integer codes and changes the viewfinder
 * state, the user unit settings, the recording mode or the compensator setup. Any other code
 * throws ArgumentException, and the number in each message identifies the SET parameter that was
 * rejected.
 */
using CyleNor.Application.Common;
using CyleNor.Core.Configuration;
using CyleNor.Gsi.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System;

namespace CyleNor.Application.Gsi
{
   internal class CGsiSet
   {
      private CGsiController _Parent;

      public CGsiSet(CGsiController p_Parent)
      {
         _Parent = p_Parent;
      }

      /// <summary>
      /// Code 0 closes the viewfinder and code 1 opens it, both passing true to the controller.
      /// </summary>
      public void LaserpointerAndViewfinder(int p_Value)
      {
         if(p_Value == 0)
         {
            _Parent.CloseViewfinder(true);
         }
         else if(p_Value == 1)
         {
            _Parent.OpenViewfinder(true);
         }
         else
         {
            throw new ArgumentException(string.Format("invalid SET/{0}/<Parameter> => {1}", 36, p_Value));
         }
      }

      /// <summary>
      /// Each code sets the angle unit and the slope unit together: 0 gives BACON with percent, and
      /// 1 gives gradian for both.
      /// </summary>
      public void AngleUnit(int p_Value)
      {
         if(p_Value == 0)
         {
            CConfiguration.Instance.UserSettings.ChangeUnitAngle(EUnitAngle.BACON);
            CConfiguration.Instance.UserSettings.ChangeUnitSlope(EUnitSlope.PERCENT);
         }
         else if(p_Value == 1)
         {
            CConfiguration.Instance.UserSettings.ChangeUnitAngle(EUnitAngle.GRADIAN);
            CConfiguration.Instance.UserSettings.ChangeUnitSlope(EUnitSlope.GRADIAN);
         }
         else
         {
            throw new ArgumentException(string.Format("invalid SET/{0}/<Parameter> => {1}", 40, p_Value));
         }
      }

      /// <summary>
      /// Code 0 selects millimeters and code 1 selects feet for displayed distances.
      /// </summary>
      public void DistanceUnit(int p_Value)
      {
         if(p_Value == 0)
         {
            CConfiguration.Instance.UserSettings.ChangeUnitDistance(EUnitDistance.Millimeter);
         }
         else if(p_Value == 1)
         {
            CConfiguration.Instance.UserSettings.ChangeUnitDistance(EUnitDistance.Foot);
         }
         else
         {
            throw new ArgumentException(string.Format("invalid SET/{0}/<Parameter> => {1}", 41, p_Value));
         }
      }

      /// <summary>
      /// Code 0 selects Internal and code 1 selects External, which is the reverse of the enum's
      /// declaration order.
      /// </summary>
      public void DataRecordingDevice(int p_Value)
      {
         if(p_Value == 0)
         {
            _Parent.RecordingMode = EDataRecordingMode.Internal;
         }
         else if(p_Value == 1)
         {
            _Parent.RecordingMode = EDataRecordingMode.External;
         }
         else
         {
            throw new ArgumentException(string.Format("invalid SET/{0}/<Parameter> => {1}", 76, p_Value));
         }
      }

      /// <summary>
      /// Code 0 disables level mode. Codes 1 and 2 first set tilt sensitivity to 0 or 1 and then
      /// enable level mode, so the sensitivity is in place before leveling starts.
      /// </summary>
      public void Compensator(int p_Value)
      {
         try
         {
            _Parent.BaseShowProgress();
            if(p_Value == 0)
            {
               CCommonSensorCommands.SetLevelMode(_Parent.Logger, _Parent.Sensor, ELevelMode.Disabled, false);
            }
            else if(p_Value == 1)
            {
               CCommonSensorCommands.SetValue(_Parent.Logger, _Parent.Sensor, EDataIdentifier.TiltSensitivityMode, 0, false);
               CCommonSensorCommands.SetLevelMode(_Parent.Logger, _Parent.Sensor, ELevelMode.Enabled, false);
            }
            else if(p_Value == 2)
            {
               CCommonSensorCommands.SetValue(_Parent.Logger, _Parent.Sensor, EDataIdentifier.TiltSensitivityMode, 1, false);
               CCommonSensorCommands.SetLevelMode(_Parent.Logger, _Parent.Sensor, ELevelMode.Enabled, false);
            }
            else
            {
               throw new ArgumentException(string.Format("invalid SET/{0}/<Parameter> => {1}", 173, p_Value));
            }
         }
         finally
         {
            // Runs even when an invalid code throws, so the progress indicator shown above is
            // always removed.
            _Parent.BaseHideProgress();
         }
      }
   }
}
