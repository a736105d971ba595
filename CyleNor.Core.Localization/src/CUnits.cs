using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Core.Configuration;

namespace CyleNor.Core.Localization
{
    /// <summary>
    /// LTPS Localization System - Units Class
    /// </summary>
    /// <remarks>
    /// provides transformations with ratio in regard to defined unit for:
    /// - angles
    /// - distances
    /// - slope
    /// </remarks>
    public class CUnits
    {
        #region constants
        private readonly List<int> _ValidDenominators = new List<int>() { 2, 4, 8, 16, 32 };
        private const string _FootInchPattern = @"^([0-9]+)(\'(([0-9]{1,2})(\""(([0-9]{1,2})/([0-9]{1,2}))?)?)?)?$";
        private const string _InchPattern = @"^([0-9]+)(\""(([0-9]{1,2})/([0-9]{1,2}))?)?$";

        #endregion

        #region methods
        /// <summary>
        /// Gets the Locale depending culture info format provider.
        /// </summary>
        /// <returns>The calculated format provider.</returns>
        public static CultureInfo GetFormatProvider()
        {
            // culture neutral format with the decimal separator taken from the user settings
            char sep = (CConfiguration.Instance.UserSettings.DecimalSeparator == EDecimalSeparator.Point) ?
                '.' : ',';
            CultureInfo fp = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            fp.NumberFormat.NumberDecimalSeparator = string.Empty + sep;
            return fp;
        }

        /// <summary>
        /// Returns the angle value based on the defined unit from setting.
        /// </summary>
        /// <param name="p_AngleRad">The angle value [rad].</param>
        /// <param name="p_Unit">The unit defined as target unit.</param>
        /// <returns>Angle value depending on unit system [rad].</returns>
        public double GetLocalizedValue(double p_AngleRad, EUnitAngle p_Unit)
        {
            switch (p_Unit)
            {
                case EUnitAngle.BACON:
                case EUnitAngle.DMS:
                    return CUnitConverter.RadToGrad(p_AngleRad);
                case EUnitAngle.GRADIAN:
                    return CUnitConverter.RadToGon(p_AngleRad);
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Returns the distance value based on the defined unit from setting.
        /// </summary>
        /// <param name="p_Distance">The distance value [m].</param>
        /// <param name="p_Unit">The unit as base for the calculation.</param>
        /// <returns>Distance value depending on unit system [m].</returns>
        public double GetLocalizedValue(double p_Distance, EUnitDistance p_Unit)
        {
            switch (p_Unit)
            {
                case EUnitDistance.Meter:
                    return p_Distance;
                case EUnitDistance.Centimeter:
                    return CUnitConverter.MeterToCm(p_Distance);
                case EUnitDistance.Millimeter:
                    return CUnitConverter.MeterToMm(p_Distance);
                case EUnitDistance.Foot:
                case EUnitDistance.FeetIn:
                    return CUnitConverter.MeterToFt(p_Distance);
                case EUnitDistance.Inch:
                    return CUnitConverter.MeterToIn(p_Distance);
                case EUnitDistance.Yard:
                    return CUnitConverter.MeterToYd(p_Distance);
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Returns the slope value based on the defined unit from setting.
        /// </summary>
        /// <param name="p_AngleRad">The slope value [rad].</param>
        /// <param name="p_Unit">The unit as base for the calculation.</param>
        /// <returns>Slope value depending on unit system [rad].</returns>
        public double GetLocalizedValue(double p_AngleRad, EUnitSlope p_Unit)
        {
            if ((CConfiguration.Instance.UserSettings.Horizon == EHorizon.STANDARD))
            {
                p_AngleRad = Math.PI / 2 - p_AngleRad;
            }
            switch (p_Unit)
            {
                case EUnitSlope.PERCENT:
                    return CUnitConverter.RadToSlopePercent(p_AngleRad);
                case EUnitSlope.DEG_MIN_SEC:
                case EUnitSlope.BACON:
                    return CUnitConverter.RadToGrad(p_AngleRad);
                case EUnitSlope.GRADIAN:
                    return CUnitConverter.RadToGon(p_AngleRad);
                case EUnitSlope.ONE_TO_N:
                    return CUnitConverter.RadToSlope1toN(p_AngleRad);
                case EUnitSlope.INCH_FEET:
                    return CUnitConverter.RadToSlopeInToFt(p_AngleRad);
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Gets the localized volume value based on Distance Unit as base.
        /// </summary>
        /// <param name="p_Volume">The volume value [m³].</param>
        /// <param name="p_Unit">The distance unit.</param>
        /// <returns>Volume value depending on unit system [m³].</returns>
        public double GetLocalizedVolumeValue(double p_Volume, EUnitDistance p_Unit)
        {
            switch (p_Unit)
            {
                case EUnitDistance.Meter:
                case EUnitDistance.Centimeter:
                    return p_Volume;
                case EUnitDistance.Millimeter:
                    return CUnitConverter.CuMeterToLiter(p_Volume);
                case EUnitDistance.Foot:
                case EUnitDistance.FeetIn:
                case EUnitDistance.Inch:
                    return CUnitConverter.CuMeterToCuFt(p_Volume);
                case EUnitDistance.Yard:
                    return CUnitConverter.CuMeterToCuYd(p_Volume);
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Gets the localized area value based on Distance Unit as base.
        /// </summary>
        /// <param name="p_Area">The value of the area [m²].</param>
        /// <param name="p_Unit">The distance unit.</param>
        /// <returns>Area value depending on unit system [m²].</returns>
        public double GetLocalizedAreaValue(double p_Area, EUnitDistance p_Unit)
        {
            switch (p_Unit)
            {
                case EUnitDistance.Meter:
                case EUnitDistance.Centimeter:
                case EUnitDistance.Millimeter:
                    return p_Area;
                case EUnitDistance.Foot:
                case EUnitDistance.FeetIn:
                case EUnitDistance.Inch:
                    return CUnitConverter.SqMeterToSqFt(p_Area);
                case EUnitDistance.Yard:
                    return CUnitConverter.SqMeterToSqYd(p_Area);
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Gets the localized value based on Value Type as base.
        /// </summary>
        /// <param name="p_Value">The value.</param>
        /// <param name="p_ValueType">The value type.</param>
        /// <returns>The value depending on unit.</returns>
        public double GetLocalizedValue(double p_Value, EResultValueType p_ValueType)
        {
            switch (p_ValueType)
            {
                case EResultValueType.eAngle:
                    return GetLocalizedValue(p_Value, CConfiguration.Instance.UserSettings.UnitAngle);
                case EResultValueType.eDistance:
                    return GetLocalizedValue(p_Value, CConfiguration.Instance.UserSettings.UnitDistance);
                case EResultValueType.eSlope:
                    return GetLocalizedValue(p_Value, CConfiguration.Instance.UserSettings.UnitSlope);
                case EResultValueType.eArea:
                    return GetLocalizedAreaValue(p_Value, CConfiguration.Instance.UserSettings.UnitDistance);
                case EResultValueType.eVolume:
                    return GetLocalizedVolumeValue(p_Value, CConfiguration.Instance.UserSettings.UnitDistance);
                default:
                    return double.NaN;
            }
        }

        /// <summary>
        /// Gets the formated value based on Value Type as base.
        /// </summary>
        /// <param name="p_Value">The value.</param>
        /// <param name="p_ValueType">The values type.</param>
        /// <param name="p_AsciiOnly">Flag indicating if only ascii characters are needed.</param>
        /// <returns>The formated value with unit string.</returns>
        public string GetFormattedValue(double p_Value, EResultValueType p_ValueType, bool p_AsciiOnly)
        {
            string formattedValue;
            string minus = p_AsciiOnly ? "-" : "−";

            if (double.IsNaN(p_Value) || double.IsInfinity(p_Value))
            {
                formattedValue = minus + minus + minus;
            }
            else
            {
                formattedValue = FormatValue(p_Value, p_ValueType, minus);
            }

            if (formattedValue.Equals("NaN"))
            {
                formattedValue = minus + minus + minus;
            }


            if (p_ValueType.Equals(EResultValueType.eSlope) && CConfiguration.Instance.UserSettings.UnitSlope.Equals(EUnitSlope.ONE_TO_N))
            {
                if (formattedValue.StartsWith(minus) && !(formattedValue.EndsWith(minus)))
                {
                    formattedValue = minus + GetLocalizedUnit(p_ValueType, p_AsciiOnly) + formattedValue.Remove(0, 1);
                }
                else
                {
                    formattedValue = GetLocalizedUnit(p_ValueType, p_AsciiOnly) + formattedValue;
                }
            }
            else
            {
                formattedValue += GetLocalizedUnit(p_ValueType, false, p_AsciiOnly);
            }

            return formattedValue;
        }

        /// <summary>
        /// Gets the formated string value based on Value Type as base (Deprecated - will be replaced by Wildcard).
        /// </summary>
        /// <param name="p_Value">The value.</param>
        /// <param name="p_ValueType">The values type.</param>
        /// <returns>The formated value with unit string.</returns>
        public string GetFormattedValue(double p_Value, EResultValueType p_ValueType)
        {
            return GetFormattedValue(p_Value, p_ValueType, false);
        }

        /// <summary>
        /// Gets the formatted text value based on Value Type as base (Ascii Formatting adapted for LU).
        /// </summary>
        /// <param name="p_Value">The value.</param>
        /// <param name="p_ValueType">The values type.</param>
        /// <param name="p_AsciiOnly">Flag indicating if only ascii characters are needed.</param>
        /// <returns>The formated ascii value without unit string.
        /// Only needed for special text outputs (Statistics, ...)</returns>
        public string GetFormattedTextValue(double p_Value, EResultValueType p_ValueType, bool p_AsciiOnly)
        {
            string formattedValue;
            string minus = p_AsciiOnly ? "-" : "−";

            if (double.IsNaN(p_Value))
            {
                formattedValue = minus + minus + minus;
            }
            else
            {
                formattedValue = FormatValue(p_Value, p_ValueType, minus);
            }

            if (formattedValue.Equals("NaN"))
            {
                formattedValue = minus + minus + minus;
            }

            formattedValue = formattedValue.Replace(minus, "-");
            formattedValue = formattedValue.Replace("±", "+/-");
            return formattedValue;
        }

        /// <summary>
        /// Gets the formatted text value based on Value Type as base (Ascii Formatting adapted for LU).
        /// </summary>
        /// <param name="p_Value">The value.</param>
        /// <param name="p_ValueType">The values type.</param>
        /// <returns>
        /// The formated ascii value without unit string.
        /// Only needed for special text outputs (Statistics, ...)
        /// </returns>
        public string GetFormattedTextValue(double p_Value, EResultValueType p_ValueType)
        {
            return GetFormattedTextValue(p_Value, p_ValueType, false);
        }

        /// <summary>
        /// Gets the formatted input value for dimension / length measurement tasks based with a fixed decimal digits limit.
        /// </summary>
        /// <param name="p_Value">The value in meter (m).</param>
        /// <returns>
        /// Returns a string that represents the input value in metric units, when metric units are used as unit system, or
        /// in US units using feet and inch when US units are used.
        /// </returns>
        /// <remarks>
        /// Task input dialogs require a value that can be deligitimated back without any loss, fractions are not accepted.
        /// The precision is taken from the standard (m->mm|cm, ft->in).
        /// </remarks>
        public string GetFormattedDimensionValue(double p_Value)
        {
            EUnitDistance unit = CConfiguration.Instance.UserSettings.UnitDistance;
            double localizedValue = GetLocalizedValue(p_Value, unit);
            string formatString = string.Empty;
            switch (unit)
            {
                case EUnitDistance.Meter:
                    formatString = "F3";
                    break;
                case EUnitDistance.Centimeter:
                    formatString = "F1";
                    break;
                case EUnitDistance.Millimeter:
                    formatString = "F0";
                    break;
                case EUnitDistance.Foot:
                    formatString = "F3";
                    break;
                case EUnitDistance.Yard:
                    formatString = "F3";
                    break;
            }
            if (formatString == string.Empty)
            { // do not continue with a badly formatted distance, use the default formatting
                return GetFormattedValue(p_Value, EResultValueType.eDistance);
            }
            return localizedValue.ToString(formatString, GetFormatProvider());
        }

        /// <summary>
        /// Gets the delocalized value.
        /// </summary>
        /// <param name="p_Value">The p_ value.</param>
        /// <param name="p_ValueType">Type of the p_ value.</param>
        /// <returns>The delocalized value of given unit value string.</returns>
        public double GetDelocalizedValue(string p_Value, EResultValueType p_ValueType)
        {
            CultureInfo fp = GetFormatProvider();
            double localizedValue = 0;

            switch (p_ValueType)
            {
                case EResultValueType.eAngle:
                    switch (CConfiguration.Instance.UserSettings.UnitAngle)
                    {
                        case EUnitAngle.BACON:
                        case EUnitAngle.DMS:
                            double grad = double.Parse(p_Value, fp);
                            localizedValue = CUnitConverter.GradToRad(grad);
                            break;
                        case EUnitAngle.GRADIAN:
                            double gon = double.Parse(p_Value, fp);
                            localizedValue = CUnitConverter.GonToRad(gon);
                            break;
                        default:
                            break;
                    }
                    break;
                case EResultValueType.eDistance:
                    switch (CConfiguration.Instance.UserSettings.UnitDistance)
                    {
                        case EUnitDistance.Meter:
                            double meters = double.Parse(p_Value, fp);
                            localizedValue = meters;
                            break;
                        case EUnitDistance.Centimeter:
                            double cm = double.Parse(p_Value, fp);
                            localizedValue = CUnitConverter.CmToMeter(cm);
                            break;
                        case EUnitDistance.Millimeter:
                            double mm = double.Parse(p_Value, fp);
                            localizedValue = CUnitConverter.MmToMeter(mm);
                            break;
                        case EUnitDistance.Foot:
                            double ft = double.Parse(p_Value, fp);
                            localizedValue = CUnitConverter.FtToMeter(ft);
                            break;
                        case EUnitDistance.FeetIn:
                        case EUnitDistance.Inch:
                            localizedValue = ParseAndDelocalizeImperialDistance(p_Value, CConfiguration.Instance.UserSettings.UnitDistance, fp);
                            break;
                        case EUnitDistance.Yard:
                            double yd = double.Parse(p_Value, fp);
                            localizedValue = CUnitConverter.YdToMeter(yd);
                            break;
                        default:
                            break;
                    }
                    break;
                case EResultValueType.eSlope:
                    // Slope values must always be based on degrees and are based on their output value as well when calculated
                    // So no recalculation must take place.
                    break;
                default:
                    break;
            }
            return localizedValue;
        }

        /// <summary>
        /// Parses the user input of an imperial distance according to the given unit, 
        /// deligitimates the value into a distance in [m] using the culture info.
        /// </summary>
        /// <param name="p_Value">The user's distance input.</param>
        /// <param name="p_Unit">The unit the distance is parsed from.</param>
        /// <param name="p_FormatProvider">The culture info, which should be use for the result's decimal separator (independant from the given input).</param>
        /// <returns>The distance value deligitimated as a double in [m].</returns>
        /// <exception cref="ArgumentException">If the given distance unit is not EUnitDistance.FeetIn or EUnitDistance.Inch.</exception>
        public double ParseAndDelocalizeImperialDistance(string p_Value, EUnitDistance p_Unit, CultureInfo p_FormatProvider)
        {
            double delocalizedValue = Double.NaN;

            double feet = Double.NaN;
            double inch = Double.NaN;

            if (p_Unit == EUnitDistance.FeetIn)
            {
                if (this.IsFootInchFraction(p_Value))
                {
                    feet = ParseFootValue(p_Value);
                }
                else if (this.IsInchFraction(p_Value))
                {
                    inch = ParseInchValue(p_Value);
                }
                else if (!Double.TryParse(p_Value, System.Globalization.NumberStyles.Float, p_FormatProvider, out feet))
                {
                    feet = Double.NaN;
                }
            }
            else if (p_Unit == EUnitDistance.Inch)
            {
                if (this.IsInchFraction(p_Value))
                {
                    inch = ParseInchValue(p_Value);
                }
                else if (this.IsFootInchFraction(p_Value))
                {
                    feet = ParseFootValue(p_Value);
                }
                else if (!Double.TryParse(p_Value, System.Globalization.NumberStyles.Float, p_FormatProvider, out inch))
                {
                    inch = Double.NaN;
                }
            }
            else
            {
                throw new ArgumentException();
            }

            if (!Double.IsNaN(feet))
            {
                delocalizedValue = CUnitConverter.FtToMeter(feet);
            }
            else if (!Double.IsNaN(inch))
            {
                delocalizedValue = CUnitConverter.InToMeter(inch);
            }

            return delocalizedValue;
        }

        /// <summary>
        /// Checks whether the user input string is a valid imperial distance (ft, ft'in" or in").
        /// </summary>
        /// <param name="p_UserInput">The text input.</param>
        /// <returns>True if the user input contains a valid distance value, false if the input cannot or should not be parsed as a distance value.</returns>
        public bool IsValidImperialDistance(string p_UserInput)
        {
            double feet = 0;
            return this.IsFootInchFraction(p_UserInput) || this.IsInchFraction(p_UserInput) || Double.TryParse(p_UserInput, System.Globalization.NumberStyles.Float, GetFormatProvider(), out feet);
        }

        /// <summary>
        /// Parses the user input for a foot distance.
        /// </summary>
        /// <param name="p_UserInput">The text input.</param>
        /// <returns>The parsed valued converted to feet [ft].</returns>
        public double ParseFootValue(string p_UserInput)
        {
            double val = Double.NaN;

            string posNumber;
            double sign = this.GetSign(p_UserInput, out posNumber);

            Regex regex = new Regex(_FootInchPattern);

            if (regex.IsMatch(posNumber))
            {
                int foot;
                int inch;
                int numerator;
                int denominator;

                this.GetFootValues(posNumber, out foot, out inch, out numerator, out denominator);

                if (CheckFootInchValues(foot, inch, numerator, denominator))
                {
                    if (denominator > 0)
                    {
                        val = sign * (foot + (inch + (double)numerator / denominator) / 12);
                    }
                    else
                    {
                        val = sign * (foot + (inch / 12.0));
                    }
                }
            }
            return val;

        }

        /// <summary>
        /// Parses the user input for a inch distance.
        /// </summary>
        /// <param name="p_UserInput">The text input.</param>
        /// <returns>The parsed valued converted to inch [in].</returns>
        public double ParseInchValue(string p_UserInput)
        {
            double val = Double.NaN;

            string posNumber;
            double sign = this.GetSign(p_UserInput, out posNumber);

            Regex regex = new Regex(_InchPattern);

            if (regex.IsMatch(posNumber))
            {
                int inch;
                int numerator;
                int denominator;

                this.GetInchValues(posNumber, out inch, out numerator, out denominator);

                if (CheckFootInchValues(0, inch, numerator, denominator))
                {
                    if (denominator > 0)
                    {
                        val = sign * (inch + ((double)numerator / denominator));
                    }
                    else
                    {
                        val = sign * inch;
                    }
                }
            }

            return val;
        }


        /// <summary>
        /// Checks the foot / inch values for validity.
        /// </summary>
        /// <param name="p_Foot">The foot part.</param>
        /// <param name="p_Inch">The inch part.</param>
        /// <param name="p_Numerator">The numerator.</param>
        /// <param name="p_Denominator">The denominator.</param>
        /// <returns>True if all the values are valid and match the Format w<sup>i<sub>z/n</sub></sup> for example: 1' 2 3/16". False if one of the values is out of range or invalid (like 2ft 8in).</returns>
        private bool CheckFootInchValues(int p_Foot, int p_Inch, int p_Numerator, int p_Denominator)
        {
            bool result =
                ((p_Foot != 0) && (p_Inch > 11)) || (p_Numerator > 0) && (!_ValidDenominators.Contains(p_Denominator) || !(p_Numerator < p_Denominator));
            return !result;
        }

        /// <summary>
        /// Safely retrieves a value from a string array using an index and returns a control integer (0) if the index is out of bounds.
        /// </summary>
        /// <param name="p_Splits">The string array, the value is taken from.</param>
        /// <param name="p_Index">The index, which represents the value.</param>
        /// <returns>The value at the given index, or 0 if the index is out of bounds.</returns>
        private int GetSplitValue(string[] p_Splits, int p_Index)
        {
            int value = 0;
            if (p_Index < p_Splits.Length)
            {
                int.TryParse(p_Splits[p_Index], out value);
            }
            return value;
        }

        /// <summary>
        /// Searches for a minus sign at the start of the string, removes it, and returns 1 for a positive number, or -1 for a negative one.
        /// </summary>
        /// <param name="p_UserInput">The text input.</param>
        /// <param name="p_PosNumber">The positive number with all leading minus signs removed.</param>
        /// <returns>1 if the parsed number is positive, -1 if it is negative.</returns>
        private double GetSign(string p_UserInput, out string p_PosNumber)
        {
            p_PosNumber = p_UserInput;
            double sign = 1;
            if (p_UserInput.StartsWith("-"))
            {
                p_PosNumber = p_PosNumber.Remove(0, "-".Length);
                sign = -1;
            }
            else if (p_UserInput.StartsWith("−"))
            {
                p_PosNumber = p_PosNumber.Remove(0, "−".Length);
                sign = -1;
            }
            return sign;
        }

        /// <summary>
        /// Extracts the foot / inch / fraction parts out of a string in x'y z/w" format, including the sign and the surounding " chars.
        /// </summary>
        /// <param name="p_PosNumber">The input string, the values are extracted from.</param>
        /// <param name="p_Foot">The foot value.</param>
        /// <param name="p_Inch">The inch value.</param>
        /// <param name="p_Numerator">The numerator of the fracture part.</param>
        /// <param name="p_Denominator">The fracture's denominator.</param>
        private void GetFootValues(string p_PosNumber, out int p_Foot, out int p_Inch, out int p_Numerator, out int p_Denominator)
        {
            Regex footInchRegex = new Regex(_FootInchPattern);
            string[] resultSplits = footInchRegex.Split(p_PosNumber);
            p_Foot = this.GetSplitValue(resultSplits, 1);
            p_Inch = GetSplitValue(resultSplits, 4);
            p_Numerator = GetSplitValue(resultSplits, 7);
            p_Denominator = GetSplitValue(resultSplits, 8);
        }

        /// <summary>
        /// Extracts the inch / fraction parts out of a string in x z/w" format, including the sign and the surounding " chars.
        /// </summary>
        /// <param name="p_PosNumber">The input string, the values are extracted from.</param>
        /// <param name="p_Inch">The inch value.</param>
        /// <param name="p_Numerator">The numerator of the fracture part.</param>
        /// <param name="p_Denominator">The fracture's denominator.</param>
        private void GetInchValues(string p_PosNumber, out int p_Inch, out int p_Numerator, out int p_Denominator)
        {
            Regex inchRegex = new Regex(_InchPattern);
            string[] resultSplits = inchRegex.Split(p_PosNumber);
            p_Inch = this.GetSplitValue(resultSplits, 1);
            p_Numerator = GetSplitValue(resultSplits, 4);
            p_Denominator = GetSplitValue(resultSplits, 5);
        }

        /// <summary>
        /// Checks whether the user input matches the Format: (-)w<sup>i<sub>z/n</sub></sup> like 4'8 13/16".
        /// </summary>
        /// <param name="p_UserInput">The text input.</param>
        /// <returns>True if the input matches the format mentioned above.</returns>
        public bool IsFootInchFraction(string p_UserInput)
        {
            string posNumber;
            this.GetSign(p_UserInput, out posNumber);

            Regex regex = new Regex(_FootInchPattern);

            if (regex.IsMatch(posNumber))
            {
                int foot;
                int inch;
                int numerator;
                int denominator;

                this.GetFootValues(posNumber, out foot, out inch, out numerator, out denominator);

                return CheckFootInchValues(foot, inch, numerator, denominator);
            }

            return false;
        }

        /// <summary>
        /// Checks whether the user input matches the Format: (-)i<sup>z/n</sup> 4 3/8".
        /// </summary>
        /// <param name="p_UserInput">The text input.</param>
        /// <returns>True if the input matches the format mentioned above.</returns>
        public bool IsInchFraction(string p_UserInput)
        {
            string posNumber;
            this.GetSign(p_UserInput, out posNumber);

            Regex regex = new Regex(_InchPattern);

            if (regex.IsMatch(posNumber))
            {
                int inch;
                int numerator;
                int denominator;

                this.GetInchValues(posNumber, out inch, out numerator, out denominator);

                return CheckFootInchValues(0, inch, numerator, denominator);
            }

            return false;
        }

        /// <summary>
        /// Returns the Delocalized Aligner Step based on the system settings.
        /// </summary>
        /// <returns>The Delocalized value to stay constant at and to use for calculations.</returns>
        public double GetDelocalizedAlignerStep()
        {
            switch (CConfiguration.Instance.UserSettings.UnitDistance)
            {
                case EUnitDistance.Meter:
                case EUnitDistance.Centimeter:
                case EUnitDistance.Millimeter:
                    return CConfiguration.Instance.SystemSettings.ProjectorMoveGridStep;
                case (EUnitDistance.Foot):
                case (EUnitDistance.FeetIn):
                case (EUnitDistance.Inch):
                case (EUnitDistance.Yard):
                    return CUnitConverter.FtToMeter(CConfiguration.Instance.SystemSettings.ProjectorMoveGridStepFt);
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Gets the delocalized value.
        /// </summary>
        /// <param name="p_Value">The p_ value.</param>
        /// <param name="p_ValueType">Type of the p_ value.</param>
        /// <returns>The delocalized value of given unit value.</returns>
        public double GetDelocalizedValue(double p_Value, EResultValueType p_ValueType)
        {
            double localizedValue = 0;

            switch (p_ValueType)
            {
                case EResultValueType.eAngle:
                    switch (CConfiguration.Instance.UserSettings.UnitAngle)
                    {
                        case EUnitAngle.BACON:
                        case EUnitAngle.DMS:
                            localizedValue = CUnitConverter.GradToRad(p_Value);
                            break;
                        case EUnitAngle.GRADIAN:
                            localizedValue = CUnitConverter.GonToRad(p_Value);
                            break;
                        default:
                            break;
                    }
                    break;

                case EResultValueType.eDistance:
                    switch (CConfiguration.Instance.UserSettings.UnitDistance)
                    {
                        case EUnitDistance.Meter:
                            localizedValue = p_Value;
                            break;
                        case EUnitDistance.Centimeter:
                            localizedValue = CUnitConverter.CmToMeter(p_Value);
                            break;
                        case EUnitDistance.Millimeter:
                            localizedValue = CUnitConverter.MmToMeter(p_Value);
                            break;
                        case EUnitDistance.Foot:
                        case EUnitDistance.FeetIn:
                            localizedValue = CUnitConverter.FtToMeter(p_Value);
                            break;
                        case EUnitDistance.Inch:
                            localizedValue = CUnitConverter.InToMeter(p_Value);
                            break;
                        case EUnitDistance.Yard:
                            localizedValue = CUnitConverter.YdToMeter(p_Value);
                            break;
                        default:
                            break;
                    }
                    break;

                case EResultValueType.eSlope:
                    // Slope values must always be based on degrees and are based on their output value as well when calculated
                    // So no recalculation must take place.
                    break;
                default:
                    break;
            }
            return localizedValue;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Zeroes the signless.
        /// </summary>
        /// <param name="p_FormattedValue">The p_ formatted value.</param>
        /// <param name="p_Minus">The p_ minus.</param>
        /// <returns>The signless zero string.</returns>
        /// <remarks>
        /// Currently in .NET a formatted 0 which gets a minus applied will be shown as "-0". We do not want to have this 
        /// behavior, because 0 should be 0 (or 0cm/0inch/0ft, or 0%, etc.), the problem is, that the "-" is part of the format
        /// and not of the formatted value itself, so we have to find the minus and remove it, if there is a value of zero behind
        /// the minus. If we find a value between 1 and 9 in the number sequence, we can ignore this minus and return the value
        /// as if it was not found, which is regarded as a result of a conversion.
        /// </remarks>
        internal string SignlessZero(string p_FormattedValue, string p_Minus)
        {
            if ((p_FormattedValue.Length > p_Minus.Length) && (p_FormattedValue.Substring(0, p_Minus.Length) == p_Minus))
            {
                for (int i = p_Minus.Length; i < p_FormattedValue.Length; i++)
                {
                    if ((p_FormattedValue[i] >= '1') && (p_FormattedValue[i] <= '9'))
                    { // great, we found a conversion, which means something else must have been 0, let that minus alone!
                        return p_FormattedValue;
                    }
                }
            }
            else
            { // sanity: if empty, or not containing a minus, return the string
                return p_FormattedValue;
            }
            // hmm seems like we did not find a conversion, so the minus has to be removed (will accidentially happen with 0.0 or 0 0 or 0' 0" 0/16 and whatnot)
            return p_FormattedValue.Substring(p_Minus.Length);
        }

        /// <summary>
        /// Formats the value.
        /// </summary>
        /// <param name="p_Value">The p_ value.</param>
        /// <param name="p_ValueType">Type of the p_ value.</param>
        /// <param name="p_MinusSymbol">The minus symbol as a string. Normally "-", but may be changed into "-" or "−" if the ascii chars are to be used.</param>
        /// <returns>The formatted value (excluding the unit).</returns>
        private string FormatValue(double p_Value, EResultValueType p_ValueType, string p_MinusSymbol)
        {
            string ret = string.Empty;
            string format;
            CultureInfo fp = GetFormatProvider();

            switch (p_ValueType)
            {
                case EResultValueType.eAngle:
                    EUnitAngle angleUnit = CConfiguration.Instance.UserSettings.UnitAngle;
                    switch (angleUnit)
                    {
                        case EUnitAngle.BACON:
                            format = "{0:0.0000;" + p_MinusSymbol + "0.0000;0.0000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.RadToGrad(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitAngle.GRADIAN:
                            format = "{0:0.0000;" + p_MinusSymbol + "0.0000;0.0000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.RadToGon(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitAngle.DMS:
                            ret = this.FormatGradMinSec(CUnitConverter.RadToGrad(p_Value), false);
                            break;
                    }
                    break;

                case EResultValueType.eDistance:
                    EUnitDistance distanceUnit = CConfiguration.Instance.UserSettings.UnitDistance;
                    switch (distanceUnit)
                    {
                        case EUnitDistance.Meter:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, p_Value), p_MinusSymbol);
                            break;
                        case EUnitDistance.Centimeter:
                            format = "{0:0.0;" + p_MinusSymbol + "0.0;0.0}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.MeterToCm(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitDistance.Millimeter:
                            format = "{0:0;" + p_MinusSymbol + "0;0}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.MeterToMm(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitDistance.Foot:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.MeterToFt(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitDistance.Inch:
                            ret = this.FormatInchFracInch(CUnitConverter.MeterToIn(p_Value), true, false, p_MinusSymbol);
                            break;
                        case EUnitDistance.FeetIn:
                            ret = this.FormatFeetInchFracInch(CUnitConverter.MeterToFt(p_Value), true, false, p_MinusSymbol);
                            break;
                        case EUnitDistance.Yard:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.MeterToYd(p_Value)), p_MinusSymbol);
                            break;
                        default:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            break;
                    }
                    break;

                case EResultValueType.eSlope:
                    EHorizon horizon = CConfiguration.Instance.UserSettings.Horizon;
                    if (horizon == EHorizon.STANDARD)
                    {
                        // Zenith angle = 90° - Slope Angle!
                        p_Value = Math.PI / 2 - p_Value;
                        if (p_Value <= -Math.PI && p_Value >= (-3 * Math.PI) / 2)
                        {
                            p_Value += 2 * Math.PI;
                        }
                    }
                    EUnitSlope slopeUnit = CConfiguration.Instance.UserSettings.UnitSlope;
                    switch (slopeUnit)
                    {
                        case EUnitSlope.PERCENT:
                            format = "{0:0.00;" + p_MinusSymbol + "0.00;0.00}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.RadToSlopePercent(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitSlope.DEG_MIN_SEC:
                            format = "{0:0.0000;" + p_MinusSymbol + "0.0000;0.0000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.RadToGrad(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitSlope.BACON:
                            ret = this.FormatGradMinSec(CUnitConverter.RadToGrad(p_Value), false);
                            break;
                        case EUnitSlope.GRADIAN:
                            format = "{0:0.0000;" + p_MinusSymbol + "0.0000;0.0000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.RadToGon(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitSlope.INCH_FEET:
                            format = "{0:0.00;" + p_MinusSymbol + "0.00;0.00}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.RadToSlopeInToFt(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitSlope.ONE_TO_N:
                            format = "{0:0.00;" + p_MinusSymbol + "0.00;0.00}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.RadToSlope1toN(p_Value)), p_MinusSymbol);
                            break;
                        default:
                            format = "{0:+0.000;" + p_MinusSymbol + "0.000;0.000}";
                            break;
                    }
                    break;

                case EResultValueType.eArea:
                    EUnitDistance unitDistance = CConfiguration.Instance.UserSettings.UnitDistance;
                    switch (unitDistance)
                    {
                        case EUnitDistance.Meter:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, p_Value), p_MinusSymbol);
                            break;
                        case EUnitDistance.Centimeter:
                            format = "{0:0.0000;" + p_MinusSymbol + "0.0000;0.0000}";
                            ret = SignlessZero(string.Format(fp, format, p_Value), p_MinusSymbol);
                            break;
                        case EUnitDistance.Millimeter:
                            format = "{0:0.0000;" + p_MinusSymbol + "0.0000;0.0000}";
                            ret = SignlessZero(string.Format(fp, format, p_Value), p_MinusSymbol);
                            break;
                        case EUnitDistance.Foot:
                        case EUnitDistance.FeetIn:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.SqMeterToSqFt(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitDistance.Inch:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.SqMeterToSqFt(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitDistance.Yard:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.SqMeterToSqYd(p_Value)), p_MinusSymbol);
                            break;
                    }
                    break;

                case EResultValueType.eVolume:
                    EUnitDistance u = CConfiguration.Instance.UserSettings.UnitDistance;
                    switch (u)
                    {
                        case EUnitDistance.Meter:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, p_Value), p_MinusSymbol);
                            break;
                        case EUnitDistance.Centimeter:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, p_Value), p_MinusSymbol);
                            break;
                        case EUnitDistance.Millimeter:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.CuMeterToLiter(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitDistance.Foot:
                        case EUnitDistance.FeetIn:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.CuMeterToCuFt(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitDistance.Inch:
                            format = "{0:0.0000;" + p_MinusSymbol + "0.0000;0.0000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.CuMeterToCuFt(p_Value)), p_MinusSymbol);
                            break;
                        case EUnitDistance.Yard:
                            format = "{0:0.000;" + p_MinusSymbol + "0.000;0.000}";
                            ret = SignlessZero(string.Format(fp, format, CUnitConverter.CuMeterToCuYd(p_Value)), p_MinusSymbol);
                            break;
                    }
                    break;

                default:
                    break;
            }

            return ret;
        }
        #endregion

        #region unit methods
        /// <summary>
        /// Gets the localized (or culture specific) unit.
        /// </summary>
        /// <param name="p_AngleUnit">The p_ angle unit.</param>
        /// <param name="p_AsciiOnly">if set to true no unicode symbols are wanted.</param>
        /// <returns>The culture neutral unit string.</returns>
        public string GetLocalizedUnit(EUnitAngle p_AngleUnit, bool p_AsciiOnly)
        {
            string ret;
            switch (p_AngleUnit)
            {
                case EUnitAngle.BACON:
                    ret = p_AsciiOnly ? "deg" : "°";
                    break;
                case EUnitAngle.GRADIAN:
                    ret = "g";
                    break;
                case EUnitAngle.DMS:
                    ret = "\"";
                    break;
                default:
                    ret = CConfiguration.Instance.UserSettings.UnitAngle.ToString();
                    break;
            }
            return ret;
        }


        /// <summary>
        /// Gets the localized (or culture specific) unit.
        /// </summary>
        /// <param name="p_Distance">The p_ distance.</param>
        /// <returns>The culture neutral unit string.</returns>
        public string GetLocalizedUnit(EUnitDistance p_Distance)
        {
            string ret;
            switch (p_Distance)
            {
                case EUnitDistance.Meter:
                    ret = "m";
                    break;
                case EUnitDistance.Centimeter:
                    ret = "cm";
                    break;
                case EUnitDistance.Millimeter:
                    ret = "mm";
                    break;
                case EUnitDistance.Foot:
                    ret = "ft";
                    break;
                case EUnitDistance.Inch:
                    ret = string.Empty;
                    break;
                case EUnitDistance.FeetIn:
                    ret = string.Empty;
                    break;
                case EUnitDistance.Yard:
                    ret = "yd";
                    break;
                default:
                    ret = CConfiguration.Instance.UserSettings.UnitDistance.ToString();
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Gets the localized (or culture specific) unit.
        /// </summary>
        /// <param name="p_Slope">The p_ slope.</param>
        /// <param name="p_AsciiOnly">if set to true no unicode symbols are wanted.</param>
        /// <returns>The culture neutral unit string.</returns>
        public string GetLocalizedUnit(EUnitSlope p_Slope, bool p_AsciiOnly)
        {
            string ret;
            switch (p_Slope)
            {
                case EUnitSlope.PERCENT:
                    ret = "%";
                    break;
                case EUnitSlope.DEG_MIN_SEC:
                    ret = p_AsciiOnly ? "deg" : "°";
                    break;
                case EUnitSlope.BACON:
                    ret = "\"";
                    break;
                case EUnitSlope.ONE_TO_N:
                    ret = "1:";
                    break;
                case EUnitSlope.INCH_FEET:
                    ret = "in/ft";
                    break;
                case EUnitSlope.GRADIAN:
                    ret = "g";
                    break;
                default:
                    ret = CConfiguration.Instance.UserSettings.UnitSlope.ToString();
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Gets the localized (or culture specific) area unit.
        /// </summary>
        /// <param name="p_DistanceUnit">The distance unit.</param>
        /// <param name="p_AsciiOnly">if set to true no unicode symbols are wanted.</param>
        /// <returns>The culture neutral unit string.</returns>
        public string GetLocalizedAreaUnit(EUnitDistance p_DistanceUnit, bool p_AsciiOnly)
        {
            string ret = string.Empty;
            switch (p_DistanceUnit)
            {
                case EUnitDistance.Meter:
                case EUnitDistance.Centimeter:
                case EUnitDistance.Millimeter:
                    ret = p_AsciiOnly ? "m2" : "m²";
                    break;
                case EUnitDistance.Foot:
                case EUnitDistance.FeetIn:
                case EUnitDistance.Inch:
                    ret = p_AsciiOnly ? "ft2" : "ft²";
                    break;
                case EUnitDistance.Yard:
                    ret = p_AsciiOnly ? "yd2" : "yd²";
                    break;
            }
            return ret;
        }


        /// <summary>
        /// Gets the localized (or culture specific) volume unit.
        /// </summary>
        /// <param name="p_DistanceUnit">The distance unit.</param>
        /// <param name="p_AsciiOnly">if set to true no unicode symbols are wanted.</param>
        /// <returns>The culture neutral unit string.</returns>
        public string GetLocalizedVolumeUnit(EUnitDistance p_DistanceUnit, bool p_AsciiOnly)
        {
            string ret = string.Empty;
            switch (p_DistanceUnit)
            {
                case EUnitDistance.Meter:
                case EUnitDistance.Centimeter:
                    ret = p_AsciiOnly ? "m3" : "m³";
                    break;
                case EUnitDistance.Millimeter:
                    ret = "l";
                    break;
                case EUnitDistance.Foot:
                case EUnitDistance.FeetIn:
                case EUnitDistance.Inch:
                    ret = p_AsciiOnly ? "ft3" : "ft³";
                    break;
                case EUnitDistance.Yard:
                    ret = p_AsciiOnly ? "yd3" : "yd³";
                    break;
            }
            return ret;
        }


        /// <summary>
        /// Gets the localized unit.
        /// </summary>
        /// <param name="p_ValueType">The p_ value type.</param>
        /// <param name="p_AsciiOnly">if set to true no unicode symbols are wanted.</param>
        /// <returns>The culture neutral unit string.</returns>
        public string GetLocalizedUnit(EResultValueType p_ValueType, bool p_AsciiOnly)
        {
            return this.GetLocalizedUnit(p_ValueType, true, p_AsciiOnly);
        }

        /// <summary>
        /// Gets the localized (or culture specific) unit.
        /// </summary>
        /// <param name="p_ValueType">The p_ value type.</param>
        /// <param name="p_Simplified">if set to true simplified units are used.</param>
        /// <param name="p_AsciiOnly">if set to true no unicode symbols are wanted.</param>
        /// <returns>The culture neutral unit string.</returns>
        public string GetLocalizedUnit(EResultValueType p_ValueType, bool p_Simplified, bool p_AsciiOnly)
        {
            string ret = string.Empty;
            switch (p_ValueType)
            {
                case EResultValueType.eAngle:
                    if (p_Simplified && ((CConfiguration.Instance.UserSettings.UnitAngle) == (EUnitAngle.DMS)))
                    {
                        ret = p_AsciiOnly ? "deg" : "°";
                    }
                    else
                    {
                        ret = this.GetLocalizedUnit(CConfiguration.Instance.UserSettings.UnitAngle, p_AsciiOnly);
                    }
                    break;
                case EResultValueType.eDistance:
                    if (p_Simplified && ((CConfiguration.Instance.UserSettings.UnitDistance) == (EUnitDistance.FeetIn)))
                    {
                        ret = "ft";
                    }
                    else if (p_Simplified && ((CConfiguration.Instance.UserSettings.UnitDistance) == (EUnitDistance.Inch)))
                    {
                        ret = "in";
                    }
                    else
                    {
                        ret = this.GetLocalizedUnit(CConfiguration.Instance.UserSettings.UnitDistance);
                    }
                    break;
                case EResultValueType.eSlope:
                    ret = this.GetLocalizedUnit(CConfiguration.Instance.UserSettings.UnitSlope, p_AsciiOnly);
                    break;
                case EResultValueType.eArea:
                    ret = this.GetLocalizedAreaUnit(CConfiguration.Instance.UserSettings.UnitDistance, p_AsciiOnly);
                    break;
                case EResultValueType.eVolume:
                    ret = this.GetLocalizedVolumeUnit(CConfiguration.Instance.UserSettings.UnitDistance, p_AsciiOnly);
                    break;
            }
            return ret;
        }

        #region Formatting
        /// <summary>
        /// Formats the feet inch frac inch.
        /// </summary>
        /// <param name="p_Value">The p_ value.</param>
        /// <param name="p_Simplify">if set to true simplifiy the fraction part in inch.</param>
        /// <param name="p_PlusSign">if set to true display plus (+).</param>
        /// <param name="p_MinusSymbol">The string that represents the additive inverse (normally "-" or "−").</param>
        /// <returns>The formatted string in ft inch.</returns>
        public string FormatFeetInchFracInch(double p_Value, bool p_Simplify, bool p_PlusSign, string p_MinusSymbol)
        {
            // round to 1/16 inch (value in feet)
            p_Value = Math.Round(p_Value / (1.0 / (16 * 12))) / (16 * 12);

            StringBuilder sb = new StringBuilder();
            if (p_Value < -0.00001)
            {
                sb.Append(p_MinusSymbol);
                p_Value = Math.Abs(p_Value);
            }
            else if (p_PlusSign)
            {
                sb.Append("+");
            }
            double tmp = Math.Truncate(p_Value);
            sb.Append(tmp.ToString());
            sb.Append("'");
            double inch = Math.Round((p_Value - tmp) * 12 * 16) / 16;
            tmp = Math.Truncate(inch);
            sb.Append(tmp.ToString("00"));
            sb.Append("\"");
            double frac = Math.Truncate((inch - tmp) * 16);
            tmp = Math.Truncate(frac);
            if (p_Simplify)
            {
                if (tmp > 0)
                {
                    switch ((int)tmp)
                    {
                        case 2:
                        case 6:
                        case 10:
                        case 14:
                            sb.Append((tmp / 2).ToString() + "/8");
                            break;
                        case 4:
                        case 12:
                            sb.Append((tmp / 4).ToString() + "/4");
                            break;
                        case 8:
                            sb.Append((tmp / 8).ToString() + "/2");
                            break;
                        default:
                            sb.Append(tmp.ToString() + "/16");
                            break;
                    }
                }
            }
            else
            {
                sb.Append(tmp.ToString("00") + "/16");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats the inch frac inch.
        /// </summary>
        /// <param name="p_Value">The p_ value.</param>
        /// <param name="p_Simplify">if set to true simplify the fraction part (ie. 8/32" to 1/4").</param>
        /// <param name="p_PlusSign">if set to true display plus (+).</param>
        /// <param name="p_MinusSymbol">The string that represents the additive inverse (normally "-" or "−").</param>
        /// <returns>The formatted string in inch.</returns>
        public string FormatInchFracInch(double p_Value, bool p_Simplify, bool p_PlusSign, string p_MinusSymbol)
        {
            // round to 1/32 inch (value in inch)
            p_Value = Math.Round(p_Value * 32) / 32;

            StringBuilder sb = new StringBuilder();
            if (p_Value < -0.00001)
            {
                sb.Append(p_MinusSymbol);
                p_Value = Math.Abs(p_Value);
            }
            else if (p_PlusSign)
            {
                sb.Append("+");
            }
            double tmp = Math.Truncate(p_Value);
            sb.Append(tmp.ToString());
            sb.Append("\"");
            double frac = Math.Truncate((p_Value - tmp) * 32);
            tmp = Math.Truncate(frac);
            if (p_Simplify)
            {
                if (tmp > 0)
                {
                    switch ((int)tmp)
                    {
                        case 2:
                        case 6:
                        case 10:
                        case 14:
                        case 18:
                        case 22:
                        case 26:
                        case 30:
                            sb.Append((tmp / 2).ToString() + "/16");
                            break;
                        case 4:
                        case 12:
                        case 20:
                        case 28:
                            sb.Append((tmp / 4).ToString() + "/8");
                            break;
                        case 8:
                        case 24:
                            sb.Append((tmp / 8).ToString() + "/4");
                            break;
                        case 16:
                            sb.Append((tmp / 16).ToString() + "/2");
                            break;
                        default:
                            sb.Append(tmp.ToString() + "/32");
                            break;
                    }
                }
            }
            else
            {
                sb.Append(tmp.ToString("00") + "/32");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats the grad min sec.
        /// </summary>
        /// <param name="p_Value">The p_ value.</param>
        /// <param name="p_PlusSign">if set to true display plus (+).</param>
        /// <returns>The formatted string in degree minute second.</returns>
        public string FormatGradMinSec(double p_Value, bool p_PlusSign)
        {
            StringBuilder sb = new StringBuilder();
            if (p_Value < 0)
            {
                sb.Append("−");
            }
            else if (p_PlusSign)
            {
                sb.Append("+");
            }
            p_Value = Math.Abs(p_Value);
            int ret = (int)Math.Truncate(p_Value);
            double minuteDecimal = (p_Value - ret) * 60;
            int retMinute = (int)Math.Truncate(minuteDecimal);
            double secondDecimal = (minuteDecimal - retMinute) * 60;
            int retSecond = (int)Math.Round(secondDecimal);
            if (retSecond == 60)
            {
                retSecond = 0;
                retMinute++;
            }
            if (retMinute == 60)
            {
                retMinute = 0;
                ret++;
            }
            sb.Append(ret.ToString());
            sb.Append("°");
            sb.Append(retMinute.ToString("00"));
            sb.Append("'");
            sb.Append(retSecond.ToString("00"));
            return sb.ToString();
        }
        #endregion	
        #endregion
    }
}
