/*
 * Wraps one inner validator, chosen in the constructor from the distance unit and the sign
 * setting, and forwards every IValidator call to it. Feet-inch and inch units get the imperial
 * validator; other units get either the signed or the positive-only decimal validator. Members
 * outside IValidator (error text, init string, sign key) are dispatched by testing the inner type.
 * Because of this, subclasses can override Validate and still write the message that
 * GetErrorMessage returns. Unit and separator not passed in are read from the user settings once,
 * at construction.
 */
using System;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Localization
{
    public class CDistanceValidator : IValidator
    {
        #region inner types

        /// <summary>
        /// SignedInput lets negative values be entered; the constructor turns it into the
        /// allowNegNumber flag.
        /// </summary>
        public enum ESignedInput
        {
            SignedInput = 0,
            NoSignedInput = 1,
        }

        /// <summary>
        /// Selects how GetInitString localizes the starting value: CadKit uses the CAD distance
        /// conversion and Calculator the calculator conversion.
        /// </summary>
        public enum EValidatorUsage
        {
            Calculator = 0,
            CadKit = 1,
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Assigned once in the constructor and always one of three concrete types, which the type
        /// tests below rely on.
        /// </summary>
        private readonly IValidator _Validator;

        #endregion

        #region Interfaces implementation

        #region IValidator Members

        public bool IsImperialNumber
        {
            get { return _Validator.IsImperialNumber; }
        }

        /// <summary>
        /// Protected so that subclasses can set the text that GetErrorMessage returns, since
        /// GetErrorMessage reads it from the inner validator.
        /// </summary>
        protected string ErrorMessage
        {
            get
            {
                if (_Validator is CImperialUnitValidator)
                {
                    return ((CImperialUnitValidator) _Validator).ErrorMessage;
                }
                if (_Validator is CNumberValidator)
                {
                    return ((CNumberValidator) _Validator).ErrorMessage;
                }
                if (_Validator is CPosNumberValidator)
                {
                    return ((CPosNumberValidator) _Validator).ErrorMessage;
                }
                // The constructors only assign the three types tested above, so this throw is not
                // reached with them.
                throw new ArgumentException("Unknown internal validator");
            }
            set
            {
                if (_Validator is CImperialUnitValidator)
                {
                    ((CImperialUnitValidator) _Validator).ErrorMessage = value;
                    return;
                }
                if (_Validator is CNumberValidator)
                {
                    ((CNumberValidator) _Validator).ErrorMessage = value;
                    return;
                }
                if (_Validator is CPosNumberValidator)
                {
                    ((CPosNumberValidator) _Validator).ErrorMessage = value;
                    return;
                }
                throw new ArgumentException("Unknown internal validator");
            }
        }

        public string Mask
        {
            get { return _Validator.Mask; }
        }

        public virtual bool PreValidate(char p_PressedKey, string p_UserInput, ref int p_SelStart, ref int p_SelLength,
                                        out string p_TextOut)
        {
            return _Validator.PreValidate(p_PressedKey, p_UserInput, ref p_SelStart, ref p_SelLength, out p_TextOut);
        }

        public virtual bool Validate(string p_UserInput)
        {
            return _Validator.Validate(p_UserInput);
        }


        public void DecimalSeparatorClicked(string p_UserInput, ref int p_SelStart, ref int p_SelLength)
        {
            _Validator.DecimalSeparatorClicked(p_UserInput, ref p_SelStart, ref p_SelLength);
        }

        public string GetErrorMessage()
        {
            return _Validator.GetErrorMessage();
        }

        #endregion

        /// <summary>
        /// Unit and decimal separator are taken from the user settings when the validator is
        /// created, so later changes to the settings do not affect this instance.
        /// </summary>
        public CDistanceValidator(ESignedInput p_AllowNegNumbers)
            :
                this(CConfiguration.Instance.UserSettings.UnitDistance,
                     CConfiguration.Instance.UserSettings.DecimalSeparator, p_AllowNegNumbers)
        {
        }

        public CDistanceValidator(EUnitDistance p_DistanceUnit, ESignedInput p_AllowNegNumbers)
            : this(p_DistanceUnit, CConfiguration.Instance.UserSettings.DecimalSeparator, p_AllowNegNumbers)
        {
        }

        public CDistanceValidator(EUnitDistance p_DistanceUnit, EDecimalSeparator p_Separator,
                                  ESignedInput p_AllowNegNumbers)
        {
            // Example: EUnitDistance.Inch with NoSignedInput gives an imperial validator that
            // refuses negatives and ignores the separator. Any other unit with NoSignedInput gives
            // CPosNumberValidator, and with SignedInput gives CNumberValidator.
            var allowNegNumber = p_AllowNegNumbers == ESignedInput.SignedInput;
            if (p_DistanceUnit == EUnitDistance.FeetIn || p_DistanceUnit == EUnitDistance.Inch)
            {
                _Validator = new CImperialUnitValidator(p_DistanceUnit, allowNegNumber);
            }
            else
            {
                if (allowNegNumber)
                {
                    _Validator = new CNumberValidator(p_Separator);
                }
                else
                {
                    _Validator = new CPosNumberValidator(p_Separator);
                }
            }
        }

        /// <summary>
        /// Each inner type uses its own formatter. The imperial one takes no value type, and
        /// CPosNumberValidator ignores the usage argument.
        /// </summary>
        public string GetInitString(double p_Value, EResultValueType p_ValType, EValidatorUsage p_ValidatorUsage)
        {
            if (_Validator is CImperialUnitValidator)
            {
                return ((CImperialUnitValidator) _Validator).GetInitString(p_Value, p_ValidatorUsage);
            }
            if (_Validator is CNumberValidator)
            {
                return ((CNumberValidator) _Validator).GetInitString(p_Value, p_ValType, p_ValidatorUsage);
            }
            if (_Validator is CPosNumberValidator)
            {
                return ((CPosNumberValidator) _Validator).GetInitString(p_Value, p_ValType, p_ValidatorUsage);
            }
            throw new ArgumentException();
        }

        /// <summary>
        /// The positive-only validator has no sign toggle, so its input comes back unchanged. The
        /// imperial one toggles only when negatives were allowed at construction.
        /// </summary>
        public string SignKeyClicked(string p_UserInput)
        {
            if (_Validator is CImperialUnitValidator)
            {
                return ((CImperialUnitValidator) _Validator).SignKeyClicked(p_UserInput);
            }
            if (_Validator is CNumberValidator)
            {
                return ((CNumberValidator) _Validator).SignKeyClicked(p_UserInput);
            }
            return p_UserInput;
        }

        public double GetDelocalizedDistance(string p_UserInput)
        {
            // Spaces are removed before the text goes to the shared units service for conversion.
            var inputValue = p_UserInput.Replace(" ", "");
            return CLocalization.Instance.Units.GetDelocalizedValue(inputValue, EResultValueType.eDistance);
        }

        #endregion
    }
}
