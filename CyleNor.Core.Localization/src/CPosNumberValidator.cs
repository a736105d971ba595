/*
 * Validates non-negative decimal input. Typing allows digits, control keys and a single decimal
 * separator, with a length cap. Validate removes spaces, parses the text, and requires a value of
 * zero or more with fewer than ten characters. There is no sign handling, so SignKeyClicked
 * returns its input unchanged. GetInitString formats a start value with a culture whose separator
 * matches the configured one.
 */
using System.Globalization;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Localization
{
    public class CPosNumberValidator : IValidator
    {
        #region Attributes

        private readonly char _DecimalSeparator;
        private readonly CultureInfo _FormatProvider;

        internal string ErrorMessage = "Value NOT valid!";

        #endregion

        #region Ctor/ Dtor

        public CPosNumberValidator(EDecimalSeparator p_DecimalSeparator)
        {
            _DecimalSeparator = p_DecimalSeparator == EDecimalSeparator.Point ? '.' : ',';

            // InvariantCulture is read-only, so it is cloned before the configured separator is
            // set.
            _FormatProvider = (CultureInfo) CultureInfo.InvariantCulture.Clone();
            _FormatProvider.NumberFormat.NumberDecimalSeparator =
                _DecimalSeparator.ToString(CultureInfo.InvariantCulture);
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
            if (p_UserInput.Length - (p_SelLength - 1) > 9 && !char.IsControl(p_PressedKey))
            {
                p_TextOut = p_UserInput;
                return false; // break it if pressed key is not a control key
            }

            if (char.IsControl(p_PressedKey) || char.IsDigit(p_PressedKey) || p_PressedKey == _DecimalSeparator)
            {
                // The selection is removed first, so a separator inside it does not block the new
                // one. In "1.5" with "." selected (start 1, length 1), "15" remains and a new
                // separator is accepted.
                var marked = p_UserInput.Remove(p_SelStart, p_SelLength);
                if (p_PressedKey == _DecimalSeparator)
                {
                    if (marked.IndexOf(_DecimalSeparator) > -1)
                    {
                        p_TextOut = p_UserInput;
                        return false;
                            // break it, there is more than one decimal separator in the UserInput 
                    }
                }
                p_TextOut = p_UserInput;
                return true; // everything ok, continue processing PreValidate
            }
            p_TextOut = p_UserInput;
            return false;
        }

        public bool Validate(string p_UserInput)
        {
            bool returnValue;

            try
            {
                p_UserInput = p_UserInput.Replace(" ", "");
                var value = double.Parse(p_UserInput, CUnits.GetFormatProvider());

                // Examples: "0" passes, "-1" fails on the sign, and "123456.789" (10 characters)
                // fails on length.
                returnValue = value >= 0 && p_UserInput.Length < 10;
            }
            catch
            {
                returnValue = false;
            }
            if (!returnValue)
            {
                ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_positive_number");
            }
            return returnValue;
        }


        public void DecimalSeparatorClicked(string p_UserInput, ref int p_SelStart, ref int p_SelLength)
        {
        }

        public string GetInitString(double p_Value, EResultValueType p_ValType,
                                    CDistanceValidator.EValidatorUsage p_ValidatorUsage)
        {
            // The usage argument is ignored; the calculator conversion is always used.
            var localizedValue = CLocalization.Instance.GetLocalizedCalculatorValue(p_Value, p_ValType);
            return localizedValue.ToString(_FormatProvider);
        }

        public string GetErrorMessage()
        {
            return ErrorMessage;
        }

        public string SignKeyClicked(string p_UserInput)
        {
            return p_UserInput;
        }

        #endregion

        #endregion
    }
}
