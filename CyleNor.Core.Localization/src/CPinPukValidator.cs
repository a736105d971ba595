/*
 * Numeric PIN or PUK code input. The enum value is the exact code length handed to the text
 * validator, so the base check caps typing. On top of that, only digits and backspace are
 * accepted. Validate requires exactly that many characters that parse as a 64-bit integer.
 */
using System;

namespace CyleNor.Core.Localization
{
    public class CPinPukValidator : CTextValidator
    {
        #region inner types

        public enum ECodeType
        {
            Pin = 4,
            Puk = 8,
        }

        #endregion

        public CPinPukValidator(ECodeType p_CodeType) : base((int) p_CodeType)
        {
        }

        #region methods

        public override bool PreValidate(char p_PressedKey, string p_UserInput, ref int p_SelStart, ref int p_SelLength,
                                         out string p_TextOut)
        {
            if (base.PreValidate(p_PressedKey, p_UserInput, ref p_SelStart, ref p_SelLength, out p_TextOut))
            {
                p_TextOut = p_UserInput;
                // 0x8 is backspace; other control keys let through by the base check are refused
                // here.
                return char.IsDigit(p_PressedKey) || p_PressedKey == 0x8;
            }
            p_TextOut = p_UserInput;
            return false;
        }

        public override bool Validate(string p_UserInput)
        {
            long testValue;
            // The length check comes first, so a code of the wrong length fails without being
            // parsed.
            return (p_UserInput.Length == MaxTextLength && Int64.TryParse(p_UserInput, out testValue));
        }

        #endregion
    }
}
