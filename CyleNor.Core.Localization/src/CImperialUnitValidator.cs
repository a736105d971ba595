/*
 * Edits and checks feet and inch distance text. PreValidate does the editing itself: it filters
 * keys, maps the letter shortcuts to the foot, inch and fraction marks, applies backspace or
 * replaces the selection, inserts the character and moves the caret. The edited text is handed
 * back in p_TextOut. Each mark may appear only once. Validate passes the full text to the units
 * service and stores a localized error on failure. The unit chosen at construction decides which
 * formatter GetInitString uses, and the sign flag decides whether SignKeyClicked toggles a minus.
 */
using System;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Localization
{
    public class CImperialUnitValidator : IValidator
    {
        private const string _ErrorMessageId = "popups.data.invalid_number";

        /// <summary>
        /// Backspace arrives as a character code and is handled as a deletion in PreValidate, never
        /// inserted.
        /// </summary>
        private const char _BACKSPACE = (char) 8;
        /// <summary>
        /// Letter shortcuts for the foot and inch marks; PreValidate converts them to ' and "
        /// before inserting.
        /// </summary>
        private const char _FOOT = 'f';
        private const char _INCH = 'i';
        /// <summary>
        /// Same character as '/', so the fraction branches repeat the slash checks.
        /// </summary>
        private const char _FRACTION = '/';

        private readonly bool _AllowNegValues;
        /// <summary>
        /// 32 for inch input and 16 otherwise; GetInitString only compares it with 32.
        /// </summary>
        private readonly int _Base;

        internal string ErrorMessage;

        #region IValidator Members

        public string Mask
        {
            get { return string.Empty; }
        }

        public bool IsImperialNumber
        {
            get { return true; }
        }


        /// <summary>
        /// Negative values are allowed unless the two-argument constructor says otherwise.
        /// </summary>
        public CImperialUnitValidator(EUnitDistance p_UnitDistance) : this(p_UnitDistance, true)
        {
        }

        public CImperialUnitValidator(EUnitDistance p_UnitDistance, bool p_AllowNegValues)
        {
            _AllowNegValues = p_AllowNegValues;
            if (p_UnitDistance == EUnitDistance.Inch)
            {
                _Base = 32;
            }
            else
            {
                _Base = 16;
            }
        }

        private bool IsValidKey(char p_Key, string p_UserInput)
        {
            // Allowed keys are digits, the foot and inch marks and their letters, the slash, and
            // backspace. Everything else, including '-', is refused here; the sign is handled by
            // SignKeyClicked.
            if ((!char.IsDigit(p_Key) && p_Key != '\"' && p_Key != '\'' && p_Key != '/' && p_Key != _BACKSPACE &&
                 p_Key != _FOOT && p_Key != _INCH && p_Key != _FRACTION))
            {
                return false;
            }
            // A second foot, inch or fraction mark is refused whether it is typed as a symbol or
            // as a letter: with 5' present, both ' and f are rejected. The whole text is checked,
            // so this applies even when the existing mark is selected.
            if ((p_Key == '\'' && p_UserInput.Contains("'"))
                || (p_Key == '\"' && p_UserInput.Contains("\""))
                || (p_Key == '/' && p_UserInput.Contains("/"))
                || (p_Key == _FOOT && p_UserInput.Contains("'"))
                || (p_Key == _INCH && p_UserInput.Contains("\""))
                || (p_Key == _FRACTION && p_UserInput.Contains("/")))
            {
                return false;
            }
            return true;
        }

        public bool PreValidate(char p_PressedKey, string p_UserInput, ref int p_SelStart, ref int p_SelLength,
                                out string p_TextOut)
        {
            // check valid keys
            if (!IsValidKey(p_PressedKey, p_UserInput))
            {
                p_TextOut = p_UserInput;
                return false;
            }
            var returnValue = p_UserInput;
            if (p_PressedKey == _BACKSPACE)
            {
                if (p_SelLength > 0)
                {
                    // Removal is clamped to the end of the text. With "12'6" (length 4), start 3
                    // and length 5, only one character is removed.
                    var lenRemove = Math.Min(p_SelLength, Math.Max(returnValue.Length - p_SelStart, 0));
                    returnValue = returnValue.Remove(p_SelStart, lenRemove);
                    p_SelLength = 0;
                }
                else
                {
                    // Backspace at position 0 with no selection leaves the text unchanged.
                    if (p_SelStart > 0)
                    {
                        // Moves the caret back one position and removes the character before it.
                        p_SelStart = Math.Max(p_SelStart - 1, 0);
                        returnValue = returnValue.Remove(p_SelStart, 1);
                    }
                }
            }
            else
            {
                // correct wrong char codes
                if (p_PressedKey == _FOOT)
                {
                    p_PressedKey = '\'';
                }
                else if (p_PressedKey == _INCH)
                {
                    p_PressedKey = '\"';
                }
                else if (p_PressedKey == _FRACTION)
                {
                    p_PressedKey = '/';
                }
                if (p_SelLength > 0)
                {
                    var lenToRemove = Math.Min(p_SelLength, Math.Max(returnValue.Length - p_SelStart, 0));
                    returnValue = returnValue.Remove(p_SelStart, lenToRemove);
                }

                // The character goes in at the caret, after any selection has been removed, and
                // the caret then moves past it.
                returnValue = returnValue.Insert(p_SelStart, p_PressedKey.ToString());
                p_SelLength = 0;
                p_SelStart += 1;
            }
            p_TextOut = returnValue;
            //  always return false, we already selected and inserted the right text!
            return false;
        }

        public bool Validate(string p_UserInput)
        {
            // The whole syntax and value check is done by the units service.
            var retValue = CLocalization.Instance.Units.IsValidImperialDistance(p_UserInput);
            if (!retValue)
            {
                ErrorMessage = CLocalization.Instance.GetLocalizedText(_ErrorMessageId);
            }

            return retValue;
        }

        public void DecimalSeparatorClicked(string p_UserInput, ref int p_SelStart, ref int p_SelLength)
        {
        }

        public string GetErrorMessage()
        {
            return ErrorMessage;
        }

        /// <summary>
        /// Every '-' in the text is removed if one is present; otherwise one is put in front. When
        /// negatives are not allowed, the input comes back unchanged.
        /// </summary>
        public string SignKeyClicked(string p_UserInput)
        {
            if (_AllowNegValues)
            {
                if (p_UserInput.Contains("-"))
                {
                    p_UserInput = p_UserInput.Replace("-", string.Empty);
                }
                else
                {
                    p_UserInput = p_UserInput.Insert(0, "-");
                }
            }
            return p_UserInput;
        }

        /// <summary>
        /// The value is first localized with the CAD or the calculator conversion. It is then
        /// formatted as inches with fractions for the inch base, or as feet and inches otherwise.
        /// </summary>
        public string GetInitString(double p_Value, CDistanceValidator.EValidatorUsage p_ValidatorUsage)
        {
            double convertedValue;
            if (p_ValidatorUsage == CDistanceValidator.EValidatorUsage.CadKit)
            {
                convertedValue = CLocalization.Instance.GetLocalizedCadDistance(p_Value,
                                                                                EResultValueType.eDistance);
            }
            else
            {
                convertedValue = CLocalization.Instance.GetLocalizedCalculatorValue(p_Value,
                                                                                    EResultValueType.eDistance);
            }
            if (_Base == 32)
            {
                return CLocalization.Instance.Units.FormatInchFracInch(convertedValue, true, false, "-");
            }
            return CLocalization.Instance.Units.FormatFeetInchFracInch(convertedValue, true, false, "-");
        }

        #endregion
    }
}
