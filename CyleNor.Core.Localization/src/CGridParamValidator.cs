/*
 * A positive-only distance validator that also requires the converted value to lie between a
 * minimum and a maximum. Zero is accepted as long as it does not exceed the maximum. Format errors
 * come from the inner validator. Range errors set a localized advice text that names the violated
 * bound, written through the base ErrorMessage so that GetErrorMessage returns it.
 */
using System;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Localization
{
    public class CGridParamValidator : CDistanceValidator
    {
        private double _MinValueInMeter;
        private double _MaxValueInMeter;

        public CGridParamValidator(double p_MinValueInMeter, double p_MaxValueInMeter) : base(ESignedInput.NoSignedInput)
        {
            _MinValueInMeter = p_MinValueInMeter;
            _MaxValueInMeter = p_MaxValueInMeter;

        }

        public override bool Validate(string p_UserInput)
        {
            if (!base.Validate(p_UserInput))
            {
                // The inner validator has already stored its own message on failure; this keeps
                // that text as the current error.
                ErrorMessage = GetErrorMessage();
                return false;
            }
            try
            {
                p_UserInput = p_UserInput.Replace(" ", "");
                var value = GetDelocalizedDistance(p_UserInput);
                // Example with minimum 0.5 and maximum 10: 0 passes, 0.3 fails with the minimum
                // advice, and 12 fails with the maximum advice.
                if ((value == 0 || value >= _MinValueInMeter) && value <= _MaxValueInMeter)
                {
                    return true;
                }
                // Values at or below the minimum get the minimum advice; anything else reaching
                // this point is above the maximum.
                if (value <= _MinValueInMeter)
                {
                    string[] fillLocTxt =
                        {CLocalization.Instance.Units.GetFormattedValue(_MinValueInMeter, EResultValueType.eDistance),
                        string.Empty};
                    ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.2352.advice", fillLocTxt);
                    return false;
                }

                string[] fillLocTxt2 =
                    {
                        CLocalization.Instance.Units.GetFormattedValue(_MaxValueInMeter,
                                                                       EResultValueType.eDistance),
                        string.Empty
                    };
                ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.2354.advice", fillLocTxt2);
                return false;
            }
            catch
            {
                // Reached when conversion or formatting throws; a generic localized message
                // replaces the advice text.
                ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_gridparam");
                return false;
            }
        }
    }
}
