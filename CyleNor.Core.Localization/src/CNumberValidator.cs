/*
 * Validates signed decimal input in a configurable range, by default -99999.99999 to 99999.99999.
 * Typing allows digits, control keys, the configured decimal separator and a minus sign, with a
 * length cap. The separator and the minus may each appear once, unless the existing one is inside
 * the selection being replaced. Validate removes spaces, parses with the CUnits format provider,
 * and checks length and range. GetInitString formats a start value with a private culture whose
 * decimal separator matches the configured one, and SignKeyClicked toggles the minus.
 */
using System;
using System.Globalization;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Localization
{
    public class CNumberValidator : IValidator
    {
        #region Attributes

        /// <summary>
        /// '.' for the Point setting and ',' for any other setting.
        /// </summary>
        private readonly char _DecimalSeparator;
        private readonly CultureInfo _FormatProvider;

        private readonly double _MaxValue;
        private readonly double _MinValue;

        internal string ErrorMessage = "Value NOT valid!";

        #endregion

        #region Ctor/ Dtor

        public CNumberValidator(EDecimalSeparator p_DecimalSeparator) : this(p_DecimalSeparator, 99999.99999, -99999.99999)
        {
        }

        protected CNumberValidator(EDecimalSeparator p_DecimalSeparator, double p_MaxValue, double p_MinValue)
        {
            _DecimalSeparator = p_DecimalSeparator == EDecimalSeparator.Point ? '.' : ',';

            // InvariantCulture is read-only, so it is cloned to get a culture that can take the
            // configured separator.
            _FormatProvider = (CultureInfo) CultureInfo.InvariantCulture.Clone();
            _FormatProvider.NumberFormat.NumberDecimalSeparator =
                _DecimalSeparator.ToString(CultureInfo.InvariantCulture);

            _MaxValue = p_MaxValue;
            _MinValue = p_MinValue;
        }

        #endregion

        #region Interface Implementation

        #region IValidator Members

        public string Mask
        {
            get { return string.Empty; }
        }

        public bool IsImperialNumber
        {
            get { return false; }
        }

        public virtual bool PreValidate(char p_PressedKey, string p_UserInput, ref int p_SelStart, ref int p_SelLength,
                                        out string p_TextOut)
        {
            // With 9 characters and no selection, 9 - (0 - 1) = 10 > 9, so the key is refused;
            // selected characters count as replaced.
            if (p_UserInput.Length - (p_SelLength - 1) > 9 && !char.IsControl(p_PressedKey))
            {
                p_TextOut = p_UserInput;
                return false; // break it if pressed key is not a control key
            }
            if (char.IsControl(p_PressedKey) || char.IsDigit(p_PressedKey) || p_PressedKey == _DecimalSeparator ||
                p_PressedKey == '-')
            {
                // check is decimal separator
                var indexOfSep = p_UserInput.IndexOf(_DecimalSeparator);
                var indexOfMinus = p_UserInput.IndexOf('-');

                // A second separator or minus is refused only when the existing one lies outside
                // the selection, since a selected one would be replaced. Example: in "1.5" with
                // the caret at 3 and no selection, the separator at index 1 is outside, so another
                // '.' is refused. Selecting all of "1.5" (start 0, length 3) lets it through.
                if ((p_PressedKey == _DecimalSeparator && indexOfSep > -1 &&
                     (indexOfSep < p_SelStart || indexOfSep >= p_SelStart + p_SelLength))
                    ||
                    (p_PressedKey == '-' && indexOfMinus > -1 &&
                     (indexOfMinus < p_SelStart || indexOfMinus >= p_SelStart + p_SelLength)))
                {
                    p_TextOut = p_UserInput;
                    return false; // break it, there is more than one '.' or '-' in the UserInput 
                }
                p_TextOut = p_UserInput;
                return true; // everything ok, continue processing PreValidate
            }
            p_TextOut = p_UserInput;
            return false;
        }

        public virtual bool Validate(string p_UserInput)
        {
            bool returnValue;

            try
            {
                p_UserInput = p_UserInput.Replace(" ", "");
                // Parsing goes through CUnits.GetFormatProvider(); the _FormatProvider built here
                // is used only for formatting in GetInitString.
                var value = double.Parse(p_UserInput, CUnits.GetFormatProvider());

                // The length is counted after spaces are removed. For example, "-12345.678" has 10
                // characters and fails although it is within range.
                returnValue = p_UserInput.Length < 10 && value <= _MaxValue && value >= _MinValue;
            }
            catch
            {
                returnValue = false;
            }
            if (!returnValue)
            {
                ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_number");
            }
            return returnValue;
        }

        public string GetInitString(double p_Value, EResultValueType p_ValType,
                                    CDistanceValidator.EValidatorUsage p_ValidatorUsage)
        {
            if (p_ValidatorUsage == CDistanceValidator.EValidatorUsage.CadKit)
            {
                var meterDist = CLocalization.Instance.GetLocalizedCadDistance(p_Value, p_ValType);
                return meterDist.ToString(_FormatProvider);
            }
            var localizedValue = CLocalization.Instance.GetLocalizedCalculatorValue(p_Value, p_ValType);
            return localizedValue.ToString(_FormatProvider);
        }


        public void DecimalSeparatorClicked(string p_UserInput, ref int p_SelStart, ref int p_SelLength)
        {
        }

        public string GetErrorMessage()
        {
            return ErrorMessage;
        }

        public string SignKeyClicked(string p_UserInput)
        {
            if (p_UserInput.Contains("-"))
            {
                // Removes every minus in the text, not only a leading one.
                p_UserInput = p_UserInput.Replace("-", string.Empty);
            }
            else
            {
                // "0" becomes "-" rather than "-0".
                if (p_UserInput == "0")
                {
                    p_UserInput = string.Empty;
                }
                p_UserInput = p_UserInput.Insert(0, "-");
            }
            return p_UserInput;
        }

        #endregion

        #endregion
    }
}
