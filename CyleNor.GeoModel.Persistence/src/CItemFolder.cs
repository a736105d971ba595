using System;
using System.Collections.Generic;

namespace CyleNor.GeoModel.Persistence
{
	/// <summary>
	/// Represents a container for project and measurement items.
	/// </summary>
	public abstract class CItemFolder : CItemBase
	{
		#region abstract

		/// <summary>
		/// Gets the item children (projects and measurements).
		/// </summary>
		/// <value>An array of CItemBase type items.</value>
		public abstract List<CItemBase> Items { get; }

		/// <summary>
		/// Updates the folder item list.
		/// </summary>
		public abstract void UpdateItems();

		#endregion

		#region private member

		private Int32 _CurrentItemIndex;

		#endregion

		#region properties

		/// <summary>
		/// Gets the index of the currently selected item.
		/// </summary>
		/// <value>A System.Int32 value indicating the item index.</value>
		public Int32 CurrentItemIndex
		{
			get	{ return _CurrentItemIndex; }
			set { _CurrentItemIndex = value; }
		}

		#endregion

		#region constructor

		/// <summary>
		/// Initializes an instance of the CItemFolder class.
		/// </summary>
		/// <param name="p_Name">A System.String value specifying the item name.</param>
		/// <param name="p_Parent">A CItemBase object specifing the item parent.</param>
		protected CItemFolder(String p_Name, CItemBase p_Parent)
			: base(p_Name, p_Parent)
		{
		}

		#endregion

		#region public methods

		/// <summary>
		/// Moves the next item relative to _CurrentItemIndex.
		/// </summary>
		public virtual Boolean MoveNextItem(Boolean p_IncludeTempFolder)
		{
			if (_CurrentItemIndex < Items.Count - 1)
			{
				_CurrentItemIndex++;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Moves the previous item relative to _CurrentItemIndex.
		/// </summary>
		public virtual Boolean MovePrevItem(Boolean p_IncludeTempFolder)
		{
			if (_CurrentItemIndex > 0)
			{
				_CurrentItemIndex--;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks whether an item exists in the tree.
		/// </summary>
		/// <param name="p_Name">A System.String value specifying the item name.</param>
		/// <returns></returns>
		public Boolean Exists(String p_Name)
		{
			return Items.Find(item => item.Name == p_Name) != null;
		}

        /// <summary>
        /// Checks whether an item with the given display exists in the tree.
        /// </summary>
        /// <param name="p_DisplayName">A System.String value specifying the display item name.</param>
        /// <returns></returns>
        public Boolean ExistsDisplayName(String p_DisplayName)
        {
            return Items.Find(item => item.DisplayName == p_DisplayName) != null;
        }

		/// <summary>
		/// Frees all allocated ressources on destruction.
		/// </summary>
		public override void Dispose()
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (!(Items[i] is CItemTemporaryProject))
				{
					Items[i].Dispose();
				}
				Items[i] = null;
			}

			Items.Clear();
		}

		#endregion
	}
}
