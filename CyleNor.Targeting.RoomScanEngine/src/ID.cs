/*
 * Declares the room-scan unit's identity and error codes and registers their texts with the shared
 * exception management. The message IDs sit just above the package base 10900, at 10901 to 10903,
 * and CInternalErrorMessageTable pairs each with its InternalErrorMessages text while reporting
 * the base as its package and ID.Id as its unit. CExceptionTargetingRoomScan carries that same
 * unit Id together with one of these numbers.
 */
using System.Threading;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Targeting.RoomScanEngine
{
	public class ID
	{
		public const string Id = "CyleNor.Targeting.RoomScanEngine";
		#region Message IDs
		public const uint IdeRoomScanEngineBase                 = 10900;
		public const uint IdeTimeout							= 10901;
		public const uint IdeWrongDirection						= 10902;
		public const uint IdeConnectionLost						= 10903;
		#endregion
	}


	public class InternalErrorMessages
	{
		#region Public Static Fields

		// Messages
		public const string Timeout								= "Timeout occured";
		public const string WrongDirection						= "Wrong scan direction";
		public const string ConnectioLost						= "Device connection lost";
		#endregion
	}

	internal class CInternalErrorMessageTable : CyleNor.Core.ExceptionManagement.CErrorMessageTable
	{
		#region Singleton

		private static CInternalErrorMessageTable _Instance;
		public static CInternalErrorMessageTable Instance
		{
			get
			{
				// Every access takes the lock before the null check, so concurrent first calls
				// create only one instance.
				lock (typeof(CInternalErrorMessageTable)) 
				{
					if (_Instance == null) 
					{
						_Instance = new CInternalErrorMessageTable();
					}
				}
				return _Instance;
			}
		}

		private CInternalErrorMessageTable()
		{
		}
		#endregion

		#region CErrorMessageTable
		public override CyleNor.Core.ExceptionManagement.CErrorMessage[] GetErrorMessages()
		{ 
			// A new array is built on each call; IdeRoomScanEngineBase itself gets no entry, only
			// the three codes above it.
			CyleNor.Core.ExceptionManagement.CErrorMessage[] t_ErrorReports = 
				new CyleNor.Core.ExceptionManagement.CErrorMessage[]
				{
					new CyleNor.Core.ExceptionManagement.CErrorMessage(ID.IdeTimeout,InternalErrorMessages.Timeout),
					new CyleNor.Core.ExceptionManagement.CErrorMessage(ID.IdeWrongDirection,InternalErrorMessages.WrongDirection),
					new CyleNor.Core.ExceptionManagement.CErrorMessage(ID.IdeConnectionLost,InternalErrorMessages.ConnectioLost),
				};

			return t_ErrorReports;
		}

		public override CyleNor.Core.ExceptionManagement.EPackages GetPackageId()
		{ 
			// Casts the numeric base 10900 to the EPackages enum; C# permits this even if no named
			// member has that value.
			return (CyleNor.Core.ExceptionManagement.EPackages)ID.IdeRoomScanEngineBase; 
		}

		public override string GetUnitId()
		{
			return ID.Id;
		}

		#endregion
	}

	public class CExceptionTargetingRoomScan : CyleNor.Core.ExceptionManagement.ExceptionError
	{
		public CExceptionTargetingRoomScan(uint exceptionID) : base(CyleNor.Targeting.RoomScanEngine.ID.Id, exceptionID)
		{
		}
	}

}
