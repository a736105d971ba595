/*
 * Project folder named "temp" that holds a single working measurement file, used for opened or
 * freshly recorded measurements. UpdateTemporaryFile reuses, creates or copies that file and
 * attaches it; LoadFileFromProjectFolder clears everything and attaches a clone from another
 * project. SaveToSourceProject and SaveToProjectFolder save a clone of the working file into a
 * real project under the root. Attach and Detach are guarded by _IsAttached, so the base methods
 * run only on a change of state. UpdateItems deletes every stored file except the working one
 * whenever more than one is listed.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Imaging;
using CyleNor.Core.LicenseManager;

namespace CyleNor.GeoModel.Persistence
{
    public class CItemTemporaryProject : CItemProjectFolder
    {

        #region Private Members
        private string _MeasurementFileName;
        /// <summary>
        /// Tracks whether the base Attach has run for the working file; Clone does not copy it.
        /// </summary>
        private bool _IsAttached = false;
        #endregion

        #region Public Members
        /// <summary>
        /// Null until UpdateTemporaryFile or LoadFileFromProjectFolder sets the working file.
        /// </summary>
        public CMeasurementFile MeasurementFile { get { return _CurrentMeasurementFile; } }
        #endregion
        

        #region Constructors
        public CItemTemporaryProject(string p_Path, CItemBase p_Parent) : this(p_Path, p_Parent, null, null)
        { }

        public CItemTemporaryProject(string p_Path, CItemBase p_Parent, string p_MeasurementFileName, CItemProjectFolder p_SourceProject)
            : base("temp", p_Parent, p_Path, DateTime.UtcNow)
        {
            _Icon = CIconImageFactory.Instance.GetIcon("fileopen.png");
        }
        #endregion

        #region Public Methods

        public override string GetLocalizedName()
        {
            return CLocalization.Instance.GetLocalizedText("project_manager.openfile");
        }

        public void ClearAllMeasurementFiles(CObservedProgress p_Progress)
        {
            // Detaches and closes the working file first, then deletes any pending new file,
            // empties the item list and finally calls Session.Delete.
            Detach(_CurrentMeasurementFile);
            CloseMeasurementFile(p_Progress);
            if (NewMeasurementFileItem != null) { DeleteMeasurementFile(NewMeasurementFileItem.Name); }
            _Items.Clear();
            Session.Delete();
        }

        
        public void ResetTemporaryMeasurementFile()
        {
            if (_CurrentMeasurementFile != null)
            {
                // Detach resets _IsAttached, so the next Attach reaches the base again.
                Detach(_CurrentMeasurementFile);
                _CurrentMeasurementFile = null;
            }

        }
        
        /// <summary>
        /// Create a new temporary file if p_MeasurementFile is not null (recorded file) or if p_MeasurementFile = null, load the last file saved by the owner application or create a new one only if nothing else exist.
        /// </summary>
        /// <param name="p_MeasurementFile">The recorded File. Set to null if nothing was measured</param>
        /// <param name="p_MeasurementApplicationId">The owner application id that record the file.</param>
        public void UpdateTemporaryFile(CMeasurementFile p_MeasurementFile, string p_MeasurementApplicationId, CObservedProgress p_Progress)
        {
            // A null or empty application id defaults to "DISTO".
            string measurementApplicationId = !string.IsNullOrEmpty(p_MeasurementApplicationId) ? p_MeasurementApplicationId : "DISTO";

            if (p_MeasurementFile == null)
            {
                if (_CurrentMeasurementFile == null)
                {
                    // With no working file, UpdateItems deletes nothing here; it only refreshes
                    // Items so the first stored file can be tried.
                    UpdateItems();
                    if (Items.Count > 0)
                    {
                        try
                        {
                            // Reuses the first listed file and marks it unsaved.
                            _CurrentMeasurementFile = LoadMeasurementFile(Items[0].Name, false, p_Progress);

                            if (_CurrentMeasurementFile != null)
                            {
                                _CurrentMeasurementFile.IsUnsaved = true;

                                // if file loaded is not pertinent for openning dont load it
                                if ( _CurrentMeasurementFile.Measurements.RealMeasurementCount == 0 || CLicenseManager.Instance.IsLicensedApplication(_CurrentMeasurementFile.ApplicationId) == ELicenseType.eNotLicensed)
                                {
                                    _CurrentMeasurementFile = null;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed load is logged and treated as nothing to reuse.
                            _Logger.Warn(String.Format("Failed to load measurement file {0} for deleting all snapshots", Items[0].Name), ex);
                            _CurrentMeasurementFile = null;
                        }
                    }
                }
                if (_CurrentMeasurementFile == null)
                {
                    // With no pending new-file item, a file is created under the next name, used
                    // as both name and display name. Otherwise an in-memory file takes the pending
                    // item's name without calling CreateMeasurementFile.
                    if (NewMeasurementFileItem == null)
                    {
                        string measurementName = GetNextMeasurementFileName(false);
                        _CurrentMeasurementFile = CreateMeasurementFile(measurementName, measurementName, measurementApplicationId, null);
                    }
                    else
                    {
                        _CurrentMeasurementFile = new CMeasurementFile(measurementApplicationId) { Name = NewMeasurementFileItem.Name };
                    }
                }
            }
            else
            {
                // A recorded file always replaces the working one: the old file is detached, a
                // file is created from the recording under the next name, ProjectName is cleared
                // and listeners are notified.
                if (_CurrentMeasurementFile != null) { Detach(_CurrentMeasurementFile); }
                string measurementName = GetNextMeasurementFileName(false);
                _CurrentMeasurementFile = CreateMeasurementFile(measurementName, measurementName, measurementApplicationId, p_MeasurementFile);
                _CurrentMeasurementFile.ProjectName = null;
                _CurrentMeasurementFile.NotifyModelChanged();
            }

            // Every path ends attached; if the reused file is still attached, the guard makes this
            // a no-op.
            Attach(_CurrentMeasurementFile);
        }

        public void LoadFileFromProjectFolder(CItemProjectFolder p_Project, string p_MeasurementFileName, CObservedProgress p_Progress)
        {
            _MeasurementFileName = p_MeasurementFileName;
            // Clearing first also detaches the old file and calls Session.Delete, so nothing from
            // the previous working file remains.
            ClearAllMeasurementFiles(p_Progress);

            CMeasurementFile measurementFile = p_Project.LoadMeasurementFile(_MeasurementFileName, true, p_Progress);
            // A null result from the load throws here; the working file is the returned clone, not
            // the loaded instance.
            _CurrentMeasurementFile = measurementFile.Clone();
            Attach(_CurrentMeasurementFile);
        }

        public void SaveToSourceProject(CItemRoot p_RootFolder, CObservedProgress p_Progress)
        {
            // When the file's project is missing, the root's pending NewProjectFolder, if any, is
            // deleted before the project is created under the file's ProjectName.
            if (!p_RootFolder.Exists(_CurrentMeasurementFile.ProjectName))
            {
                if (p_RootFolder.NewProjectFolder != null)
                {
                    p_RootFolder.DeleteProjectFolders(new List<CItemProjectFolder> { p_RootFolder.NewProjectFolder });
                }
                p_RootFolder.AddNewProject(_CurrentMeasurementFile.ProjectName, false);
            }
            CItemProjectFolder projectFolder = p_RootFolder.GetProject(_CurrentMeasurementFile.ProjectName);

            // The working file is prepared and notified before cloning, so the saved clone carries
            // that state while the working file stays attached.
            _CurrentMeasurementFile.PrepareForSaving();
            _CurrentMeasurementFile.NotifyModelChanged();
            CMeasurementFile measurementFile = _CurrentMeasurementFile.Clone();

            projectFolder.SaveMeasurementFile(measurementFile, p_Progress);
            p_RootFolder.UpdateItems();

        }

        public void SaveToProjectFolder(CItemRoot p_RootFolder, string p_ProjectFolderName, CObservedProgress p_Progress)
        {
            if (!p_RootFolder.Exists(p_ProjectFolderName))
            {
                p_RootFolder.AddNewProject(p_ProjectFolderName, false);
            }
            CItemProjectFolder projectFolder = p_RootFolder.GetProject(p_ProjectFolderName);

            _CurrentMeasurementFile.PrepareForSaving();
            _CurrentMeasurementFile.NotifyModelChanged();
            CMeasurementFile measurementFile = _CurrentMeasurementFile.Clone();
            // The target project picks the name, and the working file takes the same name so that
            // later saves and UpdateItems match it.
            measurementFile.Name = projectFolder.GetNextMeasurementFileName(true);
            _CurrentMeasurementFile.Name = measurementFile.Name;
            measurementFile.ProjectName = projectFolder.Name;
            projectFolder.SaveMeasurementFile(measurementFile, p_Progress);
            p_RootFolder.UpdateItems();
        }
        public override CItemProjectFolder Clone()
        {
            // The copy shares the same working file and pending-item references, but its
            // _IsAttached starts as false.
            CItemTemporaryProject newProject = new CItemTemporaryProject(this.FolderPath, this.Parent)
            {
                _CurrentMeasurementFile = this._CurrentMeasurementFile,
                _NewMeasurementFileItem = this._NewMeasurementFileItem
            };
            return newProject;
        }

        public override void UpdateItems()
        {
            List<CItemMeasurementFile> measurementFiles = GetMeasurementFiles();

            // to avoid this case : measurements has been lately saved in project clear _CurrentMeasurementFile and file on the disk.
            if (_CurrentMeasurementFile != null && measurementFiles.Count > 1)
            {
                foreach (CItemMeasurementFile mFile in measurementFiles)
                {
                    if (mFile.Name != _CurrentMeasurementFile.Name) DeleteMeasurementFile(mFile.Name);
                }
            }
            base.UpdateItems();
        }

        public override void Attach(CMeasurementFile p_MeasurementFile)
        {
            // A second Attach without a Detach in between does not reach the base.
            if (!_IsAttached)
            {
                base.Attach(p_MeasurementFile);
                _IsAttached = true;
            }
        }
        public override void Detach(CMeasurementFile p_MeasurementFile)
        {
            if (_IsAttached)
            {
                base.Detach(p_MeasurementFile);
                _IsAttached = false;
            }
        }
            #endregion
        }
}
