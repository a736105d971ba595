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
				if (token.GetCommandValue() == ECommand.srv)
                {
                    return new CResponse(ECommand.srv, p_Input);
                }
                _Lexer.GetToken(p_Input);
				_Lexer.GetToken(p_Input);
				return Response(p_Input, token.GetCommandValue());
			}
			_Lexer.GetToken(p_Input);
			return Command(p_Input, token);
		}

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
				result = new CResponse(p_Command, token.GetCharValue());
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
				case ECommand.pin:
				case ECommand.puk:
				case ECommand.mrd:
				case ECommand.gf:
				case ECommand.gpar:
				case ECommand.cc:
				case ECommand.ci:
				case ECommand.ct:
					result = new CGenericBuilder();
					break;
				case ECommand.mi:
					result = new CInclineBuilder(false);
					break;
				case ECommand.mri:
					result = new CInclineBuilder(true);
					break;
				case ECommand.ma:
					result = new CDirectionBuilder();
					break;
				case ECommand.mra:
					result = new CRawDirectionBuilder();
					break;
				case ECommand.mp:
					result = new CSensorPointBuilder();
					break;
				case ECommand.snap_stream:
				case ECommand.snap_lowres:
					result = new CImageBuilder();
					break;
				case ECommand.snap_best_crosshaired:
				case ECommand.aci:
					result = new CPointBuilder();
					break;
				case ECommand.gms:
					result = new CMotorStatusBuilder();
					break;
				case ECommand.gt:
					result = new CSensorTemperaturesBuilder();
					break;
				case ECommand.gb:
					result = new CBatteryStateBuilder();
					break;
				default:
					throw new CExceptionCommandInterface(ID.IdeCommandUnsupported, Enum.GetName(typeof(ECommand), p_Command), 0);
			}
			return result;
		}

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
