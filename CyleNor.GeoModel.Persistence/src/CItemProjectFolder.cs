/*
 * Wraps one project directory whose measurement data lives in a database file named after the
 * project, and shows it as a folder item. A lazily created CSession over that file handles all
 * reads, writes and deletes. Most read calls here catch session errors, log them and return empty
 * results. One measurement file at a time is held as current: CreateMeasurementFile builds it in
 * memory and adds a pending item to the child list, and LoadMeasurementFile fetches it.
 * CloseMeasurementFile or a ModelChanged event then saves it. UpdateItems rebuilds the children
 * from the session, the pending item, and the snapshot and secure point folders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Data.SQLite;

using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Imaging;
using CyleNor.GeoModel.Common;

using log4net;

namespace CyleNor.GeoModel.Persistence
{
    /// <summary>
    /// A project counts as virtual until its database file exists, so a new project can be listed
    /// and filled before anything is written to disk.
    /// </summary>
    public class CItemProjectFolder : CItemFolder
    {
        #region Attributes

        protected Image                                          _Icon;
        protected CMeasurementFile                               _CurrentMeasurementFile;
        /// <summary>
        /// Item for a measurement file that was created in memory but not saved yet. While it is
        /// set, it is listed in Items and LoadMeasurementFile returns the in-memory file for its
        /// name. SaveMeasurements clears it.
        /// </summary>
        protected CItemMeasurementFile                           _NewMeasurementFileItem;
        protected CItemSnapshotFolder                            _SnapshotFolder;
        protected CItemSecurePointFolder                         _SecurePointsFolder;
        /// <summary>
        /// Child list shown to the browser. Only UpdateItems fills it, and Initialize replaces it
        /// with an empty list each time it runs.
        /// </summary>
        protected List<CItemBase>                                _Items;
        protected log4net.ILog _Logger = log4net.LogManager.GetLogger(Core.ExceptionManagement.EPackages.GeoModel.ToString());

        private String   _Path;
        private CGeoProject _GeoProject;
        /// <summary>
        /// Database path built in Initialize from _Path, Name and the configured extension; the
        /// session and IsVirtual both depend on it.
        /// </summary>
        private String   _FullFileName;
        private DateTime _LastWrite;
        /// <summary>
        /// Created on first use of Session and disposed by Rename and Dispose, so a later access
        /// opens a new session against the current _FullFileName.
        /// </summary>
        private CSession _Session;

        #endregion

        #region Construction & Destruction

        public CItemProjectFolder(String p_Name, CItemBase p_Parent, String p_Path, DateTime p_LastWrite)
            : base(p_Name, p_Parent)
        {
            _LastWrite = p_LastWrite;
            _Path      = p_Path;
            Initialize();
        }

        #endregion

        #region Properties

        public override Image IconImage
        {
            get { return _Icon; }
        }

        public override List<CItemBase> Items
        {
            get { return _Items; }
        }

        public DateTime LastWrite
        {
            get { return _LastWrite; }
            set { _LastWrite = value; }
        }

        public string FolderPath
        {
            get { return _Path; }
        }

        protected string FullFileName
        {
            get { return _FullFileName; }
        }

        public CItemMeasurementFile NewMeasurementFileItem
        {
            get { return _NewMeasurementFileItem; }
        }

        public bool IsVirtual
        {
            // True while no database file exists at _FullFileName, for example for a newly added
            // project that has not been saved yet.
            get { return !File.Exists(_FullFileName); }
        }

        public bool HasSnapshots
        {
            // Both flags ask the session on every read rather than caching the answer.
            get { return Session.HasSnapshotFolderItems(); }
        }

        public bool HasSecurePoints
        {
            get { return Session.HasSecurePointFolderItems(); }
        }

        /// <summary>
        /// Created on first access, so the database path must be set, which Initialize does in the
        /// constructor, before any session call.
        /// </summary>
        internal CSession Session
        {
            get
            {
                if (_Session == null)
                    _Session = new CSession(_FullFileName);
                return _Session;
            }
        }

        #endregion

        #region Methods

        #region MeasurementFile

        /// <summary>
        /// Builds the file in memory only. A null template gives a fresh file; otherwise the
        /// template is cloned and renamed to p_Name. Nothing is written here; the file reaches the
        /// session later through SaveMeasurements.
        /// </summary>
        public CMeasurementFile CreateMeasurementFile(string p_Name, string p_DisplayName, string p_ApplicationId,CMeasurementFile p_MeasurementFile)
        {
            if (p_MeasurementFile == null)
            {
                _CurrentMeasurementFile = new CMeasurementFile(p_ApplicationId);
            }
            else
            {
                _CurrentMeasurementFile = p_MeasurementFile.Clone();
            }

            _CurrentMeasurementFile.Name = p_Name;
            _CurrentMeasurementFile.DisplayName = p_DisplayName;
            _CurrentMeasurementFile.ApplicationId = p_ApplicationId;

            // The temporary project leaves ProjectName as the template or constructor set it, so
            // its files are not tied to this folder's name.
            if ((this is CItemTemporaryProject) == false)
            {
                _CurrentMeasurementFile.ProjectName = Name;
            }

            _NewMeasurementFileItem = new CItemMeasurementFile(p_Name, p_DisplayName, this);
            _NewMeasurementFileItem.ApplicationID = p_ApplicationId;
            // Only the application id DISTO gets the Basic type; any other id gets None.
            if (p_ApplicationId == "DISTO")
            {
                _NewMeasurementFileItem.Type = EMeasurementFileType.Basic;
            }
            else
            {
                _NewMeasurementFileItem.Type = EMeasurementFileType.None;
            }
            // Rebuilds Items so the pending item appears among the children right away.
            UpdateItems();

            return _CurrentMeasurementFile;
        }

        /// <summary>
        /// When p_Name is the pending new file, the in-memory file from CreateMeasurementFile is
        /// returned without asking the session, because that file is not stored yet. Otherwise the
        /// session load replaces the current file, which can become null, and the load gets the
        /// whole progress portion of 100.
        /// </summary>
        public CMeasurementFile LoadMeasurementFile(string p_Name, bool p_ReadonlyMeasurements, CObservedProgress p_Progress)
        {
            if (_NewMeasurementFileItem == null || _NewMeasurementFileItem.Name != p_Name)
            {
                _CurrentMeasurementFile = Session.LoadMeasurementFile(p_Name,p_Progress,100f);
                if (_CurrentMeasurementFile != null)
                    _Logger.Info("Loaded: " + _CurrentMeasurementFile);
                else
                    _Logger.Warn("Failed to load measurement file" + p_Name);
            }

            return _CurrentMeasurementFile;
        }

        /// <summary>
        /// Unlike LoadMeasurementFile, both FastLoad overloads leave _CurrentMeasurementFile
        /// untouched and do not check for a pending file, so the result is whatever the session
        /// holds.
        /// </summary>
        public CMeasurementFile FastLoadMeasurementFile(string p_Name)
        {
            return Session.LoadMeasurementFile(p_Name);
        }

        public CMeasurementFile FastLoadMeasurementFile(string p_Name, CObservedProgress p_Progress, float p_ProgressPortion)
        {
            return Session.LoadMeasurementFile(p_Name, p_Progress, p_ProgressPortion);
        }

        /// <summary>
        /// Saves only when a current file exists and reports unsaved changes, then always drops the
        /// reference, so a later load of the same name goes to the session again.
        /// </summary>
        public void CloseMeasurementFile(CObservedProgress p_Progress)
        {
            if (_CurrentMeasurementFile != null && _CurrentMeasurementFile.IsUnsaved)
            {
                SaveMeasurements(_CurrentMeasurementFile, p_Progress);
            }

            _CurrentMeasurementFile = null;
        }

        /// <summary>
        /// Each reader below turns any exception from the session into a logged warning and an
        /// empty collection, so callers cannot tell a failing database from an empty project.
        /// </summary>
        public List<string> GetMeasurementFileNames(Boolean p_DisplayNames)
        {
            try
            {
                return Session.GetMeasurementFileNames(p_DisplayNames);
            }
            catch (Exception ex)
            {
                _Logger.Warn(string.Format("session error when reading from {0}", Name), ex);
                return new List<string>();
            }
        }

        public List<CItemMeasurementFile> GetMeasurementFiles()
        {
            try
            {
                return Session.GetMeasurementFileItems(this);
            }
            catch (Exception ex)
            {
                _Logger.Warn(string.Format("session error when reading from {0}", Name), ex);
                return new List<CItemMeasurementFile>();
            }
        }

        /// <summary>
        /// Has no exception handling, unlike the readers, so whatever the session throws reaches
        /// the caller.
        /// </summary>
        public bool ExecuteNonQueries(string[] p_SqlCommands)
        {
            return Session.ExecuteNonQueries(p_SqlCommands);
        }

        public Dictionary<string, string> GetSnapshotIdsAndPoints()
        {
            try
            {
                return Session.GetSnapshotIdsAndPoints();
            }
            catch (Exception ex)
            {
                _Logger.Warn(string.Format("session error when reading from {0}", Name), ex);
                return new Dictionary<string, string>();
            }
        }

        public List<string> GetSecurePointIds()
        {
            try
            {
                return Session.GetSecurePointIds();
            }
            catch (Exception ex)
            {
                _Logger.Warn(string.Format("session error when reading from {0}", Name), ex);
                return new List<string>();
            }
        }

        public List<string> GetSecurePointIds(string p_MeasurementFileName)
        {
            try
            {
                return Session.GetSecurePointIds(p_MeasurementFileName);
            }
            catch (Exception ex)
            {
                _Logger.Warn(string.Format("session error when reading from {0}", Name), ex);
                return new List<string>();
            }
        }

        public List<CItemSnapshot> GetSnapshotItems(CItemFolder p_Parent)
        {
            try
            {
                return Session.GetSnapshotItems(p_Parent);
            }
            catch (Exception ex)
            {
                _Logger.Warn(string.Format("session error when reading from {0}", Name), ex);
                return new List<CItemSnapshot>();
            }
        }

        public List<CItemSecurePoint> GetSecurePointItems(CItemFolder p_Parent)
        {
            try
            {
                return Session.GetSecurePointItems(p_Parent);
            }
            catch (Exception ex)
            {
                _Logger.Warn(string.Format("session error when reading from {0}", Name), ex);
                return new List<CItemSecurePoint>();
            }
        }

        public CMeasurement LoadMeasurement(string p_MeasurementId)
        {
            return Session.LoadMeasurement(p_MeasurementId);
        }

        #endregion

        #region File Operations

        /// <summary>
        /// Builds prefix + current UTC timestamp + index formatted with the configured index
        /// format. The index continues from the persisted last name only when that name carries the
        /// same timestamp; otherwise it restarts at 1.
        /// </summary>
        public string GetNextMeasurementFileName(bool p_Persist)
        {
            string lastName = CConfiguration.Instance.SystemSettings.LastMeasurementFileName;
            string prefix = CConfiguration.Instance.SystemSettings.MeasurementFilePrefix;
            string timeStampFormat = CConfiguration.Instance.SystemSettings.TimeStampFormat;
            string indexFormat = CConfiguration.Instance.SystemSettings.FileIndexFormat;
            string timeStamp = DateTime.UtcNow.ToString(timeStampFormat);
            int nextIndex = 1;
            if (!string.IsNullOrEmpty(lastName))
            {
                // Takes the characters between the prefix and the last indexFormat.Length
                // characters, so it assumes the formatted index is exactly as long as the format
                // string.
                string lastNameTimeStamp = lastName.Substring(prefix.Length, lastName.Length - prefix.Length - indexFormat.Length);
                if (timeStamp == lastNameTimeStamp)
                {
                    // Parses the last indexFormat.Length - 1 characters of the previous name as
                    // the old index.
                    int lastIndex = int.Parse(lastName.Substring(lastName.Length - indexFormat.Length + 1));
                    nextIndex = lastIndex + 1;
                }
            }

            string nextName = prefix + timeStamp + nextIndex.ToString(indexFormat);

            // Without p_Persist the name is only previewed, and repeated calls return the same
            // name until one call persists it.
            if (p_Persist)
            {
                _Logger.Debug(string.Format("Persist last measurement file name {0}", nextName));
                CConfiguration.Instance.SystemSettings.LastMeasurementFileName = nextName;
                CConfiguration.Instance.SystemSettings.Save();
            }

            return nextName;
        }

        /// <summary>
        /// The pending item is dropped before the session delete and the current file after it, so
        /// a pending file also disappears from Items on the next UpdateItems.
        /// </summary>
        public void DeleteMeasurementFile(string p_Name)
        {
            if (_NewMeasurementFileItem != null && _NewMeasurementFileItem.Name == p_Name)
            {
                _NewMeasurementFileItem = null;
            }

            Session.DeleteMeasurementFile(p_Name);

            if (_CurrentMeasurementFile != null && _CurrentMeasurementFile.Name == p_Name)
            {
                _CurrentMeasurementFile = null;
            }
        }

        /// <summary>
        /// Visits every stored measurement file. Each one is loaded as the current file, its
        /// CSnapshot entries are removed in one batch, and CloseMeasurementFile saves it if that
        /// left it unsaved. An exception in one file, including one caused by a null load result,
        /// is logged and the loop moves on.
        /// </summary>
        public void DeleteAllSnapshots()
        {
            List<CItemMeasurementFile> measurementFileItems = GetMeasurementFiles();
            CMeasurementFile measurementFile;
            List<CMeasurement> snapshotCollection;
            foreach (CItemMeasurementFile mfi in measurementFileItems)
            {
                try
                {
                    measurementFile = LoadMeasurementFile(mfi.Name, false, null);
                    snapshotCollection = new List<CMeasurement>();
                    foreach (CMeasurement m in (List<CMeasurement>)measurementFile.Measurements)
                    {
                        if (m is CSnapshot)
                        {
                            snapshotCollection.Add(m);
                        }
                    }
                    if (snapshotCollection.Count > 0)
                    {
                        measurementFile.DeleteMeasurements(snapshotCollection, false, false);
                    }
                    CloseMeasurementFile(null);
                }
                catch (Exception ex)
                {
                    _Logger.Warn(string.Format("Failed to load measurement file {0} for deleting all snapshots", mfi.Name), ex);
                }
            }
        }

        /// <summary>
        /// Works like DeleteAllSnapshots, but deletes secure points one at a time and keeps those
        /// used in stationing. The result is false if any secure point was kept in any file.
        /// </summary>
        public bool DeleteAllSecurePoints()
        {
            bool isAllDeleted = true;
            
            List<CItemMeasurementFile> measurementFileItems = GetMeasurementFiles();
            CMeasurementFile measurementFile;
            List<CMeasurement> spCollection;
            foreach (CItemMeasurementFile mfi in measurementFileItems)
            {
                try
                {
                    measurementFile = LoadMeasurementFile(mfi.Name, false, null);
                    spCollection = new List<CMeasurement>();
                    foreach (CMeasurement m in (List<CMeasurement>)measurementFile.Measurements)
                    {
                        if (m is CSecurePoint)
                        {
                            spCollection.Add(m);
                        }
                    }


                    // Consumes the list from the front, so each collected secure point is checked
                    // and handled once.
                    while (spCollection.Count > 0)
                    {
                        if (!measurementFile.Measurements.IsUsedInStationing(spCollection[0]))
                        {
                            measurementFile.DeleteMeasurement(spCollection[0], false,true);
                        }
                        else
                        {
                            isAllDeleted = false;
                        }

                        spCollection.RemoveAt(0);
                    }
                    // Signals the change once after the loop rather than once per deletion.
                    measurementFile.NotifyModelChanged();

                    CloseMeasurementFile(null);
                }
                catch (Exception ex)
                {
                    _Logger.Warn(string.Format("Failed to load measurement file {0} for deleting all secure points", mfi.Name), ex);
                }
            }

            return isAllDeleted;
        }


        /// <summary>
        /// Searches every measurement file for p_MeasurementId and deletes each match. A secure
        /// point still used in stationing is kept and sets the result to false. An id found in no
        /// file still yields true.
        /// </summary>
        public bool DeleteSnapshotOrSecurePoint(string p_MeasurementId)
        {
            bool isDeleted = true;

            List<CItemMeasurementFile> measurementFileItems = GetMeasurementFiles();
            CMeasurementFile measurementFile;
            CMeasurementCollection measurementCollection;
            CMeasurement measurement;
            foreach (CItemMeasurementFile mfi in measurementFileItems)
            {
                try
                {
                    measurementFile = LoadMeasurementFile(mfi.Name, false, null);
                    measurementCollection = measurementFile.Measurements;
                    measurement = measurementCollection.Find(m=>m.Id == p_MeasurementId);

                    if (measurement != null)
                    {
                        if (measurement is CSecurePoint)
                        {
                            isDeleted = !measurementFile.Measurements.IsUsedInStationing(measurement);
                        }
                        if (isDeleted)
                        {
                            measurementFile.DeleteMeasurement(measurement, false, false);
                        }
                    }
                    CloseMeasurementFile(null);
                }
                catch (Exception ex)
                {
                    _Logger.Warn(string.Format("Failed to load measurement file {0} for deleting all snapshots or secure points", mfi.Name), ex);
                }
            }

            return isDeleted;
        }

        public void DeleteErrorSnapshot(string p_MeasurementId)
        {
            Session.DeleteErrorSnapshot(p_MeasurementId);
        }

        public void SaveMeasurementFile(CMeasurementFile p_MeasurementFile, CObservedProgress p_Progress)
        {
            Session.SaveMeasurementFile(p_MeasurementFile, p_Progress);
        }

        /// <summary>
        /// Attach and Detach must be used in pairs. Detach removes the handler because delegates
        /// with the same target and method compare equal, even when a new delegate instance is
        /// built.
        /// </summary>
        public virtual void Detach(CMeasurementFile p_MeasurementFile)
        {
            p_MeasurementFile.ModelChanged -= new CMeasurementFile.ModelChangedHandler(ModelChangedHandler);
        }

        /// <summary>
        /// After this, every ModelChanged event of the file runs SaveMeasurements without a
        /// progress object.
        /// </summary>
        public virtual void Attach(CMeasurementFile p_MeasurementFile)
        {
            p_MeasurementFile.ModelChanged += new CMeasurementFile.ModelChangedHandler(ModelChangedHandler);
        }

        private void ModelChangedHandler(object p_Sender)
        {
            CMeasurementFile measurementFile = (CMeasurementFile)p_Sender;
            SaveMeasurements(measurementFile, null);
        }

        /// <summary>
        /// Saves only when CheckForOtherBuilders returns false. Before saving, it raises the
        /// configured LastSPNumber to the file's value if that value is higher, so the stored
        /// number only goes up.
        /// </summary>
        private void SaveMeasurements(CMeasurementFile p_MeasurementFile, CObservedProgress p_Progress)
        {
            CHiddenPointBuilder measPointBuilder;
            CMeasurementBuilder measurementBuilder;
            if (p_MeasurementFile.CheckForOtherBuilders(out measPointBuilder, out measurementBuilder) == false)
            {
                if(p_MeasurementFile.LastSecurePointNumber > CConfiguration.Instance.SystemSettings.LastSPNumber)
                {
                    CConfiguration.Instance.SystemSettings.LastSPNumber = p_MeasurementFile.LastSecurePointNumber;
                    CConfiguration.Instance.SystemSettings.Save();
                }

                // While the collection is locked, a hidden point builder is taken out so it is not
                // written. The file is then saved, and the builder is added back at the end of the
                // list.
                lock (p_MeasurementFile.Measurements)
                {
                    if (measPointBuilder != null)
                        ((List<CMeasurement>)p_MeasurementFile.Measurements).Remove(measPointBuilder);
                    Session.SaveMeasurementFile(p_MeasurementFile, p_Progress);
                    if (measPointBuilder != null)
                        p_MeasurementFile.Measurements.Add(measPointBuilder);
                }
            }
            // Cleared even when no save happened, so the file stops being pending and
            // LoadMeasurementFile then asks the session for it.
            _NewMeasurementFileItem = null;
        }

        /// <summary>
        /// The session is disposed first so the database file is not held open during the moves.
        /// The database is renamed inside the old folder, then the folder is moved. The new folder
        /// path is _Path with Name cut off the end, so _Path must end with the project name: _Path
        /// ...\Old with Name Old and new name New gives ...\New\New plus the extension. A virtual
        /// project has no file, so only its in-memory path and name change. Any exception is logged
        /// and gives false.
        /// </summary>
        public bool Rename(string p_NewName)
        {
            bool result = false;
            try
            {
                if (_Session != null)
                {
                    _Session.Dispose();
                    _Session = null;
                }

                string dotExt = CConfiguration.Instance.SystemSettings.DatabaseFileExtension;

                string oldDBName = Path.Combine(_Path, Name + dotExt);
                string newDBName = p_NewName + dotExt;
                string newFolderName = System.IO.Path.Combine(_Path.Substring(0, _Path.Length - Name.Length), p_NewName); ;
                if (File.Exists(oldDBName))
                {
                    File.Move(oldDBName, System.IO.Path.Combine(_Path, newDBName));
                    System.IO.Directory.Move(_Path, newFolderName);
                }

                _Path = newFolderName;

                Name = p_NewName;
                // Recomputes the database path and icon, replaces the child folders and sets an
                // empty Items list; the session reopens lazily on the new path.
                Initialize();

                result = true;
            }
            catch (Exception ex)
            {
                _Logger.Error("Error in rename", ex);
            }

            return result;
        }

        /// <summary>
        /// Order is stored measurement files, then the pending item, then the snapshot and secure
        /// point folders when the session reports any. CurrentItemIndex is clamped to the list, and
        /// an empty list gives -1 and then 0.
        /// </summary>
        public override void UpdateItems()
        {
            _Items.Clear();

            List<CItemMeasurementFile> measurementFileItems = GetMeasurementFiles();
            foreach (CItemMeasurementFile mfi in measurementFileItems)
            {
                _Items.Add(mfi);
            }

            if (_NewMeasurementFileItem != null)
            {
                _Items.Add(_NewMeasurementFileItem);
            }

            if (HasSnapshots)
            {
                _Items.Add(_SnapshotFolder);
            }

            if (HasSecurePoints)
            {
                _Items.Add(_SecurePointsFolder);
            }

            if (CurrentItemIndex >= _Items.Count)
            {
                CurrentItemIndex = _Items.Count - 1;
            }

            if (CurrentItemIndex < 0)
            {
                CurrentItemIndex = 0;
            }
        }

        /// <summary>
        /// Must run after _Path and Name are set, since every derived value comes from them. Items
        /// stays empty until UpdateItems runs.
        /// </summary>
        private void Initialize()
        {
            String dotExt = CConfiguration.Instance.SystemSettings.DatabaseFileExtension;
            _FullFileName = Path.Combine(_Path, Name + dotExt);

            if (IsVirtual)
            {
                _Icon = CIconImageFactory.Instance.GetIcon("folderprojectnew.png");
            }
            else
            {
                _Icon = CIconImageFactory.Instance.GetIcon("folderproject.png");
            }

            _GeoProject = new CGeoProject();
            _GeoProject.Name = Name;

            _SnapshotFolder = new CItemSnapshotFolder("@Snapshot", this);
            _SecurePointsFolder = new CItemSecurePointFolder("@SecurePoint", this);
            _Items = new List<CItemBase>();

        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// The copy shares the current file and pending item objects with this folder but gets its
        /// own session, icon and child list.
        /// </summary>
        public virtual CItemProjectFolder Clone()
        {
            CItemProjectFolder clone = new CItemProjectFolder(Name, Parent, _Path, _LastWrite);
            clone._CurrentMeasurementFile  = _CurrentMeasurementFile;
            clone._NewMeasurementFileItem = _NewMeasurementFileItem;
            
            return clone;
        }

        /// <summary>
        /// Base disposal runs before the session is closed. Any later Session access would open a
        /// new session.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (_Session != null)
            {
                _Session.Dispose();
                _Session = null;
            }
        }

        #endregion

        #endregion
    }
}
