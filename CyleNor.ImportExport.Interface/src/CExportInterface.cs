using System;
using System.Collections.Generic;
using System.IO;
using CyleNor.GeoModel.Persistence;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Core.Configuration;
using CyleNor.ImportExport.Common;
using CyleNor.ImportExport.Dxf;
using CyleNor.ImportExport.Csv;
using CyleNor.ImportExport.Txt;
using CyleNor.Core.Messaging;
using log4net;
using CyleNor.ImportExport.Snapshots;
using CInternalErrorMessageTable = CyleNor.ImportExport.Common.CInternalErrorMessageTable;

namespace CyleNor.ImportExport.Interface
{
	public class CExportInterface
	{
		private static readonly Object _Lock = new Object();
		private static readonly ILog _Logger = log4net.LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.ImportExport));

		private static bool _IsCancelled = false;

		/// <summary>
		/// Exports all the measurement files in a project to different file formats specified
		/// in the Application settings
		/// </summary>
		/// <param name="p_ProjectFolder">The project folder containing the measurement files to be exported</param>
		/// <param name="p_ExportPath">The base export path for the project</param>
		/// <param name="p_Progress">The export progress</param>
		public static void Export(CItemProjectFolder p_ProjectFolder, String p_ExportPath, CObservedProgress p_Progress)
		{
			_IsCancelled = false;

			IList<CItemMeasurementFile> measurementFiles = p_ProjectFolder.GetMeasurementFiles();

			if (measurementFiles.Count > 0)
			{
				int oneFileProgressPortion = 100 / measurementFiles.Count;
				_Logger.Info(String.Format("exporting project {0}", p_ProjectFolder.Name));

				foreach (CItemMeasurementFile measurementFileItem in measurementFiles)
				{
					if (IsCancelled())
						break;

					CMeasurementFile measurementFile = p_ProjectFolder.FastLoadMeasurementFile(measurementFileItem.Name, p_Progress, oneFileProgressPortion * 0.2f);

					if (measurementFile != null)
						Export(p_ProjectFolder, measurementFileItem, measurementFile, p_ExportPath, p_Progress, (int)(oneFileProgressPortion * 0.8f));
				}
			}
			else
			{
				p_Progress.PercentCompleted = 100;
			}
		}

		/// <summary>
		/// Exports the specified measurement file in a project to different file formats specified
		/// in the Application settings
		/// </summary>
		/// <param name="p_ProjectFolder">The project folder containing the measurement files to be exported</param>
		/// <param name="p_MeasurementFileName">The name of the measurement file that has to be exported</param>
		/// <param name="p_ExportPath">The base export path for the project</param>
		/// <param name="p_Progress">The export progress</param>
		/// <param name="p_FilePortion">The portion that the file must occupy from the progress</param>
		public static void Export(CItemProjectFolder p_ProjectFolder, String p_MeasurementFileName, String p_ExportPath, CObservedProgress p_Progress, int p_FilePortion)
		{
			_IsCancelled = false;
			CItemMeasurementFile measurementFileItem = FindItem(p_ProjectFolder, p_MeasurementFileName);

			if (measurementFileItem != null)
			{
				CMeasurementFile measurementFile = p_ProjectFolder.FastLoadMeasurementFile(p_MeasurementFileName, p_Progress, p_FilePortion * 0.2f);

				if (measurementFile != null)
					Export(p_ProjectFolder, measurementFileItem, measurementFile, p_ExportPath, p_Progress, (int)(p_FilePortion * 0.8f));
			}
		}

		/// <summary>
		/// Exports the snapshots of all the measurement files in a project to individual directories for each measurement file
		/// specified in the Application settings
		/// </summary>
		/// <param name="p_ProjectFolder">The project folder containing the measurement files to be exported</param>
		/// <param name="p_ExportPath">The base export path for the project</param>
		/// <param name="p_Progress">The export progress</param>
		public static void ExportSnapshots(CItemProjectFolder p_ProjectFolder, String p_ExportPath, CObservedProgress p_Progress)
		{
			_IsCancelled = false;

			IList<CItemMeasurementFile> measurementFiles = p_ProjectFolder.GetMeasurementFiles();

			if (measurementFiles.Count == 0)
			{
				p_Progress.PercentCompleted = 100;
				return;
			}

			int oneFileProgressPortion = 100 / measurementFiles.Count;
			_Logger.Info(String.Format("exporting snapshots of project {0}", p_ProjectFolder.Name));

			foreach (CItemMeasurementFile measurementFileItem in measurementFiles)
			{
				if (IsCancelled())
					break;

				ExportSnapshots(p_ProjectFolder, measurementFileItem, p_ExportPath, p_Progress, oneFileProgressPortion);

			}
		}

		/// <summary>
		/// Cancels the currently running export
		/// </summary>
		public static void Cancel()
		{
			lock(_Lock)
			{
				_IsCancelled = true;
			}
		}

		private static bool IsCancelled()
		{
			bool result = false;

			lock(_Lock)
			{
				if (_IsCancelled)
					result = true;
			}

			return result;
		}

		#region Private methods

		private static CItemMeasurementFile FindItem(CItemProjectFolder p_ProjectFolder, String p_MeasurementFileName)
		{
			CItemMeasurementFile measurementFileItem = null;

			IList<CItemMeasurementFile> measurementFileItems = p_ProjectFolder.GetMeasurementFiles();

			foreach (CItemMeasurementFile anItem in measurementFileItems)
			{
				if (anItem.Name == p_MeasurementFileName)
				{
					measurementFileItem = anItem;
					break;
				}
			}

			return measurementFileItem;
		}

		private static void Export(CItemProjectFolder p_ProjectFolder, CItemMeasurementFile p_MeasurementFileItem, CMeasurementFile p_MeasurementFile, String p_ExportPath, CObservedProgress p_Progress, int p_FilePortion)
		{
			// we need to do a 1 level deep exception handling
			Exception currentException = null;
			CExceptionManager.Instance.RegisterTable(CInternalErrorMessageTable.Instance);

			int currentProgress = p_Progress.PercentCompleted;

			IList<CDataTransformer> dataTransformers = GetDataTransformers();
			String actualExportPath = Path.Combine(p_ExportPath, CConfiguration.Instance.UserSettings.ExportPath);
			actualExportPath = Path.Combine(actualExportPath, p_ProjectFolder.Name);

			if (!Directory.Exists(actualExportPath))
				Directory.CreateDirectory(actualExportPath);

			float dataTransformersPortion = p_FilePortion; 

			if(dataTransformers.Count > 0)
				dataTransformersPortion = p_FilePortion / dataTransformers.Count;

			for (int i = 0; i < dataTransformers.Count; i++)
			{
				CDataTransformer dataTransformer = dataTransformers[i];

				try
				{
					if (IsCancelled())
						break;

					_Logger.Info(String.Format("exporting measurement file {0} in format {1} to path {2}", p_MeasurementFileItem.Name, dataTransformer.Format, actualExportPath));

					dataTransformer.Transform(p_ProjectFolder, p_MeasurementFileItem, p_MeasurementFile, actualExportPath, p_Progress, dataTransformersPortion, new CDataTransformer.IsCancelledDelegate(IsCancelled));

				}
				catch (Exception e)
				{
					currentException = e;

					_Logger.Error(String.Format("exporting measurement file {0} from project {1} in format {2} to path {3} failed!", p_MeasurementFileItem.Name, p_ProjectFolder.Name, dataTransformer.Format, actualExportPath), e);
				}
			}

			p_Progress.PercentCompleted = currentProgress + p_FilePortion;

			if (currentException != null)
				throw currentException;
		}

		private static void ExportSnapshots(CItemProjectFolder p_ProjectFolder, CItemMeasurementFile p_MeasurementFile, String p_ExportPath, CObservedProgress p_Progress, int p_FilePortion)
		{
			// we need to do a 1 level deep exception handling
			Exception currentException = null;
			CExceptionManager.Instance.RegisterTable(CInternalErrorMessageTable.Instance);

			int currentProgress = p_Progress.PercentCompleted;

			CSnapshotTransformer transformer = new CSnapshotTransformer();
			String actualExportPath = Path.Combine(p_ExportPath, CConfiguration.Instance.UserSettings.ExportPath);
			actualExportPath = Path.Combine(actualExportPath, p_ProjectFolder.Name);

			if (!Directory.Exists(actualExportPath))
				Directory.CreateDirectory(actualExportPath);

			try
			{
				_Logger.Info(String.Format("exporting snapshots of file {0} in format {1} to path {2}", p_MeasurementFile.Name, transformer.Format, actualExportPath));


				CMeasurementFile loadedMeasurementFile = p_ProjectFolder.FastLoadMeasurementFile(p_MeasurementFile.Name, p_Progress, p_FilePortion * 0.2f);

				transformer.Transform(p_ProjectFolder, p_MeasurementFile, loadedMeasurementFile, actualExportPath, p_Progress, (int)(p_FilePortion * 0.8f), new CDataTransformer.IsCancelledDelegate(IsCancelled));

			}
			catch (Exception e)
			{
				currentException = e;

				_Logger.Error(String.Format("exporting measurement file {0} from project {1} in format {2} to path {3} failed!", p_MeasurementFile.Name, p_ProjectFolder.Name, transformer.Format, actualExportPath), e);
			}

			p_Progress.PercentCompleted = currentProgress + p_FilePortion;

			if (currentException != null)
				throw currentException;
		}

		private static IList<CDataTransformer> GetDataTransformers()
		{
			List<CDataTransformer> result = new List<CDataTransformer>();

			foreach (KeyValuePair<String, bool> keyValuePair in CConfiguration.Instance.SystemSettings.ExportTypes)
			{
				if (keyValuePair.Value == true)
				{
					if (keyValuePair.Key.Equals("csv"))
						result.Add(new CCsvTransformer());
					else if (keyValuePair.Key.Equals("txt"))
						result.Add(new CTxtTransformer());
					else if (keyValuePair.Key.Equals("dxf"))
					{
						result.Add(new CDxfTransformer());
						// on linux there is no pdf renderer at the moment
						if (Type.GetType("Mono.Runtime") == null)
							result.Add(new CDxf2PdfTransformer());
					}
					else if (keyValuePair.Key.Equals("snapshots"))
						result.Add(new CSnapshotTransformer());
				}
			}

			return result;
		}

		#endregion
	}
}
