/*
 * Lists project folders under one root directory. A subfolder counts as a project only when it
 * holds a database file named after itself with the configured extension. Found projects are
 * cached by name, so repeated scans reuse the same folder objects and their state. UpdateItems
 * rebuilds Items from disk, putting an optional temporary project at index 0 and a pending new
 * project, which has no folder yet, right after it. Creating, starting, deleting and looking up
 * projects all work through that list and then refresh it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Imaging;
using CyleNor.GeoModel.Common;

using log4net;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.GeoModel.Persistence
{
    /// <summary>
    /// When a temporary project exists it sits at index 0 of Items and the first real project at
    /// index 1; several methods compute that offset.
    /// </summary>
    public class CItemRoot : CItemFolder
    {
        #region Attributes

        private string _Path;
        private string _DBExt;

        private List<CItemBase> _Items;
        /// <summary>
        /// Project added by AddNewProject before its folder exists. UpdateItems drops it once a
        /// folder of the same name shows up on disk.
        /// </summary>
        private CItemProjectFolder _NewProjectFolder;
        /// <summary>
        /// Project folders keyed by directory name. After each scan, entries whose folder is gone
        /// are removed.
        /// </summary>
        private Dictionary<String, CItemProjectFolder> _ProjectCache;
        private CItemTemporaryProject _TemporaryProject;
        /// <summary>
        /// Sort order for the project directories in both scans.
        /// </summary>
        CTimeComparer _DirectoryComparer;

        #endregion

        #region Construction & Destruction

        /// <summary>
        /// Creates the root directory when it is missing, so the directory scans in UpdateItems
        /// have a folder to read.
        /// </summary>
        public CItemRoot(String p_Name, CItemBase p_Parent, String p_Path)
            : base(p_Name, p_Parent)
        {
            _Path = p_Path;
            _ProjectCache = new Dictionary<string, CItemProjectFolder>();

            if(Directory.Exists(_Path) == false)
            {
                Directory.CreateDirectory(_Path);
            }

            _DBExt = CConfiguration.Instance.SystemSettings.DatabaseFileExtension;
            _DirectoryComparer = new CTimeComparer(false);
            UpdateItems();
            CurrentItemIndex = 0; //set it to the first project (is the newly created one or the first found existing one)
        }

        #endregion

        #region Properties

        public override Image IconImage
        {
            get { return null; }
        }

        public override List<CItemBase> Items
        {
            get { return _Items; }
        }

        public string Path
        {
            get { return _Path; }
        }

        public CItemTemporaryProject TemporaryProject
        {
            get
            {
                //temporary project, should be created only once and used for all measurements that should not be persisted
                //for creation in studio (like calculations, rotated points etc.)
                if (_TemporaryProject == null)
                {
                    // First access also reruns UpdateItems so the new project takes index 0.
                    _TemporaryProject = new CItemTemporaryProject(_Path, this);
                    UpdateItems();
                }

                return _TemporaryProject;
            }
        }

        public CItemProjectFolder NewProjectFolder
        {
            get { return _NewProjectFolder; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns timestamp_001, or the first higher three-digit number whose folder does not
        /// exist; for example _003 when _001 and _002 are taken. Only directories are checked, not
        /// the pending project.
        /// </summary>
        public string GetNextProjectName()
        {
            string timeStamp = DateTime.UtcNow.ToString(CConfiguration.Instance.SystemSettings.TimeStampFormat) + "_";
            int lastNumber = 1;
            string name = timeStamp + lastNumber.ToString("000");

            while (FolderExits(name))
            {
                lastNumber++;
                name = timeStamp + lastNumber.ToString("000");
            }

            return name;
        }

        /// <summary>
        /// Renames an existing pending project rather than adding a second one. A first measurement
        /// file is created only when asked and when the project has none. The selection then moves
        /// to the first real project slot, which is where UpdateItems places the pending project.
        /// </summary>
        public void AddNewProject(string p_Name, bool p_CreateMeasurementFile)
        {
            if (_NewProjectFolder == null)
            {
                _NewProjectFolder = new CItemProjectFolder(p_Name, this, System.IO.Path.Combine(_Path, p_Name), DateTime.UtcNow);
            }
            else
            {
                _NewProjectFolder.Rename(p_Name);
            }
            
            if (p_CreateMeasurementFile && _NewProjectFolder.GetMeasurementFiles().Count == 0)
            {
                string mfName = _NewProjectFolder.GetNextMeasurementFileName(false);
                _NewProjectFolder.CreateMeasurementFile(mfName, mfName, "DISTO",null);
            }

            UpdateItems();
            CurrentItemIndex = (_Items[0] is CItemTemporaryProject) ? 1 : 0;

        }

        /// <summary>
        /// Starts a new project when there is no real project or when the first one was last
        /// written before today, then returns whatever now sits in the first real project slot.
        /// </summary>
        public CItemProjectFolder GetStartProjectFolder()
        {
            int startIndex = (_Items.Count > 0 && _Items[0] is CItemTemporaryProject) ? 1 : 0;
            CItemProjectFolder projectFolder = _Items.Count > startIndex ? (CItemProjectFolder)_Items[startIndex] : null;
            if (projectFolder == null || projectFolder.LastWrite < DateTime.Today)
            {
                AddNewProject(GetNextProjectName(),true);
            }
            return (CItemProjectFolder)_Items[(_Items[0] is CItemTemporaryProject) ? 1 : 0]; //first project folder is the latest time project, that is used for startup or for new files
        }

        /// <summary>
        /// Looks in the cache first, then on disk, and caches a folder that has its database. If
        /// neither has it but the name matches the pending project, a clone of that project is
        /// returned and not cached. Returns null otherwise.
        /// </summary>
        public CItemProjectFolder GetProject(string p_Name)
        {
            DirectoryInfo projectDir = new DirectoryInfo(System.IO.Path.Combine(_Path, p_Name));
            CItemProjectFolder projectFolder = null;

            if (_ProjectCache.TryGetValue(p_Name, out projectFolder) == false)
            {
                if (projectDir.Exists)
                {
                    string projectDBFile = System.IO.Path.Combine(projectDir.FullName, p_Name + _DBExt);
                    if (File.Exists(projectDBFile))
                    {
                        projectFolder = new CItemProjectFolder(projectDir.Name, this, projectDir.FullName, projectDir.LastWriteTimeUtc);
                        _ProjectCache.Add(projectDir.Name, projectFolder);
                    }
                }

                if (projectFolder == null && _NewProjectFolder != null && p_Name == _NewProjectFolder.Name)
                {
                    projectFolder = _NewProjectFolder.Clone();
                }
            }

            return projectFolder;
        }

        /// <summary>
        /// deletes all given projects
        /// </summary>
        /// <param name="p_ProjectFolders"></param>
        public void DeleteProjectFolders(List<CItemProjectFolder> p_ProjectFolders)
        {
            // A folder missing on disk is taken to be the pending project, which is then dropped
            // whatever item was passed.
            foreach (CItemProjectFolder itemFolder in p_ProjectFolders)
            {
                if (System.IO.Directory.Exists(itemFolder.FolderPath))
                    System.IO.Directory.Delete(itemFolder.FolderPath, true);
                else
                    _NewProjectFolder = null;
            }

            UpdateItems();
        }

        /// <summary>
        /// delete measurement folders while unloading a project
        /// </summary>
        /// <param name="p_ProjectNames"></param>
        public void DeleteProjectFolders(List<String> p_ProjectNames)
        {
            // Same rule by name: a name with no folder on disk clears the pending project.
            foreach (String projectName in p_ProjectNames)
            {
                var folderName = System.IO.Path.Combine(_Path, projectName);
                if (System.IO.Directory.Exists(folderName))
                    System.IO.Directory.Delete(folderName, true);
                else
                    _NewProjectFolder = null;
            }

            UpdateItems();
        }

        /// <summary>
        /// returns all secure points of all projects in _Items
        /// </summary>
        /// <returns></returns>
        public CItemAllSecurePointFolder GetAllSecurePoints()
        {
            // The folder is built over the current Items list, including the temporary and pending
            // projects.
            CItemAllSecurePointFolder secPointRootFolder = new CItemAllSecurePointFolder("AllSecurePoints", this, _Items);
            return secPointRootFolder;
        }

        /// <summary>
        /// returns all secure points of the given project
        /// </summary>
        /// <param name="p_ProjectName"></param>
        /// <returns></returns>
        public CItemAllSnapshotFolder GetAllSecurePoints(string p_ProjectName)
        {
            List<CItemBase> itemsByProject = new List<CItemBase>();
            itemsByProject.Add(GetProject(p_ProjectName));

            CItemAllSnapshotFolder snapRootFolder = new CItemAllSnapshotFolder("SecurePoints", this, itemsByProject, false, true);
            return snapRootFolder; ;
        }

        /// <summary>
        /// returns all secure points of the current project
        /// </summary>
        /// <returns></returns>
        public CItemAllSecurePointFolder GetAllSecurePointsInProject()
        {
            // Covers the temporary project and, when its measurement file names a project, that
            // project as GetProject finds it.
            if (_TemporaryProject == null)
                return null;

            List<CItemBase> itemsByProject = new List<CItemBase>();
            itemsByProject.Add(_TemporaryProject);
            String p_ProjectName = _TemporaryProject.MeasurementFile.ProjectName;
            if (p_ProjectName != null)
            {
                CItemProjectFolder project = GetProject(p_ProjectName);
                itemsByProject.Add(project);
            }

            CItemAllSecurePointFolder secPointRootFolder = new CItemAllSecurePointFolder("SecurePoints", this, itemsByProject);
            return secPointRootFolder;
        }

        /// <summary>
        /// Checks the temporary project first, then each listed project folder except the pending
        /// one, and returns the first match. Returns null when no project has the id.
        /// </summary>
        public CSecurePoint LoadSecurePoint(string p_Id)
        {
            if (_Items == null)
                UpdateItems();

            if (_TemporaryProject != null)
            {
                List<String> ids = _TemporaryProject.GetSecurePointIds();
                if (ids.Contains(p_Id))
                    return (CSecurePoint)_TemporaryProject.LoadMeasurement(p_Id);
            }
            
            foreach (CItemBase item in _Items)
            {
                CItemProjectFolder projectFolder = item as CItemProjectFolder;

                if (projectFolder != null && projectFolder.Equals(_NewProjectFolder) == false)
                {
                    List<String> ids = projectFolder.GetSecurePointIds();
                    if (ids.Contains(p_Id))
                        return (CSecurePoint)projectFolder.LoadMeasurement(p_Id);
                }
            }

            return null;
        }

        public override bool MovePrevItem(bool p_IncludeTempFolder)
        {
            //we are at first real project folder (only measurement file is allowed to select to move to)
            if (!p_IncludeTempFolder && Items[0] is CItemTemporaryProject && CurrentItemIndex <= 1)
            {
                return false;
            }

            return base.MovePrevItem(p_IncludeTempFolder);
        }

        public override void UpdateItems()
        {
            // Holds a lock on this instance while the whole list is replaced rather than edited.
            lock (this)
            {
                _Items = GetExistingProjects(_Path, _TemporaryProject);

                if (_NewProjectFolder != null)
                {
                    // Once the pending project's folder exists on disk, the scanned folder object
                    // takes its place and the pending one is disposed.
                    if (_Items.Exists(item => item.Name == _NewProjectFolder.Name))
                    {
                        _NewProjectFolder.Dispose();
                        _NewProjectFolder = null;
                    }
                    else
                    {
                        // If the pending project has a pending file whose name differs from the
                        // next generated name, for example because the timestamp moved on, a new
                        // measurement file is created under the current name.
                        string mfName = _NewProjectFolder.GetNextMeasurementFileName(false);
                        if (_NewProjectFolder.NewMeasurementFileItem != null && _NewProjectFolder.NewMeasurementFileItem.Name != mfName)
                        {
                            _NewProjectFolder.CreateMeasurementFile(mfName, mfName, "DISTO",null);
                        }

                        if (_Items.Count > 0 && _Items[0] is CItemTemporaryProject)
                            _Items.Insert(1, _NewProjectFolder);
                        else
                            _Items.Insert(0, _NewProjectFolder);
                    }
                }

                // Keeps the selection inside the rebuilt list.
                if (CurrentItemIndex >= _Items.Count)
                    CurrentItemIndex = _Items.Count - 1;
            }
        }

        /// <summary>
        /// Uses the same scan and order as GetExistingProjects but returns only names and leaves
        /// the cache alone.
        /// </summary>
        public List<string> GetAllProjectNames()
        {
            DirectoryInfo rootInfo = new DirectoryInfo(_Path);
            DirectoryInfo[] projectDirs = rootInfo.GetDirectories();
            Array.Sort(projectDirs, _DirectoryComparer);

            List<string> projects = new List<string>();

            foreach (DirectoryInfo projectDir in projectDirs)
            {
                string projectDBFile = System.IO.Path.Combine(projectDir.FullName, projectDir.Name + _DBExt);
                if (File.Exists(projectDBFile))
                {
                    projects.Add(projectDir.Name);
                }
            }

            return projects;
        }

        /// <summary>
        /// Reuses cached folder objects so their sessions and selection survive a rescan. New ones
        /// take the directory's UTC write time as LastWrite.
        /// </summary>
        private List<CItemBase> GetExistingProjects(string p_RootPath, CItemTemporaryProject p_TemporaryProject)
        {
            DirectoryInfo rootInfo = new DirectoryInfo(p_RootPath);
            DirectoryInfo[] projectDirs = rootInfo.GetDirectories();
            Array.Sort(projectDirs, _DirectoryComparer);

            List<CItemBase> projects = new List<CItemBase>();

            if (p_TemporaryProject != null)
            {
                projects.Add(_TemporaryProject);
            }

            CItemProjectFolder projectFolder;
            foreach (DirectoryInfo projectDir in projectDirs)
            {
                string projectDBFile = System.IO.Path.Combine(projectDir.FullName, projectDir.Name + _DBExt);
                if (File.Exists(projectDBFile))
                {
                    if (_ProjectCache.TryGetValue(projectDir.Name, out projectFolder) == false)
                    {
                        projectFolder = new CItemProjectFolder(projectDir.Name, this, projectDir.FullName, projectDir.LastWriteTimeUtc);
                        _ProjectCache.Add(projectDir.Name, projectFolder);
                    }

                    projects.Add(projectFolder);
                }
            }

            RemoveUnexistingProjectsFromCache(projects);

            projectDirs = null;
            rootInfo = null;
            return projects;
        }

        private void RemoveUnexistingProjectsFromCache(List<CItemBase> p_ProjectItems)
        {
            // Keys are copied first because the dictionary cannot be changed while its keys are
            // being enumerated.
            string[] cachedItems = new string[_ProjectCache.Count];
            _ProjectCache.Keys.CopyTo(cachedItems, 0);

            foreach (string projName in cachedItems)
            {
                if (p_ProjectItems.Find(item => item.Name == projName) == null)
                {
                    _ProjectCache.Remove(projName);
                }
            }
        }

        /// <summary>
        /// Checks only that the directory exists, whether or not it holds a database file.
        /// </summary>
        private bool FolderExits(String p_Name)
        {
            String folderPath = System.IO.Path.Combine(_Path, p_Name);
            return Directory.Exists(folderPath);
        }

        public bool ProjectExists(string p_Name)
        {
            foreach (CItemProjectFolder project in _Items)
            {
                if (project.Name == p_Name)
                {
                    return true;
                }
            }

            return false;
        }

        #region Miscellaneous

        /// <summary>
        /// The pending project is disposed here, which is why DisposeItems skips it. Neither method
        /// disposes the temporary project.
        /// </summary>
        public override void Dispose()
        {
            if (_NewProjectFolder != null)
            {
                _NewProjectFolder.Dispose();
            }
            DisposeItems();
        }

        private void DisposeItems()
        {
            if (_Items != null)
                for (int idx = 0; idx < _Items.Count; idx++)
                {
                    if (_Items[idx] != null && _Items[idx] != _TemporaryProject && _Items[idx] != _NewProjectFolder)
                    {
                        _Items[idx].Dispose();
                    }
                    // Every slot is cleared and the list itself is dropped, so Items reads null
                    // until UpdateItems runs again; LoadSecurePoint checks for that.
                    _Items[idx] = null;
                }
            _Items = null;
        }

        #endregion

        #endregion
    }
}
