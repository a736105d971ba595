/*
 * Holds the ImportExport unit identifier and its internal error IDs, numbered upward from one base
 * value.
 */
using CyleNor.Core.ExceptionManagement;
using log4net;

namespace CyleNor.ImportExport.Common
{
    #region ID
    public class ID
    {
        #region ID of the unit
        public const string Id = "CyleNor.ImportExport";
        #endregion
        #region IDs of IDE (internal development error) messages
        /// <summary>
        /// Each error ID is the base plus an offset. Unexpected errors use the base itself.
        /// </summary>
        public const uint IdeImportExportBase = 11400;


        public const uint IdeUnexpected = IdeImportExportBase;
        public const uint IdeInvalidArgument = IdeImportExportBase + 1;
        public const uint IdeUnsupportedFormat = IdeImportExportBase + 2;
        #endregion
    }
    #endregion
}
