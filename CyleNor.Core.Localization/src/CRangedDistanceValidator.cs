/*
 * A distance validator that accepts a value only if it falls into one of several ranges. At
 * construction, the range list decides whether negative input is allowed: any negative bound gives
 * a signed validator. Validate does not call the inner validator's check; it converts the text and
 * tests the ranges, storing a localized message on failure.
 */
using System;
using System.Collections.Generic;
using CyleNor.Core.Tools;

namespace CyleNor.Core.Localization
{
    public class CRangedDistanceValidator : CDistanceValidator
    {
        #region Ctor/ Dtor

        private List<CPair<double, double>> _ValidRanges;

        /// <summary>
        /// Static because it runs inside the base constructor call, before any instance field is
        /// set.
        /// </summary>
        private static ESignedInput HasNegativeRange(List<CPair<double, double>> p_ValidRanges)
        {
            foreach (var valids in p_ValidRanges)
            {
                if (valids.First < 0 || valids.Second < 0)
                {
                    return ESignedInput.SignedInput;
                }
            }
            return ESignedInput.NoSignedInput;
        }

        public CRangedDistanceValidator(List<CPair<double, double>> p_ValidRanges) : base(HasNegativeRange(p_ValidRanges))
        {
            // The list is kept by reference, so later changes made by the caller affect
            // validation.
            _ValidRanges = p_ValidRanges;
        }

        #endregion

        #region Interfaces implementation

        #region IValidator Members

        public override bool Validate(string p_UserInput)
        {
            try
            {
                p_UserInput = p_UserInput.Replace(" ", "");
                var value = GetDelocalizedDistance(p_UserInput);
                if (IsInRange(value))
                {
                    return true;
                }
                ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_number");
                return false;
            }
            catch
            {
                ErrorMessage = CLocalization.Instance.GetLocalizedText("popups.data.invalid_number");
                return false;
            }
        }

        private bool IsInRange(double p_Value)
        {
            var returnValue = false;
            for (var ii = 0; ii < _ValidRanges.Count && returnValue == false; ++ii)
            {
                // First is read as the upper bound and Second as the lower bound, both inclusive.
                // The pair (10, 2) accepts 2 through 10, while (2, 10) accepts nothing. The loop
                // stops at the first match, and an empty list accepts nothing.
                returnValue = p_Value <= _ValidRanges[ii].First && p_Value >= _ValidRanges[ii].Second;
            }
            return returnValue;
        }

        #endregion

        #endregion
    }
}
