/*
 * Checks a license code entered through a fixed mask. Typing is allowed while the text stays
 * within 23 characters. Validate only requires exactly 23 characters once spaces are removed; the
 * characters themselves are not checked.
 */
using System;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Localization
{
    public class CLicenseValidator : IValidator
    {
        #region constants

        private const string _Mask = "99999-00000-00000-00000";

        #endregion

        private string _ErrorMessage = "Input NOT valid!";

        #region IValidator Members

        public string Mask
        {
            get { return _Mask; }
        }

        public bool IsImperialNumber
        {
            get { return false; }
        }

        public bool PreValidate(char p_PressedKey, string p_UserInput, ref int p_SelStart, ref int p_SelLength,
                                out string p_TextOut)
        {
            p_TextOut = p_UserInput;
            // With 23 characters and no selection, 23 - (0 - 1) = 24, so a further printable key
            // is refused; control keys always pass.
            return (((p_UserInput.Length - (p_SelLength - 1)) <= 23) || char.IsControl(p_PressedKey));
        }

        public bool Validate(string p_UserInput)
        {
            try
            {
                var licenseNumber = p_UserInput;
                licenseNumber = licenseNumber.Replace(" ", string.Empty);

                // A wrong length returns false without setting the localized message. The catch
                // runs only on an exception, for example with null input.
                return (licenseNumber.Length == 23);
            }
            catch
            {
                _ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_license");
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
    }
}
