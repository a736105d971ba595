/*
 * Time input with a mask chosen from the user's 12- or 24-hour setting, which is read on each
 * access. PreValidate accepts every key. Validate parses the full text with invariant date-time
 * rules, and on failure stores the localized message that matches the current time format.
 */
using System;
using System.Globalization;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Localization
{
    public class CTimeValidator : IValidator
    {
        #region const 

        private const string _Mask12H = "00:00LL";
        private const string _Mask24H = "00:00";

        #endregion

        #region Attributes

        private string _ErrorMessage = "Value NOT valid!";

        #endregion

        #region Interfaces implementation

        #region IValidator Members

        public string Mask
        {
            get
            {
                if (CConfiguration.Instance.UserSettings.TimeFormat == ETimeFormat.Format12hh)
                {
                    return _Mask12H;
                }
                return _Mask24H;
            }
        }

        public bool IsImperialNumber
        {
            get { return false; }
        }

        public bool PreValidate(char p_PressedKey, string p_UserInput, ref int p_SelStart, ref int p_SelLength,
                                out string p_TextOut)
        {
            // Every key is accepted here; a wrong time is caught only by Validate.
            p_TextOut = p_UserInput;
            return true;
        }

        public bool Validate(string p_UserInput)
        {
            try
            {
                // Invariant parsing makes the result independent of the current culture; any parse
                // error lands in the catch.
                var value = DateTime.Parse(p_UserInput, DateTimeFormatInfo.InvariantInfo);
                Convert.ToDateTime(value); // test for correct values - nets DateTime is very tolerant
                return true;
            }
            catch
            {
                // The setting is read again here, so the message follows the format in effect when
                // validation runs.
                if (CConfiguration.Instance.UserSettings.TimeFormat == ETimeFormat.Format12hh)
                {
                    _ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_time_ampm");
                }
                else
                {
                    _ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_time_24h");
                }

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
