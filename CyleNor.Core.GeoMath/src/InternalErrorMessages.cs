/*
 * Pairs the GeoMath package's internal error texts with their identifiers and serves them through
 * one shared table object, created lazily on the first read of Instance. GetErrorMessages builds a
 * new array on each call, and GetPackageId and GetUnitId report which package and unit the table
 * belongs to.
 */
using System.Resources;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.GeoMath
{
	public class InternalErrorMessages
	{
		public const string InvalidParameterValue = "Invalid parameter value";
		public const string InvalidParameterType = "Invalid parameter type";
		public const string InvalidParameterLength = "Invalid parameter length";
		public const string InvalidGeometry = "Invalid geometry data";
	}
	
	public class CInternalErrorMessageTable : CErrorMessageTable
	{
		private static CInternalErrorMessageTable _Instance;
		
		public static CInternalErrorMessageTable Instance
		{
			get
			{
				// Both the null check and the creation sit inside the lock, so threads that reach
				// the getter together get the same instance.
				lock (typeof (CInternalErrorMessageTable))
				{
					if (_Instance == null)
					{
						_Instance = new CInternalErrorMessageTable ();
					}
				}
				
				return _Instance;
			}
		}
		
		
		public override CErrorMessage[] GetErrorMessages ()
		{
			CErrorMessage[] Messages =
			{
				new CErrorMessage (ID.IdeInvalidParameterValue, InternalErrorMessages.InvalidParameterValue),
				new CErrorMessage (ID.IdeInvalidParameterType, InternalErrorMessages.InvalidParameterType),
				new CErrorMessage (ID.IdeInvalidParameterLength, InternalErrorMessages.InvalidParameterLength),
				new CErrorMessage (ID.IdeInvalidGeometry, InternalErrorMessages.InvalidGeometry)
			};
			
			return Messages;
		}
		
		
		public override EPackages GetPackageId ()
		{
			return EPackages.GeoMath;
		}
		
		
		public override string GetUnitId ()
		{
			return ID.Id;
		}
		
		
		/// <summary>
		/// Private, so Instance is the only way to get the table.
		/// </summary>
		private CInternalErrorMessageTable ()
		{
		}
	}
}
