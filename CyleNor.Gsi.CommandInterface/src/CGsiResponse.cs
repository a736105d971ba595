/*
 * Builds GSI reply strings for executed commands. CGsiResponseBuilder wraps a response's ToGSI
 * text in a CMessage, using the format fixed at construction. The base CGsiResponse encodes only a
 * status: '?' on success, or '@E' or '@W' followed by a three-digit code. CGsiResponseGet writes
 * one GSI16 word for each requested word index and converts stored radians and metres into the
 * units chosen in the user settings. CGsiResponseConf echoes the queried index with its value, and
 * both subclasses check in their constructors that the command kind matches.
 */
using System;
using System.Text;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Tools;

namespace CyleNor.Gsi.CommandInterface
{
    public class CGsiResponseBuilder
    {
        /// <summary>
        /// Format used for every response this builder creates.
        /// </summary>
        private readonly EGsiFormat _format;

        public CGsiResponseBuilder(EGsiFormat format)
        {
            _format = format;
        }

        public CMessage CreateResponse(CGsiResponse reply)
        {
            // The content comes from the response's own ToGSI override, so each subclass decides
            // the text.
            return new CMessage(reply.ToGSI(_format), String.Empty);
        }
    }

 
    public class CGsiResponse
    {
        private readonly EGsiReturnCode _code;
        private readonly ECodeType _type;
        protected CGsiCommand GsiCommand;
        /// <summary>
        /// Shared by all response instances and incremented once for each response built, including
        /// subclass instances through the base constructor.
        /// </summary>
        protected static int ResponseCounter;
        
        public EGsiReturnCode ErrorCode
        {
            get { return _code; }
        }

        public CGsiCommand Command
        {
            get { return GsiCommand; }
        }

        /// <summary>
        /// Shorthand for a successful response with code Ok and type Ok.
        /// </summary>
        public CGsiResponse(CGsiCommand gsiCommand) : this(EGsiReturnCode.Ok, ECodeType.Ok, gsiCommand)
        {
        }

        public CGsiResponse(EGsiReturnCode code, ECodeType type, CGsiCommand gsiCommand)
        {
            GsiCommand = gsiCommand;

            _code = code;
            _type = type;

            ResponseCounter++;
        }

        public static CGsiResponse CreateInvalidCommandWarning(CGsiCommand command)
        {
            return new CGsiResponse(EGsiReturnCode.InvalidCommand, ECodeType.Warning, command);
        }

        public virtual string ToGSI(EGsiFormat format)
        {
            StringBuilder ret = new StringBuilder();

            // A non-Ok code is written as its number in three digits; for example, a code with
            // value 5 and type Error gives '@E005'. Any type other than Error, including Ok, gives
            // '@W'. The format argument is not used here.
            if (_code != EGsiReturnCode.Ok)
            {
                if (_type == ECodeType.Error)
                {
                    ret.Append(String.Format("@E{0:000}", (int)_code));
                }
                else
                {
                    ret.Append(String.Format("@W{0:000}", (int)_code));
                }
            }
            else
            {
                // A successful base response is just '?'.
                ret.Append("?");
            }

            return ret.ToString();
        }

        public override string ToString()
        {
            // Always uses GSI16, so CGsiResponseGet formats here without throwing.
            return ToGSI(EGsiFormat.GSI16);
        }

    }

    public class CGsiResponseGet : CGsiResponse
    {
        private readonly CPair<Object, EGsiInputMode>[] _values;
        private readonly Boolean _compensatorEnabled;
        
        /// <summary>
        /// values must line up with the command's Specs: entry i holds the value for word index i,
        /// and its Second is the input mode written into angle and distance words.
        /// </summary>
        public CGsiResponseGet(CPair<Object, EGsiInputMode>[] values, Boolean compensatorEnabled, CGsiCommand gsiCommand)
            : base(EGsiReturnCode.Ok, ECodeType.Ok, gsiCommand)
        {
            // Rejects commands that are not GET, so ToGsi16 can cast GsiCommand to CGsiCommandGet.
            // A null gsiCommand throws when Kind is read.
            if (gsiCommand.Kind == EGsiCommand.Get)
            {
                _values = values;
                _compensatorEnabled = compensatorEnabled;
            }
            else
            {
                throw new ArgumentException(String.Format("GSI command {0} does not correspond to a GET response", gsiCommand));
            }
        }

        public override string ToGSI(EGsiFormat format)
        {
            // Only GSI16 is produced; any other format throws ArgumentException.
            if (format == EGsiFormat.GSI16)
            {
                return ToGsi16();
            }
            throw new ArgumentException(String.Format("unsupported GSI format requested: {0}", Enum.GetName(typeof(EGsiFormat), format)));
        }

        private string ToGsi16()
        {
            var gsiCommand = (CGsiCommandGet) GsiCommand;
            var response = new StringBuilder();
            // The reply starts with '*', and a space follows each word, so the string ends with a
            // blank.
            response.Append("*");

            // Iterates over Specs; _values needs at least that many entries, or indexing throws.
            for (var i = 0; i < gsiCommand.Specs.Length; i++)
            {
                switch (gsiCommand.Specs[i])
                {
                    case EGsiWordIndex.PointNumber:
                    case EGsiWordIndex.SerialNumber:
                        // Writes the index, four filler dots, '+', then the value padded with
                        // zeros to 16 digits; a word index with value 11 and the value 42 gives
                        // '11....+0000000000000042'. The stored value must be a boxed int for the
                        // unboxing cast.
                        response.AppendFormat("{0}....+{1:0000000000000000}",
                                              (int) gsiCommand.Specs[i], (int) _values[i].First);
                        break;

                    case EGsiWordIndex.InstrumentType:
                        // The string is padded on the left with '0' to 16 characters; a longer
                        // string is kept whole.
                        response.AppendFormat("{0}....+{1}",
                                              (int) gsiCommand.Specs[i], GetGsiInstrumentType(_values[i].First, 16));
                        break;
                    
                    case EGsiWordIndex.HorizontalAngle:
                    case EGsiWordIndex.VerticalAngle:
                    {
                        double gsiValueSource            = (Double)_values[i].First;
                        // The digit after the first dot reflects the compensator flag given at
                        // construction.
                        EGsiAutoIndexInfo autoIndexInfo  = _compensatorEnabled ? EGsiAutoIndexInfo.Operating : EGsiAutoIndexInfo.Off;
                        EGsiInputMode     inputMode      = _values[i].Second;
                        int               unit           = GetGsiAngleUnit();
                        // Angles arrive in radians and are converted to the configured unit, then
                        // scaled by 100000. For example, a right angle in gon is 100, which is
                        // written as 0000000010000000.
                        int               gsiValueTarget = ConvertAngle(gsiValueSource);

                        // Layout: index, '.', auto-index digit, input-mode digit, unit digit,
                        // sign, then 16 digits of the absolute value.
                        response.AppendFormat("{0}.{1}{2}{3}{4}{5:0000000000000000}",
                                              (int) gsiCommand.Specs[i], (int) autoIndexInfo, (int) inputMode,
                                              unit, GetSign(gsiValueTarget), Math.Abs(gsiValueTarget));
                        break;
                    }

                    case EGsiWordIndex.SlopeDistance:
                    case EGsiWordIndex.HorizontalDistance:
                    case EGsiWordIndex.HeightDifference:
                    case EGsiWordIndex.TargetEasting:
                    case EGsiWordIndex.TargetNorthing:
                    case EGsiWordIndex.TargetElevation:
                    case EGsiWordIndex.StationEasting:
                    case EGsiWordIndex.StationNorthing:
                    case EGsiWordIndex.StationElevation:
                    {
                        double gsiValueSource = (Double)_values[i].First;
                        EGsiInputMode inputMode = _values[i].Second;
                        int unit = GetGsiDistanceUnit();
                        // Distances arrive in metres and become thousandths of the configured
                        // unit; 12.3456 m with Meter selected gives 12345.6, which rounds to
                        // 12346.
                        int gsiValueTarget = ConvertDistance(gsiValueSource);

                        // Same layout as an angle word, with '.' in place of the auto-index digit.
                        response.AppendFormat("{0}..{1}{2}{3}{4:0000000000000000}",
                                              (int) gsiCommand.Specs[i],
                                              (int) inputMode, unit, 
                                              GetSign(gsiValueTarget), Math.Abs(gsiValueTarget));
                        break;
                    }

                    case EGsiWordIndex.ReflectorHeight:
                    case EGsiWordIndex.InstrumentHeight:
                    {
                        double gsiValueSource = (Double)_values[i].First;
                        int unit = GetGsiDistanceUnit();
                        int gsiValueTarget = ConvertDistance(gsiValueSource);

                        // Heights carry neither an auto-index nor an input mode, so three dots
                        // come before the unit digit.
                        response.AppendFormat("{0}...{1}{2}{3:0000000000000000}",
                                              (int) gsiCommand.Specs[i], unit,
                                              GetSign(gsiValueTarget), Math.Abs(gsiValueTarget));
                        break;
                    }
                    
                    case EGsiWordIndex.SwVersionApplication:
                        // Only the digits of the version string are kept; '1.2.3' becomes 123.
                        response.AppendFormat("{0}....+{1:0000000000000000}",
                                              (int)gsiCommand.Specs[i], GetSwVersion((String)_values[i].First));
                        break;

                    default:
                        // Any other word index stops the whole reply with ArgumentException, so no
                        // partial string is returned.
                        throw new ArgumentException(
                            String.Format("unsupported word index in GET: WI{0}", (int) gsiCommand.Specs[i]));
                }
                response.Append(' ');
            }

            return response.ToString();
        }

        private String GetGsiInstrumentType(Object value, int totalWidth)
        {
            string s = (String) value;
            return s.PadLeft(totalWidth, '0');
        }

        /// <summary>
        /// A version with no digits leaves an empty string, which Int32.Parse rejects with
        /// FormatException; more digits than an int can hold throw OverflowException.
        /// </summary>
        private int GetSwVersion(String version)
        {
            StringBuilder numbers = new StringBuilder();

            for (int i = 0; i < version.Length;i++ )
            {
                if (Char.IsDigit(version[i]))
                {
                    numbers.Append(version[i]);
                }
            }
            return Int32.Parse(numbers.ToString());
        }

        /// <summary>
        /// Foot and FeetIn both convert to feet; Meter and any other setting keep metres. The
        /// result is in thousandths, rounded half away from zero, so 2.5 thousandths becomes 3 and
        /// -2.5 becomes -3.
        /// </summary>
        private int ConvertDistance(double distanceM)
        {
            double gsiDistanceUnit;
            var unit = CConfiguration.Instance.UserSettings.UnitDistance;
            switch (unit)
            {
                case EUnitDistance.Foot:
                case EUnitDistance.FeetIn:
                    gsiDistanceUnit = CUnitConverter.MeterToFt(distanceM);
                    break;
                case EUnitDistance.Meter:
                default:
                    gsiDistanceUnit = distanceM;
                    break;
            }
            gsiDistanceUnit = gsiDistanceUnit * 1000.0;            
            return (int)Math.Round(gsiDistanceUnit, 0, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Reads the same setting as ConvertDistance, so the unit digit matches the scaled value.
        /// </summary>
        private int GetGsiDistanceUnit()
        {
            int unit;
            var selectedUnit = CConfiguration.Instance.UserSettings.UnitDistance;
            switch (selectedUnit)
            {
                case EUnitDistance.Foot:
                case EUnitDistance.FeetIn:
                    unit = (int)EGsiUnit.Feet;
                    break;
                case EUnitDistance.Meter:
                default:
                    unit = (int)EGsiUnit.Meter;
                    break;
            }
            return unit;
        }

        /// <summary>
        /// Zero gets '+'.
        /// </summary>
        private char GetSign(int value)
        {
            if (value < 0)
            {
                return '-';
            }
            return '+';
        }

        /// <summary>
        /// GRADIAN converts with RadToGon; BACON, DMS and any other setting use RadToGrad, and
        /// GetGsiAngleUnit reports DegreeDecimal for them.
        /// </summary>
        private int ConvertAngle(double p_Angle)
        {
            double convertedAngle;
            var unit = CConfiguration.Instance.UserSettings.UnitAngle;
            switch (unit)
            {
                case EUnitAngle.GRADIAN:
                    convertedAngle = CUnitConverter.RadToGon(p_Angle);
                    break;
                case EUnitAngle.BACON:
                case EUnitAngle.DMS:
                default:
                    convertedAngle = CUnitConverter.RadToGrad(p_Angle);
                    break;
            }
            convertedAngle = convertedAngle * 100000.0;
            return (int)Math.Round(convertedAngle, 0, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Reads the same setting as ConvertAngle, so the unit digit matches the scaled value.
        /// </summary>
        private int GetGsiAngleUnit()
        {
            int unit;
            var selectedUnit = CConfiguration.Instance.UserSettings.UnitAngle;
            switch (selectedUnit)
            {
                case EUnitAngle.GRADIAN:
                    unit = (int)EGsiUnit.Gon;
                    break;
                case EUnitAngle.BACON:
                case EUnitAngle.DMS:
                default:
                    unit = (int)EGsiUnit.DegreeDecimal;
                    break;
            }
            return unit;
        }
    }

    /// <summary>
    /// Answers a CONF query with the queried word index and its value.
    /// </summary>
    public class CGsiResponseConf : CGsiResponse
    {
        private readonly Int32 _value;
        
        public CGsiResponseConf(Int32 value, CGsiCommand gsiCommand)
            : base(EGsiReturnCode.Ok, ECodeType.Ok, gsiCommand)
        {
            // Rejects any command whose kind is not Conf, so ToGSI can cast it to CGsiCommandConf.
            if (gsiCommand.Kind == EGsiCommand.Conf)
            {
                _value = value;
            }
            else
            {
                throw new ArgumentException(String.Format("GSI command {0} does not correspond to a CONF response", gsiCommand));
            }
        }

        public override string ToGSI(EGsiFormat format)
        {
            var gsiCommand = (CGsiCommandConf) GsiCommand;
            // Ignores format and writes 'index/value', each part at least four digits; index 30
            // with value 7 gives '0030/0007', and a negative value gets a leading '-'.
            return String.Format("{0:0000}/{1:0000}", (int) gsiCommand.Spec, _value);            
        }  
    }
}
