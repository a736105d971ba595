/*
 * Provides the point finder's error-message table as a lazily created singleton, which the
 * subsystem registers with the exception manager on init and unregisters on exit; each entry pairs
 * an error ID with its message text.
 */
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Targeting.PointFinder
{
	internal class CInternalErrorMessageTable : CErrorMessageTable
	{
		private static CInternalErrorMessageTable _Instance;
		
		private CInternalErrorMessageTable()
		{}
		
		public static CInternalErrorMessageTable Instance
		{
			get
			{
				// Locking on the type makes concurrent first calls create just one instance.
				lock(typeof(CInternalErrorMessageTable))
				{
					if( _Instance == null )
					{ 
						_Instance = new CInternalErrorMessageTable();
					}
				}
				return _Instance;
			}
		}
		
		#region [CErrorMessageTable implementation]
		public override CErrorMessage[] GetErrorMessages()
		{
			CErrorMessage[] ce_Result;
			
			// A new array is built on every call, so a caller that changes it does not affect
			// later calls.
			ce_Result = new CErrorMessage[]
						{
							new CErrorMessage(ID.IdeTimeout                   ,InternalErrorMessages.TimeoutError)
						   ,new CErrorMessage(ID.IdePositionSensor            ,InternalErrorMessages.PositionSensorError)
						   ,new CErrorMessage(ID.IdeMeasurePolar              ,InternalErrorMessages.MeasurePolarError)
						   ,new CErrorMessage(ID.IdePointNotFound             ,InternalErrorMessages.PointNotFoundError)
						   ,new CErrorMessage(ID.IdeSlopeTooSmall             ,InternalErrorMessages.SlopeTooSmallError)
						};
			
			return ce_Result;
		}
		
		public override EPackages GetPackageId()
		{
			return EPackages.PointFinder;
		}
		
		public override string GetUnitId()
		{
			return ID.Id;
		}
		#endregion
	}
}
