/*
 * Defines the command interface's numeric error ids, their message texts, and one shared table
 * that pairs them for the error handling framework. Commands throw CExceptionCommandInterface with
 * an ID constant. The table supplies the text registered for that number under the
 * CommandInterface package and this unit id.
 */
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Sensor.CommandInterface
{
	public class ID
	{
		public const string Id = "CyleNor.Sensor.CommandInterface";

		/// <summary>
		/// Every id below is this base plus an offset from 0 to 9, and IdeUnexpected uses the base
		/// value itself.
		/// </summary>
		public const uint IdeCommandInterfaceBase = 10300; // 0x283C

		public const uint IdeUnexpected = 10300; // 0x283C

		public const uint IdeInvalidArgument = 10301; // 0x283D

		public const uint IdeCommandUnsupported = 10302; // 0x283E

		public const uint IdeSyntaxError = 10303; // 0x283F

		public const uint IdeLexicalError = 10304; // 0x2840

		public const uint IdeInvalidParameterValue = 10305; // 0x2841

		public const uint IdeInvalidParameterCount = 10306; // 0x2842

		public const uint IdeInvalidParameterType = 10307; // 0x2843

		public const uint IdeInvalidDataId = 10308; // 0x2844

		public const uint IdeInvalidCommand = 10309; // 0x2845
	}
	public class InternalErrorMessages
	{
		public const string InvalidArgument = "invalid argument passed";

		public const string CommandUnsupported = "command not supported";

		public const string SyntaxError = "syntax error";

		public const string LexicalError = "lexical error";

		public const string InvalidParameterValue = "invalid parameter value";

		public const string InvalidParameterCount = "invalid parameter count";

		public const string InvalidParameterType = "invalid parameter type";

		public const string InvalidDataId = "invalid data identifier";

		public const string InvalidCommand = "invalid command";
	}
	public class CInternalErrorMessageTable : CErrorMessageTable
	{
		private static CInternalErrorMessageTable _Instance;

		public static CInternalErrorMessageTable Instance 
		{
			get
			{
				// The lock makes concurrent first calls create a single instance, and every later
				// call returns that stored instance.
				lock(typeof (CInternalErrorMessageTable))
				{
					if(_Instance == null)
					{
						_Instance = new CInternalErrorMessageTable();
					}
					return _Instance;
				}
			}
		}

		public override CErrorMessage[] GetErrorMessages()
		{
			// The nine entries cover 10301 to 10309 in order, and 10300 has no entry; a new array
			// is built on each call.
			CErrorMessage[] result = new CErrorMessage[9]
			{
				new CErrorMessage(ID.IdeInvalidArgument, "invalid argument passed"),
				new CErrorMessage(ID.IdeCommandUnsupported, "command not supported"),
				new CErrorMessage(ID.IdeSyntaxError, "syntax error"),
				new CErrorMessage(ID.IdeLexicalError, "lexical error"),
				new CErrorMessage(ID.IdeInvalidParameterValue, "invalid parameter value"),
				new CErrorMessage(ID.IdeInvalidParameterCount, "invalid parameter count"),
				new CErrorMessage(ID.IdeInvalidParameterType, "invalid parameter type"),
				new CErrorMessage(ID.IdeInvalidDataId, "invalid data identifier"),
				new CErrorMessage(ID.IdeInvalidCommand, "invalid command")
			};
			return result;
		}

		public override EPackages GetPackageId()
		{
			return EPackages.CommandInterface;
		}

		public override string GetUnitId()
		{
			// This is the same text as ID.Id.
			return "CyleNor.Sensor.CommandInterface";
		}

		/// <summary>
		/// The constructor is private, so Instance is the only way to obtain the table.
		/// </summary>
		private CInternalErrorMessageTable()
		{
		}
	}
}
