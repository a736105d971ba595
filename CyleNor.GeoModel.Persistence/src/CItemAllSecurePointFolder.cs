using System;
using System.Collections.Generic;
using System.Drawing;

namespace CyleNor.GeoModel.Persistence
{
	/// <summary>
	/// Represents in a virtual manner all secure points of a project in the catalog tree.
	/// </summary>
	public class CItemAllSecurePointFolder : CItemFolder
	{
		#region private member

		private Image _IconImage;
		private List<CItemBase> _Items;
		private List<CItemBase> _ProjectItems;
		
		#endregion

		#region overrides

		public override List<CItemBase> Items
		{
			get { return _Items; }
		}

		public override Image IconImage
		{
			get { return _IconImage; }
		}

		#endregion

		#region constructor

		public CItemAllSecurePointFolder() : this(String.Empty, null, null)
		{
		}

		/// <summary>
		/// Initializes an instance of the CItemAllSecurePointFolder class.
		/// </summary>
		/// <param name="p_Name">A System.String value specifying the item name.</param>
		/// <param name="p_Parent">A CItemBase object specifing the item parent.</param>
		public CItemAllSecurePointFolder(String p_Name,
										CItemBase p_Parent,
										List<CItemBase> p_ProjectItems)
			: base(p_Name, p_Parent)
		{
			_ProjectItems = p_ProjectItems;
			_IconImage = CIconImageFactory.Instance.GetIcon("folderspall.png");
			_Items = new List<CItemBase>();

			if (_ProjectItems != null)
			{
				UpdateItems();
			}
		}

		#endregion

		#region public methods

		public override String GetInfoText()
		{
			return String.Empty;
		}

		#endregion

		#region abstract method overrides

		public override void UpdateItems()
		{
			// Copies all project secure point items into the folder

			lock (this)
			{
				_Items.Clear();
				foreach (CItemBase t_ProjectItem in _ProjectItems)
				{
					// Is item a project folder?
					CItemProjectFolder t_ProjectFolder = t_ProjectItem as CItemProjectFolder;
					if (t_ProjectFolder != null)
					{
                        List<CItemSecurePoint> t_ItemSecurePoints = t_ProjectFolder.GetSecurePointItems(t_ProjectFolder);
						foreach (CItemSecurePoint sp in t_ItemSecurePoints)
						{
							// Removes duplicates (if secure point already in folder)
							CItemBase t_ItemWillBeOverwritten = _Items.Find(p_Item => ((CItemSecurePoint)p_Item).GetShortId() == sp.GetShortId());
							if (t_ItemWillBeOverwritten != null)
							{
								_Items.Remove(t_ItemWillBeOverwritten);
								t_ItemWillBeOverwritten.Dispose();
							}

							_Items.Add(sp);
						}					
					}
				}
			}
		}

		/// <summary>
		/// Frees all allocated ressources on destruction.
		/// </summary>
		public override void Dispose()
		{
			DisposeItems();
		}

		private void DisposeItems()
		{
			lock (this)
			{
				if (_Items != null)
				{
					for (int i = 0; i < _Items.Count; i++)
					{
						_Items[i].Dispose();
						_Items[i] = null;
					}

					_Items.Clear();
				}
			}
		}
		#endregion

        public override string GetLocalizedName()
        {
            return String.Empty;
        }
    }
}
