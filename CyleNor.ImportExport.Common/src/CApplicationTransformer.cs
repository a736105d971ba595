/*
 * Defines the base for transformers that write one measurement file to an output path. Callers use
 * the public TransformMeasurementFile, which passes its arguments on unchanged to the abstract
 * Transform that each subclass implements.
 */
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.Core.Messaging;
using System.Collections.Generic;

namespace CyleNor.ImportExport.Common
{
    #region CApplicationTransformer
    /// <summary>
    /// Base functionality for transfomer of CItemMaesurementFile
    /// </summary>
    public abstract class CApplicationTransformer
    {
        /// <summary>
        /// Subclasses do the actual conversion here. They receive the snapshot-id-to-point map
        /// built by the project folder, the progress object with its portion, and a cancellation
        /// callback to poll.
        /// </summary>
        protected abstract void Transform(CItemMeasurementFile item,
                                              CMeasurementFile measurementFile,
                                              Dictionary<string, string> snapshotIdsAndPoints,
                                              string outputPath,
                                              CObservedProgress progress,
                                              float transformerPortion,
                                              CDataTransformer.IsCancelledDelegate isCancelled);

        /// <summary>
        /// Public entry point. Its parameter order differs from Transform's, with the snapshot map
        /// first, so arguments must be matched by name when changing either signature.
        /// </summary>
        public void TransformMeasurementFile(Dictionary<string, string> snapshotIdsAndPoints,
                                             CItemMeasurementFile item,
                                             CMeasurementFile measurementFile,
                                             string outputPath,
                                             CObservedProgress progress,
                                             float transformerPortion,
                                             CDataTransformer.IsCancelledDelegate isCancelled)
        {
            Transform(item, measurementFile, snapshotIdsAndPoints, outputPath, progress, transformerPortion, isCancelled);
        }
    }
    #endregion
}
