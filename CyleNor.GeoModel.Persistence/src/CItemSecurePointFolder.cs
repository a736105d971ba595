/*
 * Folder item listing a project's secure points, rebuilt from the session whenever UpdateItems
 * runs. SetItems disposes the current children, then adds the incoming secure points, keeping only
 * the first item for each short id. A later duplicate is disposed unless that same instance was
 * already added. When no session is passed in, the session is fetched once from the parent project
 * folder and then cached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.GeoModel.Persistence
{
    public class CItemSecurePointFolder : CItemFolder
    {
        private Image _IconImage;
        private List<CItemBase> _Items;
        private CSession _Session;

        public override List<CItemBase> Items { get { return _Items; } }
        public override Image IconImage { get { return _IconImage; } }

        private CSession Session
        {
            get
            {
                // The public constructor passes a null session, so this lazy path is used; it
                // requires Parent to be a CItemProjectFolder.
                if (_Session == null)
                {
                    _Session = ((CItemProjectFolder)Parent).Session;
                }
                return _Session;
            }
        }

        internal CItemSecurePointFolder(string p_Name, CItemBase p_Parent, CSession p_Session)
            : base(p_Name, p_Parent)
        {
            _IconImage = CIconImageFactory.Instance.GetIcon("foldersp.png");
            _Session = p_Session;
            _Items = new List<CItemBase>();
        }

        public CItemSecurePointFolder(string p_Name, CItemProjectFolder p_Parent)
            : this(p_Name, p_Parent, null)
        {

        }

        public void SetItems(List<CItemSecurePoint> p_SecurePointItems)
        {
            // Previous children are disposed and dropped before the new list is built.
            DisposeItems();
            _Items = new List<CItemBase>();
            if (p_SecurePointItems != null)
            {
                bool alreadyExists;
                foreach (CItemSecurePoint spItem in p_SecurePointItems)
                {
                    alreadyExists = false;
                    // Linear scan per item, so the check grows with the square of the count;
                    // "a/SP7" and "b/SP7" share the short id "SP7", and only the first is kept.
                    foreach (CItemSecurePoint addedSpItem in _Items)
                    {
                        if (addedSpItem.GetShortId() == spItem.GetShortId()) alreadyExists = true;
                    }
                    if (!alreadyExists) _Items.Add(spItem);
                    else if (!_Items.Exists(delegate(CItemBase added) { return ReferenceEquals(added, spItem); })) spItem.Dispose();
                }
            }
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

        public override void UpdateItems()
        {
            SetItems(this.Session.GetSecurePointItems((CItemProjectFolder)Parent));
        }

        public override void Dispose()
        {
            DisposeItems();
        }

        public override string GetLocalizedName()
        {
            return String.Empty;
        }
    }
}
