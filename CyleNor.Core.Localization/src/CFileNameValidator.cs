/*
 * Restricts file-name input. While typing, it blocks characters from a combined forbidden set and
 * limits the length. Validate rejects empty names, names containing any forbidden character, and
 * names starting with a dot. The forbidden set is the platform's invalid file-name characters plus
 * an extra list, built once in the constructor without duplicates. The localized error text is
 * loaded up front, so GetErrorMessage is meaningful even before a failed Validate.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Localization
{
    public class CFileNameValidator : IValidator
    {
        #region constants

        /// <summary>
        /// Enforced only while typing; Validate does not check the length.
        /// </summary>
        private const int _MaxFileLength = 15;

        #endregion

        #region Attributes

        private string _ErrorMessage;
        private readonly char[] _NotAllowedChars;

        #endregion

        #region Ctor/ Dtor

        public CFileNameValidator()
        {
            _ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_filename");
            var invalidFileChars = new List<char>(System.IO.Path.GetInvalidFileNameChars());
            
            // Characters blocked in addition to the platform list. The Contains check keeps the
            // resulting array free of duplicates.
            char[] notAllowed = {'*', '+', '~', '#', ':', '>', '<', '!', '&', '?'};
            foreach (var curNotAllowedChar in notAllowed)
            {
                if(!invalidFileChars.Contains(curNotAllowedChar))
                {
                    invalidFileChars.Add(curNotAllowedChar);
                }
            }

            _NotAllowedChars = invalidFileChars.ToArray();
            
        }

        #endregion

        #region explicit IValidator implementation

        public string Mask
        {
            get { return string.Empty; }
        }

        public bool IsImperialNumber
        {
            get { return false; }
        }

        public bool PreValidate(char p_PressedKey, string p_UserInput, ref int p_SelStart, ref int p_SelLength,
                                out string p_TextOut)
        {
            // The length counts the selection as replaced. With 15 characters and no selection, 15
            // - (0 - 1) = 16 exceeds the limit and a printable key is refused; with one character
            // selected, 15 - 0 = 15 passes. Because && binds tighter than ||, control keys such as
            // backspace pass whatever the length or character.
            if (((p_UserInput.Length - (p_SelLength - 1)) <= _MaxFileLength) && !IsInvalidChar(p_PressedKey) ||
                char.IsControl(p_PressedKey))
            {
                p_TextOut = p_UserInput;
                return true;
            }
            p_TextOut = p_UserInput;
            return false;
        }

        public bool Validate(string p_UserInput)
        {
            if (string.IsNullOrEmpty(p_UserInput))
            {
                return false;
            }
            var returnValue = true;

            foreach (var notAllowed in _NotAllowedChars)
            {
                // A name that starts with a dot fails just like one containing a forbidden
                // character. The loop does not stop at the first hit.
                if (p_UserInput.Contains(notAllowed.ToString(CultureInfo.InvariantCulture)) || p_UserInput[0] == '.')
                {
                    _ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_filename");
                    returnValue = false;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Linear scan over the forbidden set built in the constructor.
        /// </summary>
        private bool IsInvalidChar(char p_Char)
        {
            foreach (var notAllowed in _NotAllowedChars)
            {
                if (p_Char == notAllowed)
                {
                    return true;
                }
            }
            return false;
        }

        public void DecimalSeparatorClicked(string p_UserInput, ref int p_SelStart, ref int p_SelLength)
        {
        }

        public string GetErrorMessage()
        {
            return _ErrorMessage;
        }

        #endregion
    }
}
