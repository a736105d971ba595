/*
 * Free text limited only by length. Typing is refused once the text would exceed MaxTextLength,
 * and Validate rejects text longer than that limit. The limit defaults to 20 and is protected so
 * that subclasses can read it. PreValidate and Validate are virtual so subclasses can refine them.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Localization
{
    public class CTextValidator : IValidator
    {
        #region constants

        private const int _DefaultMaxTextLength = 20;

        #endregion

        #region Attributes

        protected int MaxTextLength;

        #endregion

        #region Ctor/ Dtor

        public CTextValidator() : this(_DefaultMaxTextLength)
        {
        }

        public CTextValidator(int p_MaxTextLength)
        {
            MaxTextLength = p_MaxTextLength;
        }

        #endregion

        #region explicit implementation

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
            // With MaxTextLength 20, 20 characters and no selection give 20 - (0 - 1) = 21 > 20,
            // so the key is refused; control keys always pass.
            if (p_UserInput.Length - (p_SelLength - 1) > MaxTextLength && !char.IsControl(p_PressedKey))
            {
                p_TextOut = p_UserInput;
                return false; // break it if pressed key is not a control key
            }
            p_TextOut = p_UserInput;
            return true;
        }

        public virtual bool Validate(string p_UserInput)
        {
            try
            {
                // Null input throws here and lands in the catch with the same message.
                if (p_UserInput.Length > MaxTextLength)
                {
                    _ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_value");
                    return false;
                }
                return true;
            }
            catch
            {
                _ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_value");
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

        /// <summary>
        /// Set by both failure paths of Validate; until one of them runs, it keeps this default.
        /// </summary>
        private string _ErrorMessage = "Input NOT valid!";
    }
}
