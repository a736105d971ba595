/*
 * Stores and retrieves per-user string values under a fixed three-level key path in the current
 * user hive: Software, then a company subkey, then an application subkey. The getter opens each
 * level in turn and returns the caller's default as soon as a level or the value is missing. The
 * setter creates any missing level before writing.
 */
using Microsoft.Win32;

namespace Skywalker.Core.Windows
{
    /// <summary>
    /// Reads and writes user specific registry values for the application
    /// </summary>
    public static class CRegistryAccess
    {
        /// <summary>
        /// Constants
        /// </summary>
        private const string SOFTWARE_KEY = "Software";
	    private const string COMPANY_NAME = "Alrinor Geosystems";
	    private const string APPLICATION_NAME = "Skywalker";

        /// <summary>
        /// Read string from registry
        /// </summary>
        public static string GetStringRegistryValue(string key, string defaultValue)
        {
            RegistryKey rk_Software;
            RegistryKey rk_CompanyAppSubkey;
            RegistryKey rk_CompanySubkey;


            // software
            rk_Software = Registry.CurrentUser.OpenSubKey (SOFTWARE_KEY, false);

            // company subkey
            rk_CompanySubkey = rk_Software.OpenSubKey (COMPANY_NAME, false);

            // A missing company subkey means nothing has been stored yet, so only the already
            // opened Software key is closed before returning the default.
            if (rk_CompanySubkey == null)
            {
                rk_Software.Close();
                return defaultValue;
            }

		    // company application subkey
            rk_CompanyAppSubkey = rk_CompanySubkey.OpenSubKey (APPLICATION_NAME, true);
            if (rk_CompanyAppSubkey == null)
            {
                // key does not exist
                rk_CompanySubkey.Close();
                rk_Software.Close();
                return defaultValue;
            }

            // read user data from registry
            foreach (string valueName in rk_CompanyAppSubkey.GetValueNames())
            {
                // The == comparison is ordinal and case-sensitive, so a requested name that
                // differs only in case from the stored name falls through to the default.
                if (valueName == key)
                {
                    // The cast requires the stored value to be a string, which is what
                    // SetStringRegistryValue writes.
                    string value = (string)rk_CompanyAppSubkey.GetValue(valueName);
                    rk_CompanyAppSubkey.Close();
                    rk_CompanySubkey.Close();
                    rk_Software.Close();
                    return value;
                }
            }

            // Reached when no name matches, e.g. GetStringRegistryValue("Current",
            // "Initialization") before any write returns "Initialization".
            rk_CompanyAppSubkey.Close();
            rk_CompanySubkey.Close();
            rk_Software.Close();
            return defaultValue;
        }

        /// <summary>
        /// Write string to registry
        /// </summary>
        public static void SetStringRegistryValue(string key, string stringValue)
        {
            RegistryKey rk_Software;
            RegistryKey rk_CompanyAppSubkey;


            // software
            rk_Software = Registry.CurrentUser.OpenSubKey (SOFTWARE_KEY, true);
            
            // company subkey
            RegistryKey rk_CompanySubkey = rk_Software.CreateSubKey(COMPANY_NAME);
            // CreateSubKey opens the subkey when it already exists, so repeated writes reuse the
            // same path.
            if (rk_CompanySubkey != null)
            {
		        // company application subkey
                rk_CompanyAppSubkey = rk_CompanySubkey.CreateSubKey(APPLICATION_NAME);

                // write user data to registry
                if (rk_CompanyAppSubkey != null)
                {
                    // Overwrites any earlier value of the same name.
                    rk_CompanyAppSubkey.SetValue(key, stringValue);
                    rk_CompanyAppSubkey.Close();
                }
                rk_CompanySubkey.Close();
            }
            rk_Software.Close();


        }
    }
}
