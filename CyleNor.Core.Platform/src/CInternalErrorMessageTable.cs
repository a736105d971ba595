/*
 * Defines the numeric ids and texts of this platform package's internal errors and exposes them
 * through a lazily created singleton table derived from the shared error message table. Ids count
 * up from a base of 11300. The table pairs each id with the text of the same meaning, so ids,
 * texts and the table's array must be changed together when an error is added.
 */
namespace CyleNor.Core.Platform
{
    using CyleNor.Core.ExceptionManagement;

    #region InternalErrorMessages

    public class ID
    {
        public const string Id= "CyleNor.Core.Platform";
        
        /// <summary>
        /// Base of this package's id range; the six ids below take the values 11300 to 11305.
        /// </summary>
        public const uint IdeSystemInterfaceBase = 11300;

        public const uint IdeUnknownError = IdeSystemInterfaceBase + 0;       //  unknown error
        public const uint IdeTimeout = IdeSystemInterfaceBase + 1;            //  timeout occured
        public const uint IdeRndisFailed = IdeSystemInterfaceBase + 2;        //  rndis setup failed
        public const uint IdeWlanFailed = IdeSystemInterfaceBase + 3;         //  wlan setup failed
        public const uint IdeOSCommandFailed = IdeSystemInterfaceBase + 4;    //  command executed on Operating System failed
        public const uint IdeFormatUsbShareFailed = IdeSystemInterfaceBase + 5;    //  formating usb share failed
    }
    public class InternalErrorMessages
    {
        public const string UnknownError = "unknown error";
        public const string Timeout = "timeout occured";
        public const string RndisFailed = "rndis setup failed";
        public const string WlanFailed = "wlan setup failed";
        public const string OSCommandFailed = "command executed on Operating System failed";
        public const string FormatUsbFailed = "formating usb share failed";
    }

    #endregion

    #region Singleton Class

    public class CInternalErrorMessageTable : CErrorMessageTable
    {
         // the singleton instance
        private static CInternalErrorMessageTable _Instance;

        // return the singleton instance
        public static CInternalErrorMessageTable Instance
        {
            get
            {
                // The null check and the creation happen under the lock, so two threads first
                // reading Instance together cannot build two tables; the lock is taken on every
                // read, not only the first.
                lock (typeof(CInternalErrorMessageTable))
                {
                    if (_Instance == null)
                    {
                        _Instance = new CInternalErrorMessageTable();
                    }
                }                   

                return _Instance;
            }
        }

        private CInternalErrorMessageTable()
        {
        }

        public override CErrorMessage[] GetErrorMessages()
        {
            // A new array is built on each call; the declared size 6 must match the number of
            // initializer entries or the code does not compile.
            CErrorMessage[] messages = new CErrorMessage[6] 
            {
                new CErrorMessage(ID.IdeUnknownError, InternalErrorMessages.UnknownError),
                new CErrorMessage(ID.IdeTimeout, InternalErrorMessages.Timeout),
                new CErrorMessage(ID.IdeRndisFailed, InternalErrorMessages.RndisFailed),
                new CErrorMessage(ID.IdeWlanFailed, InternalErrorMessages.WlanFailed),
                new CErrorMessage(ID.IdeOSCommandFailed, InternalErrorMessages.OSCommandFailed),
                new CErrorMessage(ID.IdeFormatUsbShareFailed, InternalErrorMessages.FormatUsbFailed),
            };

            return messages;
        }

        public override EPackages GetPackageId()
        {
            return EPackages.Platform;
        }

        public override string GetUnitId()
        {
            // The unit id is the package name string from ID.Id, paired with EPackages.Platform
            // returned above.
            return ID.Id;
        }        
    }

    #endregion
}
