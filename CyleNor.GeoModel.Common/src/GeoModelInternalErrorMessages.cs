using System;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.GeoModel.Common
{
	#region InternalErrorMessages constants

	/// <summary>
	/// This class defines all error messages used locally in the project
	/// This is an internal support class.
	/// The constants are not documented, please refer to the classes
	/// using these constants to obtain more information.
	/// </summary>
	public class InternalErrorMessages
	{
		//Exception messages for GeoModel

		/// <summary>
		/// Invalid base line
		/// </summary>
		public const string BaseLineError =
			"Invalid base line";
		/// <summary>
		/// Hidden point measurements out of tolerance
		/// </summary>
		public const string HiddenPointOutOfTolerance =
			"Hidden point measurements out of tolerance";
		/// <summary>
		/// Line already exists!
		/// </summary>
		public const string LineAlreadyExists =
			"Line already exists!";
	}
	#endregion

	/// <summary>
	/// This class defines all static error informations used locally in the project.
	/// It is a singleton.
	/// </summary>
	public class CInternalErrorMessageTable : CErrorMessageTable
	{
		private static CInternalErrorMessageTable _Instance = null;

		#region Singleton
		/// <summary>
		/// Singleton instance of this error message Table
		/// </summary>
		public static CInternalErrorMessageTable Instance
		{
			get
			{
				lock(typeof(CInternalErrorMessageTable))
				{
					if (_Instance == null)
					{
						_Instance = new CInternalErrorMessageTable();
					}
				}
				return _Instance;
			}
		}

		/// <summary>
		/// private default constructor 
		/// </summary>
		private CInternalErrorMessageTable()
		{		
		}
		#endregion

		#region Methods

		/// <summary>
		/// Returns the error messages defined in this project.
		/// </summary>
		public override CErrorMessage[] GetErrorMessages()
		{
			CErrorMessage[] errorTable = 
				{
					new CErrorMessage(ID.IdeBaseLineError, InternalErrorMessages.BaseLineError),
					new CErrorMessage(ID.IdeHiddenPointOutOfTolerance, InternalErrorMessages.HiddenPointOutOfTolerance),
					new CErrorMessage(ID.IdeLineAlreadyExists, InternalErrorMessages.LineAlreadyExists),
				};
			return errorTable;
		}

		/// <summary>
		/// Returns the package id of this project.
		/// </summary>
		public override EPackages GetPackageId()
		{
			return EPackages.GeoModel;
		}

		/// <summary>
		/// Returns the unit id of this project.
		/// </summary>
		public override string GetUnitId()
		{
			return ID.Id;
		}
		#endregion
	}
}
