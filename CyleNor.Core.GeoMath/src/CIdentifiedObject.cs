using System;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// Base class of all geometric objects that are persisted on their own: each object carries an
	/// identifier that is unique within a project. The persistence reads and writes it by the name
	/// IdString; a new object gets a new GUID, a copy made with MemberwiseClone keeps it.
	/// </summary>
	[Serializable]
	public abstract class CIdentifiedObject
	{
		private string _IdString = Guid.NewGuid().ToString();

		/// <summary>
		/// Gets/sets the identifier of this object.
		/// </summary>
		protected virtual string IdString
		{
			get { return _IdString; }
			set { _IdString = value; }
		}
	}
}
