/*
 * Folder with an empty name and no parent that holds the secure points handed to SetItems. Any
 * item whose Name matches an earlier one is dropped. UpdateItems does nothing, and Dispose only
 * empties the list without disposing the items.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.GeoModel.Persistence
{

    public class CItemStationingFolder : CItemFolder
    {
        private List<CItemBase> _Items;

        public override List<CItemBase> Items { get { return _Items; } }

        public override Image IconImage
        {
            // This folder never has an icon.
            get { return null; }
        }

        public CItemStationingFolder()
            : base(String.Empty, null)
        {
        }

        public void SetItems(List<CItemSecurePoint> p_SecurePointItems)
        {
            // The old list is replaced without disposing its items, unlike the secure point
            // folder.
            _Items = new List<CItemBase>();
            if (p_SecurePointItems != null)
            {
                bool alreadyExists;
                foreach (CItemBase spItem in p_SecurePointItems)
                {
                    alreadyExists = false;
                    foreach (CItemBase addedSpItem in _Items)
                    {
                        // Matches on Name rather than GetShortId; later duplicates are skipped but
                        // not disposed.
                        if (addedSpItem.Name == spItem.Name) alreadyExists = true;
                    }
                    if (!alreadyExists) _Items.Add(spItem);
                }
            }
        }

        public override void UpdateItems()
        {
        }

        public override void Dispose()
        {
            if (_Items != null)
            {
                _Items.Clear();
            }
        }
    }
}
