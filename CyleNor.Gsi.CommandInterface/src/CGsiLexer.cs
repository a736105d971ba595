/*
 * Splits one GSI command line into tokens with a single token of lookahead. Whitespace other than
 * carriage return is skipped between tokens, and the end of input counts as a terminator. Numbers
 * are integers unless they contain a dot, and letters become commands, one-letter functions or WI
 * word indexes. _index, _currToken and _nextToken carry state between GetToken calls, so Reset
 * must be called before lexing a new string.
 */
using System;
using System.Globalization;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Gsi.CommandInterface
{
  internal class CGsiLexer
  {
    private readonly IFormatProvider _gsiFormatProvider;
    private CGsiToken _currToken;
    private CGsiToken _nextToken;
    private int _index;

    public CGsiToken CurrToken
    {
      get { return _currToken; }
    }

    public CGsiToken NextToken
    {
      get { return _nextToken; }
    }

    public int Index
    {
      get { return _index; }
    }

    public CGsiLexer()
    {
      _gsiFormatProvider = CultureInfo.InvariantCulture;
    }

    public void Reset()
    {
      _currToken = null;
      _nextToken = null;
      _index = 0;
    }

    /// <summary>
    /// The first call after Reset primes the lookahead. Each call then moves the lookahead into the
    /// current token and reads one more. Once the lookahead is a Terminator it is no longer
    /// advanced, so later calls keep returning the terminator.
    /// </summary>
    public CGsiToken GetToken(string input)
    {
      if (_currToken == null && _nextToken == null)
      {
        _nextToken = GetNextToken(input);
      }

      _currToken = _nextToken;

      if (_nextToken.Kind != EGsiCommandToken.Terminator)
      {
        _nextToken = GetNextToken(input);
      }

      return _currToken;
    }

    private CGsiToken GetNextToken(string input)
    {
      CGsiToken result;

      if (_index < input.Length)
      {
        char current;
        do
        {
          current = input[_index];

          // Carriage return is not skipped here, so it can reach the switch and become the
          // terminator.
          if (char.IsWhiteSpace(current) && current != '\r')
          {
            ++_index;
          }
        }
        while (_index < input.Length && char.IsWhiteSpace(current) && current != '\r');

        // Input ending in a whitespace character other than a space, such as a trailing newline or
        // tab, is treated as a terminator. A trailing space falls through to the Whitespace case,
        // which is the only way that token appears.
        if (_index >= input.Length && current != ' ' && char.IsWhiteSpace(current))
        {
          current = '\r';
        }

        switch (current)
        {
          case '.':
            ++_index;
            result = new CGsiToken(EGsiCommandToken.NoSignificance, current, _index);
            break;

          case ' ':
            ++_index;
            result = new CGsiToken(EGsiCommandToken.Whitespace, current, _index);
            break;

          case '\r':
            ++_index;
            result = new CGsiToken(EGsiCommandToken.Terminator, Constants.TERM_CRLF, _index);
            break;

          case '/':
            ++_index;
            result = new CGsiToken(EGsiCommandToken.Separator, current, _index);
            break;

          default:
            if (char.IsLetter(current))
            {
              result = ProcessAlphabeticLetters(input);
            }
            else if (char.IsNumber(current) || current.Equals('+') || current.Equals('-'))
            {
              result = ProcessNumeric(input);
            }
            else
            {
              throw new CExceptionGsiCommandInterface(ID.IdeLexicalError, input, _index);
            }

            break;
        }
      }
      else
      {
        result = new CGsiToken(EGsiCommandToken.Terminator, Constants.TERM_CRLF, _index);
      }

      return result;
    }

    /// <summary>
    /// Reads digits, signs and dots until whitespace, '/', end of input, a '.' followed by another
    /// '.', or a following '+' or '-'. For example, "+12-3" gives the token 12 and then starts a
    /// new token at '-'.
    /// </summary>
    private CGsiToken ProcessNumeric(string input)
    {
      CGsiToken token;
      var currToken = string.Empty;

      char current, next;
      do
      {
        current = input[_index];

        // Get the next char if character is not the last number character before the terminat symbol
        next = GetNextChar(input);

        if (!char.IsWhiteSpace(current) && !current.Equals('/'))
        {
          // In a ".." pair the first dot is not consumed; it is left for the NoSignificance case.
          if (!current.Equals('.') || !next.Equals('.'))
          {
            currToken += current.ToString(CultureInfo.InvariantCulture);
            ++_index;
          }
        }

        if (_index >= input.Length || char.IsWhiteSpace(current) || current.Equals('/') || current.Equals('\r') ||
          (current.Equals('.') && next.Equals('.')))
        {
          break;
        }
      }
      while (!next.Equals('-') && !next.Equals('+'));

      // Any dot makes the value a double parsed with the invariant culture, so "12.5" becomes 12.5
      // and "12" becomes the integer 12.
      if (currToken.Contains("."))
      {
        token = new CGsiToken(EGsiCommandToken.NumberParam, Real(currToken), _index);
      }
      else
      {
        token = new CGsiToken(EGsiCommandToken.NumberParam, Integer(currToken), _index);
      }

      return token;
    }

    /// <summary>
    /// Returns '\0' when no character follows, which matches none of the stop conditions.
    /// </summary>
    private char GetNextChar(string input)
    {
      var next = '\0';

      if (_index + 1 < input.Length)
      {
        next = input[_index + 1];
      }

      return next;
    }

    private CGsiToken ProcessAlphabeticLetters(string input)
    {
      CGsiToken token;
      var currToken = string.Empty;

      char current;
      do
      {
        current = input[_index];

        if (char.IsLetter(current) && !char.IsWhiteSpace(current) && !current.Equals('/'))
        {
          currToken += current.ToString(CultureInfo.InvariantCulture);
          ++_index;
        }
      }
      while (_index < input.Length && (char.IsLetter(current) && !char.IsWhiteSpace(current) && !current.Equals('/')));

      // A single letter followed by more input becomes a Function token. A single letter at the
      // very end of input becomes a Command token instead.
      if (currToken.Length == 1 && _index < input.Length)
      {
        token = new CGsiToken(EGsiCommandToken.Function, currToken, _index);
      }
      else if (currToken.Length >= 1)
      {
        if (currToken == "WI")
        {
          token = WordIndex(input);
        }
        else
        {
          token = new CGsiToken(EGsiCommandToken.Command, currToken, _index);
        }
      }
      else
      {
        throw new CExceptionGsiCommandInterface(ID.IdeLexicalError, input, _index);
      }

      return token;
    }

    /// <summary>
    /// Reads the digits immediately after "WI" as an integer, so "WI11" yields a WordIndex token
    /// with value 11.
    /// </summary>
    private CGsiToken WordIndex(string input)
    {
      var currToken = string.Empty;

      char current;
      do
      {
        current = input[_index];

        if (char.IsNumber(current) && !char.IsWhiteSpace(current) && !current.Equals('/'))
        {
          currToken += current;
          ++_index;
        }
      }
      while (_index < input.Length && (char.IsNumber(current) && !char.IsWhiteSpace(current) && !current.Equals('/')));

      return new CGsiToken(EGsiCommandToken.WordIndex, Integer(currToken), _index);
    }

    private int Integer(string valueStr)
    {
      return Int32.Parse(valueStr);
    }

    private double Real(string valueStr)
    {
      return Double.Parse(valueStr, _gsiFormatProvider);
    }
  }
}
