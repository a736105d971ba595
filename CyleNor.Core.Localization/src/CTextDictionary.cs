using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using LumenWorks.Framework.IO.Csv;
using CyleNor.Core.Platform;
using CyleNor.Core.Configuration;

namespace CyleNor.Core.Localization
{
    /// <summary>
    /// Class representing the localized text dictionary.
    /// </summary>
    public class CTextDictionary
    {
        public const string TextsFileName = "Texts.csv";
        public const string TextsFileLocation = @"./popups/Texts.csv";
        private const int _Mod = 979797979;
        private const int _EnglishIndex = 2; // it's a fix position in the CSV file !
        private const float _DefaultFontSizeBase = 15;
        private readonly Dictionary<string, string> _TextDictionary;
        private string _FontFamily;
        private string _FontFamilyEn;
        private float _FontSize;
        private long _HashCode;

        public string FontFamilyEn { get { return _FontFamilyEn; } }
        public string FontFamily { get { return _FontFamily; } }
        public float FontSize { get { return _FontSize; } }
        /// <summary>
        /// Gets the Texts.csv hash code.
        /// </summary>
        public long HashCode { get { return _HashCode; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="CTextDictionary"/> class.
        /// </summary>
        public CTextDictionary()
        {
            _TextDictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets the localized text.
        /// </summary>
        /// <param name="p_Id">The id.</param>
        /// <returns></returns>
        public string GetLocalizedText(string p_Id)
        {
            string localizedString;
            if (_TextDictionary.TryGetValue(p_Id, out localizedString))
            {
                if (String.IsNullOrEmpty(localizedString))
                {   // no text in the localized file so use the english text
                    return ReworkKey(p_Id);
                }

                return localizedString;
            }

            // id was not included in the localized text file
            if (p_Id.StartsWith("%"))
            {   // substitution not in this language, better to use the ID instead of some random text 
                return p_Id;
            }
            return ReworkKey(p_Id);
        }

        private string ReworkKey(string p_Id)
        {
            // no key reworking when calling this method with an already stripped key
            // or with a key not containing module names or enum values.
            int lastDot = p_Id.IndexOf('.');
            int enumIndex = p_Id.IndexOf('(');
            if (lastDot >= 0 && enumIndex < 0)
            {
                string shortId = p_Id;
                // strip everything until the last dot from the Id
                while (lastDot > 0)
                {
                    shortId = shortId.Substring(lastDot + 1);
                    lastDot = shortId.IndexOf('.');
                }
                if (shortId.Length > 0)
                {
                    shortId = Char.ToUpper(shortId[0]) + shortId.Substring(1);
                    shortId = shortId.Replace('_', ' ');
                }
                return shortId;
            }
            return p_Id;
        }

        /// <summary>
        /// Gets the localized text.
        /// </summary>
        /// <param name="p_Id">The id.</param>
        /// <param name="p_Substitution">The substitution.</param>
        /// <returns></returns>
        public string GetLocalizedText(string p_Id, string p_Substitution)
        {
            return GetLocalizedText(p_Id, new string[] { p_Substitution });
        }

        /// <summary>
        /// Gets the localized text.
        /// </summary>
        /// <param name="p_Id">The text id.</param>
        /// <param name="p_Substitutions">The substitutions.</param>
        /// <returns>The substituted localized text</returns>
        public string GetLocalizedText(string p_Id, string[] p_Substitutions)
		{
            string localizedString = GetLocalizedText(p_Id);
            if (String.IsNullOrEmpty(localizedString))
            {
                if (p_Id.StartsWith("%") && p_Substitutions != null)
                {   // a substitution might be the only fix text in this text!
                    localizedString = p_Substitutions[0];
                    return localizedString;
                }
                else
                {
                    return p_Id;
                }
            }

            if (p_Substitutions != null)
            {
                for (int i = 1; i <= p_Substitutions.Length; i++)
                {
                    string key = "%" + i.ToString();
                    localizedString = localizedString.Replace(key, p_Substitutions[i - 1]);
                }
            }

            return localizedString.Replace("\\n", "\n");
        }

        /// <summary>
        /// Gets the languages.
        /// </summary>
        /// <returns></returns>
        internal List<string> GetLanguages()
        {
            List<string> languages = new List<string>();

            using (CsvReader reader = new CsvReader(new StreamReader(TextsFileLocation), false, ';', '"', '\\', '#', true))
            {
                reader.ReadNextRecord();
                for (int i = 2; i < reader.FieldCount; i++)
                {
                    string language = reader[i];
                    if (!String.IsNullOrEmpty(language) &&
                        !languages.Contains(language))
                    {
                        languages.Add(language);
                    }
                }
            }

            return languages;
        }

        public static bool CheckLocalizationFile()
        {
            long calculated;
            return CheckLocalizationFile(EFileLocation.Local, TextsFileLocation, out calculated);
        }
        
        /// <summary>
        /// Checks the localization file integrity.
        /// </summary>
        public static bool CheckLocalizationFile(EFileLocation p_FileLocation, string p_FullFileName, out long p_CalcualtedHash)
        {
            bool valid = false;
            p_CalcualtedHash = 0;

            if (p_FileLocation == EFileLocation.MemoryStick)
            {
                CConfiguration.Instance.Platform.MountMemoryStick();
            }

            try
            {
                long hash = -1; // error value
                using (CsvReader reader = new CsvReader(new StreamReader(p_FullFileName), false, ';', '"', '\\', '#', true))
                {
                    reader.ReadNextRecord();
                    // first value in the CSV file is the match hash code
                    if (!Int64.TryParse(reader[0], out hash))
                    {
                        hash = -1; // error value
                    }
                    else
                    {
                        while (reader.ReadNextRecord())
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                long fieldHash = GetFieldHash(reader[i]);
                                p_CalcualtedHash = (p_CalcualtedHash + fieldHash) % _Mod;
                            }
                        }
                    }
                }

                valid = hash == p_CalcualtedHash;
            }
            catch 
            {
                valid = false;
            }

            finally
            {
                if (p_FileLocation == EFileLocation.MemoryStick)
                {
                    CConfiguration.Instance.Platform.UnmountMemoryStick();
                }
            }

            return valid;
        }

        /// <summary>
        /// Gets the field hash.
        /// </summary>
        /// <param name="p_Field">The field.</param>
        /// <returns></returns>
        private static long GetFieldHash(string p_Field)
        {
            long fieldHash = 0;
            for (int i = 0; i < p_Field.Length; i++)
            {
                int character = (int)p_Field[i];
                fieldHash = (fieldHash + character) % _Mod;
            }
            return fieldHash;
        }
        
        /// <summary>
        /// Gets the size of the font.
        /// </summary>
        /// <param name="p_Value">The value.</param>
        /// <returns></returns>
        private float getFontSize(string p_Value)
        {
            string value = p_Value.Trim().Replace(',', '.');
			float size;
			bool valid = float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out size);
			if (!valid)
			{
				size = _DefaultFontSizeBase;
			}
			return size;
        }

        /// <summary>
        /// Reads the localized file.
        /// </summary>
	    public void ReadLocalizedFile(string p_Language)
        {
            _TextDictionary.Clear();

            using (CsvReader reader = new CsvReader(new StreamReader(TextsFileLocation), false, ';', '"', '\\', '#', true))
            {
                int index = _EnglishIndex;

                reader.ReadNextRecord();
                // at first parse header
                if (!Int64.TryParse(reader[0], out _HashCode))
                {   // reset hash , mismatch hash causes a small fallback text popup with an QR code for file transmission
                    _HashCode = -1;
                }

                for (int i = _EnglishIndex; i < reader.FieldCount; i++)
                {
                    if (reader[i] == p_Language)
                    {
                        index = i;
                        break;
                    }
                }

                // read english font family from second row
                reader.ReadNextRecord();
                _FontFamilyEn = reader[_EnglishIndex];
                _FontFamily = reader[index];

                // read font size from third row
                reader.ReadNextRecord();
                _FontSize = getFontSize(reader[index]);

                while (reader.ReadNextRecord())
                {
                    // read id column (first column, index is 0)
                    try
                    {
                        string key = reader[0].TrimEnd(' ');
                        if (!String.IsNullOrEmpty(key))
                        {
                            string value = reader[index];
                            if (String.IsNullOrEmpty(value))
                            {
                                value = reader[_EnglishIndex];
                            }
                            _TextDictionary.Add(key, value);
                        }
                    }
                    catch 
                    {
                        // problem in the translated file....
                        continue;
                    }
                }
            }
        }
	}
}
