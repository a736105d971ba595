/*
 * Converts a project folder's measurement files into an output format that a subclass names
 * through Format. For each file, the subclass's CreateApplicationTransformer picks an
 * application-specific CApplicationTransformer from the file's ApplicationID. A null result means
 * that file is skipped. The folder overload loops over every file and collects failures. The
 * single-file overload lets the caller supply an already loaded file and its own progress.
 */
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.Core.Messaging;
using log4net;
using CyleNor.Core.ExceptionManagement;
using System;

namespace CyleNor.ImportExport.Common
{
    /// <summary>
    /// CDataTransformer
    /// 
    /// </summary>
    public abstract class CDataTransformer
    {
        #region Definition of member variables
        /// <summary>
        /// The logger is shared by all subclasses and keyed by the ImportExport package name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.ImportExport));
        #endregion
        #region Public abstract Properties related to the csv file
        #region Header items of a csv file
        public abstract string Format
        {
            get;
        }

        #endregion

        #endregion

        #region Events handling - nothing changed!
        /// <summary>
        /// Polled by transformers and by the folder loop. Returning true stops further work.
        /// </summary>
        public delegate bool IsCancelledDelegate();
        #endregion

        public void Transform(CItemProjectFolder projectFolder, string outputPath, IsCancelledDelegate isCancelled)
        {
            // Only the last failure is kept for rethrow. Earlier failures are only logged.
            Exception excepChecked = null; // defer exception throw until all measurement files are processed

            // loop through all measurement files of a project folder
            var measurementFileItems = projectFolder.GetMeasurementFiles();

            // The snapshot map is fetched once and passed to every file's transformer.
            var snapshotIdAndPoint = projectFolder.GetSnapshotIdsAndPoints();

            foreach (var measurementFileItem in measurementFileItems)
            {
                try
                {
                    var transformer = CreateApplicationTransformer(measurementFileItem.ApplicationID);
                    if (transformer != null)
                    {
                        // Files are loaded only when a transformer exists, so unsupported
                        // applications cost no load.
                        var measurementFile = projectFolder.FastLoadMeasurementFile(measurementFileItem.Name);

                        // Each file gets a fresh busy-type progress object and a fixed portion of
                        // 100.
                        transformer.TransformMeasurementFile(snapshotIdAndPoint, measurementFileItem, measurementFile, outputPath, new CObservedProgress(EProgressType.Busy), 100, isCancelled);
                    }
                }
                catch (Exception excep)
                {
                    excepChecked = excep;
                    Logger.Error(string.Format("failed to convert measurement file {0} of project {1} to {2}", measurementFileItem.Name, projectFolder.Name, Format), excep);
                }
                // Cancellation is checked after every file, including failed ones. Returning here
                // also skips the deferred rethrow, so a stored error is dropped on cancel.
                if (isCancelled())
                    return;
            }
            // The rethrow happens only after all files were tried, so one bad file does not block
            // the rest.
            if (excepChecked != null)
                throw excepChecked;
        }

        /// <summary>
        /// Single-file variant. Exceptions propagate directly, and the snapshot map is rebuilt from
        /// the folder on each call.
        /// </summary>
        public void Transform(CItemProjectFolder projectFolder, CItemMeasurementFile measurementFileItem,
            CMeasurementFile measurementFile, string outputPath, CObservedProgress progress,
            float transformerPortion, IsCancelledDelegate isCancelled)
        {
            CApplicationTransformer transformer = CreateApplicationTransformer(measurementFileItem.ApplicationID);
            if (transformer != null)
            {
                var snapshotIdAndPoint = projectFolder.GetSnapshotIdsAndPoints();
                transformer.TransformMeasurementFile(snapshotIdAndPoint, measurementFileItem, measurementFile, outputPath, progress, transformerPortion, isCancelled);
            }
        }

        #region Protected abstract methods
        protected abstract CApplicationTransformer CreateApplicationTransformer(string applicationId);
        #endregion
    }
}
