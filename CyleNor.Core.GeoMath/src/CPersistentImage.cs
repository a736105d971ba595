/*
 * Stores a picture as JPEG bytes plus a length, using the platform from CConfiguration for
 * encoding and decoding. SetBitmap and GetBitmap convert between bitmaps and bytes, and Clone
 * copies the stored state.
 */
using System.Drawing;
using CyleNor.Core.Configuration;

namespace CyleNor.Core.GeoMath
{
	public class CPersistentImage : CIdentifiedObject
	{
		private byte[] _JpgData;
		private int _Length;
		public virtual byte[] JpgData
		{
			get { return _JpgData; }
			set { _JpgData = value; }
		}
		public virtual int Length
		{
			get { return _Length; }
			set { _Length = value; }
		}

		public CPersistentImage()
		{
		}
		public CPersistentImage(Bitmap p_Image)
		{
			SetBitmap(p_Image);
		}
		/// <summary>初始化<see cref="CPersistentImage"/> class.</summary>
		/// <param name="p_JpgData">The jpgData.</param>
		/// <param name="p_Length">The length.</param>
		public CPersistentImage(byte[] p_JpgData, int p_Length)
		{
			_JpgData = p_JpgData;
			_Length = p_Length;
		}

		/// <summary>
		/// Decodes a new bitmap on each call; returns null when there is no data or Length is not
		/// positive.
		/// </summary>
		public Bitmap GetBitmap()
		{
			Bitmap bitmap = null;
			if ((_JpgData != null)
				&& (_Length > 0))
			{
				bitmap = CConfiguration.Instance.Platform.JpgDecode(_JpgData, _Length);
			}
			return bitmap;
		}
		/// <summary>Sets the bitmap.</summary>
		/// <param name="p_Image">The source bitmap.</param>
		public void SetBitmap(Bitmap p_Image)
		{
			// A null image clears the stored state, so that GetBitmap returns null afterwards.
			if (p_Image != null)
			{
				_JpgData = CConfiguration.Instance.Platform.JpgEncode(p_Image);
				_Length = _JpgData.Length;
				return;
			}
			else
			{
				_Length = 0;
				_JpgData = null;
			}
		}

		public CPersistentImage Clone()
		{
			CPersistentImage result;
			if (_JpgData != null)
			{
				// The clone gets the same byte array reference, not a copy of it.
				result = new CPersistentImage(_JpgData, _Length);
			}
			else
			{
				// The cast selects the Bitmap constructor, which through SetBitmap(null) leaves
				// the data null and the length 0.
				result = new CPersistentImage((Bitmap)null);
			}

			return result;
		}
	}
}
