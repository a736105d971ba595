/*
 * Holds the result of parsing a response line: the command, plus either a result object or an
 * error code.
 */
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
	public class CResponse : IResponse
	{
		private object _Result;

		private int _ErrorCode;

		private ECommand _Command;

		public bool IsError
		{
			get
			{
				// A code of 0 counts as success, so a response lexed from "@E0" reports no error.
				return _ErrorCode != 0;
			}
		}

		public object Result
		{
			get
			{
				return _Result;
			}
			set
			{
				_Result = value;
			}
		}

		public int ErrorCode
		{
			get
			{
				return _ErrorCode;
			}
			set
			{
				_ErrorCode = value;
			}
		}

		public string ErrorText
		{
			get
			{
				// Each read looks the code up in the shared table, which loads the CSV on first
				// use; unknown codes give an empty string.
				return CExternalErrorMessageTable.Instance.GetErrorText(ErrorCode);
			}
		}

		public string ErrorSubsystem
		{
			get
			{
				return CExternalErrorMessageTable.Instance.GetErrorSubsystem(ErrorCode);
			}
		}

		public ECommand Command
		{
			get
			{
				return _Command;
			}
		}

		public CResponse(ECommand p_Command, int p_ErrorCode)
			: this(p_Command, null, p_ErrorCode)
		{
		}

		public CResponse(ECommand p_Command, object p_Result)
			: this(p_Command, p_Result, 0)
		{
		}

		private CResponse(ECommand p_Command, object p_Result, int p_ErrorCode)
		{
			_Result = p_Result;
			_ErrorCode = p_ErrorCode;
			_Command = p_Command;
		}
	}
}
