/*
 * Holds one lexer token, made up of its kind, raw value and input position, and converts the raw
 * value on demand into the type each grammar rule needs. The conversions cover numbers, word
 * indices, units, function letters and command words. Conversions to enums check the value against
 * the enum's defined members and report failures as CExceptionGsiCommandInterface with the token
 * position. The parser lets these exceptions propagate up to GetCommand.
 */
using System;
using EGsi = CyleNor.Gsi.CommandInterface.EGsiCommandToken;

namespace CyleNor.Gsi.CommandInterface
{
    internal class CGsiToken
    {
        #region member fields

        private readonly EGsi _kind;
        private readonly int _position;
        /// <summary>
        /// Every getter converts this value again on each call; no result is cached.
        /// </summary>
        private readonly object _value;

        #endregion

        #region properties

        public EGsi Kind
        {
            get { return _kind; }
        }

        public int Length
        {
            get { return _position; }
        }

        #endregion

        #region construction

        public CGsiToken(EGsi kind, object value, int position)
        {
            _kind = kind;
            _value = value;
            _position = position;
        }

        #endregion

        #region public methods

        public Double GetDoubleValue()
        {
            return Convert.ToDouble(_value);
        }

        public int GetIntValue()
        {
            return Convert.ToInt32(_value);
        }

        /// <summary>
        /// The int conversion runs before the try, so a value that cannot become an Int32
        /// propagates Convert's own exception. Numbers that are not members, such as 72, raise
        /// IdeInvalidWordIndex at the token position.
        /// </summary>
        public EGsiWordIndex GetWordIndexValue(String input)
        {
            var intValue = GetIntValue();
            try
            {
                if (!Enum.IsDefined(typeof (EGsiWordIndex), (EGsiWordIndex) intValue))
                {
                    throw new CExceptionGsiCommandInterface(ID.IdeInvalidWordIndex, input, _position);
                }
                return (EGsiWordIndex) intValue;
            }
            catch
            {
                throw new CExceptionGsiCommandInterface(ID.IdeInvalidWordIndex, input, _position);
            }
        }

        /// <summary>
        /// Only 0 to 3 are defined, so 3 gives DegreeDecimal while 5 raises IdeInvalidUnit.
        /// </summary>
        public EGsiUnit GetUnitValue(String input)
        {
            var intValue = GetIntValue();
            try
            {
                if (!Enum.IsDefined(typeof (EGsiUnit), (EGsiUnit) intValue))
                {
                    throw new CExceptionGsiCommandInterface(ID.IdeInvalidUnit, input, _position);
                }
                return (EGsiUnit) intValue;
            }
            catch
            {
                throw new CExceptionGsiCommandInterface(ID.IdeInvalidUnit, input, _position);
            }
        }

        /// <summary>
        /// Searches the EGsiFunctionKind members for one whose byte value, cast to char, equals the
        /// token character, so 'A' yields AbsolutePolar. The match is case-sensitive, so 'a' is not
        /// found. Conversion errors and a missing match both raise IdeInvalidFunction, which makes
        /// the initial Immediate only a placeholder.
        /// </summary>
        public EGsiFunctionKind GetFunctionValue(String input)
        {
            var function = EGsiFunctionKind.Immediate;
            var found = false;
            try
            {
                var charValue = Convert.ToChar(_value);
                var values = (EGsiFunctionKind[]) Enum.GetValues(typeof (EGsiFunctionKind));
                for (var i = 0; (i < values.Length) && (!found); i++)
                {
                    var functionChar = (char) values[i];
                    if (functionChar == charValue)
                    {
                        function = values[i];
                        found = true;
                    }
                }
            }
            catch
            {
                throw new CExceptionGsiCommandInterface(ID.IdeInvalidFunction, input, _position);
            }
            if (!found)
            {
                throw new CExceptionGsiCommandInterface(ID.IdeInvalidFunction, input, _position);
            }
            return function;
        }

        public int GetErrorValue()
        {
            return Convert.ToInt32(_value);
        }


        /// <summary>
        /// Maps the command word by exact, case-sensitive comparison: the letters a, x and b select
        /// the power commands, and the upper-case words select the rest. An unknown word raises
        /// IdeCommandUnsupported with the word as input and its length as position, so STOP reports
        /// position 4.
        /// </summary>
        public EGsiCommand GetCommandValue()
        {
            EGsiCommand gsiCommand;
            var commandValue = Convert.ToString(_value);
            if (commandValue == "a")
            {
                gsiCommand = EGsiCommand.PowerOn;
            }
            else if (commandValue == "x")
            {
                gsiCommand = EGsiCommand.PowerOnSilent;
            }
            else if (commandValue == "b")
            {
                gsiCommand = EGsiCommand.PowerOff;
            }
            else if (commandValue == "SET")
            {
                gsiCommand = EGsiCommand.Set;
            }
            else if (commandValue == "CONF")
            {
                gsiCommand = EGsiCommand.Conf;
            }
            else if (commandValue == "PUT")
            {
                gsiCommand = EGsiCommand.Put;
            }
            else if (commandValue == "GET")
            {
                gsiCommand = EGsiCommand.Get;
            }
            else if (commandValue == "POSIT")
            {
                gsiCommand = EGsiCommand.Posit;
            }
            else if (commandValue == "CFACE")
            {
                gsiCommand = EGsiCommand.Cface;
            }
            else
            {
                throw new CExceptionGsiCommandInterface(ID.IdeCommandUnsupported, commandValue, commandValue.Length);
            }
            return gsiCommand;
        }

        #endregion
    }
}
