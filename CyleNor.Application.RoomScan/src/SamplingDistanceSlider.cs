/*
 * Asks the user for a scan sampling distance through a popup slider of tagged spacings, where the
 * slider's last position opens a numeric entry popup for a custom distance. Each popup is sent as
 * a dispatcher message, and the call blocks on Synchronize until the result arrives. Static state
 * holds the last slider index, the last accepted custom distance, and the lowest and highest
 * spacing indices chosen so far. Custom values are converted from display units and accepted only
 * inside a fixed inclusive range.
 */
using System;

using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;

using CyleNor.Application.Common;

namespace CyleNor.Application.RoomScan
{
    internal class SamplingDistanceSlider
    {
        #region Public properties

        public static int MaxSpacingIndex
        {
            get { return _MaxSpacingIndex; }
        }

        public static int MinSpacingIndex
        {
            get { return _MinSpacingIndex; }
        }

        #endregion


        #region Public interface

        public static double GetSampleDistance(object p_Sender, uint p_PopupId)
        {
            double sampleDistance = 0;
            CTaggedValueCollection taggedValues = _SliderValues.GetTaggedScanSpacings();
            // Clamps the stored index to the current list, so a stored 2 with only two tagged
            // values opens the slider at 1.
            int spacingIndex = Math.Min(_SpacingIndex, taggedValues.TaggedValues.Length - 1);

            bool retry;
            do
            {
                retry = false;
                CPopupSlider popupSlider = new CPopupSlider(p_Sender, p_PopupId, spacingIndex, taggedValues);
                SyncObject<CMessageResult> syncObject = CDispatcher.Instance.SendMessageAsync(popupSlider);
                syncObject.Synchronize();

                // If the result is not valid, the loop ends with 0 returned and the stored index
                // unchanged.
                CMessageResultSlider result = (CMessageResultSlider)syncObject.Result;
                if (result.IsValid)
                {
                    // Stored before branching, so the next call reopens the slider at this
                    // position, including the custom-entry position.
                    _SpacingIndex = result.Value;
                    // Max value is the user defined
                    if (result.Value == _SliderValues.GetTaggedScanSpacings().TaggedValues.Length - 1)
                    {
                        sampleDistance = GetUserDefinedSamplingDistance(p_Sender);

                        // Don't save the input if it is invalid
                        if (sampleDistance > _Epsilon)
                        {
                            // A custom distance resets the low end to 0 and sets the high end to
                            // the first tagged spacing greater than that distance.
                            _MinSpacingIndex = 0;
                            _MaxSpacingIndex = GetSpacingIndex(sampleDistance, _SliderValues.GetTaggedScanSpacings().TaggedValues);
                        }
                        else
                        {
                            // A custom entry below epsilon means none was accepted, so the slider
                            // is shown again.
                            retry = true;
                        }
                    }
                    // Remember the min and max spacing (for the limit flash)
                    else
                    {
                        sampleDistance = _SliderValues.GetScanSpacing(result.Value);
                        // Widens the remembered range to include this pick; it is never narrowed
                        // here.
                        _MinSpacingIndex = Math.Min(_MinSpacingIndex, _SpacingIndex);
                        _MaxSpacingIndex = Math.Max(_MaxSpacingIndex, _SpacingIndex);
                    }
                }
            }
            while (retry);

            return sampleDistance;
        }

        #endregion


        #region Private methods

        private static bool IsInValidRange(double p_SampleDistance)
        {
            // Both bounds are inclusive, so 0.0091 and 5.1 are accepted.
            return p_SampleDistance >= _MinSamplingDistance && p_SampleDistance <= _MaxSamplingDistance;
        }

        private static double GetUserDefinedSamplingDistance(object p_Sender)
        {
            // Starts from the last accepted custom distance, or from one display unit converted
            // back when none has been accepted yet.
            double initialDistance = _SampleDistance < _Epsilon ? CLocalization.Instance.Units.GetDelocalizedValue(1, EResultValueType.eDistance) : _SampleDistance;
            IValidator validator = new CDistanceValidator(CDistanceValidator.ESignedInput.NoSignedInput);
            string[] units = { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true, false) };

            double sampleDistance;
            bool retry;
            // The loop repeats only when a valid entry falls outside the range, after the flash
            // popup has been shown.
            do
            {
                retry = false;
                CPopupData popupData = new CPopupData(p_Sender, CPopupId.Data_UserDefinedScanInterval, units, initialDistance, EResultValueType.eDistance, validator);
                SyncObject<CMessageResult> syncObject = CDispatcher.Instance.SendMessageAsync(popupData);
                syncObject.Synchronize();

                CMessageResultData result = (CMessageResultData)syncObject.Result;
                if (result.IsValid)
                {
                    sampleDistance = CLocalization.Instance.Units.GetDelocalizedValue(result.UserInput, EResultValueType.eDistance);
                    if (IsInValidRange(sampleDistance))
                    {
                        _SampleDistance = sampleDistance;
                    }
                    else
                    {
                        CPopupFlash popupFlash = new CPopupFlash(p_Sender, CPopupId.Flash_ScanSpacingOutOfRange);
                        CDispatcher.Instance.SendMessageAsync(popupFlash).Synchronize();
                    }
                }
                else
                {
                    // Setting retry ends this loop, because the loop condition requires it to be
                    // false, and the returned 0 makes the caller reopen the slider.
                    sampleDistance = 0;
                    retry = true;
                }
            }
            while (!retry && sampleDistance >= _Epsilon && !IsInValidRange(sampleDistance));

            return sampleDistance;
        }

        private static int GetSpacingIndex(double p_SampleDistance, CTaggedValue[] p_TaggedValues)
        {
            // With values 0.01, 0.02 and 0.05, a distance of 0.03 returns 2, and 0.06 matches
            // none, so the last index, 2, is returned.
            for (int idx = 0; idx < p_TaggedValues.Length; idx++)
            {
                if (p_SampleDistance < p_TaggedValues[idx].Value)
                {
                    return idx;
                }
            }

            return p_TaggedValues.Length - 1;
        }

        #endregion


        #region Private fields

        /// <summary>
        /// Distances below this threshold count as no input.
        /// </summary>
        private const double _Epsilon = 1e-05;
        private const double _MinSamplingDistance = 0.0091;
        private const double _MaxSamplingDistance = 5.1;

        private static readonly CSliderValues _SliderValues = new CSliderValues();
        /// <summary>
        /// Initial slider position used before any choice has been made.
        /// </summary>
        private static int _SpacingIndex = 2;
        
        private static double _SampleDistance;
        private static int _MaxSpacingIndex;
        private static int _MinSpacingIndex;
        #endregion

    }
}
