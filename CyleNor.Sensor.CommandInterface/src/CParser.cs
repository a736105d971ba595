/*
 * Turns one lexed line into either a command object from the injected ICommandFactory or a
 * CResponse. Translate resets the shared CLexer and requires a command word first. If a ':'
 * follows it, the line is a response; otherwise it is a command, and its arguments pick the
 * factory overload. Response and Data move the lexer token by token and pass identifier/value
 * pairs to a result builder chosen by command. Syntax errors are raised as
 * CExceptionCommandInterface at the lexer's current index.
 */
using System;
using System.Collections.Generic;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
	public class CParser
	{
		private CLexer _Lexer;

		private ICommandFactory _CommandFactory;

		public CParser(ICommandFactory p_CommandFactory)
		{
			_CommandFactory = p_CommandFactory;
			_Lexer = new CLexer();
		}

		/// <summary>
		/// Only the first token must be a command word, but the lexer's lookahead also scans the
		/// second token, so a lexical error there still throws.
		/// </summary>
		public string GetCommand(string p_Input)
		{
			_Lexer.Reset();
			CToken token = _Lexer.GetToken(p_Input);
			if (token.Kind != ETokenKind.cmd)
			{
				throw new CExceptionCommandInterface(ID.IdeSyntaxError, p_Input, _Lexer.Index);
			}
			return token.GetStringValue();
		}

		public object Translate(string p_Input)
		{
			_Lexer.Reset();
			CToken token = _Lexer.GetToken(p_Input);
			if (token.Kind != ETokenKind.cmd)
			{
				throw new CExceptionCommandInterface(ID.IdeSyntaxError, p_Input, _Lexer.Index);
			}
			if (_Lexer.NextToken.Kind == ETokenKind.sep)
			{
				// SrvExec responses skip all further parsing and carry the whole raw line as their
				// result.
				if (token.GetCommandValue() == ECommand.SrvExec)
                {
                    return new CResponse(ECommand.SrvExec, p_Input);
                }
                // The first call makes the separator current, and the second makes the token after
                // it current for Response.
                _Lexer.GetToken(p_Input);
				_Lexer.GetToken(p_Input);
				return Response(p_Input, token.GetCommandValue());
			}
			// Makes the first argument, or the terminator, current for Command.
			_Lexer.GetToken(p_Input);
			return Command(p_Input, token);
		}

		/// <summary>
		/// Picks the factory overload from the first argument: none, a '#' string, identifier:value
		/// pairs when an integer is followed by ':', or a list of integers and words. So "pa 100
		/// 200" gives a list of two integers, and "set 3:1.5" gives a dictionary with id 3. "pa
		/// 1.5" is a syntax error, because a real on its own fits no branch.
		/// </summary>
		private object Command(string p_Input, CToken p_CmdToken)
		{
			CToken token = _Lexer.CurrToken;
			if (token.Kind == ETokenKind.trm)
			{
				return _CommandFactory.Create(p_CmdToken.GetStringValue());
			}
			else if (token.Kind == ETokenKind.str)
			{
				string data = token.GetStringValue();
				return _CommandFactory.Create(p_CmdToken.GetStringValue(), data);
			}
			else if (token.Kind == ETokenKind.integer && _Lexer.NextToken.Kind == ETokenKind.sep)
			{
				Dictionary<EDataIdentifier, CToken> dataParams = GetDataParams(p_Input);
				return _CommandFactory.Create(p_CmdToken.GetStringValue(), dataParams);
			}
			else if (token.Kind == ETokenKind.integer || token.Kind == ETokenKind.cmd)
			{
				List<CToken> valueParams = GetValueParams(p_Input);
				return _CommandFactory.Create(p_CmdToken.GetStringValue(), valueParams);
			}
			else
			{
				throw new CExceptionCommandInterface(ID.IdeSyntaxError, p_Input, _Lexer.Index);
			}
		}

		private object Response(string p_Input, ECommand p_Command)
		{
			object result = null;
			CToken token = _Lexer.CurrToken;
			if (token.Kind == ETokenKind.ok)
			{
				// The cast to object is needed: a char converts implicitly to int, so without it
				// the int overload would win and '!' would be stored as error code 33.
				result = new CResponse(p_Command, (object)token.GetCharValue());
			}
			else if (token.Kind == ETokenKind.error)
			{
				result = new CResponse(p_Command, token.GetErrorValue());
			}
			else if (token.Kind == ETokenKind.str)
			{
				result = new CResponse(p_Command, token.GetStringValue());
			}
			else if (token.Kind == ETokenKind.integer)
			{
				// An integer after ':' is the first data identifier; "mp:1:2.5 2:3.0" feeds the
				// pairs 1 with 2.5 and 2 with 3.0 into one builder.
				EDataIdentifier dataId = (EDataIdentifier)token.GetIntValue();
				IResultBuilder builder = CreateResultBuilder(p_Command);
				_Lexer.GetToken(p_Input);
				Data(p_Input, dataId, builder);
				result = new CResponse(p_Command, builder.GetResult());
			}
			else
			{
				throw new CExceptionCommandInterface(ID.IdeSyntaxError, p_Input, _Lexer.Index);
			}
			return result;
		}

		/// <summary>
		/// Expects ':' and then an integer, real or string value, and hands the pair to the
		/// builder. It then recurses for the next identifier or requires the terminator, so each
		/// pair adds one level of recursion.
		/// </summary>
		private void Data(string p_Input, EDataIdentifier p_Id, IResultBuilder p_Builder)
		{
			if (_Lexer.CurrToken.Kind != ETokenKind.sep)
			{
				throw new CExceptionCommandInterface(ID.IdeSyntaxError, p_Input, _Lexer.Index);
			}
			_Lexer.GetToken(p_Input);
			if (_Lexer.CurrToken.Kind != ETokenKind.integer && _Lexer.CurrToken.Kind != ETokenKind.real && _Lexer.CurrToken.Kind != ETokenKind.str)
			{
				throw new CExceptionCommandInterface(ID.IdeSyntaxError, p_Input, _Lexer.Index);
			}
			CToken value = _Lexer.CurrToken;
			p_Builder.Consolidate(p_Id, value);
			_Lexer.GetToken(p_Input);
			if (_Lexer.CurrToken.Kind == ETokenKind.integer)
			{
				EDataIdentifier dataId = (EDataIdentifier)_Lexer.CurrToken.GetIntValue();
				_Lexer.GetToken(p_Input);
				Data(p_Input, dataId, p_Builder);
			}
			else if (_Lexer.CurrToken.Kind != ETokenKind.trm)
			{
				throw new CExceptionCommandInterface(ID.IdeSyntaxError, p_Input, _Lexer.Index);
			}
		}

		private IResultBuilder CreateResultBuilder(ECommand p_Command)
		{
			IResultBuilder result;
			switch (p_Command)
			{
				case ECommand.Pin:
				case ECommand.Puk:
				case ECommand.MeasureRawDistance:
				case ECommand.GetFace:
				case ECommand.GetValue:
				case ECommand.CalcCollimation:
				case ECommand.CalcHeightIndex:
				case ECommand.CalcTiltAxis:
					result = new CGenericBuilder();
					break;
				case ECommand.MeasureIncline:
					result = new CInclineBuilder(false);
					break;
				case ECommand.MeasureRawIncline:
					result = new CInclineBuilder(true);
					break;
				case ECommand.MeasureAngle:
					result = new CDirectionBuilder();
					break;
				case ECommand.MeasureRawAngle:
					result = new CRawDirectionBuilder();
					break;
				case ECommand.MeasurePolar:
					result = new CSensorPointBuilder();
					break;
				case ECommand.ImageSnap:
				case ECommand.ImageLevel:
					result = new CImageBuilder();
					break;
				case ECommand.ImageCenter:
				case ECommand.AnalyseCameraImage:
					result = new CPointBuilder();
					break;
				case ECommand.GetMotorStatus:
					result = new CMotorStatusBuilder();
					break;
				case ECommand.GetTemperature:
					result = new CSensorTemperaturesBuilder();
					break;
				case ECommand.GetBattery:
					result = new CBatteryStateBuilder();
					break;
				default:
					// Response data for any other command is rejected, with the command name
					// passed as the input and location 0.
					throw new CExceptionCommandInterface(ID.IdeCommandUnsupported, Enum.GetName(typeof(ECommand), p_Command), 0);
			}
			return result;
		}

		/// <summary>
		/// Reads identifier, ':' and value until the terminator; a repeated identifier makes
		/// Dictionary.Add throw an ArgumentException instead of the syntax exception.
		/// </summary>
		private Dictionary<EDataIdentifier, CToken> GetDataParams(string p_Input)
		{
			Dictionary<EDataIdentifier, CToken> result = new Dictionary<EDataIdentifier, CToken>();
			while (_Lexer.CurrToken.Kind != ETokenKind.trm)
			{
				EDataIdentifier id = (EDataIdentifier)_Lexer.CurrToken.GetIntValue();
				_Lexer.GetToken(p_Input);
				if (_Lexer.CurrToken.Kind != ETokenKind.sep)
				{
					throw new CExceptionCommandInterface(ID.IdeSyntaxError, p_Input, _Lexer.Index);
				}
				_Lexer.GetToken(p_Input);
				CToken token = _Lexer.CurrToken;
				if (token.Kind != ETokenKind.integer && token.Kind != ETokenKind.real && token.Kind != ETokenKind.str)
				{
					throw new CExceptionCommandInterface(ID.IdeSyntaxError, p_Input, _Lexer.Index);
				}
				result.Add(id, token);
				_Lexer.GetToken(p_Input);
			}
			return result;
		}

		/// <summary>
		/// Collects consecutive integer and word tokens; anything else before the terminator, such
		/// as a real, is a syntax error.
		/// </summary>
		private List<CToken> GetValueParams(string p_Input)
		{
			List<CToken> result = new List<CToken>();
			while (_Lexer.CurrToken.Kind == ETokenKind.integer || _Lexer.CurrToken.Kind == ETokenKind.cmd)
			{
				result.Add(_Lexer.CurrToken);
				_Lexer.GetToken(p_Input);
			}
			if (_Lexer.CurrToken.Kind != ETokenKind.trm)
			{
				throw new CExceptionCommandInterface(ID.IdeSyntaxError, p_Input, _Lexer.Index);
			}
			return result;
		}

		private string GetStringParam(string p_Input)
		{
			return null;
		}
	}
}
