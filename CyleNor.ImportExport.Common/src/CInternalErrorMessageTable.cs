/*
 * Supplies the ImportExport package's internal error messages to the error-management framework. A
 * single lazily created instance maps the error IDs from ID to their text, constants in
 * InternalErrorMessages.
 */
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.ImportExport.Common
{
    #region InternalErrorMessages
    public class InternalErrorMessages
    {
        public const string InvalidArgument = "invalid argument passed";
        public const string UnsupportedFormat = "unsupported format";

    }
    #endregion

    public class CInternalErrorMessageTable : CErrorMessageTable
    {
        #region Static members and methods
        private static CInternalErrorMessageTable _instance;
        #endregion
        #region Constructor
        private CInternalErrorMessageTable()
        { }
        #endregion
        #region Static properties
        public static CInternalErrorMessageTable Instance
        {
            get
            {
                // Creation happens under a lock on the type, so concurrent first calls still
                // produce one instance.
                lock (typeof(CInternalErrorMessageTable))
                {
                    if (_instance == null)
                        _instance = new CInternalErrorMessageTable();
                }
                return _instance;
            }
        }
        #endregion
        #region Methods overridden from the base class
        /// <summary>
        /// A new array is built on each call, pairing ID constants with message text.
        /// </summary>
        public override CErrorMessage[] GetErrorMessages()
        {
            return new[]
                {
                    new CErrorMessage(ID.IdeInvalidArgument, InternalErrorMessages.InvalidArgument), 
                    new CErrorMessage(ID.IdeUnsupportedFormat, InternalErrorMessages.UnsupportedFormat)
                };
        }
        public override EPackages GetPackageId()
        {
            return EPackages.ImportExport;
        }
        public override string GetUnitId()
        {
            return ID.Id;
        }
        #endregion
    }
}
