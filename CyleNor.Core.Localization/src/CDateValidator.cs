/*
 * Checks date input against a fixed mask. PreValidate accepts every key unchanged, and Validate
 * decides only at the end by parsing the whole text with invariant date rules. On failure the
 * stored error text is replaced with a localized message, which GetErrorMessage returns. Before
 * any failed Validate, GetErrorMessage returns the built-in default text.
 */
using System;
using System.Globalization;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Localization
{
    public class CDateValidator : IValidator
    {
        #region const 

        private const string _Mask = "0000/00/00";

        #endregion

        #region Attributes

        private string _ErrorMessage = "Value NOT valid!";

        #endregion

        #region Implemented Interfaces

        #region IValidator Members

        public bool IsImperialNumber
        {
            get { return false; }
        }

        public string Mask
        {
            get { return _Mask; }
        }

        public bool PreValidate(char p_PressedKey, string p_UserInput, ref int p_SelStart, ref int p_SelLength,
                                out string p_TextOut)
        {
            // Every key is accepted here, so a wrong date is caught only by Validate.
            p_TextOut = p_UserInput; // check does nets in Validate() - not realy correct 
            return true;
        }

        public bool Validate(string p_UserInput)
        {
            try
            {
                // Invariant format info makes the parse independent of the current culture; any
                // parse error lands in the catch below.
                var value = DateTime.Parse(p_UserInput, DateTimeFormatInfo.InvariantInfo);
                Convert.ToDateTime(value); // test for correct values - nets DateTime is very tolerant
                return true;
            }
            catch
            {
                // The message is set only on failure and is never reset on success, so it keeps
                // the text of the last failure.
                _ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_date");
                return false;
            }
        }

        public void DecimalSeparatorClicked(string p_UserInput, ref int p_SelStart, ref int p_SelLength)
        {
        }

        public string GetErrorMessage()
        {
            return _ErrorMessage;
        }

        #endregion

        #endregion
    }
}
