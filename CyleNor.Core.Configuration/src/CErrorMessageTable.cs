/*
 * Declares this unit's error number and a lazily created table that supplies its message.
 * IdeConfigError is 10600 + 1 = 10601 and pairs with "Application configuration error"; the
 * package ID is 10600 cast to EPackages. Constructing the table registers the mapping from unit ID
 * to package ID with CExceptionManager, so this happens on the first read of Instance.
 */
using CyleNor.Core.ExceptionManagement;


namespace CyleNor.Core.Configuration
{
    public class InternalErrorMessages
    {
        public const string ConfigError = "Application configuration error";
    }

    class ID
    {
        public const string Id = "CyleNor.Core.Configuration";
        public const uint IdeSystemInterfaceBase = 10600;
        public const uint IdeConfigError    = IdeSystemInterfaceBase + 1;
    }

    class CInternalErrorMessageTable : CErrorMessageTable
    {
        static CInternalErrorMessageTable _Instance;
        
        public static CInternalErrorMessageTable Instance
        {			
            get 
            {
                // The lock on the type object makes the null check and the creation one step, so
                // concurrent first reads create only one table.
                lock (typeof(CInternalErrorMessageTable))
                    if (null == _Instance)
                    {
                        _Instance = new CInternalErrorMessageTable();
                    }
                return _Instance;
            }
        }
		
        public override CErrorMessage[] GetErrorMessages()
        {
            CErrorMessage[] errorMessages =
                new[]
                    {
                        new CErrorMessage(ID.IdeConfigError, InternalErrorMessages.ConfigError)
                    };
            return errorMessages;
        }

        public override EPackages GetPackageId()
        {
            return (EPackages)(ID.IdeSystemInterfaceBase);
        }

        public override string GetUnitId()
        {
            return ID.Id;
        }

        private CInternalErrorMessageTable()
        {
            CExceptionManager.Instance.AddMapping(ID.Id, GetPackageId());
        }
    }
}
