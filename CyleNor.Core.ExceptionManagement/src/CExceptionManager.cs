using System;
using System.Collections.Generic;


namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Provides an API to convert an exception id to an error message based on a 
    /// application specific error message table.
    /// 
    /// This is the primitive loader/provider. It does not load the tables.
    /// </summary>
    public class CExceptionManager
    {
        private static CExceptionManager _Instance;

        /// <summary>
        /// The singleton  of the exception management unit.
        /// </summary>
        public static CExceptionManager Instance
        {
            get
            {
                return _Instance;
            }
        }

        
        /// <summary>
        /// Deletes the error manager and release internal resources.
        /// </summary>
        public static void Delete()
        {
            _Instance.UnregisterTable(CInternalErrorMessageTable.Instance);
            _Instance = null;
        }


        public static void Create()
        {
            _Instance = new CExceptionManager();
            _Instance.RegisterTable(CInternalErrorMessageTable.Instance);
        }

        /// <summary>
        /// PackageID/table of error messages mapping.
        /// </summary>
        private Dictionary<EPackages, CErrorMessage[]> _ErrorMessageTables;

        /// <summary>
        /// Dictionary that holds the relation/mapping from ExceptionID -> PackagdeId.
        /// </summary>
        private Dictionary<string, EPackages> _Packages;

        private CExceptionManager()
        {
            _ErrorMessageTables = new Dictionary<EPackages, CErrorMessage[]>();
            _Packages = new Dictionary<string, EPackages>();
        }

        /// <summary>
        /// Register a new ipl with scan system specific exceptions.
        /// </summary>
        /// <param name="p_PackageId">
        /// ID of the package the error messages belongs to.
        /// </param>
        /// <param name="p_ErrorMessages">
        /// List of error messages
        /// </param>
        public void RegisterTable(EPackages p_PackageId, CErrorMessage[] p_ErrorMessages)
        {
            if (!_ErrorMessageTables.ContainsKey(p_PackageId))
            {
                _ErrorMessageTables.Add(p_PackageId, p_ErrorMessages);
            }
        }

        public void RegisterTable(CErrorMessageTable p_ErrorMessageTable)
        {
            //
            // Create mapping from unit id to package id in the exception manager
            //
            AddMapping(p_ErrorMessageTable.GetUnitId(), p_ErrorMessageTable.GetPackageId());
            RegisterTable(p_ErrorMessageTable.GetPackageId(), p_ErrorMessageTable.GetErrorMessages());
        }

        public void UnregisterTable(EPackages p_PackageId)
        {
            if (_ErrorMessageTables.ContainsKey(p_PackageId))
            {
                _ErrorMessageTables.Remove(p_PackageId);
            }
        }

        public void UnregisterTable(CErrorMessageTable p_ErrorMessageTable)
        {
            UnregisterTable(p_ErrorMessageTable.GetPackageId());
            RemoveMapping(p_ErrorMessageTable.GetUnitId());
        }

        /// <summary>
        /// Get the error text of the passed exception id
        /// </summary>
        /// <param name="p_Ide">The identifier of the exception</param>
        /// <returns>The description of the exception</returns>
        public string GetErrorText(string p_UnitId, uint p_Ide)
        {
            try
            {
                EPackages l_PackageId = GetPackageId(p_UnitId);
                return GetErrorText(l_PackageId, p_Ide);
            }
            catch
            {
                return String.Format("Undefined error text for unit {0} and id {1}", p_UnitId, p_Ide);
            }
        }


        public string GetErrorText(EPackages p_PackageId, uint p_Ide)
        {
            string l_ErrorText = SearchErrorText(p_PackageId, p_Ide);

            //
            // If there unit registered error message for the given exception id 
            // search in the common error message table (Exception Management IPl).
            //
            if (String.IsNullOrEmpty(l_ErrorText))
            {
                //
                // Search in common messages from exception management unit
                //
                EPackages[] l_Packages = new EPackages[]
                {
                    EPackages.ExceptionManagement,
                    EPackages.Communication,
                    EPackages.CommandInterface,
                    EPackages.EventInterface
                };

                // 
                // Try to find out if there are common error messages for the passed
                // exception.
                //
                // The uniqueness of ides over all units is not given actually.
                //
                foreach (EPackages l_Package in l_Packages)
                {
                    l_ErrorText = SearchErrorText(l_Package, p_Ide);

                    // break if an error text could be found
                    if (!String.IsNullOrEmpty(l_ErrorText))
                    {
                        break;
                    }
                }
            }

            if (String.IsNullOrEmpty(l_ErrorText))
            {
                l_ErrorText = String.Concat("Undefined error text for module=", Enum.GetName(typeof(EPackages), p_PackageId), " ide=", p_Ide);
            }

            return l_ErrorText;
        }

        /// <summary>
        ///  Checks if a given ExceptionID should be hidden in the message system
        /// </summary>
        public bool IsHidden(string p_UnitId, uint p_ExceptionId)
        {
            EPackages l_PackageId = GetPackageId(p_UnitId);
            return IsHidden(l_PackageId, p_ExceptionId);
        }

        /// <summary>
        /// Get error popup id associated with the given error id. 
        /// Id doesn't have a associated popup id 0 is returned.
        /// </summary>
        public uint GetPopupId(string p_UnitId, uint p_ExceptionId)
        {
            EPackages l_PackageId = GetPackageId(p_UnitId);
            return GetPopupId(l_PackageId, p_ExceptionId);
        }

        /// <summary>
        /// Get error popup id associated with the given error id. 
        /// Id doesn't have a associated popup id 0 is returned.
        /// </summary>
        private uint GetPopupId(EPackages p_PackageId, uint p_ExceptionId)
        {
            uint p_PopupId = 0;
            if (_ErrorMessageTables.ContainsKey(p_PackageId))
            {
                CErrorMessage[] l_ErrorMessages = _ErrorMessageTables[p_PackageId];

                for (int i = 0; i < l_ErrorMessages.Length; ++i)
                {
                    if (p_ExceptionId == l_ErrorMessages[i].Ide)
                    {
                        p_PopupId = l_ErrorMessages[i].ErrorPopupId;
                        break;
                    }
                }
            }
            return p_PopupId;
        }

        /// <summary>
        ///  Checks if a given ExceptionID should be hidden in the message system
        /// </summary>
        private bool IsHidden(EPackages p_PackageId, uint p_Ide)
        {
            bool l_IsHidden = false;
            if (_ErrorMessageTables.ContainsKey(p_PackageId))
            {
                CErrorMessage[] l_ErrorMessages = _ErrorMessageTables[p_PackageId];

                for (int i = 0; i < l_ErrorMessages.Length; i++)
                {
                    if (p_Ide == l_ErrorMessages[i].Ide)
                    {
                        l_IsHidden = l_ErrorMessages[i].IsHidden;
                        break;
                    }
                }
            }
            return l_IsHidden;
        }

        /// <summary>
        /// Search for a error text depending on package id and the given exception id.
        /// </summary>
        /// <param name="p_PackageId">The identifier of the package/ipl which defined the error codes</param>
        /// <param name="p_Ide">The identifier of the exception</param>
        /// <returns>A descriptive error text</returns>
        private string SearchErrorText(EPackages p_PackageId, uint p_Ide)
        {
            string l_ErrorText = String.Empty;
            if (_ErrorMessageTables.ContainsKey(p_PackageId))
            {
                CErrorMessage[] l_ErrorMessages = _ErrorMessageTables[p_PackageId];

                for (int i = 0; i < l_ErrorMessages.Length; i++)
                {
                    if (p_Ide == l_ErrorMessages[i].Ide)
                    {
                        l_ErrorText = l_ErrorMessages[i].Message;
                        break;
                    }
                }
            }

            return l_ErrorText;
        }

        public void AddMapping(string p_UnitId, EPackages p_PackageId)
        {
            if (!_Packages.ContainsKey(p_UnitId))
            {
                _Packages.Add(p_UnitId, p_PackageId);
            }
        }

        public void RemoveMapping(string p_UnitId)
        {
            if (_Packages.ContainsKey(p_UnitId))
            {
                _Packages.Remove(p_UnitId);
            }
        }

        private EPackages GetPackageId(string p_UnitId)
        {
            return _Packages[p_UnitId];
        }
    }
}
