/*
 * Folder item grouping a project's snapshots and measurement errors. UpdateItems asks the session
 * for both lists, and SetItems replaces the children with every snapshot followed by every error,
 * without removing duplicates. When no session is passed in, the session is fetched once from the
 * parent project folder and then cached.
 */
using System.Collections.Generic;
using System.Drawing;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.GeoModel.Persistence
{
    public class CItemSnapshotFolder : CItemFolder
    {
        private Image _IconImage;
        private List<CItemBase> _Items;
        private CSession _Session;

        public override List<CItemBase> Items { get { return _Items; } }

        public override Image IconImage
        {
            get
            {
                return _IconImage;
            }
        }

        private CSession Session
        {
            get
            {
                if (_Session == null)
                {
                    _Session = ((CItemProjectFolder)Parent).Session;
                }
                return _Session;
            }
        }

        internal CItemSnapshotFolder(string p_Name, CItemBase p_Parent, CSession p_Session)
            : base(p_Name, p_Parent)
        {
            // _Items is not created here, so Items returns null until SetItems has run once.
            _IconImage = CIconImageFactory.Instance.GetIcon("folderphoto.png");
            _Session = p_Session;
        }

        internal CItemSnapshotFolder(string p_Name, CItemProjectFolder p_Parent)
            : this(p_Name, p_Parent, null)
        {
        }

        public void SetItems(List<CItemSnapshot> p_SnapshotItems, List<CItemMeasurementError> p_Errors)
        {
            // Existing children are disposed before the list is replaced.
            DisposeItems();
            _Items = new List<CItemBase>();
            if (p_SnapshotItems != null)
            { 
                // Snapshots always come before errors in Items.
                foreach (CItemSnapshot snapshot in p_SnapshotItems)
                {
                    _Items.Add(snapshot);
                }
            }
            if (p_Errors != null)
            {
                foreach (CItemMeasurementError error in p_Errors)
                {
                    _Items.Add(error);
                }
            }
        }


        public override void UpdateItems()
        {
            // Passes this folder to the session, whereas the secure point folder passes its parent
            // project.
            SetItems(this.Session.GetSnapshotItems(this), this.Session.GetErrorItems(this));
        }


        public override string GetLocalizedName()
        {
            return string.Empty;
        }

        public override void Dispose()
        {
            DisposeItems();
        }

        private void DisposeItems()
        {
            if (_Items != null)
            {
                // Each child is disposed and its slot nulled before the list is cleared.
                for (int i = 0; i < _Items.Count; i++)
                {
                    _Items[i].Dispose();
                    _Items[i] = null;
                }
                _Items.Clear();
            }
        }
    }
}
