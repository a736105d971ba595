/*
 * Turns one GSI command line into a CGsiCommand by recursive descent over the lexer's tokens.
 * GetCommand resets the lexer and reads the command word. Through Command it then picks Set, Conf,
 * Put, Get or Posit from the shape of the tokens that follow, and each of these hands its values
 * to CGsiCommandBuilder. Every rule reads the current token through CurrToken, peeks one ahead
 * through NextToken and advances with GetToken, so the lexer's position is shared by all methods
 * of one parse. Errors are thrown as CExceptionGsiCommandInterface carrying the input and lexer
 * index, and GetCommand turns them into a command.
 */
using System;
using EGsiFSM = CyleNor.Gsi.CommandInterface.EGsiCommandToken;

namespace CyleNor.Gsi.CommandInterface
{
    /// <summary>
    /// parser implementing a recursive descent;
    /// output is a GSI command
    /// </summary>
    public class CGsiParser
    {
        #region member fields

        /// <summary>
        /// One lexer and one builder serve every parse; the lexer keeps position state between
        /// calls, so one parser must not work on two inputs at the same time.
        /// </summary>
        private readonly CGsiLexer _lexer;
        private readonly CGsiCommandBuilder _commandBuilder;

        #endregion

        #region construction

        public CGsiParser()
        {
            _lexer = new CGsiLexer();
            _commandBuilder = new CGsiCommandBuilder();
        }

        #endregion

        #region public methods

        public CGsiCommand GetCommand(String input)
        {
            try
            {

                // Reset runs before the first GetToken of each parse, so state left from the
                // previous input does not carry into this one.
                _lexer.Reset();
                var token = _lexer.GetToken(input);
                // Only a command word may start a line; any other first token falls through to the
                // syntax error below.
                if (token.Kind.Equals(EGsiFSM.Command))
                {
                    // A separator after the command word means a parameter list follows, while a
                    // terminator means the command takes no parameters.
                    if (_lexer.NextToken.Kind.Equals(EGsiFSM.Separator))
                    {
                        // dispose Command token and separator token
                        _lexer.GetToken(input);
                        _lexer.GetToken(input);
                        // After the two GetToken calls, CurrToken sits on the first parameter,
                        // which is where Command expects it on entry.
                        return Command(input, token.GetCommandValue());
                    }
                    if (_lexer.NextToken.Kind.Equals(EGsiFSM.Terminator))
                    {
                        // Commands without parameters go straight to the builder, and the
                        // terminator is not consumed.
                        return _commandBuilder.CreateCommand(input,token.GetCommandValue());
                    }
                    throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
                }
                throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
            }
            catch (Exception e)
            {
                // Every exception, whether a syntax error or a failed conversion, is built into a
                // command from the input and the exception, so parse errors reach callers as a
                // command object rather than as a throw.
                return _commandBuilder.CreateCommand(input, e);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Chooses the grammar branch from the first parameter token. A word index, or a plain
        /// number read as one, leads to Set when a separator follows, to Conf when a terminator
        /// follows, and to Put after one or more NoSignificance tokens. A function letter followed
        /// by a separator leads to Get when a word index comes next and to Posit otherwise.
        /// </summary>
        private CGsiCommand Command(String input, EGsiCommand gsiCommand)
        {
            CGsiCommand command;
            var token = _lexer.CurrToken;
            if (token.Kind.Equals(EGsiFSM.WordIndex) ||
                token.Kind.Equals(EGsiFSM.NumberParam)
                )
            {
                // Raises IdeInvalidWordIndex when the number is no EGsiWordIndex member: 70 is
                // accepted as Rs232Baudate, but 72 is not.
                var wordIndex = token.GetWordIndexValue(input);
                _lexer.GetToken(input);
                if (_lexer.CurrToken.Kind.Equals(EGsiFSM.Separator))
                {
                    _lexer.GetToken(input);
                    command = Set(input, wordIndex);
                }
                else if(_lexer.CurrToken.Kind.Equals(EGsiFSM.Terminator))
                {
                    command = Conf(input, wordIndex);
                }
                else if (_lexer.CurrToken.Kind.Equals(EGsiFSM.NoSignificance))
                {
                    // Skips every consecutive NoSignificance token, so Put starts on the first
                    // token after them.
                    do
                    {
                        _lexer.GetToken(input);
                    } while (_lexer.CurrToken.Kind.Equals(EGsiFSM.NoSignificance));
                    command = Put(input, wordIndex);
                }
                else
                {
                    throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
                }
            }
            else if (token.Kind.Equals(EGsiFSM.Function))
            {
                var function = token.GetFunctionValue(input);
                _lexer.GetToken(input);
                if (_lexer.CurrToken.Kind.Equals(EGsiFSM.Separator))
                {
                    _lexer.GetToken(input);
                    if (_lexer.CurrToken.Kind.Equals(EGsiFSM.WordIndex))
                    {
                        // Get fills this list through recursion, adding one word index per call.
                        var wordIndices = new System.Collections.Generic.List<EGsiWordIndex>();
                        command = Get(input, function, ref wordIndices);
                    }
                    else
                    {
                        // Any token that is not a word index is left to Posit, which accepts only
                        // two numbers and raises a syntax error for anything else.
                        command = Posit(input, function);
                    }
                }
                else
                {
                    throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
                }
            }
            else
            {
                throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
            }
            return command;
        }

        /// <summary>
        /// Collects a separator-delimited list of word indices that ends in a terminator. Example:
        /// for WordIndex 21, Separator, WordIndex 22, Terminator, the first call adds
        /// HorizontalAngle and skips two tokens. The second call adds VerticalAngle, sees the
        /// terminator and builds a GET with both indices. A word index followed by anything else
        /// raises a syntax error at the lexer index.
        /// </summary>
        private CGsiCommand Get(String input, EGsiFunctionKind function, ref System.Collections.Generic.List<EGsiWordIndex> wordIndices)
        {
            if (_lexer.CurrToken.Kind.Equals(EGsiFSM.WordIndex) && _lexer.NextToken.Kind.Equals(EGsiFSM.Terminator))
            {
                var wordIndex = _lexer.CurrToken.GetWordIndexValue(input);
                wordIndices.Add(wordIndex);
                return _commandBuilder.CreateCommandGet(input, function, wordIndices);
            }
            if (_lexer.CurrToken.Kind.Equals(EGsiFSM.WordIndex) && _lexer.NextToken.Kind.Equals(EGsiFSM.Separator))
            {
                var wordIndex = _lexer.CurrToken.GetWordIndexValue(input);
                wordIndices.Add(wordIndex);
                //dispose sep. token
                _lexer.GetToken(input);
                // The two calls move past the current word index and the separator onto the next
                // list item.
                _lexer.GetToken(input);
                return Get(input, function, ref wordIndices);
            }
            throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
        }
  
        /// <summary>
        /// Accepts exactly NumberParam, Separator, NumberParam, Terminator and passes both numbers
        /// as doubles to CreateCommandPosit; any other shape raises a syntax error at the current
        /// lexer index.
        /// </summary>
        private CGsiCommand Posit(String input, EGsiFunctionKind function)
        {
            if (_lexer.CurrToken.Kind.Equals(EGsiFSM.NumberParam) &&
                _lexer.NextToken.Kind.Equals(EGsiFSM.Separator))
            {
                var value1 = _lexer.CurrToken.GetDoubleValue();
                //dispose separator token
                _lexer.GetToken(input);
                _lexer.GetToken(input);
                if (_lexer.CurrToken.Kind.Equals(EGsiFSM.NumberParam) &&
                    _lexer.NextToken.Kind.Equals(EGsiFSM.Terminator))
                {
                    var value2 = _lexer.CurrToken.GetDoubleValue();
                    return _commandBuilder.CreateCommandPosit(input, function, value1, value2);
                }
                throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
            }
            throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
        }

        /// <summary>
        /// The value must be a single number directly followed by the terminator; it is read as an
        /// int through GetIntValue.
        /// </summary>
        private CGsiCommand Set(String input, EGsiWordIndex wordIndex)
        {
            CGsiCommand command;
            if (_lexer.CurrToken.Kind.Equals(EGsiFSM.NumberParam) &&
                _lexer.NextToken.Kind.Equals(EGsiFSM.Terminator)
                )
            {
                var value = _lexer.CurrToken.GetIntValue();
                command = _commandBuilder.CreateCommandSet(input, wordIndex, value);
            }
            else
            {
                throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
            }
            return command;
        }

        /// <summary>
        /// Needs no further check, because Command calls it only when the terminator directly
        /// follows the word index.
        /// </summary>
        private CGsiCommand Conf(String input, EGsiWordIndex wordIndex)
        {
            return _commandBuilder.CreateCommandConf(input, wordIndex);
        }

        /// <summary>
        /// Expects two numbers after the filler tokens. The first is read as an EGsiUnit (0 to 3,
        /// otherwise IdeInvalidUnit) and the second as an int value. A single number followed by
        /// the terminator raises a syntax error, as does any other shape.
        /// </summary>
        private CGsiCommand Put(String input, EGsiWordIndex wordIndex)
        {
            CGsiCommand command;
            if (_lexer.CurrToken.Kind.Equals(EGsiFSM.NumberParam) &&
                _lexer.NextToken.Kind.Equals(EGsiFSM.NumberParam)
                )
            {
                var unit = _lexer.CurrToken.GetUnitValue(input);
                // Moves onto the second number, which the lookahead has already found to be a
                // NumberParam.
                _lexer.GetToken(input);
                if (_lexer.CurrToken.Kind.Equals(EGsiFSM.NumberParam))
                {
                    var value = _lexer.CurrToken.GetIntValue();
                    command = _commandBuilder.CreateCommandPut(input, wordIndex, unit, value);
                }
                else
                {
                    throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
                }
            }
            else if(_lexer.CurrToken.Kind.Equals(EGsiFSM.NumberParam) &&
                _lexer.NextToken.Kind.Equals(EGsiFSM.Terminator))
            {
                throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
            }
            else
            {
                throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, input, _lexer.Index);
            }
            return command;
        }

        #endregion
    }
}
