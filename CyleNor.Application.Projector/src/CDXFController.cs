namespace CyleNor.Application.Projector
{
    using ImportExport.Interface;
    using ImportExport.Common;
    using log4net;
    using Core.Configuration;
    using Core.GeoMath;
    using Core.Messaging;
    using CyleNor.Application.Common;
    using GeoModel.Persistence;
    using CyleNor.Core.AsyncSubsystem;

    /// <summary>
    /// Controller for the dxf file importing.
    /// </summary>
    internal class CDXFController
    {
        // Async subsystem worker queue
        private IWorkItemQueue _WorkItemQueue;
        // Reference to parent logger
        private ILog _Logger;

        /// <summary>
        /// Constructor for this controller.
        /// </summary>
        /// <param name="p_WorkItemQueue">Async subsystem worker queue</param>
        /// <param name="p_Logger">logger</param>
        public CDXFController(IWorkItemQueue p_WorkItemQueue, ILog p_Logger)
        {
            _WorkItemQueue = p_WorkItemQueue;
            _Logger = p_Logger;
        }

        /// <summary>
        /// Ask for user to select a DXF file that contains a point cloud to project.
        /// </summary>
        /// <returns>Selected dxf file or null, if no file selected</returns>
        public CImportedPointCloud UserAskForDXFDrawing()
        {
            CImportedPointCloud importedCloud = null;

            // get shared and import folders
            string importFolder;
            string sharedFolder = CConfiguration.Instance.Platform.SharedFolder;
            importFolder = CConfiguration.Instance.UserSettings.ImportPath;
            // if import folder is not rooted, and some shared folder is used, append the shared folder
            if (!System.IO.Path.IsPathRooted(importFolder) &&
                !string.IsNullOrEmpty(sharedFolder))
            {
                importFolder = System.IO.Path.Combine(sharedFolder, importFolder);
            }
            _Logger.Debug("Find dxf import files in " + importFolder);

            int maxFileSize = CConfiguration.Instance.SystemSettings.MaxDxfImportFileSize;
            CItemImportFolder importItemFolder = new CItemImportFolder("Import", null, importFolder, maxFileSize);
            if (importItemFolder.IgnoredFilesCount > 0)
            {
                // call message popup
                int maxSizeMB = maxFileSize / 1024 / 1024;
                string[] parameters = { importItemFolder.IgnoredFilesCount.ToString(), maxSizeMB.ToString() };
                CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_ImportFilesIgnored, parameters);
            }

            if (importItemFolder.Items.Count > 0)
            {
                CPopupImportSelector popupImportFolderSelect = new CPopupImportSelector(this, "popups.import_dxf", importItemFolder);
                var messageResult = CDispatcher.Instance.SendMessageAsync(popupImportFolderSelect);
                // wait until user selects his choice
                messageResult.Synchronize();
                CMessageResultImport msgResult = (CMessageResultImport)messageResult.Result;
                if (msgResult.IsValid)
                {
                    try
                    {
                        CImporter importer = CImporterFactory.GetImporter(msgResult.ImportFile, _Logger);
                        importedCloud = importer.Import(msgResult.ImportFile);
                    }
                    catch
                    {
                        _Logger.Error("Error importing dxf file " + msgResult.ImportFile);
                        CDispatcher.Instance.SendErrorMessage(CPopupId.Error_ImportDxfFailed).Synchronize();
                    }
                }
            }
            else
            {
                // call message popup
                CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_NoDxfFiles);
            }

            return importedCloud;
        }
    }
}
