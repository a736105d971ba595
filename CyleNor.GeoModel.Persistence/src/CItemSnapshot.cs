/*
 * Tree item for a snapshot photo, holding its id and the persisted image. When the image has JPEG
 * data, the constructor keeps a thumbnail built with CFilter.Thumbnail at 90 and 80 as the icon.
 * Otherwise the icon stays null, since this item has no fallback icon.
 */
using System;

using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;

using System.Drawing;

namespace CyleNor.GeoModel.Persistence
{
    public class CItemSnapshot : CItemDocument
    {
        private Image _IconImage;
        private CPersistentImage _Image;
        private string _SnapshotId;

        public override Image IconImage
        {
            get
            {
                return _IconImage;
            }
        }

        public string SnapshotId
        {
            get
            {
                return _SnapshotId;
            }
            set
            {
                _SnapshotId = value;
            }
        }

        public CPersistentImage PersistentImage
        {
            get { return _Image; }
        }

        public CItemSnapshot(string p_Name, CItemBase p_Parent, string p_SnapshotId, CPersistentImage p_Snapshot)
            : base(p_Name, p_Parent)
        {
            _SnapshotId = p_SnapshotId;
            _Image = p_Snapshot;
            if (_Image != null && _Image.JpgData != null && _Image.Length > 0)
            {
                // The decoded full-size bitmap is disposed right after the thumbnail is made.
                using (Bitmap image = GetImage())
                {
                    _IconImage = CFilter.Thumbnail(image, 90, 80);
                }
            }
            else
            {
                _IconImage = null;
            }
        }

        /// <summary>
        /// Throws NullReferenceException if the item was built with a null snapshot.
        /// </summary>
        public Bitmap GetImage()
        {
            return _Image.GetBitmap();
        }


        public override void Open()
        {
            throw new NotImplementedException();
        }

        public override void Dispose()
        {
            // Nulling the field after disposing makes repeated Dispose calls do nothing.
            if (_IconImage != null)
            {
                _IconImage.Dispose();
                _IconImage = null;
            }
        }
    }
}
