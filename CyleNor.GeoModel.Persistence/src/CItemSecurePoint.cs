/*
 * Tree item for a secure point, holding its id and an optional persisted JPEG snapshot. When the
 * snapshot has data, the constructor builds a thumbnail icon with CFilter.Thumbnail at 90 and 80;
 * otherwise it takes the factory's photo.png icon. Dispose releases whichever icon was set and
 * clears the field.
 */
using System;
using CyleNor.Core.GeoMath;
using System.Drawing;
using CyleNor.Core.Imaging;

namespace CyleNor.GeoModel.Persistence
{
    public class CItemSecurePoint : CItemDocument
    {
        private Image _IconImage;
        private CPersistentImage _Image;
        private string _SecurePointId;

        public override Image IconImage
        {
            get
            {
                return _IconImage;
            }
        }

        public string SecurePointId
        {
            get
            {
                return _SecurePointId;
            }
            set
            {
                _SecurePointId = value;
            }
        }

        public CPersistentImage PersistentImage
        {
            get { return _Image; }
        }

        public CItemSecurePoint(string p_Name, CItemBase p_Parent, string p_SecurePointId, CPersistentImage p_Snapshot)
            : base(p_Name, p_Parent)
        {
            _SecurePointId = p_SecurePointId;
            _Image = p_Snapshot;
            if (_Image != null && _Image.JpgData != null && _Image.Length > 0)
            {
                // The full-size bitmap is disposed as soon as the thumbnail exists; only the
                // thumbnail is kept.
                using (Bitmap image = GetImage())
                {
                    _IconImage = CFilter.Thumbnail(image, 90, 80);
                }
            }
            else
            {
                _IconImage = CIconImageFactory.Instance.GetIcon("photo.png");
            }
        }

        /// <summary>
        /// Dereferences _Image without a check, so an item built with a null snapshot throws
        /// NullReferenceException here.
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
            if (_IconImage != null)
            {
                _IconImage.Dispose();
                _IconImage = null;
            }
        }

        public string GetShortId()
        {
            // Returns the last '/'-separated segment, e.g. "site/a/SP7" gives "SP7"; an id with no
            // slash comes back whole, and a null id throws.
            string[] subtokens = _SecurePointId.Split('/');
            return subtokens[subtokens.Length - 1];
        }
    }
}
