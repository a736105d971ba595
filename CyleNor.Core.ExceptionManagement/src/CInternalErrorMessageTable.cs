namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Hold all internal errors that belong to the exception management unit.
    /// </summary>
    internal class CInternalErrorMessageTable : CErrorMessageTable
    {
        private static CInternalErrorMessageTable _Instance;

        public static CInternalErrorMessageTable Instance
        {
            get
            {
                lock (typeof(CInternalErrorMessageTable))
                {
                    if (_Instance == null)
                    {
                        // A new instance will be registered in the exception manager.
                        _Instance = new CInternalErrorMessageTable();
                    }
                }

                return _Instance;
            }
        }

        public override CErrorMessage[] GetErrorMessages()
        {
            CErrorMessage[] l_ErrorMessages = new CErrorMessage[]
			{
               new CErrorMessage(ID.IdeTimeout, InternalErrorMessages.Timeout),
               new CErrorMessage(ID.IdeDeviceConnectionLost, InternalErrorMessages.DeviceConnectionLost),
               new CErrorMessage(ID.IdeInvalidState, InternalErrorMessages.InvalidState)
			};
            return l_ErrorMessages;
        }

        public override EPackages GetPackageId()
        {
            return EPackages.ExceptionManagement;
        }

        public override string GetUnitId()
        {
            return ID.Id;
        }

        /// <summary>
        /// Initializes a new instance of the InternalErrorMessageTable class.
        /// </summary>
        private CInternalErrorMessageTable()
        {
            //
            // Add mapping from UnitId to package id in the singleton instance of 
            // the exception manager.
            //
            CExceptionManager.Instance.AddMapping(GetUnitId(), GetPackageId());
        }
    }
}
