/*
 * Writes the pictures of non-deleted snapshot and secure-point measurements as JPEG files into
 * "Snapshot" and "Securepoint" subfolders of the output path, and moves the shared progress
 * forward as it goes. A first pass counts these measurements so that the transformer's progress
 * portion can be split evenly among them. A second pass exports them and stops early once the
 * cancel delegate returns true.
 */
using System.IO;

using CyleNor.GeoModel.Common;
using CyleNor.ImportExport.Common;
using CyleNor.Core.Messaging;
using System.Drawing;
using System.Collections.Generic;

namespace CyleNor.ImportExport.Snapshots
{
  internal class CSnapshotApplicationTransformer : CApplicationTransformer
  {
    protected override void Transform (
      CyleNor.GeoModel.Persistence.CItemMeasurementFile p_Item,
      CyleNor.GeoModel.Common.CMeasurementFile p_MeasurementFile,
      Dictionary<string, string> p_SnapshotIdsAndPoints,
      string p_OutputPath,
      CyleNor.Core.Messaging.CObservedProgress p_Progress,
      float p_TransformerPortion,
      CDataTransformer.IsCancelledDelegate p_IsCancelled)
    {
      string snapshotPath = Path.Combine(p_OutputPath, "Snapshot");
      string securepointPath = Path.Combine(p_OutputPath, "Securepoint");
      int totalCount = 0;

      foreach (CMeasurement item in p_MeasurementFile.Measurements)
      {
        if (!item.Deleted)
        {
          if (item is CSnapshot || item is CSecurePoint)
          {
            ++totalCount;
          }
        }
      }
      // The starting percentage is kept so that each step sets an absolute value of base + count ×
      // share and rounding does not pile up: with base 40, portion 20 and 4 items, the third item
      // sets 40 + 15 = 55.
      int progressPercentage = p_Progress.PercentCompleted;
      {
        int measurementsCount = 0;
        float measurementsPortion = p_TransformerPortion;
        // When there are no items, the whole portion is kept and no division by zero happens.
        if (totalCount > 0)
        {
          measurementsPortion = p_TransformerPortion/totalCount;
        }
        foreach (CMeasurement measurement in p_MeasurementFile.Measurements)
        {
          if (p_IsCancelled())
          {
            break;
          }
          if (!measurement.Deleted)
          {
            if (measurement is CSnapshot)
            {
              // The folder is created only once a snapshot actually appears.
              if (!Directory.Exists(snapshotPath))
              {
                Directory.CreateDirectory (snapshotPath);
              }
              CSnapshot samplePhoto = (CSnapshot)measurement;
              using (Image picture = samplePhoto.Picture)
              {
                using (Image newPicture = new Bitmap(picture))
                {
                  // A '/' in the point id would act as a path separator, so "A/12" becomes
                  // "A_12.jpg"; points with the same id write to the same file.
                  string filename = samplePhoto.AssociatedPointId.Replace ('/', '_') + ".jpg";
                  string filePath = Path.Combine(snapshotPath, filename);
                  newPicture.Save(filePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
              }
              p_Progress.PercentCompleted = progressPercentage + 
                (int)((++measurementsCount) * measurementsPortion);
            }
            else if (measurement is CSecurePoint)
            {
              if (!Directory.Exists(securepointPath))
              {
                Directory.CreateDirectory (securepointPath);
              }
              CSecurePoint samplePhoto = (CSecurePoint)measurement;
              using (Image picture = samplePhoto.SnapshotReworked)
              {
                using (Image newPicture = new Bitmap(picture))
                {
                  string filename = samplePhoto.Id.Replace ('/', '_') + ".jpg";
                  string filePath = Path.Combine(securepointPath, filename);
                  newPicture.Save(filePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
              }
              p_Progress.PercentCompleted = progressPercentage + 
                (int)((++measurementsCount) * measurementsPortion);
            }
          }
        }
        // This forces the end value to base + portion even after a cancel or float truncation; for
        // example, 3 × 3.333 can truncate to 9 instead of 10.
        p_Progress.PercentCompleted = progressPercentage + (int)p_TransformerPortion;
      }
    }
  }
}
