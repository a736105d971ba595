using System;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Dxf;
using CyleNor.ImportExport.Csv;
using CyleNor.ImportExport.Common;
using CyleNor.Core.ExceptionManagement;
using log4net;

namespace CyleNor.ImportExport.Interface
{
	public class CImporterFactory
	{
		/// <summary>
		/// Gets an importer given a description of the file to be imported
		/// </summary>
		/// <param name="p_FileType">The type of the file to be imported</param>
		/// <param name="p_Logger">The importer log implementation</param>
		/// <returns>A well configured implementation of an importer</returns>
		public static CImporter GetImporter(EImportFileType p_FileType, ILog p_Logger)
		{
			CImporter result = null;
			switch (p_FileType)
			{
				case EImportFileType.Dxf:
					result = new CDxfImporter(p_Logger);
					break;
				case EImportFileType.Csv:
					result = new CCsvImporter(p_Logger);
					break;
				default:
					throw new ArgumentException("Invalid import file type!!");
			}
			return result;
		}

		/// <summary>
		/// Gets an importer given the name of the file to be imported
		/// </summary>
		/// <param name="p_FileName">The name of the file to be imported</param>
		/// <param name="p_Logger">The importer log implementation</param>
		/// <returns>A well configured implementation of an importer</returns>
		public static CImporter GetImporter(string p_FileName, ILog p_Logger)
		{
			EImportFileType importFileType = CItemImportFolder.GetImportFileType(System.IO.Path.GetExtension(p_FileName));
			return GetImporter(importFileType, p_Logger);
		}
	}
}
