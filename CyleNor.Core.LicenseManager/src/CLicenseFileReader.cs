/*
 * Scans a directory for license files and extracts keys from them. FindLicenseFiles lists the
 * candidate files, and ReadLicenses returns the keys found on lines starting with the key token.
 * Both absorb I/O errors and return an empty or partial result instead of throwing.
 */
using System.Collections.Generic;
using System.IO;

namespace CyleNor.Core.LicenseManager
{
// ReSharper disable IdentifierTypo

    public class CLicenseFileReader
    {
        private const string _KEY_TOKEN = "KEY:";
        private const string _LICENSEFILE_EXT = "key";

        /// <summary>
        /// The empty catch means an open or read failure returns whatever keys were collected
        /// before it.
        /// </summary>
        public static List<string> ReadLicenses(string p_FullFileName)
        {
            var licenseKeys = new List<string>();

            try
            {
                using (StreamReader stream = File.OpenText(p_FullFileName))
                {
                    string line = null;
                    while ((line = stream.ReadLine()) != null)
                    {
                        // The comparison is strict, so a line holding only the token with nothing
                        // after it is skipped.
                        if (line.Length > _KEY_TOKEN.Length)
                        {
                            // Only the prefix test is upper-cased, so "key:" also matches, while
                            // the stored key keeps its original case and is trimmed.
                            if (line.ToUpper().Substring(0, _KEY_TOKEN.Length) == _KEY_TOKEN)
                            {
                                string license = line.Substring(_KEY_TOKEN.Length).Trim();
                                licenseKeys.Add(license);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return licenseKeys;
        }

        public static string[] FindLicenseFiles(string p_Path)
        {
            try
            {
                return Directory.GetFiles(p_Path, "*." + _LICENSEFILE_EXT);
            }
            catch
            {
                // A missing or unreadable directory yields an empty array, so callers see zero
                // files.
                return new string[0];
            }
        }

    }
}
