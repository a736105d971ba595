using System;
using System.Collections.Generic;
using System.IO;

using LumenWorks.Framework.IO.Csv;

namespace CyleNor.Core.Localization
{
    /// <summary>
    /// Class representing the popup text dictionary.
    /// </summary>
    public class CPopupDictionary
    {
        private const string _CsvFilePath = "./popups";
        private readonly Dictionary<uint, CPopupItem> _Dictionary;

        public CPopupDictionary(EPopupType p_PopupType)
        {
            _Dictionary = ReadLocalizedFile(p_PopupType);
        }

        /// <summary>
        /// Gets the text key.
        /// </summary>
        /// <param name="p_Id">The identifier.</param>
        /// <returns>The text dictionary key.</returns>
        public string GetTextKey(uint p_Id)
        {
            CPopupItem popupItem;
            if (!_Dictionary.TryGetValue(p_Id, out popupItem))
            {
                return "undefined";
            }

            return popupItem.Title;
        }

        /// <summary>
        /// Gets the number of confirmation buttons
        /// </summary>
        /// <param name="p_Id">The id.</param>
        /// <returns>The number of confirmation buttons</returns>
        public int GetButtons(uint p_Id)
        {
            CPopupItem popupItem;
            if (!_Dictionary.TryGetValue(p_Id, out popupItem))
            {
                return 6; // OK, Yes, No, Cancel, Apply, Reset as default
            }
            return popupItem.Buttons;
        }

        /// <summary>
        /// Reads the localized file.
        /// </summary>
        /// <param name="p_PopupType">Type of the p_ popup.</param>
        /// <returns></returns>
        private Dictionary<uint, CPopupItem> ReadLocalizedFile(EPopupType p_PopupType)
        {
            Dictionary<uint, CPopupItem> result = new Dictionary<uint, CPopupItem>();

            string fileName = p_PopupType.ToString() + ".csv";
            string fullPath = Path.Combine(_CsvFilePath, fileName);
            using (CsvReader reader = new CsvReader(new StreamReader(fullPath), false, ';'))
            {
                while (reader.ReadNextRecord())
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(reader[0]) && Char.IsDigit(reader[0][0]))
                        {
                            uint id = uint.Parse(reader[0]);
                            string title = reader[1];
                            string explication = reader[2];
                            CPopupItem item = new CPopupItem(title, explication);
                            if (p_PopupType == EPopupType.Confirm)
                            {
                                item.Buttons = int.Parse(reader[4]);
                            }
                            result.Add(id, item);
                        }
                    }
                    catch 
                    {
                        // double id, or weird value, or whatever, just let it go
                    }
                }
            }

            return result;
        }
    }
}
