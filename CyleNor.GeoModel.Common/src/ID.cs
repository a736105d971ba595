namespace CyleNor.GeoModel.Common
{
	// for unit specific identification
	/// <summary>
	/// This class  defines all ID constants used locally in the project 
	/// </summary>
	public class ID
	{
		/// <summary>
		/// This is a package id. Every unit within the package must define the same id.
		/// </summary>
		public const string Id = "CyleNor.GeoModel.Common";

		/// <summary>
		/// Start of exception ID used in Geo model component.
		/// </summary>
		public const uint IdeGeoModelBase = 10800;

		#region Messages from 10800 to 10899                            
		/// <summary>
		/// Invalid base line
		/// </summary>
		public const uint IdeBaseLineError = IdeGeoModelBase;

		/// <summary>
		/// Hidden point measurements out of tolerance
		/// </summary>
		public const uint IdeHiddenPointOutOfTolerance = IdeGeoModelBase + 1;

		/// <summary>
		/// Line already exists
		/// </summary>
		public const uint IdeLineAlreadyExists = IdeGeoModelBase + 2;
		#endregion
	}
}
