using System;
using System.Collections.Generic;
using System.Drawing;

namespace CyleNor.GeoModel.Persistence
{
	/// <summary>
	/// Represents in a virtual manner all snapshots of a project in the catalog tree.
	/// </summary>
	public class CItemAllSnapshotFolder : CItemFolder
	{
		#region private member

		private Image _IconImage;
		private List<CItemBase> _Items;
		private List<CItemBase> _ProjectItems;

        private Boolean _SecurePointsIncluded;
        private Boolean _SnapshotsIncluded;
		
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

		/// <summary>
		/// Initializes an instance of the CItemAllSnapshotFolder class.
		/// </summary>
		/// <param name="p_Name">A System.String value specifying the item name.</param>
		/// <param name="p_Parent">A CItemBase object specifing the item parent.</param>
		public CItemAllSnapshotFolder(String p_Name,
                                        CItemBase p_Parent,
                                        List<CItemBase> p_ProjectItems,
                                        Boolean p_IncludeSnapshots,
                                        Boolean p_IncludeSecurePoints)
			: base(p_Name, p_Parent)
		{
			_ProjectItems = p_ProjectItems;
            _SecurePointsIncluded = p_IncludeSecurePoints;
            _SnapshotsIncluded = p_IncludeSnapshots;
			_IconImage = CIconImageFactory.Instance.GetIcon("folderphoto.png");
			_Items = new List<CItemBase>();

			UpdateItems();
		}

		#endregion

		#region abstract method overrides

		public override void UpdateItems()
		{
			// Copies all project snapshot items into the folder

			lock (this)
			{
				_Items.Clear();
				foreach (CItemBase t_ProjectItem in _ProjectItems)
				{
					// Is item a project folder?
					CItemProjectFolder t_ProjectFolder = t_ProjectItem as CItemProjectFolder;
					if (t_ProjectFolder != null)
					{
                        if (_SnapshotsIncluded)
                        {
                            List<CItemSnapshot> t_ItemSnapshots = t_ProjectFolder.GetSnapshotItems(this);
                            foreach (CItemSnapshot ss in t_ItemSnapshots)
                            {
                                _Items.Add(ss);
                            }
                        }
                        
                        if (_SecurePointsIncluded)
                        {
                            List<CItemSecurePoint> t_ItemSecurePoints = t_ProjectFolder.GetSecurePointItems(this);
                            foreach (CItemSecurePoint sec in t_ItemSecurePoints)
						    {
							    // Removes duplicates (if an item with the same name is already in the folder)
							    CItemBase t_ItemWillBeOverwritten = _Items.Find(p_Item => p_Item.Name == sec.Name);
							    if (t_ItemWillBeOverwritten != null)
							    {
								    _Items.Remove(t_ItemWillBeOverwritten);
							    }

							    _Items.Add(sec);
						    }					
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
	}
}
