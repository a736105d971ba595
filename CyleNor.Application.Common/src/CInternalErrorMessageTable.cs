/*
 * Provides one shared table that pairs each application error code from ID with its message text
 * from InternalErrorMessages, and tells which package and unit those codes belong to. The private
 * constructor means callers reach the table only through Instance, which creates it on first
 * access and returns the same object after that. GetErrorMessages, GetPackageId and GetUnitId
 * override members of CErrorMessageTable, which reads the entries through them.
 */
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Application.Common {
    /// <summary>
    /// this class defines the table of possible error messages.
    /// </summary>
    public class CInternalErrorMessageTable : CErrorMessageTable {

        static CInternalErrorMessageTable _Instance;

        /// <summary>
        /// instance interface.
        /// </summary>
        public static CInternalErrorMessageTable Instance {

            get {
                // The lock stops two threads that reach the first access together from each
                // creating and storing their own table.
                lock (typeof(CInternalErrorMessageTable)) //lock instance creation
                {
                    if (_Instance == null) {
                        _Instance = new CInternalErrorMessageTable();
                    }
                }
                return _Instance;
            }
        }

        public override CErrorMessage[] GetErrorMessages() {

            // A fresh array is built on each call, so a caller that changes it does not change
            // what later calls return.
            CErrorMessage[] m_ErrorMessages = new CErrorMessage[]{
                    new CErrorMessage(ID.IdeUnexpected,InternalErrorMessages.Unexpected),
                    new CErrorMessage(ID.IdeNativeException,InternalErrorMessages.Native),
                    new CErrorMessage(ID.IdeTimeout,InternalErrorMessages.Timeout),
                    new CErrorMessage(ID.IdeSystemStartupFailed,InternalErrorMessages.SystemStartupFailed),
                    new CErrorMessage(ID.IdeConnectFailed,InternalErrorMessages.ConnectFailed),
                    new CErrorMessage(ID.IdeBadBase,InternalErrorMessages.BadBase),
                    new CErrorMessage(ID.IdeSensorCommandFailed,InternalErrorMessages.SensorCommandFailed),
                    new CErrorMessage(ID.IdeNotImplemented,InternalErrorMessages.NotImplemented)
                };
            return m_ErrorMessages;
        }

        public override EPackages GetPackageId() {
            return EPackages.Application;
        }

        public override string GetUnitId() {
            return ID.Id;
        }

        private CInternalErrorMessageTable() {
        }
    }
}
