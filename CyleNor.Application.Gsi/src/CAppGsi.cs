/*
 * Identifies the GSI application to the host through IApplication with a fixed id and name. It
 * marks itself as a measurement application and decides which measurement files it may open, based
 * only on the id stored in each file.
 */
using CyleNor.Application.Common;
using CyleNor.Application.Gsi;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Tools;
using CyleNor.GeoModel.Common;
using CyleNor.Gsi.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using System;

namespace CyleNor.Application.Gsi
{
   public class CAppGsi : CyleNor.Application.Common.IApplication
   {
      private const string _ApplicationID = "GSI";
      private const string _ApplicationName = "application.3rdparty";
      public string ApplicationID
      {
         get
         {
            return _ApplicationID;
         }
      }
      public string ApplicationName
      {
         get
         {
            return _ApplicationName;
         }
      }
      public bool IsMeasurementApplication
      {
         get
         {
            return true;
         }
      }
      /// <summary>
      /// A file opens only when its ApplicationId equals this application's own id or the one other
      /// fixed id compared below. Any other id, including null, is refused.
      /// </summary>
      public bool IsMeasurementFileOpenAllowed(CyleNor.GeoModel.Common.CMeasurementFile p_MeasurementFile)
      {
         string app = p_MeasurementFile.ApplicationId;
         if(app == "DISTO" | app == _ApplicationID)
         {
            return true;
         }
         return false;
      }
   }
   /// <summary>
   /// Chooses where GSI data is recorded. CGsiSet.DataRecordingDevice maps code 0 to Internal and
   /// code 1 to External, which is the reverse of the order declared here.
   /// </summary>
   public enum EDataRecordingMode
   {
      External,
      Internal
   }
}
