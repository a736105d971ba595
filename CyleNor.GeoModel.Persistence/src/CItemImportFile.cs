using System;
using System.Drawing;
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Persistence
{
	/// <summary>
	/// Represents a dxf or csv import file.
	/// </summary>
	public class CItemImportFile : CItemDocument
	{
		#region private member

		private Image _IconImage;
		private String _FullFileName;
		private EImportFileType _FileType;
		
		#endregion

		#region properties

		public override Image IconImage
		{
			get { return _IconImage; }
		}

		/// <summary>
		/// Gets or sets the full file name.
		/// </summary>
		/// <value>A System.String value indicating the file name with path.</value>
		public String FullFileName
		{
			get { return _FullFileName; }
			set { _FullFileName = value; }
		}

		public EImportFileType FileType
		{
			get { return _FileType; }
		}
		
		#endregion

		#region constructor

		/// <summary>
		/// Initializes an instance of the CItemImportFile class.
		/// </summary>
		/// <param name="p_Name">A System.String value specifying the item name.</param>
		/// <param name="p_Parent">A CItemBase object specifing the item parent.</param>
		public CItemImportFile(String p_Name, 
			CItemBase p_Parent, 
			EImportFileType p_FileType,
			String p_FullFileName) : base(p_Name, p_Parent)
		{
			_FileType = p_FileType;

			switch (_FileType)
			{
				case EImportFileType.Dxf:
					_IconImage = CIconImageFactory.Instance.GetIcon("filedxf.png");
					break;

				case EImportFileType.Csv:
					_IconImage = CIconImageFactory.Instance.GetIcon("filecsv.png");
					break;

				default:
					_IconImage = CIconImageFactory.Instance.GetIcon("programicon.png");
					break;
			}

			_FullFileName = p_FullFileName;
		}

		#endregion

		#region public methods

		public override void Open()
		{
		}

		#endregion
	}
}
