/*
 * Accepts a whole, non-negative count. Typing allows only digits and control keys and caps the
 * text length; the configured decimal separator is explicitly refused. Validate parses the full
 * text and requires a value of zero or more, fewer than ten characters, and no fractional part.
 * The separator given to the constructor only serves to recognise that key. Parsing uses the
 * shared format provider from CUnits.
 */
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Localization
{
    public class CGridPointCountValidator : IValidator
    {
        #region Attributes

        private string _ErrorMessage = "Value NOT valid!";
        private readonly char _DecimalSeparator;

        #endregion

        #region Ctor/ Dtor

        public CGridPointCountValidator(EDecimalSeparator p_DecimalSeparator)
        {
            _DecimalSeparator = p_DecimalSeparator == EDecimalSeparator.Point ? '.' : ',';
        }

        #endregion

        #region Interfaces implementation

        #region IValidator Members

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
            // With 9 characters and no selection, 9 - (0 - 1) = 10 > 9, so a tenth printable
            // character is refused; control keys still pass.
            if (p_UserInput.Length - (p_SelLength - 1) > 9 && !char.IsControl(p_PressedKey))
            {
                p_TextOut = p_UserInput;
                return false; // break it if pressed key is not a control key
            }
            if (char.IsControl(p_PressedKey) || char.IsDigit(p_PressedKey) || p_PressedKey == _DecimalSeparator)
            {
                // break, decimal separator is not allowed for grid param  
                if (p_PressedKey == _DecimalSeparator)
                {
                    p_TextOut = p_UserInput;
                    return false;
                }
                p_TextOut = p_UserInput;
                return true; // everything ok, continue processing PreValidate
            }
            p_TextOut = p_UserInput;
            return false;
        }

        public bool Validate(string p_UserInput)
        {
            try
            {
                var value = double.Parse(p_UserInput, CUnits.GetFormatProvider());

                // value % 1 == 0 rejects fractional values such as 2.5. The length limit matches
                // the typing cap.
                if (value >= 0 && p_UserInput.Length < 10 && value % 1 == 0)
                {
                    return true;
                }
                // Out-of-range values and parse failures set the same message.
                _ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_gridparam");
                return false;
            }
            catch
            {
                _ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_gridparam");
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
