/*
 * Wraps a set of abstract storage hooks, supplied by subclasses, in public methods that serialize
 * access by locking the session object. Almost every wrapper follows one pattern: take the lock,
 * open a session, call the matching underscore hook, log any exception, and close the session in a
 * finally block. Most read methods first check that the database file exists and return a default
 * (false, null or an empty list) when it does not or when the hook throws. Saving is the one
 * wrapper that rethrows after logging. Two protected helpers query a caller-supplied SQLite
 * connection for the latest and earliest measurement timestamps of a measurement file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using CyleNor.GeoModel.Common;
using CyleNor.Core.ExceptionManagement;
using log4net;
using System.Data.SQLite;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Persistence {
    /// <summary>
    /// This class offers the functions for database interaction.
    /// These functions are not thread safe so this class must always be locked before an using this class.
    /// </summary>
    public abstract class CSessionBase : IDisposable {

        /// <summary>
        /// Path of the database file; most read wrappers test it with File.Exists before opening a
        /// session, and Delete removes it.
        /// </summary>
        protected readonly string DbFileName;
        /// <summary>
        /// Logger named after the GeoModel package; every wrapper that catches an exception reports
        /// it here.
        /// </summary>
        protected readonly ILog Logger;

        #region abstract functions

        /// <summary>
        /// Every wrapper passes true except LoadMeasurement, which passes false; it is always
        /// called inside the lock and paired with _CloseSession.
        /// </summary>
        protected abstract void _OpenSession(Boolean p_Write);

        /// <summary>
        /// Runs in a finally block after each hook call, including calls that threw, so it can be
        /// reached while a session is in a failed state.
        /// </summary>
        protected abstract void _CloseSession();

        /// <summary>
        /// Called by Delete before the database file is removed; no _OpenSession call precedes it.
        /// </summary>
        protected abstract void _DeleteSession();

        protected abstract void _SaveOrUpdate(CMeasurementFile p_MeasurementFile, CObservedProgress p_Progress);

        protected abstract void _DeleteMeasurementFile(string p_Name);

        /// <summary>
        /// Receives the map just returned by _GetSnapshotIdsAndPoints within the same session.
        /// </summary>
        protected abstract void _DeleteAllSnapshots(Dictionary<string, string> p_Snapshots);

        protected abstract void _DeleteSnapshotOrSecurePoints(string p_MeasurementId);

        protected abstract void _DeleteErrorSnapshot(string p_MeasurementId);

        protected abstract CMeasurement _LoadMeasurement(string p_Id);

        protected abstract CMeasurementFile _LoadMeasurementFile(string p_Name, CObservedProgress p_Progress, float p_ProgressPortion);

        /// <summary>
        /// Invoked after deleting a measurement file and after deleting all snapshots; it is
        /// skipped when the preceding delete throws.
        /// </summary>
        protected abstract void _VacuumDatabase();

        protected abstract Dictionary<string, string> _GetSnapshotIdsAndPoints();

        protected abstract List<string> _GetSecurePointIds(string p_MeasurementFileName);

        protected abstract List<string> _GetErrorMeasurementIds(string p_MeasurementFileName);

        protected abstract List<string> _GetMeasurementFileNames(Boolean p_DisplayNames);

        protected abstract List<CItemSecurePoint> _GetSecurePointItems(CItemFolder p_Parent);

        protected abstract List<CItemMeasurementError> _GetErrorItems(CItemFolder p_Parent);

        protected abstract List<CItemSnapshot> _GetSnapshotItems(CItemFolder p_Parent);

        protected abstract List<CItemMeasurementFile> _GetMeasurementFileItems(CItemProjectFolder p_Parent);

        protected abstract void _ExecuteNonQueries(string[] p_SqlCommands);

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the file name and obtains the logger; no session is opened and the file is
        /// not checked here.
        /// </summary>
        protected CSessionBase(String p_FullFileName) {
            Logger = LogManager.GetLogger(EPackages.GeoModel.ToString());
            DbFileName = p_FullFileName;
        }

        #endregion

        /// <summary>
        /// No resources are held by this base class, so disposal does nothing unless a subclass
        /// overrides it.
        /// </summary>
        public virtual void Dispose() {
            
        }

        /// <summary>
        /// The hook runs first, then the file is removed if present. There is no try/catch, so
        /// exceptions from _DeleteSession or File.Delete reach the caller, unlike most other
        /// wrappers.
        /// </summary>
        public virtual void Delete() {
            lock (this) {
                _DeleteSession();
                if (File.Exists(DbFileName)) {
                    File.Delete(DbFileName);
                }
            }
        }

        #region MeasurementFile methods

        /// <summary>
        /// Uses a new progress object of type CompletedPercentage with a portion of 100. Exceptions
        /// are logged and swallowed, so null is returned on failure; no File.Exists check is made
        /// before opening.
        /// </summary>
        public CMeasurementFile LoadMeasurementFile(string p_Name) {
            CMeasurementFile measurementFile = null;
            lock (this) {
                _OpenSession(true);
                try {
                    measurementFile = _LoadMeasurementFile(p_Name, new CObservedProgress(EProgressType.CompletedPercentage), 100);
                } catch (Exception ex) {
                    Logger.Error("failed to save or update measurement file", ex);
                } finally {
                    _CloseSession();
                }
            }
            return measurementFile;
        }

        /// <summary>
        /// Same as the overload above but reports into the caller's progress object and portion, so
        /// it can be one step inside a larger progress sequence.
        /// </summary>
        public CMeasurementFile LoadMeasurementFile(string p_Name, CObservedProgress p_Progress, float p_ProgressPortion) {
            CMeasurementFile measurementFile = null;
            lock (this) {
                _OpenSession(true);
                try {
                    measurementFile = _LoadMeasurementFile(p_Name, p_Progress, p_ProgressPortion);
                } catch (Exception ex) {
                    Logger.Error("failed to save or update measurement file", ex);
                } finally {
                    _CloseSession();
                }
            }
            return measurementFile;
        }

        public void SaveMeasurementFile(CMeasurementFile p_MeasurementFile, CObservedProgress p_Progress) {
            lock (this) {
                _OpenSession(true);
                try {
                    _SaveOrUpdate(p_MeasurementFile, p_Progress);
                } catch (Exception ex) {
                    Logger.Error("failed to save or update measurement file", ex);
                    // Rethrowing lets the caller see save failures; the finally block still closes
                    // the session before the exception leaves the lock.
                    throw;
                } finally {
                    _CloseSession();
                }
            }
        }

        /// <summary>
        /// Deletion and vacuum share one session; if the delete throws, the vacuum is skipped and
        /// the error is only logged.
        /// </summary>
        public void DeleteMeasurementFile(string p_Name) {
            lock (this) {
                _OpenSession(true);
                try {
                    _DeleteMeasurementFile(p_Name);
                    _VacuumDatabase();
                } catch (Exception ex) {
                    Logger.Error("error in delete measurement file", ex);
                } finally {
                    _CloseSession();
                }
            }
        }
        #endregion

        #region Measurement Methods

        public CMeasurement LoadMeasurement(String p_Id) {
            lock (this) {
                // The only wrapper that opens a session with false as its argument.
                _OpenSession(false);
                CMeasurement result = null;
                try {
                    result = _LoadMeasurement(p_Id);
                } catch (Exception ex) {
                    Logger.Error(String.Format("Error loading measurement with id={0}", p_Id), ex);
                } finally {
                    _CloseSession();
                }
                // Returned from inside the lock; result stays null when the hook throws.
                return result;
            }
        }
        #endregion

        #region Snapshot methods

        public void DeleteAllSnapshots() {
            lock (this) {
                // Does nothing when the database file is missing, so no session is opened for an
                // absent database.
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        // The ids and points are read first so that the delete hook works from the
                        // same snapshot list in this session.
                        var snapshots = _GetSnapshotIdsAndPoints();
                        _DeleteAllSnapshots(snapshots);
                        _VacuumDatabase();
                    } catch (Exception ex) {
                        Logger.Error("error deleting all snapshots", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
        }

        /// <summary>
        /// No File.Exists check here, unlike the list getters; failures are logged and not reported
        /// to the caller.
        /// </summary>
        public void DeleteSnapshotOrSecurePoint(string p_MeasurementId) {
            lock (this) {
                _OpenSession(true);
                try {
                    _DeleteSnapshotOrSecurePoints(p_MeasurementId);
                } catch (Exception ex) {
                    Logger.Error("error deleting snapshot or secure point", ex);
                } finally {
                    _CloseSession();
                }
            }
        }

        public void DeleteErrorSnapshot(string p_MeasurementId) {
            lock (this) {
                _OpenSession(true);
                try {
                    _DeleteErrorSnapshot(p_MeasurementId);
                } catch (Exception ex) {
                    Logger.Error("error deleting error snapshot", ex);
                } finally {
                    _CloseSession();
                }
            }
        }

        public Dictionary<string, string> GetSnapshotIdsAndPoints() {
            // Stays null when the file is missing or the hook throws, whereas the list getters
            // below return an empty list in those cases; callers must check for null.
            Dictionary<string, string> snapshots = null;
            lock (this) {
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        snapshots = _GetSnapshotIdsAndPoints();
                    } catch (Exception ex) {
                        Logger.Error("error retrieving all snapshots odered by the associated point id", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
            return snapshots;
        }

        #endregion

        #region Folder Methods

        //Manipulation of Item Folder

        //Method for enabling the add function of a snapshot folder
        public bool HasSnapshotFolderItems() {
            // Starts false, so a missing file or an exception yields false.
            bool isExisting = false;
            lock (this) {
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        // Any snapshot entry is enough; only when there are none does the
                        // error-measurement query run. For example, 0 snapshots and 2 error ids
                        // gives true.
                        isExisting = _GetSnapshotIdsAndPoints().Count > 0;
                        if (!isExisting) {
                            // Null is passed as the file name, the same argument
                            // GetErrorMeasurementIds() forwards.
                            isExisting = _GetErrorMeasurementIds(null).Count > 0;
                        }
                    } catch (Exception ex) {
                        Logger.Error("error retrieving ids of the secure points of a mesurement file in the database", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
            return isExisting;
        }

        //Method for enabling the add function of a secure point folder 
        public bool HasSecurePointFolderItems() {
            bool isExisting = false;
            lock (this) {
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        // Null is passed as the file name, the same argument GetSecurePointIds()
                        // forwards.
                        isExisting = _GetSecurePointIds(null).Count > 0;
                    } catch (Exception ex) {
                        Logger.Error("error retrieving ids of the secure points of a mesurement file in the database", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
            return isExisting;
        }

        public List<string> GetErrorMeasurementIds() {
            // Forwards null as the file name; how the hook treats null is decided by the subclass.
            return GetErrorMeasurementIds(null);
        }

        public List<string> GetErrorMeasurementIds(string p_MeasurementFileName) {
            // Initialized to an empty list so a missing file or a thrown exception, which skips
            // the assignment, returns empty rather than null.
            List<string> errorIds = new List<string>();
            lock (this) {
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        errorIds = _GetErrorMeasurementIds(p_MeasurementFileName);
                    } catch (Exception ex) {
                        Logger.Error("error retrieving ids of the measurement errors of a measurement file in the database", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
            return errorIds;
        }

        //Method for retrieving of the ids of the secure points of a 
        //measurement file.
        public List<string> GetSecurePointIds() {            
            // Forwards null as the file name, as HasSecurePointFolderItems also does.
            return GetSecurePointIds(null);
        }

        //Method for retrieving of the ids of the secure points of a 
        //measurement file.
        public List<string> GetSecurePointIds(string p_MeasurementFileName) {
            // Empty by default; replaced only when the hook returns without throwing.
            List<string> securePointIds = new List<string>();
            lock (this) {
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        securePointIds = _GetSecurePointIds(p_MeasurementFileName);
                    } catch (Exception ex) {
                        Logger.Error("error retrieving ids of the secure points of a mesurement file in the database", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
            return securePointIds;
        }

        //Method for retrieving of the names of the measurement files.
        public List<string> GetMeasurementFileNames(Boolean p_DisplayNames) {
            // p_DisplayNames is passed through unchanged to the hook, which decides which form of
            // name is returned.
            List<string> measurementFileNames = new List<string>();
            lock (this) {
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        measurementFileNames = _GetMeasurementFileNames(p_DisplayNames);
                    } catch (Exception ex) {
                        Logger.Error("error retrieving measurement file names from the database", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
            return measurementFileNames;
        }

        public List<CItemSecurePoint> GetSecurePointItems(CItemFolder p_Parent) {
            // Empty list on missing file or failure; the parent folder is handed to the hook
            // unchanged.
            List<CItemSecurePoint> securePoints = new List<CItemSecurePoint>();
            lock (this) {
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        securePoints = _GetSecurePointItems(p_Parent);
                    } catch (Exception ex) {
                        Logger.Error("error retrieving secure point items from the database", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
            return securePoints;
        }

        public List<CItemMeasurementError> GetErrorItems(CItemFolder p_Parent) {
            // Same default and error handling as the secure point items.
            List<CItemMeasurementError> errors = new List<CItemMeasurementError>();
            lock (this) {
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        errors = _GetErrorItems(p_Parent);
                    } catch (Exception ex) {
                        Logger.Error("error retrieving error items from the database", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
            return errors;
        }

        public List<CItemSnapshot> GetSnapshotItems(CItemFolder p_Parent) {
            // Same default and error handling as the secure point items.
            List<CItemSnapshot> snapshots = new List<CItemSnapshot>();
            lock (this) {
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        snapshots = _GetSnapshotItems(p_Parent);
                    } catch (Exception ex) {
                        Logger.Error("error retrieving snapshot items from the database", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
            return snapshots;
        }

        public List<CItemMeasurementFile> GetMeasurementFileItems(CItemProjectFolder p_Parent) {
            // Takes a project folder as parent, unlike the item getters above, which take a plain
            // folder.
            List<CItemMeasurementFile> measurementFiles = new List<CItemMeasurementFile>();
            lock (this) {
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        measurementFiles = _GetMeasurementFileItems(p_Parent);
                    } catch (Exception ex) {
                        Logger.Error("error retrieving measurement file items from the database", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
            return measurementFiles;
        }

        public Boolean ExecuteNonQueries(string[] p_SqlCommands) {
            // Becomes true only after the hook returns without throwing; a missing database file
            // or any exception leaves it false.
            var success = false;
            lock (this) {
                if (File.Exists(DbFileName)) {
                    _OpenSession(true);
                    try {
                        _ExecuteNonQueries(p_SqlCommands);
                        success = true;
                    } catch (Exception ex) {
                        Logger.Error("error executing SQL non queries", ex);
                    } finally {
                        _CloseSession();
                    }
                }
            }
            return success;
        }

        #endregion

        #region Migration 

        //Helper method to read the latest timestamp of a measurement file
        protected DateTime GetMaxTimeStamp(SQLiteConnection p_Connection, String p_MeasurementFileId) {
            // DateTime.MinValue is returned when the measurement file has no rows. The caller's
            // connection is used as given, without opening, closing or locking.
            var timeStamp = DateTime.MinValue;
            // Sorting newest first means the single row read below holds the latest timestamp.
            var sql = @"SELECT * FROM Measurement WHERE MeasurementFileID=@key ORDER BY TimeStamp DESC";
            using (var cmd = new SQLiteCommand(sql, p_Connection)) {
                // The id is bound as a parameter rather than concatenated into the SQL text.
                cmd.Parameters.Add(new SQLiteParameter("@key", p_MeasurementFileId));
                using (SQLiteDataReader ObjReader = cmd.ExecuteReader()) {
                    if (ObjReader.Read()) {
                        // The column is converted to text and parsed with DateTime.Parse, which
                        // uses the current culture.
                        timeStamp = DateTime.Parse(ObjReader["TimeStamp"].ToString());
                    }
                }
            }
            return timeStamp;
        }

        //Helper method to read a timestamp from a measurement file
        protected DateTime GetMinTimeStamp(SQLiteConnection p_Connection, String p_MeasurementFileId) {
            // Mirrors GetMaxTimeStamp, returning DateTime.MinValue when there are no rows.
            var timeStamp = DateTime.MinValue;
            // Ascending order makes the first row read the earliest timestamp.
            var sql = @"SELECT * FROM Measurement WHERE MeasurementFileID=@key ORDER BY TimeStamp ASC";
            using (SQLiteCommand cmd = new SQLiteCommand(sql, p_Connection)) {
                cmd.Parameters.Add(new SQLiteParameter("@key", p_MeasurementFileId));
                using (SQLiteDataReader ObjReader = cmd.ExecuteReader()) {
                    if (ObjReader.Read()) {
                        timeStamp = DateTime.Parse(ObjReader["TimeStamp"].ToString());
                    }
                }
            }
            return timeStamp;
        }

        #endregion
    }
}
