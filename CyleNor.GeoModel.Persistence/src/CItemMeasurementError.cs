using System;
using System.Drawing;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;

namespace CyleNor.GeoModel.Persistence
{
	public class CItemMeasurementError : CItemDocument
	{
		#region private member

		private Image _IconImage;
		private CPersistentImage _Image;
		private String _ErrortId;

		#endregion

		#region properties

		public override Image IconImage
		{
			get { return _IconImage; }
		}

		/// <summary>
		/// Gets or sets the error id.
		/// </summary>
		/// <value>A System.String value indicating the error id.</value>
		public String ErrorId
		{
			get { return _ErrortId; }
			set { _ErrortId = value; }
		}

		/// <summary>
		/// Gets the persistent image attached to the error.
		/// </summary>
		/// <value>A CPersistentImage type object.</value>
		public CPersistentImage PersistentImage
		{
			get { return _Image; }
		}

		#endregion

		#region constructor

		/// <summary>
		/// Initializes an instance of the CItemMeasurementError class.
		/// </summary>
		/// <param name="p_Name">A System.String value specifying the item name.</param>
		/// <param name="p_Parent">A tree item specifing the item parent.</param>
		public CItemMeasurementError(String p_Name, CItemBase p_Parent, String p_ErrorId, CPersistentImage p_Snapshot) 
			: base(p_Name, p_Parent)
		{
			_ErrortId = p_ErrorId;
			_Image = p_Snapshot;

			// Load icon from byte data

			if (_Image != null && _Image.JpgData != null && _Image.Length > 0)
			{
				using (Bitmap t_Bitmap = this.GetImage())
				{
					_IconImage = CFilter.Thumbnail(t_Bitmap, // image
						90, // width
						80); // height
				}
			}
			else
				_IconImage = null;
		}

		#endregion

		#region public methods
		
		/// <summary>
		/// Gets the JPEG image if attached.
		/// </summary>
		/// <returns>A System.Drawing.Bitmap type image else null.</returns>
		public Bitmap GetImage()
		{
			return _Image.GetBitmap();
		}

		public override void Open()
		{
		}

		/// <summary>
		/// Frees all allocated ressources on destruction.
		/// </summary>
		public override void Dispose()
		{
			if (_IconImage != null)
			{
				_IconImage.Dispose();
				_IconImage = null;
			}
		}

		#endregion
	}
}
