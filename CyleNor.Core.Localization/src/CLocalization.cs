using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;

using IoPath = System.IO.Path;


namespace CyleNor.Core.Localization
{
    /// <summary>
    /// Class providing localization services
    /// </summary>
    public class CLocalization
    {
        private List<string> _Languages;
        private string _CurrentLanguage;
        private readonly CUnits _Units;
        private readonly CTextDictionary _TextDictionary;
        private readonly CPopupDictionary _ErrorPopups;
        private readonly CPopupDictionary _FlashPopups;
        private readonly CPopupDictionary _AdvicePopups;
        private readonly CPopupDictionary _ConfirmationPopups;
        private readonly CPopupDictionary _DataPopups;
        private readonly CPopupDictionary _AssistantPopups;
        private readonly CPopupDictionary _SliderPopups;
        private readonly CPopupDictionary _GListPopups;
        private readonly CPopupImages _FlashPopupImages;
        private readonly CPopupImages _AssistantImages;
        private readonly CPopupImages _SliderImages;
        private readonly CPopupImages _GListImages;
        private readonly string _DateFormat;
        private readonly CTextUtility _TextUtility;
        private readonly CultureInfo _CultureInfo;
        private static CLocalization _Instance;
        
        #region properties

        /// <summary>
        /// Gets or sets the list of supported languages.
        /// </summary>
        /// <value>
        /// The list of supported languages.
        /// </value>
        public List<string> Languages { get { return _Languages; } set { _Languages = value; } }

        /// <summary>
        /// Gets the units.
        /// </summary>
        /// <value>
        /// The units.
        /// </value>
        public CUnits Units { get { return _Units; } }
        
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static CLocalization Instance { get { return _Instance; } }       

        /// <summary>
        /// Gets the Texts.csv hash code.
        /// </summary>
        public long TextsHashCode { get { return _TextDictionary.HashCode; } }
    
        /// <summary>
        /// Gets the text utility.
        /// </summary>
        public CTextUtility TextUtility
        {
            get 
            { 
                return _TextUtility; 
            }
        }
        #endregion

        /// <summary>
        /// Creates an instance of the CLocalization class.
        /// </summary>
        public static void Create()
        {
            _Instance = new CLocalization();
        }

        /// <summary>
        /// Deletes the instance.
        /// </summary>
        public static void Delete()
        {
            _Instance = null;
        }

        #region get localized warnings/errors

        /// <summary>
        /// Gets the localized confirm text.
        /// </summary>
        /// <param name="p_ConfirmId">The localize message id.</param>
        /// <returns></returns>
        public string GetLocalizedConfirmText(uint p_ConfirmId)
        {
            return GetLocalizedConfirmText(p_ConfirmId, null);
        }

        /// <summary>
        /// Gets the localized confirm text.
        /// </summary>
        /// <param name="p_ConfirmId">The localize message id.</param>
        /// <returns></returns>
        public string GetLocalizedConfirmText(uint p_ConfirmId, string[] p_Substitutions)
        {
            string key = _ConfirmationPopups.GetTextKey(p_ConfirmId);
            return GetLocalizedText(key, p_Substitutions);
        }

        /// <summary>
        /// Get the number of confirmation buttons
        /// </summary>
        /// <param name="p_ConfirmId">The id.</param>
        /// <returns></returns>
        public int GetConfirmButtons(uint p_ConfirmId)
        {
            return _ConfirmationPopups.GetButtons(p_ConfirmId);
        }

        /// <summary>
        /// Gets the localized advice text.
        /// </summary>
        /// <param name="p_AdviceId">The advice id.</param>
        /// <returns></returns>
        public string GetLocalizedAdviceText(uint p_AdviceId)
        {
            string key = _AdvicePopups.GetTextKey(p_AdviceId);
            return GetLocalizedText(key);
        }

        /// <summary>
        /// Gets the localized advice text.
        /// </summary>
        /// <param name="p_AdviceId">The advice id.</param>
        /// <returns></returns>
        public string GetLocalizedAdviceText(uint p_AdviceId, string[] p_Substitutions)
        {
            string key = _AdvicePopups.GetTextKey(p_AdviceId);
            return GetLocalizedText(key, p_Substitutions);
        }

        /// <summary>
        /// Gets the localized text for a data popup
        /// </summary>
        /// <param name="p_DataId">The data id.</param>
        /// <returns></returns>
        public string GetLocalizedDataText(uint p_DataId, string[] p_Substitutions)
        {
            string key = _DataPopups.GetTextKey(p_DataId);
            return GetLocalizedText(key, p_Substitutions);
        }

        /// <summary>
        /// Gets the localized assistant text.
        /// </summary>
        /// <param name="p_AssistantId">The assistant id.</param>
        /// <returns></returns>
        public string GetLocalizedAssistantText(uint p_AssistantId)
        {
            string key = _AssistantPopups.GetTextKey(p_AssistantId);
            return GetLocalizedText(key);
        }

        /// <summary>
        /// Gets the localized slider text.
        /// </summary>
        /// <param name="p_SliderId">The assistant id.</param>
        /// <returns></returns>
        public string GetLocalizedSliderText(uint p_SliderId)
        {
            string key = _SliderPopups.GetTextKey(p_SliderId);
            return GetLocalizedText(key);
        }

        /// <summary>
        /// Gets the localized glist text.
        /// </summary>
        /// <param name="p_GListId">The glist id.</param>
        /// <returns></returns>
        public string GetLocalizedGListText(uint p_GListId)
        {
            string key = _GListPopups.GetTextKey(p_GListId);
            return GetLocalizedText(key);
        }

        /// <summary>
        /// Gets the localized error text.
        /// </summary>
        /// <param name="p_ErrorId">The error id.</param>
        /// <returns></returns>
        public string GetLocalizedErrorText(uint p_ErrorId)
        {
            if (p_ErrorId < 10000)
            {
                string key = _ErrorPopups.GetTextKey(p_ErrorId);
                return GetLocalizedText(key);
            }

            return "Internal error: ";
        }

        /// <summary>
        /// Gets the localized error text.
        /// </summary>
        /// <param name="p_ErrorId">The error id.</param>
        /// <returns></returns>
        public string GetLocalizedErrorText(uint p_ErrorId, string p_Substitution)
        {
            if (p_ErrorId < 10000)
            {
                string key = _ErrorPopups.GetTextKey(p_ErrorId);
                return GetLocalizedText(key, p_Substitution);
            }
            
            return "Internal error: ";
        }

        /// <summary>
        /// Gets the localized flash text.
        /// </summary>
        /// <param name="p_FlashId">The flash id.</param>
        /// <returns></returns>
        public string GetLocalizedFlashText(uint p_FlashId)
        {
            string key = _FlashPopups.GetTextKey(p_FlashId);
            return GetLocalizedText(key);
        }
        #endregion

        #region get localized string

        /// <summary>
        /// Gets the localized text.
        /// </summary>
        /// <param name="p_Id">The identifier.</param>
        /// <returns></returns>
        public string GetLocalizedText(string p_Id)
        {
            return _TextDictionary.GetLocalizedText(p_Id);
        }

        /// <summary>
        /// Gets the localized text.
        /// </summary>
        /// <param name="p_Id">The identifier.</param>
        /// <param name="p_Substitution">The substitutions.</param>
        /// <returns></returns>
        public string GetLocalizedText(string p_Id, string p_Substitution)
        {
            return _TextDictionary.GetLocalizedText(p_Id, p_Substitution);
        }

        /// <summary>
        /// Gets the localized text.
        /// </summary>
        /// <param name="p_Id">The identifier.</param>
        /// <param name="p_Substitution">The substitutions.</param>
        /// <returns></returns>
        public string GetLocalizedText(string p_Id, string[] p_Substitutions)
        {
            return _TextDictionary.GetLocalizedText(p_Id, p_Substitutions);
        }

        /// <summary>
        /// Gets the localized ruler value
        /// </summary>
        /// <param name="p_RulerValue">The ruler value.</param>
        /// <returns></returns>
        public string GetLocalizedRulerValue(double p_RulerValue)
        {
            string unit = _Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true, false);

            // ruler value with unit sign e.g. 1.000 m
            return p_RulerValue.ToString(GetCultureInfo()) + " " + unit;
        }
               
        /// <summary>
        /// Gets the localized value of the reference height
        /// </summary>
        /// <param name="p_Height">The height in meter.</param>
        /// <param name="p_AsciiOnly">if set to <c>true</c> only ascii characters are used.</param>
        /// <returns></returns>
        public string GetLocalizedReferenceHeight(double p_Height, bool p_AsciiOnly)
        {
            // ruler value with unit sign e.g. 1.000 m
            string formattedValue = _Units.GetFormattedValue(p_Height, EResultValueType.eDistance, p_AsciiOnly);

            if (p_Height > 0)
            {   // add + sign
                if (formattedValue[0] != '+')
                {   // not negativ zero
                    formattedValue = "+" + formattedValue;
                }
            }
            else if (p_Height == 0)
            {   // add +- sign
                string plusOrMinus = p_AsciiOnly ? "+/-" : "±";
                formattedValue = plusOrMinus + formattedValue;
            }

            return formattedValue;
        }

        /// <summary>
        /// Gets the localized value of the V-index difference
        /// </summary>
        /// <param name="p_VindexDiff">The difference.</param>
        /// <returns></returns>
        public string GetLocalizedVIndex(double p_VindexDiff, bool p_AsciiOnly)
        {
            double gon = CUnitConverter.RadToGon(p_VindexDiff);

            string minusSign = p_AsciiOnly ? "-" : "−";
            string format = "{0:+0.0000;" + minusSign + "0.0000;0.0000}";

            return String.Format(GetCultureInfo(), format, gon);
        }
        #endregion

        #region get localized viewfinder values

        /// <summary>
        /// Gets the localized hz angle for the viewfinder.
        /// </summary>
        /// <param name="p_HzAngle">The hz-angle in rad.</param>
        /// <returns></returns>
        public string GetLocalizedViewfinderHz(double p_HzAngle)
        {
            string value = string.Empty;
            if (double.IsNaN(p_HzAngle))
            {
                value = "−−−";
            }
            else
            {
                switch (CConfiguration.Instance.UserSettings.UnitAngle)
                {
                    case EUnitAngle.BACON:
                        value = _Units.SignlessZero(string.Format(GetCultureInfo(), @"{0:0.000;−0.000;0.000}",
                            CUnitConverter.RadToGrad(p_HzAngle)), "−");
                        break;
                    case EUnitAngle.GRADIAN:
                        value = _Units.SignlessZero(string.Format(GetCultureInfo(), @"{0:0.000;−0.000;0.000}",
                            CUnitConverter.RadToGon(p_HzAngle)), "−");
                        break;
                    case EUnitAngle.DMS:
                        value = _Units.FormatGradMinSec(CUnitConverter.RadToGrad(p_HzAngle), false);
                        break;
                    default:
                        break;
                }
            }

            return AddUnit(value, false);
        }

        /// <summary>
        /// Gets the localized v angle for the viewfinder.
        /// </summary>
        /// <param name="p_VAngle">The v-angle in rad.</param>
        /// <returns></returns>
        public string GetLocalizedViewfinderV(double p_VAngle)
        {
            string value = string.Empty;
            if (double.IsNaN(p_VAngle))
            {
                value = "−−−";
            }
            else
            {
                if (CConfiguration.Instance.UserSettings.Horizon == EHorizon.ZENITH)
                {   //zenit convention
                    p_VAngle = Math.PI / 2 - p_VAngle;
                    if (p_VAngle <= -Math.PI && p_VAngle >= -(Math.PI + Math.PI / 2))
                    {
                        p_VAngle = p_VAngle + 2 * Math.PI;
                    }
                }

                switch (CConfiguration.Instance.UserSettings.UnitSlope)
                {
                    case EUnitSlope.PERCENT:
                        value = _Units.SignlessZero(String.Format(GetCultureInfo(), @"{0:0.00;−0.00;0.00}",
                                CUnitConverter.RadToSlopePercent(p_VAngle)), "−");
                        break;
                    case EUnitSlope.DEG_MIN_SEC:
                        value = _Units.SignlessZero(String.Format(GetCultureInfo(), @"{0:0.000;−0.000;0.000}",
                            CUnitConverter.RadToGrad(p_VAngle)), "−");
                        break;
                    case EUnitSlope.BACON:
                        value = _Units.FormatGradMinSec(CUnitConverter.RadToGrad(p_VAngle), false);
                        break;
                    case EUnitSlope.GRADIAN:
                        value = _Units.SignlessZero(String.Format(GetCultureInfo(), @"{0:0.000;−0.000;0.000}",
                            CUnitConverter.RadToGon(p_VAngle)), "−");
                        break;
                    case EUnitSlope.INCH_FEET:
                        value = _Units.SignlessZero(String.Format(GetCultureInfo(), @"{0:0.00;−0.00;0.00}",
                            CUnitConverter.RadToSlopeInToFt(p_VAngle)), "−");
                        break;
                    case EUnitSlope.ONE_TO_N:
                        value = _Units.SignlessZero(String.Format(GetCultureInfo(), @"{0:0.00;−0.00;0.00}",
                            CUnitConverter.RadToSlope1toN(p_VAngle)), "−");
                        break;
                    default:
                        break;
                }
            }

            return AddUnit(value, true);
        }

        /// <summary>
        /// Is transforming the transfered Grid Spacing values from the CAD app to the current unit.
        /// </summary>
        /// <param name="p_Value"></param>
        /// <returns></returns>
        public double GetLocalizedGridSpacingValue(double p_Value)
        {
            double gridSpacing = 1;
            // check if value is valid
            if (p_Value > 0)
            {
                gridSpacing = p_Value;
            }
            else
            {
                switch (CConfiguration.Instance.UserSettings.UnitDistance)
                {
                    case EUnitDistance.Meter:
                    case EUnitDistance.Centimeter:
                    case EUnitDistance.Millimeter:
                        gridSpacing = 1.0; // [m]
                        break;
                    case EUnitDistance.Foot:
                    case EUnitDistance.Inch:
                    case EUnitDistance.FeetIn:
                        gridSpacing = CUnitConverter.InToMeter(40.0);
                        break;
                    case EUnitDistance.Yard:
                        gridSpacing = CUnitConverter.YdToMeter(1.0);
                        break;
                    default:
                        break;
                }
            }

            // Don't use unit sign to be available as stringified double (eg TPSM at sending to cad)
            return _Units.GetLocalizedValue(gridSpacing, EResultValueType.eDistance);
        }

        /// <summary>
        /// Gets the localized value.
        /// </summary>
        /// <param name="p_Value">The value.</param>
        /// <returns>
        /// The value in the current unit and with rounding appropriate for the calculator
        /// </returns>
        public double GetLocalizedCalculatorValue(double p_Value, EResultValueType p_Type)
        {
            double locValue = _Units.GetLocalizedValue(p_Value, p_Type);

            int decimals = 3;
            switch (p_Type)
            {
                case EResultValueType.eDistance:
                    switch (CConfiguration.Instance.UserSettings.UnitDistance)
                    {
                        case EUnitDistance.Meter: decimals = 3; break; // 0.001 m
                        case EUnitDistance.Centimeter: decimals = 1; break; // 0.1 cm
                        case EUnitDistance.Millimeter: decimals = 0; break; // 1 mm
                        case EUnitDistance.Foot: decimals = 3; break; // 0.001 ft
                        case EUnitDistance.Inch: decimals = 2; break; // 0.01 in
                        case EUnitDistance.FeetIn: decimals = 3; break; // 0.001 ft
                        case EUnitDistance.Yard: decimals = 3; break; // 0.001 yd
                    }
                    break;

                case EResultValueType.eAngle:
                case EResultValueType.eSlope:
                    decimals = 4;
                    break;

                case EResultValueType.eArea:
                    switch (CConfiguration.Instance.UserSettings.UnitDistance)
                    {
                        case EUnitDistance.Meter: decimals = 3; break; // 0.001 m
                        case EUnitDistance.Centimeter: decimals = 3; break; // 0.001 m²
                        case EUnitDistance.Millimeter: decimals = 4; break; // 0.0001 m²
                        case EUnitDistance.Foot: decimals = 2; break; // 0.01 ft²
                        case EUnitDistance.Inch: decimals = 3; break; // 0.001 ft²
                        case EUnitDistance.FeetIn: decimals = 2; break; // 0.01 ft²
                        case EUnitDistance.Yard: decimals = 3; break; // 0.001 yd
                    }
                    break;

                case EResultValueType.eVolume:
                    switch (CConfiguration.Instance.UserSettings.UnitDistance)
                    {
                        case EUnitDistance.Meter:
                        case EUnitDistance.Centimeter:
                            decimals = 3;
                            break;
                        case EUnitDistance.Millimeter:
                            decimals = 3;
                            break;
                        case EUnitDistance.Foot:
                        case EUnitDistance.FeetIn:
                            decimals = 2;
                            break;
                        case EUnitDistance.Inch:
                            decimals = 4;
                            break;
                        case EUnitDistance.Yard:
                            decimals = 3;
                            break;
                    }
                    break;
            }

            if (Double.IsNaN(locValue) || Double.IsInfinity(locValue))
            {
                return Double.NaN;
            }
            return CommonRound(locValue, decimals);
        }

        /// <summary>
        /// Gets the localized value of a distance for the cad engineers.
        /// Cad engineers want distances with always 6 digits after unless in feet/inch
        /// feet/inch are in one engineering field (ft, in, frac 1/16, ...) and can have up to two digits after the decimal
        /// </summary>
        /// <param name="p_Distance"></param>
        /// <param name="p_Type"></param>
        /// <returns></returns>
        public double GetLocalizedCadDistance(double p_Distance, EResultValueType p_Type)
        {
            double locValue = _Units.GetLocalizedValue(p_Distance, p_Type);

            int decimals = 3;
            switch (p_Type)
            {
                case EResultValueType.eDistance:
                    switch (CConfiguration.Instance.UserSettings.UnitDistance)
                    {
                        case EUnitDistance.Meter:
                            decimals = 6; // 1e-06 m
                            break;
                        case EUnitDistance.Centimeter:
                            decimals = 4; // 1e-04 cm
                            break;
                        case EUnitDistance.Millimeter:
                            decimals = 3; // 0.001 mm
                            break;
                        case EUnitDistance.Foot:
                            decimals = 6; // 1e-06 ft
                            break;
                        case EUnitDistance.Inch:
                            decimals = 5; // 1e-05 in
                            break;
                        case EUnitDistance.FeetIn:
                            decimals = 6; // 1e-06 ft
                            break;
                        case EUnitDistance.Yard:
                            decimals = 6; // 1e-06 yd
                            break;
                    }
                    break;

                case EResultValueType.eAngle:
                    decimals = 6;
                    break;
            }

            if (Double.IsNaN(locValue) || Double.IsInfinity(locValue))
            {
                return Double.NaN;
            }
            return CommonRound(locValue, decimals);
        }

        private double CommonRound(double p_Value, int p_Decimals)
        {
            // note: using common matlab example [-0.5 0.5] -> [-1 1]

            int sign = Math.Sign(p_Value);
            double digit = Math.Pow(10, p_Decimals);
            double precisionValue = Math.Floor(Math.Abs(p_Value) * digit + 0.5);
            
            return sign * precisionValue / digit;
        }

        /// <summary>
        /// Adds the unit.
        /// </summary>
        /// <param name="p_FormattedValue">The p_ formatted value.</param>
        /// <returns></returns>
        private string AddUnit(string p_FormattedValue, bool p_IsV)
        {
            string oldValue = p_FormattedValue;
            EResultValueType angleUnit = p_IsV ? EResultValueType.eSlope : EResultValueType.eAngle;

            if (oldValue == "NaN") //The value to format is not valid
            {
                oldValue = "−−−";
            }
            
            if (angleUnit == EResultValueType.eSlope && CConfiguration.Instance.UserSettings.UnitSlope == EUnitSlope.ONE_TO_N)
            {
                if (oldValue.StartsWith("−") && !oldValue.EndsWith("−"))
                {   //"−σ" -> "−xx,x%", "−σ" -> "−1σ:999"
                    oldValue = "−" + _Units.GetLocalizedUnit(EResultValueType.eSlope, false) + oldValue.Remove(0, 1);
                }
                else
                {
                    oldValue = _Units.GetLocalizedUnit(angleUnit, false) + oldValue;
                }
            }
            else
            {
                oldValue = oldValue + _Units.GetLocalizedUnit(angleUnit, false, false);
            }

            return oldValue;
        }

        public CultureInfo GetCultureInfo()
        {
            _CultureInfo.NumberFormat.NumberDecimalSeparator = CConfiguration.Instance.UserSettings.DecimalSeparator ==
                EDecimalSeparator.Comma ? "," : ".";
            return _CultureInfo;
        }
        #endregion

        #region get localized string
        /// <summary>
        /// Gets the localized turn angle.
        /// </summary>
        /// <param name="p_Angle">The turn angle.</param>
        /// <returns>the localized turn angle value with turn angle unit</returns>
        public string GetLocalizedTurnAngle(double p_Angle)
        {
            string unit = GetLocalizedTurnAngleUnit();
            return _Units.GetLocalizedValue(p_Angle, EResultValueType.eAngle).ToString(GetCultureInfo()) + unit;
        }

        /// <summary>
        /// Gets the localized turn angle unit.
        /// </summary>
        /// <returns>the localized turn angle unit.</returns>
        public string GetLocalizedTurnAngleUnit()
        {
            string oldUnit = _Units.GetLocalizedUnit(EResultValueType.eAngle, false);
            if (CConfiguration.Instance.UserSettings.UnitAngle == EUnitAngle.DMS)
            {
                oldUnit = _Units.GetLocalizedUnit(EUnitAngle.BACON, false);
            }

            return oldUnit;
		}

        /// <summary>
        /// Gets the localized date.
        /// </summary>
        /// <param name="p_Date">The date.</param>
        /// <returns></returns>
        public string GetLocalizedDate(DateTime p_Date)
        {
            return p_Date.ToString(_DateFormat, DateTimeFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Gets the localized time.
        /// </summary>
        /// <param name="p_Time">The time.</param>
        /// <returns></returns>
        public string GetLocalizedTime(DateTime p_Time, bool p_Compressed)
        {
            string timeFormat = "HH:mm";

            switch (CConfiguration.Instance.UserSettings.TimeFormat)
            {
                case ETimeFormat.Format24hh:
                    timeFormat = "HH:mm";
                    break;
                case ETimeFormat.Format12hh:
                    timeFormat = p_Compressed ? "hh:mm\ntt" : "hh:mmtt";
                    break;
                default:
                    break;
            }

            return p_Time.ToString(timeFormat, DateTimeFormatInfo.InvariantInfo);
        }
        #endregion

        #region flash images
        public Image GetFlashImage(uint p_FlashId)
        {
            return _FlashPopupImages.GetImage(p_FlashId);
        }

        public Image GetAssistantImage(uint p_AssistantId)
        {
            return _AssistantImages.GetImage(p_AssistantId);
        }

        public Image[] GetSliderImages(uint p_SliderId)
        {
            return _SliderImages.GetImages(p_SliderId);
        }

        public Image[] GetGListImages(uint p_GListId)
        {
            return _GListImages.GetImages(p_GListId);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Sets the language to use as current language.
        /// </summary>
        /// <param name="p_Language">the language.</param>
		public void SetLanguage(string p_Language)
		{
			if (_CurrentLanguage != p_Language)
			{
				_CurrentLanguage = p_Language;
				_TextDictionary.ReadLocalizedFile(_CurrentLanguage);
                CConfiguration.Instance.SystemSettings.SetFonts(
                    _TextDictionary.FontFamily, 
                    _TextDictionary.FontSize);
            }
        }

        /// <summary>
        /// Initializes a new instance of the CLocalization class.
        /// </summary>
        private CLocalization()
        {
            _TextUtility = new CTextUtility();
            _CultureInfo = new CultureInfo(string.Empty);
            _TextDictionary = new CTextDictionary();
            _Languages = _TextDictionary.GetLanguages();

            // read the texts
            SetLanguage(CConfiguration.Instance.UserSettings.Language);

            // load units settings
            _Units = new CUnits();

            // read popup texts
            _ErrorPopups = new CPopupDictionary(EPopupType.Error);
            _FlashPopups = new CPopupDictionary(EPopupType.Flash);
            _AdvicePopups = new CPopupDictionary(EPopupType.Advice);
            _ConfirmationPopups = new CPopupDictionary(EPopupType.Confirm);
            _DataPopups = new CPopupDictionary(EPopupType.Data);
            _AssistantPopups = new CPopupDictionary(EPopupType.Assistant);
            _SliderPopups = new CPopupDictionary(EPopupType.Slider);
            _GListPopups = new CPopupDictionary(EPopupType.GList);

            // date format
            _DateFormat = CConfiguration.Instance.SystemSettings.DateFormat;

            // read popup images
            _FlashPopupImages = new CPopupImages("Flash.csv", @"./images/popup/flash");
            _AssistantImages = new CPopupImages("Assistant.csv", @"./images/popup/assistant");
            _SliderImages = new CPopupImages("Slider.csv", @"./images/popup/slider", new int[] { 2, 4 });
            _GListImages = new CPopupImages("GList.csv", @"./images/popup/glist", new int[] { 2, 3, 4, 5 });
        }
        #endregion
	}
}
