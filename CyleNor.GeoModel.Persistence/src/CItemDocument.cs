using System;


namespace CyleNor.GeoModel.Persistence
{
	/// <summary>
	/// Defines a document base class.
	/// </summary>
	public abstract class CItemDocument : CItemBase
	{
		public abstract void Open();

		public CItemDocument(String p_Name, CItemBase p_Parent)
			: base(p_Name, p_Parent)
		{
		}
	}
}
