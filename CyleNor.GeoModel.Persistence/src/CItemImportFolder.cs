using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Persistence
{
	/// <summary>
	/// CItemImportFolder represents a virtual import folder to store import files in odm-project temp folder.
	/// </summary>
	public class CItemImportFolder : CItemFolder
	{
		#region constants
		
		private const string _FileExtensionDxf = ".dxf";
		private const string _FileExtensionCsv = ".csv";
		
		#endregion

		#region private member

		private Image _IconImage;
		private List<CItemBase> _Items;

		private String _FolderPath;
		private Int32 _IgnoredFilesCount;
		private Int32 _MaxImportFileSize;

		#endregion

		#region properties

		public override List<CItemBase> Items
		{
			get { return _Items; }
		}

		public Int32 IgnoredFilesCount
		{
			get { return _IgnoredFilesCount; }
			set { _IgnoredFilesCount = value; }
		}

		public override Image IconImage
		{
			get { return _IconImage; }
		}

		#endregion

		#region constructor

		/// <summary>
		/// Initializes an instance of the CItemImportFolder class.
		/// </summary>
		/// <param name="p_Name">A System.String value specifying the item name.</param>
		/// <param name="p_Parent">A CItemBase object specifing the item parent.</param>
		public CItemImportFolder(String p_Name, CItemBase p_Parent, 
			String p_FolderPath, Int32 p_MaxImportFileSize)
			: base(p_Name, p_Parent)
		{
			_FolderPath = p_FolderPath;
			_MaxImportFileSize = p_MaxImportFileSize;
			_IconImage = CIconImageFactory.Instance.GetIcon("importfolder.png");
			
			UpdateItems();
		}

		#endregion

		#region abstract method overrides
		
		/// <summary>
		/// Updates the folder item list.
		/// </summary>
		public override void UpdateItems()
		{
			DisposeItems();
			_Items = new List<CItemBase>();

			if (!Directory.Exists(_FolderPath))
			{
				Directory.CreateDirectory(_FolderPath);
			}

			_IgnoredFilesCount = 0;

			AddDirectory(_FolderPath);

			String[] t_DirectoryNames = Directory.GetDirectories(_FolderPath, "*", SearchOption.AllDirectories);
			foreach (String t_Path in t_DirectoryNames)
			{
				AddDirectory(t_Path);
			}
		}

		private void AddDirectory(String p_Path)
		{
			DirectoryInfo t_DirectoryInfo = new DirectoryInfo(p_Path);

			FileInfo[] t_Files = t_DirectoryInfo.GetFiles();
			foreach (FileInfo file in t_Files)
			{
				EImportFileType t_FileType = GetImportFileType(file.Extension);
				if (t_FileType != EImportFileType.Invalid)
				{
					if (file.Length <= _MaxImportFileSize)
					{
						CItemImportFile t_ItemImportFile = new CItemImportFile(file.Name, this, t_FileType, file.FullName);
						_Items.Add(t_ItemImportFile);
					}
					else
					{
						_IgnoredFilesCount++;
					}
				}
			}
		}

		private void DisposeItems()
		{
			if (_Items != null)
			{
				for (int i = 0; i < _Items.Count; i++)
				{
					_Items[i].Dispose();
					_Items[i] = null;
				}

				_Items = null;
			}
		}
		#endregion

		#region static methods


		/// <summary>
		/// Gets the file type of a file given by its extension (".dxf" or ".csv").
		/// </summary>
		/// <param name="p_Extension">A System.String value specifying the file extension with "."</param>
		/// <returns>An EImportFileType type value specifying the type (e.g. dxf, csv).</returns>
		public static EImportFileType GetImportFileType(string p_Extension)
		{
			EImportFileType t_ImportFileType = EImportFileType.Invalid;
            string t_LowerExtension = p_Extension.ToLower();

			if (t_LowerExtension == _FileExtensionDxf)
			{
				t_ImportFileType = EImportFileType.Dxf;
			}
			else if (t_LowerExtension == _FileExtensionCsv)
			{
				t_ImportFileType = EImportFileType.Csv;
			}

			return t_ImportFileType;
		}

		#endregion
	}
}
