/*
 * Splits one command or response line into tokens and offers one token of lookahead. CLexer walks
 * the string with a shared index, skips whitespace and picks a scanner from the first character:
 * command words, numbers, ':' separators, '!' acknowledgements, '#' strings and '@E' error
 * numbers. End of input gives a terminator. CToken holds the kind, the value as an object and a
 * position, with typed getters and a mapping from command words to ECommand. Reset must come
 * before a new string, since the index and both tokens carry over between calls.
 */
using System;
using System.Globalization;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
	public class CToken
	{
		private ETokenKind _Kind;

		private int _Position;

		private object _Value;

		public ETokenKind Kind
		{
			get
			{
				return _Kind;
			}
		}

		/// <summary>
		/// Returns the position stored by the constructor.
		/// </summary>
		public int Length
		{
			get
			{
				return _Position;
			}
		}

		public CToken(ETokenKind p_Kind, object p_Value, int p_Position)
		{
			_Kind = p_Kind;
			_Value = p_Value;
			_Position = p_Position;
		}

		/// <summary>
		/// The getters convert the boxed value with Convert, so asking for the wrong type can
		/// throw, such as GetIntValue on a non-numeric string token.
		/// </summary>
		public double GetDoubleValue()
		{
			return Convert.ToDouble(_Value);
		}

		public int GetIntValue()
		{
			return Convert.ToInt32(_Value);
		}

		public ushort GetUInt16Value()
		{
			return Convert.ToUInt16(_Value);
		}

		public string GetStringValue()
		{
			return Convert.ToString(_Value);
		}

		public char[] GetCharsValue()
		{
			return (char[])_Value;
		}

		public char GetCharValue()
		{
			return Convert.ToChar(_Value);
		}

		public int GetErrorValue()
		{
			return Convert.ToInt32(_Value);
		}

		/// <summary>
		/// Matching is exact and case-sensitive, except that any word starting with "Srv" maps to
		/// SrvExec; unknown words give ECommand.Invalid.
		/// </summary>
		public ECommand GetCommandValue()
		{
			string cmd = Convert.ToString(_Value);
			switch (cmd)
			{
				case "a": return ECommand.Ping;
				case "pin": return ECommand.Pin;
				case "puk": return ECommand.Puk;
				case "aci": return ECommand.AnalyseCameraImage;
				case "b": return ECommand.PowerOff;
				case "get": return ECommand.GetValue;
				case "set": return ECommand.SetValue;
				case "sa": return ECommand.SaveValues;
				case "suc": return ECommand.SaveUserCalibration;
				case "ruc": return ECommand.ResetUserCalibration;
				case "im": return ECommand.ImageMode;
				case "iz": return ECommand.ImageZoom;
				case "ib": return ECommand.ImageBrightness;
				case "ic": return ECommand.ImageCenter;
				case "il": return ECommand.ImageLevel;
				case "is": return ECommand.ImageSnap;
				case "la": return ECommand.LaserMode;
				case "lm": return ECommand.LevelMode;
				case "mi": return ECommand.MeasureIncline;
				case "mri": return ECommand.MeasureRawIncline;
				case "ma": return ECommand.MeasureAngle;
				case "mra": return ECommand.MeasureRawAngle;
				case "mp": return ECommand.MeasurePolar;
				case "mrd": return ECommand.MeasureRawDistance;
				case "pd": return ECommand.PositionDirection;
				case "pv": return ECommand.PositionVelocity;
				case "pr": return ECommand.PositionRelative;
				case "pa": return ECommand.PositionAbsolute;
				case "pg": return ECommand.PositionGo;
				case "ps": return ECommand.PositionStop;
				case "cf": return ECommand.ChangeFace;
				case "gf": return ECommand.GetFace;
				case "gms": return ECommand.GetMotorStatus;
				case var _ when cmd.StartsWith("Srv"): return ECommand.SrvExec;
				case "cc": return ECommand.CalcCollimation;
				case "ci": return ECommand.CalcHeightIndex;
				case "ct": return ECommand.CalcTiltAxis;
				case "gt": return ECommand.GetTemperature;
				case "gb": return ECommand.GetBattery;
				default: return ECommand.Invalid;
			}
		}
	}
	public class CLexer
	{
		private CToken _CurrToken;

		private CToken _NextToken;

		private int _Index;

		public CToken CurrToken
		{
			get
			{
				return _CurrToken;
			}
		}

		public CToken NextToken
		{
			get
			{
				return _NextToken;
			}
		}

		public int Index
		{
			get
			{
				return _Index;
			}
		}

		/// <summary>
		/// The first call after Reset lexes two tokens, so a lexical error in the second token
		/// already throws then. Once the lookahead is the terminator it is no longer replaced, and
		/// further calls keep returning it.
		/// </summary>
		public CToken GetToken(string p_Input)
		{
			if (_CurrToken == null && _NextToken == null)
			{
				_NextToken = GetNextToken(p_Input);
			}
			_CurrToken = _NextToken;
			if (_NextToken.Kind != ETokenKind.trm)
			{
				_NextToken = GetNextToken(p_Input);
			}
			return _CurrToken;
		}

		public void Reset()
		{
			_CurrToken = null;
			_NextToken = null;
			_Index = 0;
		}

		private CToken GetNextToken(string p_Input)
		{
			CToken result;
			if (_Index < p_Input.Length)
			{
				char c;
				// If the input ends in whitespace, c keeps that last character, and only '\r' or '
				// ' become a terminator; other trailing whitespace, such as a tab, reaches the
				// default branch and throws.
				do
				{
					c = p_Input[_Index];
					if (char.IsWhiteSpace(c))
					{
						_Index++;
					}
				}
				while (_Index < p_Input.Length && char.IsWhiteSpace(c));
				switch (c)
				{
					case '\r':
					case ' ':
						result = new CToken(ETokenKind.trm, '\r', _Index);
						break;
					case ':':
						{
							_Index++;
							result = new CToken(ETokenKind.sep, c, _Index);
							break;
						}
					case '!':
						{
							_Index++;
							result = new CToken(ETokenKind.ok, c, _Index);
							break;
						}
					case '#':
						{
							string str = String(p_Input);
							result = new CToken(ETokenKind.str, str, _Index + 1);
							break;
						}
					case '@':
						{
							int errnum = Error(p_Input);
							result = new CToken(ETokenKind.error, errnum, _Index + 2);
							break;
						}
					default:
						{
							if (char.IsLetter(c))
							{
								result = Command(p_Input);
								break;
							}
							// A leading '+' or '-' starts a number, so a signed value such as -7
							// becomes one integer token.
							if (char.IsNumber(c) || c.Equals('+') || c.Equals('-'))
							{
								result = Number(p_Input);
								break;
							}
							throw new CExceptionCommandInterface(ID.IdeLexicalError, p_Input, _Index);
						}
				}
			}
			else
			{
				result = new CToken(ETokenKind.trm, '\r', _Index);
			}
			return result;
		}

		/// <summary>
		/// Collects every character up to whitespace, ':' or the end without checking it, and
		/// leaves the index on the delimiter so ':' becomes the next separator. A '.' anywhere
		/// selects double.Parse with the invariant culture; otherwise int.Parse is used. So "2.5"
		/// gives real 2.5 and "-7" gives integer -7, while "12x" makes int.Parse throw a
		/// FormatException rather than the lexer's exception.
		/// </summary>
		private CToken Number(string p_Input)
		{
			string input = string.Empty;
			char c;
			do
			{
				c = p_Input[_Index];
				if (!char.IsWhiteSpace(c) && !c.Equals(':'))
				{
					input += c.ToString();
					_Index++;
				}
			}
			while (_Index < p_Input.Length && !char.IsWhiteSpace(c) && !c.Equals(':'));

			if (input.Contains("."))
			{
				return new CToken(ETokenKind.real, Real(input), _Index);
			}

			return new CToken(ETokenKind.integer, Integer(input), _Index);
		}

		private int Integer(string p_Input)
		{
			return int.Parse(p_Input);
		}

		private double Real(string p_Input)
		{
			return double.Parse(p_Input, CultureInfo.InvariantCulture);
		}

		private string String(string p_Input)
		{
			if (p_Input[_Index] != '#' || 1 > p_Input.Length - _Index)
			{
				throw new CExceptionCommandInterface(ID.IdeLexicalError, p_Input, _Index);
			}
			_Index++;
			// Everything after '#' up to the end of the input becomes the value, including spaces,
			// colons and a trailing carriage return, so a string can only be the last field.
			string input = p_Input.Substring(_Index, p_Input.Length - _Index);
			_Index += input.Length;
			return input;
		}

		/// <summary>
		/// Reads a letter followed by letters or digits and stops on whitespace or ':' without
		/// consuming it. Any other character, such as '_' in "pa_1", throws a lexical error at its
		/// position.
		/// </summary>
		private CToken Command(string p_Input)
		{
			string input = string.Empty;
			char c = p_Input[_Index];
			if (!char.IsLetter(c))
			{
				throw new CExceptionCommandInterface(ID.IdeLexicalError, p_Input, _Index);
			}
			input += c.ToString();
			_Index++;
			while (_Index < p_Input.Length && (!char.IsWhiteSpace(c) && c != ':'))
			{
				c = p_Input[_Index];
				if (char.IsLetterOrDigit(c))
				{
					input += c.ToString();
					_Index++;
				}
				else if (!char.IsWhiteSpace(c) && c != ':')
				{
					throw new CExceptionCommandInterface(ID.IdeLexicalError, p_Input, _Index);
				}
			}
			return new CToken(ETokenKind.cmd, input, _Index + input.Length);
		}

		private byte[] Bytes(string p_Input)
		{
			return null;
		}

		private int Error(string p_Input)
		{
			string errnum = string.Empty;
			if (p_Input[_Index] != '@' || 3 > p_Input.Length - _Index)
			{
			    throw new CExceptionCommandInterface(ID.IdeLexicalError, p_Input, _Index);
			}
			_Index++;
			if (p_Input[_Index] != 'E' || 2 > p_Input.Length - _Index)
			{
				throw new CExceptionCommandInterface(ID.IdeLexicalError, p_Input, _Index);
			}
			_Index++;
			char c;
			do
			{
				c = p_Input[_Index];
				if (char.IsDigit(c))
				{
					errnum += c.ToString();
					_Index++;
				}
			}
			while (_Index < p_Input.Length && char.IsDigit(c));
			if (errnum.Length == 0)
			{
				throw new CExceptionCommandInterface(ID.IdeLexicalError, p_Input, _Index);
			}
			return int.Parse(errnum);
		}
	}
}
