/*
 * Stores geodetic measurement files, their measurements and related records in a local SQLite
 * database file, and reads them back for the project tree and for loading. The constructor opens
 * the file read-only once to list existing file names, measurement IDs and identified-object IDs,
 * seeds a shared CPersistingContext with them, and then closes the connection again. Later calls
 * from CSessionBase are expected to be bracketed by _OpenSession and _CloseSession, because every
 * data method works on the single _Connection field. Opening also compares the version stored in
 * the database with this assembly's version and runs any schema update statements that are newer.
 * Deletes come in two kinds: snapshots and secure points are only flagged Deleted=1, while
 * measurements cut from a file are erased from every per-type table.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.IO;
using CyleNor.GeoModel.Common;
using System.Data.SQLite;
using CyleNor.Core.Messaging;
using System.Reflection;
using CyleNor.Core.GeoMath;
namespace CyleNor.GeoModel.Persistence
{
    /// <summary>
    /// SQLite-backed session. All data members assume _OpenSession has set _Connection; the
    /// _PersistingContext is passed to CMeasurementFactory on every read and write, so the factory
    /// and this class share one view of what is already stored.
    /// </summary>
    public class CSession : CSessionBase
    {
        /// <summary>
        /// {0} receives the database path; Version=3 selects the SQLite 3 file format in the
        /// System.Data.SQLite connection string.
        /// </summary>
        private const string GENERIC_CONNECTION_STRING = "Data Source={0};Version=3";

        /// <summary>
        /// Built once in the constructor from DbFileName, so a session stays bound to one database
        /// file for its lifetime.
        /// </summary>
        private readonly string _ConnectionString;

        /// <summary>
        /// Replaced wholesale by the constructor and by _DeleteSession; _RemoveMeasurement also
        /// removes IDs from it so that it matches the rows left in the database.
        /// </summary>
        private CPersistingContext _PersistingContext;

        /// <summary>
        /// Null whenever the session is closed. _CreateDb uses its own short-lived connection
        /// rather than this one.
        /// </summary>
        private SQLiteConnection _Connection;

        /// <summary>
        /// Version of the running assembly. It is the fallback passed when the stored version is
        /// read, and it is written back after a successful schema update, so the database records
        /// the build that last migrated it.
        /// </summary>
        private Version CurrentAssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }        

        /// <summary>
        /// When the file exists it is opened without write intent only long enough to read the IDs
        /// that seed the persisting context; when it does not exist, the context starts with empty
        /// collections and no file is created here.
        /// </summary>
        public CSession(string p_FullFileName)
            : base(p_FullFileName)
        {
            _ConnectionString = String.Format(GENERIC_CONNECTION_STRING, DbFileName);

            List<String> measurementIds = new List<string>();
            CMeasurementCollection dummyMeasures = new CMeasurementCollection();
            Dictionary<string, CIdentifiedObject> identifiedObjects = new Dictionary<string, CIdentifiedObject>();
            // A missing file skips all reading, so a new project gets an empty context and the
            // database is only created later, on the first _OpenSession(true).
            if (File.Exists(DbFileName))
            {
                // With p_Write false, this opens the connection and may still run schema updates
                // through CheckCompatibility, because the file exists.
                _OpenSession(false);
                try
                {
                    // False asks for the stored Name values rather than display names, so the
                    // context receives the identifiers that rows reference.
                    measurementIds = _GetMeasurementFileNames(false);
                    dummyMeasures = _GetDummyMeasurementCollection();
                    identifiedObjects = _GetDummyIdentifiedObjects();
                }
                catch (Exception ex)
                {
                    // Any failure while reading the three ID sets is treated as an unreadable
                    // database: the connection is closed, the file deleted and the context seeded
                    // empty.
                    Logger.Error("Opening session " + DbFileName + " failed", ex);
                    _CloseSession();
                    DeleteFaultyDb();
                    // After a successful delete the file no longer exists, so this call opens
                    // nothing and _Connection stays null; if the delete failed, the old file is
                    // opened again.
                    _OpenSession(false);
                    measurementIds = new List<string>();
                    dummyMeasures = new CMeasurementCollection();
                    identifiedObjects = new Dictionary<string, CIdentifiedObject>();
                }
                // The session is left closed; callers must reopen it before using any data method.
                _CloseSession();
            }
            _PersistingContext = new CPersistingContext(measurementIds, dummyMeasures, identifiedObjects);
        }

        /// <summary>
        /// Errors from File.Delete, such as the file still being locked, are logged and swallowed
        /// so the constructor can carry on with an empty context.
        /// </summary>
        private void DeleteFaultyDb()
        {
            try
            {
                File.Delete(DbFileName);
            }
            catch (Exception ex)
            {
                Logger.Error("Deleting faulty database " + DbFileName + " failed", ex);
            }
        }

        /// <summary>
        /// Opening for write creates the folder and the schema when the file is absent. Opening
        /// read-only on a missing file does nothing and leaves _Connection null. Whenever the file
        /// exists, the connection is opened and the schema is brought up to date.
        /// </summary>
        protected override void _OpenSession(Boolean p_Write)
        {            
            if (p_Write && (!File.Exists(DbFileName)))
            {
                string directory = Path.GetDirectoryName(DbFileName);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // _CreateDb uses its own connection and closes it, so the connection kept by the
                // session is only opened by the step that follows.
                _CreateDb();
            }

            if (File.Exists(DbFileName))
            {
                // The version is read before the compatibility check because GetTableUpdaters
                // selects its statements by comparing against it.
                Version dbVersion = OpenConnectionAndReadVersion();
                CheckCompatibility(dbVersion);
            }
        }

        /// <summary>
        /// If opening or reading the version throws, the file is recreated through _CreateDb and
        /// read a second time. A failure on that second attempt is not caught here and reaches the
        /// caller.
        /// </summary>
        private Version OpenConnectionAndReadVersion()
        {
            try
            {
                _Connection = new SQLiteConnection(_ConnectionString);
                _Connection.Open();
                return CMeasurementFactory.GetSoftwareVersion(_Connection, CurrentAssemblyVersion);
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to open DB and read version!", ex);
                // Disposes whatever connection was half-opened, so the field is null before a new
                // one is assigned.
                _CloseSession();

                // SQLiteConnection.CreateFile makes a new empty file at the path, and the full
                // current schema is then written into it, so the earlier contents are not carried
                // over.
                _CreateDb();

                _Connection = new SQLiteConnection(_ConnectionString);
                _Connection.Open();
                return CMeasurementFactory.GetSoftwareVersion(_Connection, CurrentAssemblyVersion);
            }
        }

        /// <summary>
        /// Runs every pending update inside one transaction and then stamps the current assembly
        /// version. A failure is only logged as a warning: the transaction is disposed without
        /// commit and the stored version stays as it was, so the same updates are selected again on
        /// the next open.
        /// </summary>
        private void CheckCompatibility(Version p_DbVersion)
        {
            // An empty array means the database is already at or above every updater's version,
            // and nothing is executed or written.
            String[] updateSqlStatements = GetTableUpdaters(p_DbVersion);
            if (updateSqlStatements.Length > 0)
            {
                try
                {
                    _ExecuteNonQueries(updateSqlStatements);
                    // Runs only after the updates have committed, so the version is raised only
                    // when the schema change succeeded.
                    CMeasurementFactory.SetSoftwareVersion(_Connection, CurrentAssemblyVersion);
                }
                catch (Exception ex)
                {
                    Logger.Warn("Project database update failed!", ex);
                }
            }
        }

        /// <summary>
        /// The file row and all of its measurements are written in one transaction, so if an
        /// exception escapes, the using block disposes the transaction without committing and the
        /// file is not left half saved.
        /// </summary>
        protected override void _SaveOrUpdate(CMeasurementFile p_MeasurementFile, CObservedProgress p_Progress)
        {
            // A file with no measurements is never written. A stack trace is logged instead to
            // show which caller attempted the save.
            if (p_MeasurementFile.Measurements.Count > 0)
            {
                using (SQLiteTransaction trans = _Connection.BeginTransaction())
                {
                    // Save file
                    CMeasurementFactory.SaveMeasurementFile(p_MeasurementFile, _Connection, _PersistingContext);

                    // Save measurements
                    _SaveMeasurements(p_MeasurementFile.Measurements, p_MeasurementFile.Name, p_Progress);

                    // Reached only when both saves return normally; the progress reporter may
                    // already show 100 before this commit happens.
                    trans.Commit();
                }
            }
            else
            {
                var stackTrace = new System.Diagnostics.StackTrace(); // get call stack
                Logger.Warn("Trying to save empty measurement file!" + stackTrace);
            }
        }

        /// <summary>
        /// Removes the file row and then erases every measurement whose MeasurementOrder is 0 or
        /// more, together with their rows in the per-type tables, all within one transaction.
        /// </summary>
        protected override void _DeleteMeasurementFile(String p_MeasurementFileID)
        {
            using (SQLiteTransaction trans = _Connection.BeginTransaction())
            {
                // Delete the measurement file
                String deleteFileStatement = "DELETE FROM MeasurementFile WHERE Name=@key";
                using (SQLiteCommand deleteNonMeasuresCommand = new SQLiteCommand(deleteFileStatement, _Connection))
                {
                    deleteNonMeasuresCommand.Parameters.Add(new SQLiteParameter("@key", p_MeasurementFileID));
                    deleteNonMeasuresCommand.ExecuteNonQuery();
                }

                // Start index 0 selects every measurement of the file with a non-negative order,
                // so this is a full delete of the file's measurements rather than a trim.
                _RemoveFollowingMeasurements(p_MeasurementFileID, 0);

                trans.Commit();
            }
        }

        /// <summary>
        /// Safe to call more than once: after the first call the field is null and the method does
        /// nothing. The constructor depends on this when its error path calls it twice.
        /// </summary>
        protected override void _CloseSession()
        {
            if (_Connection != null)
            {
                _Connection.Close();
                _Connection.Dispose();
                _Connection = null;
            }
        }

        /// <summary>
        /// Only the in-memory context is reset to empty; the database file and any open connection
        /// are left untouched.
        /// </summary>
        protected override void _DeleteSession()
        {
            _PersistingContext = new CPersistingContext();
        }

        /// <summary>
        /// Loads one measurement by ID through the factory, which also receives the shared context;
        /// the connection must be open.
        /// </summary>
        protected override CMeasurement _LoadMeasurement(String p_Id)
        {
            return CMeasurementFactory.Create(p_Id, _Connection, _PersistingContext);
        }

        /// <summary>
        /// Only the dictionary keys are used; the point IDs stored as values are ignored. Every
        /// snapshot is flagged inside one transaction, so either all are marked deleted or none
        /// are.
        /// </summary>
        protected override void _DeleteAllSnapshots(Dictionary<String, String> p_Snapshots)
        {
            using (SQLiteTransaction trans = _Connection.BeginTransaction())
            {
                foreach (String snapshotId in p_Snapshots.Keys)
                {
                    _DeleteMeasurement(snapshotId);
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// Soft delete wrapped in a transaction; the same flag is used for snapshots and secure
        /// points.
        /// </summary>
        protected override void _DeleteSnapshotOrSecurePoints(String p_MeasurementId)
        {
            using (SQLiteTransaction trans = _Connection.BeginTransaction())
            {
                _DeleteMeasurement(p_MeasurementId);
                trans.Commit();
            }
        }

        /// <summary>
        /// Nulling the image also removes the error from _GetErrorMeasurementIds and
        /// _GetErrorItems, because both select only rows whose Image IS NOT NULL. No transaction is
        /// used for this single update.
        /// </summary>
        protected override void _DeleteErrorSnapshot(String p_MeasurementId)
        {
            // the error measurement stays, only its snapshot image is dropped
            using (SQLiteCommand command = new SQLiteCommand("UPDATE MeasurementError SET Image=NULL WHERE ID=@key", _Connection))
            {
                command.Parameters.Add(new SQLiteParameter("@key", p_MeasurementId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Soft delete: the row stays in Measurement and in its type table, but
        /// _GetSnapshotIdsAndPoints and _GetSecurePointIds filter on Deleted=0, so it drops out of
        /// those lists. Contrast with _RemoveMeasurement, which erases the rows.
        /// </summary>
        private void _DeleteMeasurement(String p_MeasurementId)
        {
            String statement;

            statement = "UPDATE Measurement SET Deleted=1 WHERE ID=@key";

            using (SQLiteCommand command = new SQLiteCommand(statement, _Connection))
            {
                command.Parameters.Add(new SQLiteParameter("@key", p_MeasurementId));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reduce the size of the database.
        /// 
        /// From the documentation "The VACUUM command cleans the main database by copying its contents to a temporary database file and reloading the
        /// original database file from the copy.This eliminates free pages, aligns table data to be contiguous, and otherwise cleans up the
        /// database file structure."
        /// 
        /// </summary>
        protected override void _VacuumDatabase()
        {
            // Needs the open session connection. It runs as a plain command and is not wrapped in
            // a transaction.
            using (SQLiteCommand command = _Connection.CreateCommand())
            {
                command.CommandText = "vacuum;";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns snapshot IDs mapped to their associated point IDs, leaving out flagged rows.
        /// Dictionary.Add throws ArgumentException if the join yields the same ID twice.
        /// </summary>
        protected override Dictionary<String, String> _GetSnapshotIdsAndPoints()
        {
            Dictionary<String, String> snapshots = new Dictionary<String, String>();
            String statement = "SELECT Measurement.ID, AssociatedPointId FROM Snapshot INNER JOIN Measurement ON Measurement.ID=Snapshot.ID WHERE Deleted=0 ORDER BY AssociatedPointId ASC";

            using (SQLiteCommand command = new SQLiteCommand(statement, _Connection))
            using (SQLiteDataReader dataReader = command.ExecuteReader())
            {
                while (dataReader.Read())
                {
                    snapshots.Add(dataReader["ID"].ToString(), dataReader["AssociatedPointId"].ToString());
                }
            }
            return snapshots;
        }

        /// <summary>
        /// A null or empty file name lists non-deleted secure points across all files; otherwise
        /// the list is restricted to measurements whose MeasurementFileID equals the given name,
        /// which is the file's Name value.
        /// </summary>
        protected override List<String> _GetSecurePointIds(String p_MeasurementFileName)
        {
            List<string> securePoints = new List<string>();
            string statement;
            SQLiteParameter param = null;
            // Only the filtered query has a placeholder, so the parameter is created and bound
            // only in that branch.
            if (String.IsNullOrEmpty(p_MeasurementFileName))
            {
                statement = "SELECT * FROM SecurePoint INNER JOIN Measurement ON SecurePoint.ID=Measurement.ID WHERE Deleted=0 ORDER BY ID ASC";
            }
            else
            {
                statement = "SELECT * FROM SecurePoint INNER JOIN Measurement ON SecurePoint.ID=Measurement.ID WHERE Deleted=0 AND Measurement.MeasurementFileID=@param ORDER BY ID ASC";
                param = new SQLiteParameter("@param", p_MeasurementFileName);
            }

            using (SQLiteCommand command = new SQLiteCommand(statement, _Connection))
            {
                if (param != null)
                {
                    command.Parameters.Add(param);
                }
                using (SQLiteDataReader dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        securePoints.Add(dataReader["ID"].ToString());
                    }
                }
            }

            return securePoints;
        }

        /// <summary>
        /// Saves each measurement in list order, passing its index as the stored MeasurementOrder,
        /// and then removes stored rows of the same file whose order is at or beyond the new count,
        /// so a file that shrank loses its old trailing measurements.
        /// </summary>
        private void _SaveMeasurements(CMeasurementCollection p_Measurements, String p_MeasurementFileID, CObservedProgress p_Progress)
        {
            EPersistingState saveState = EPersistingState.Missing;
            int measurementIndex = 0;
            for (; measurementIndex < p_Measurements.Count; measurementIndex++)
            {
                saveState = CMeasurementFactory.Save(p_Measurements[measurementIndex], _Connection, _PersistingContext, p_MeasurementFileID, measurementIndex);

                if (p_Progress != null)
                {
                    // Progress is reported before the increment, so with 4 measurements it reads
                    // 0, 25, 50 and 75, and reaches 100 only after the loop.
                    p_Progress.PercentCompleted = (measurementIndex * 100) / p_Measurements.Count;
                }
            }

            // If last measurement was missing then rest must be too, fast forward deletion
            if (saveState != EPersistingState.Missing)
            {
                // measurementIndex now equals the number of measurements, so this deletes every
                // stored row of the file whose MeasurementOrder is equal to or greater than that
                // count. For example, after saving 3 measurements into a file that held 5, orders
                // 3 and 4 are erased.
                _RemoveFollowingMeasurements(p_MeasurementFileID, measurementIndex);
            }

            if (p_Progress != null)
            {
                p_Progress.PercentCompleted = 100;
            }
        }

        /// <summary>
        /// The IDs are collected first and the reader is disposed before any delete runs, so the
        /// Measurement table is not changed while it is still being read.
        /// </summary>
        private void _RemoveFollowingMeasurements(String p_MeasurementFileID, int p_StartIndex)
        {
            // List the current measurement for this file
            List<String> ids = new List<String>();
            String listStatement = "SELECT ID FROM Measurement WHERE MeasurementFileID=@key AND MeasurementOrder>=@p1";
            using (SQLiteCommand command = new SQLiteCommand(listStatement, _Connection))
            {
                command.Parameters.Add(new SQLiteParameter("@key", p_MeasurementFileID));
                command.Parameters.Add(new SQLiteParameter("@p1", p_StartIndex));
                using (SQLiteDataReader dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // The as cast yields null for a non-text ID, and that null is then passed
                        // on as the key.
                        ids.Add(dataReader["ID"] as String);
                    }
                }
            }

            // Delete them
            foreach (String id in ids)
            {
                _RemoveMeasurement(id);
            }
        }

        /// <summary>
        /// Hard delete of one ID from Measurement and from each table listed in
        /// _GetDeleteMeasurementStatements, each command disposed in finally. Tables not in that
        /// list, such as ModelPoint or SensorPoint, keep their rows.
        /// </summary>
        private void _RemoveMeasurement(String p_Id)
        {
            // Remove the object of every type
            String[] statementList = _GetDeleteMeasurementStatements();
            foreach (String statement in statementList)
            {
                SQLiteCommand command = new SQLiteCommand(statement, _Connection);
                try
                {
                    command.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    command.ExecuteNonQuery();
                }
                finally
                {
                    if (command != null)
                    {
                        command.Dispose();
                    }
                }


                // Drops the ID from the shared context so the factory no longer treats it as
                // already stored.
                _PersistingContext.RemoveMeasurement(p_Id);
            }
        }

        /// <summary>
        /// Builds the file header through the factory and then attaches its measurements in stored
        /// order. Progress moves by up to p_ProgressPortion from its current value.
        /// </summary>
        protected override CMeasurementFile _LoadMeasurementFile(String p_Name, CObservedProgress p_Progress, float p_ProgressPortion)
        {
            CMeasurementFile mf = CMeasurementFactory.CreateMeasurementFile(p_Name, _Connection, _PersistingContext);

            // Get measurements list (not the content because of performances)
            mf.Measurements = _GetMeasurements(p_Name, p_Progress, p_ProgressPortion);

            return mf;
        }

        /// <summary>
        /// Reads all measurements of one file in a single joined query. The progress bar reserves
        /// an extra 10 percent of the measurement count as a head-start step. With 50 measurements,
        /// an initial progress of 20 and a portion of 40: extra is 5 and totalSteps 55, the first
        /// update gives 20 + (int)(5*40/55) = 23, and the last row gives 20 + (int)(55*40/55) = 60.
        /// </summary>
        private CMeasurementCollection _GetMeasurements(String p_MeasurementFileName, CObservedProgress p_Progress, float p_ProgressPortion)
        {
            int measurementCount = 0;
            int extrastepIncrement = 0;
            int initialProgress = 0;
            int totalSteps = 0;
            if (p_Progress != null)
            {
                initialProgress = p_Progress.PercentCompleted;
                // The count is only needed for progress, so the extra query is skipped when no
                // reporter is given.
                measurementCount = _GetMeasurementCount(p_MeasurementFileName);
                extrastepIncrement = (measurementCount * 10) / 100;
                totalSteps = measurementCount + extrastepIncrement;

                // The guard avoids dividing by zero when the file has no measurements; progress is
                // then left at its initial value.
                p_Progress.PercentCompleted = totalSteps > 0 ? (initialProgress + (int)(extrastepIncrement * p_ProgressPortion / totalSteps)) : initialProgress;
            }
            CMeasurementCollection measurements = new CMeasurementCollection();
            // The left outer joins keep measurements that have no Point, ModelPoint, SensorPoint
            // or Line row, and the missing columns come back as NULL. There is no Deleted filter,
            // so flagged rows are loaded as well, and the Deleted column is passed to the factory.
            String dispatchStatement = "SELECT Measurement.ID, TimeStamp, Deleted, ApplicationID, IsAutomaticMeasurement, MeasurementFileId, MeasurementOrder, ModelPoint, East, North, H, Offset, SensorPoint, Hz, V, Dist, NiHz, NiV, CompensatorState, SensorLocation, StartPointID, EndPointID " +
                                        "FROM Measurement LEFT OUTER JOIN (SELECT Point.ID as ID, mp.ID as ModelPoint, East, North, H, Offset, SensorPoint, Hz, V, Dist, NiHz, NiV, CompensatorState, SensorLocation " +
                                        "FROM Point LEFT OUTER JOIN ModelPoint as mp ON Point.ModelPoint = mp.ID LEFT OUTER JOIN SensorPoint as sp ON Point.SensorPoint = sp.ID ) as p ON Measurement.ID = p.ID " +
                                        "LEFT OUTER JOIN Line ON Measurement.ID=Line.ID " +
                                        "WHERE MeasurementFileID=@key " +
                                        " ORDER BY MeasurementOrder ASC";
            using (SQLiteCommand command = new SQLiteCommand(dispatchStatement, _Connection))
            {
                command.Parameters.Add(new SQLiteParameter("@key", p_MeasurementFileName));
                try
                {
                    using (SQLiteDataReader dataReader = command.ExecuteReader())
                    {
                        int readCount = 0;
                        while (dataReader.Read())
                        {
                            // The factory also receives the collection built so far, so it can
                            // refer to measurements already read from earlier rows.
                            measurements.Add(CMeasurementFactory.Create(_Connection, dataReader, _PersistingContext, measurements));

                            if (p_Progress != null)
                            {
                                p_Progress.PercentCompleted = (initialProgress + (int)(((++readCount) + extrastepIncrement) * p_ProgressPortion / totalSteps));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("error getting measurements!", e);
                    // Rethrows with the original stack trace after logging; callers see the same
                    // exception.
                    throw;
                }
            }
            return measurements;
        }

        /// <summary>
        /// Counts with the same MeasurementFileID filter as the main query, including flagged rows,
        /// so the number of progress steps matches the rows that are read.
        /// </summary>
        private int _GetMeasurementCount(String p_MeasurementFileName)
        {
            int result = 0;
            String countQuery = "SELECT COUNT(*) FROM Measurement WHERE MeasurementFileID=@key";

            using (SQLiteCommand command = new SQLiteCommand(countQuery, _Connection))
            {
                command.Parameters.Add(new SQLiteParameter("@key", p_MeasurementFileName));
                using (SQLiteDataReader dataReader = command.ExecuteReader())
                {
                    if (dataReader.Read())
                    {
                        // SQLite returns COUNT(*) as a 64-bit integer, so the boxed value must be
                        // unboxed as Int64 before being narrowed to int.
                        result = (int)(Int64)dataReader[0];
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// With p_DisplayNames true, each entry is the DisplayName when it is non-empty and the
        /// Name otherwise. Sorting is by Name, so a list of display names need not be alphabetical.
        /// </summary>
        protected override List<String> _GetMeasurementFileNames(Boolean p_DisplayNames)
        {
            List<String> measurementFiles = new List<String>();
            String dispatchStatement = "SELECT Name, DisplayName FROM MeasurementFile ORDER BY Name ASC";
            using (SQLiteCommand command = new SQLiteCommand(dispatchStatement, _Connection))
            using (SQLiteDataReader dataReader = command.ExecuteReader())
            {
                while (dataReader.Read())
                {
                    string label = dataReader["Name"].ToString();
                    string displayname = dataReader["DisplayName"] as String;
                    if (p_DisplayNames && !string.IsNullOrEmpty(displayname))
                    {
                        label = displayname;
                    }
                    measurementFiles.Add(label);
                }
            }
            return measurementFiles;
        }

        /// <summary>
        /// Returns every identified-object ID as a key with a null value, which is enough for the
        /// persisting context to know the ID is already stored. A duplicate ID in the table makes
        /// Dictionary.Add throw, and the constructor then treats the database as faulty.
        /// </summary>
        private Dictionary<string, CIdentifiedObject> _GetDummyIdentifiedObjects()
        {
            Dictionary<string, CIdentifiedObject> measurementFiles = new Dictionary<string, CIdentifiedObject>();
            String dispatchStatement = "SELECT ID FROM IdentifiedObject";
            using (SQLiteCommand command = new SQLiteCommand(dispatchStatement, _Connection))
            using (SQLiteDataReader dataReader = command.ExecuteReader())
            {
                while (dataReader.Read())
                {
                    string id = dataReader["ID"].ToString();
                    measurementFiles.Add(id, null);
                }
            }
            return measurementFiles;
        }


        /// <summary>
        /// Creates one CDummyMeasurement placeholder per stored ID, ordered by file and then by
        /// position, across all files and including flagged rows.
        /// </summary>
        private  CMeasurementCollection _GetDummyMeasurementCollection()
        {
            CMeasurementCollection measurements = new CMeasurementCollection();
            String dispatchStatement = "SELECT ID FROM Measurement ORDER BY MeasurementFileID, MeasurementOrder"; 
            using (SQLiteCommand command = new SQLiteCommand(dispatchStatement, _Connection))
            using (SQLiteDataReader dataReader = command.ExecuteReader())
            {
                while (dataReader.Read())
                {
                    string id = dataReader["ID"].ToString();
                    measurements.Add(new CDummyMeasurement(id));
                }
            }
            return measurements;
        }

        /// <summary>
        /// All statements run in one transaction: any failure leaves the transaction uncommitted,
        /// so none of the statements take effect, and the exception propagates to the caller.
        /// </summary>
        protected override void _ExecuteNonQueries(String[] p_SqlCommands)
        {
            using (SQLiteTransaction trans = _Connection.BeginTransaction())
            {
                foreach (String command in p_SqlCommands)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(command, _Connection))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Loads each non-deleted snapshot in full, only to read its point ID, ID and image. The
        /// cast throws InvalidCastException if the factory returns a type other than CSnapshot for
        /// an ID.
        /// </summary>
        protected override List<CItemSnapshot> _GetSnapshotItems(CItemFolder p_Parent)
        {
            Dictionary<String, String> snapshots = _GetSnapshotIdsAndPoints();

            List<CItemSnapshot> snapshotItems = new List<CItemSnapshot>();
            foreach (String id in snapshots.Keys)
            {
                CSnapshot snapshot = (CSnapshot)CMeasurementFactory.Create(id, _Connection, _PersistingContext);
                CItemSnapshot snapshotItem = new CItemSnapshot(snapshot.AssociatedPointId, p_Parent, snapshot.Id, snapshot.PersistentImage);
                snapshotItems.Add(snapshotItem);
            }
            return snapshotItems;
        }

        protected override List<CItemMeasurementError> _GetErrorItems(CItemFolder p_Parent)
        {
            // Null selects errors from all files that still have an image.
            List<String> errorIds = _GetErrorMeasurementIds(null);

            List<CItemMeasurementError> errorItems = new List<CItemMeasurementError>();
            foreach (String id in errorIds)
            {
                CMeasurementError error = (CMeasurementError)CMeasurementFactory.Create(id, _Connection, _PersistingContext);
                // Errors whose loaded PersistentImage is null produce no tree item. The ID is
                // passed both as the item's label and as its identifier.
                if (error.PersistentImage != null)
                {
                    CItemMeasurementError errorItem = new CItemMeasurementError(id, p_Parent, id, error.PersistentImage);
                    errorItems.Add(errorItem);

                }
            }
            return errorItems;
        }

        protected override List<CItemSecurePoint> _GetSecurePointItems(CItemFolder p_Parent)
        {
            // Reads p_Parent.Name before anything else, so a null parent throws here.
            Logger.Debug("GetSecurePointItems. parent folder = " + p_Parent.Name);
            List<CItemSecurePoint> securePointItems = new List<CItemSecurePoint>();
            List<String> securePointIds = _GetSecurePointIds(null);
            foreach (String id in securePointIds)
            {
                CSecurePoint securePoint = (CSecurePoint)CMeasurementFactory.Create(id, _Connection, _PersistingContext);
                // Uses the reworked image rather than the raw one; both columns exist in the
                // SecurePoint table.
                CItemSecurePoint securePointItem = new CItemSecurePoint(id, p_Parent, securePoint.Id, securePoint.PersistentImageReworked);
                securePointItems.Add(securePointItem);
            }
            return securePointItems;
        }

        /// <summary>
        /// A null or empty file name searches MeasurementError alone; a name adds a join to
        /// Measurement to filter by file. Both queries skip rows whose Image is NULL, which is how
        /// _DeleteErrorSnapshot hides an error.
        /// </summary>
        protected override List<String> _GetErrorMeasurementIds(string p_MeasurementFileName)
        {
            List<string> errors = new List<string>();
            string statement;
            SQLiteParameter param = null;
            if (String.IsNullOrEmpty(p_MeasurementFileName))
            {
                statement = "SELECT * FROM MeasurementError WHERE MeasurementError.Image IS NOT NULL ORDER BY ID ASC";
            }
            else
            {
                statement = "SELECT * FROM MeasurementError INNER JOIN Measurement ON MeasurementError.ID=Measurement.ID WHERE Measurement.MeasurementFileID =@param AND MeasurementError.Image IS NOT NULL ORDER BY ID ASC";
                param = new SQLiteParameter("@param", p_MeasurementFileName);
            }

            using (SQLiteCommand command = new SQLiteCommand(statement, _Connection))
            {
                if (param != null)
                {
                    command.Parameters.Add(param);
                }
                using (SQLiteDataReader dataReader = command.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        errors.Add(dataReader["ID"].ToString());
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// Builds one project-tree item per MeasurementFile row, ordered by Name. Each row also
        /// triggers two extra queries for the minimum and maximum timestamps of that file.
        /// </summary>
        protected override List<CItemMeasurementFile> _GetMeasurementFileItems(CItemProjectFolder p_Parent)
        {
            List<CItemMeasurementFile> measurementFileItems = new List<CItemMeasurementFile>();

            using (SQLiteCommand command = new SQLiteCommand("SELECT * FROM MeasurementFile ORDER BY Name ASC", _Connection))
            using (SQLiteDataReader dataReader = command.ExecuteReader())
            {
                while (dataReader.Read())
                {
                    string name = dataReader["Name"] as String;
                    string displayname = dataReader["DisplayName"] as String;
                    CItemMeasurementFile item = new CItemMeasurementFile(name, displayname, p_Parent);
                    item.Description = dataReader["Description"].ToString();
                    // A NULL column comes back from the reader as DBNull rather than null, and
                    // DBNull.ToString returns an empty string.
                    item.ApplicationID = dataReader["ApplicationId"] == null ? null :  dataReader["ApplicationId"].ToString();
                    // The stored integer is parsed from its text and then cast to the enum. A NULL
                    // BasicType reads as an empty string, which int.Parse rejects with
                    // FormatException.
                    int nb = int.Parse(dataReader["BasicType"].ToString());
                    item.Type = (EMeasurementFileType) nb;
                    item.TimeStampMax = GetMaxTimeStamp(_Connection, item.Name);
                    item.TimeStampMin = GetMinTimeStamp(_Connection, item.Name);
                    measurementFileItems.Add(item);
                }
            }
            return measurementFileItems;
        }

        /// <summary>
        /// Creates the file and runs every CREATE TABLE statement in one transaction on a private
        /// connection, which is closed on return. If any statement fails, the commit is skipped and
        /// the file is left without those tables.
        /// </summary>
        private void _CreateDb()
        {
            SQLiteConnection.CreateFile(DbFileName);

            using (SQLiteConnection cnx = new SQLiteConnection(_ConnectionString))
            {
                cnx.Open();

                using (SQLiteTransaction trans = cnx.BeginTransaction())
                {
                    // Schema changes here reach only new files. Existing files change only through
                    // entries in GetTableUpdaters, as the Offset columns show by appearing in both
                    // lists.
                    String[] tableCreatingQueries = _GetTableCreators();
                    foreach (String createTableQuery in tableCreatingQueries)
                    {
                        SQLiteCommand command = new SQLiteCommand(createTableQuery, cnx);
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        finally
                        {
                            if (command != null)
                            {
                                command.Dispose();
                            }
                        }
                    }
                    trans.Commit();
                }
                cnx.Close();
            }
        }

        private String[] _GetTableCreators()
        {
            String[] creationStatements = new string[]{"CREATE TABLE MeasurementFile (Name TEXT NOT NULL, DisplayName TEXT, ApplicationID TEXT, SoftwareVersion TEXT, Description TEXT, BasicType INTEGER, ProjectName TEXT, SensorLocationID TEXT);",
                                                    "CREATE TABLE Measurement (ID TEXT NOT NULL, TimeStamp DATETIME, Deleted INTEGER, ApplicationID TEXT, IsAutomaticMeasurement INTEGER, MeasurementFileID TEXT, MeasurementOrder INTEGER);",
                                                    "CREATE TABLE Point (ID TEXT NOT NULL, ModelPoint TEXT, SensorPoint TEXT, SensorLocation TEXT, Offset NUMERIC NOT NULL DEFAULT 0);",
                                                    "CREATE TABLE SecurePoint (ID TEXT NOT NULL, ModelPoint TEXT, SensorPoint TEXT, SensorLocation TEXT, Offset NUMERIC NOT NULL DEFAULT 0, IsValid INTEGER, ImageRaw TEXT, ImageReworked TEXT);",
                                                    "CREATE TABLE Line (ID TEXT NOT NULL, StartPointId TEXT, EndPointId TEXT);",
                                                    "CREATE TABLE Sequence (ID TEXT NOT NULL);",
                                                    "CREATE TABLE SequenceItem (ID TEXT NOT NULL, LineId TEXT, SequenceOperation INTEGER, SequenceID TEXT, ItemIndex INTEGER);",
                                                    "CREATE TABLE Area (ID TEXT NOT NULL, Height NUMERIC, SlopeHeight NUMERIC, SequenceId TEXT);",
                                                    "CREATE TABLE AreaItems (AreaID TEXT NOT NULL, Line TEXT NOT NULL, ItemIndex INTEGER NOT NULL);",
                                                    "CREATE TABLE ProjectionSurface (ID TEXT NOT NULL, SensorLocation TEXT, Orientation INTEGER NOT NULL);",
                                                    "CREATE TABLE ProjectionSurfaceItems (ProjectionSurfaceID TEXT NOT NULL, Line TEXT NOT NULL, ItemIndex INTEGER NOT NULL);",
                                                    "CREATE TABLE Alignement (ID TEXT NOT NULL, PointCloud TEXT, ProjectionSurfaceId TEXT, BasePoint TEXT, Orientation NUMERIC);",
                                                    "CREATE TABLE ProjectionSetOut (ID TEXT NOT NULL, AlignmentID TEXT);",
                                                    "CREATE TABLE ProjectionTargetedPoints (ProjectionSetOutID TEXT NOT NULL, SetOutItem TEXT, ItemIndex INTEGER NOT NULL);",
                                                    "CREATE TABLE ProjectionSetOutItem (ID TEXT NOT NULL, TargetedPointId TEXT, MeasuredPointId TEXT);",
                                                    "CREATE TABLE Scan (ID TEXT NOT NULL, PlaneId TEXT);",
                                                    "CREATE TABLE ScanItems (ScanID TEXT NOT NULL, Measurement TEXT NOT NULL, ItemIndex INTEGER NOT NULL);",
                                                    "CREATE TABLE Stationing (ID TEXT NOT NULL, OldSensorLocation TEXT, NewSensorLocation TEXT, StationingType INTEGER, Tolerance NUMERIC, Passed INTEGER);",
                                                    "CREATE TABLE StationingSecurePoints (StationingID TEXT NOT NULL, SecurePoint TEXT NOT NULL, ItemIndex INTEGER NOT NULL);",
                                                    "CREATE TABLE StationingMeasuredPoints (StationingID TEXT NOT NULL, SensorPoint TEXT NOT NULL, ItemIndex INTEGER NOT NULL);",
                                                    "CREATE TABLE Snapshot (ID TEXT NOT NULL, Image TEXT, AssociatedPointId TEXT, Angle TEXT);",
                                                    "CREATE TABLE MeasurementError (ID TEXT NOT NULL, ErrorId INTEGER, SensorErrorId INTEGER, Image TEXT, Angle TEXT);",
                                                    "CREATE TABLE Circle (ID TEXT NOT NULL, Radius NUMERIC, CenterId TEXT);",
                                                    "CREATE TABLE ReferenceHeight (ID TEXT NOT NULL, ReferenceHeight NUMERIC, ModelPoint TEXT, SensorPoint TEXT, Offset NUMERIC NOT NULL DEFAULT 0);",
                                                    "CREATE TABLE IdentifiedObject (ID TEXT NOT NULL);",
                                                    "CREATE TABLE ModelPoint (ID TEXT NOT NULL, East NUMERIC, North NUMERIC, H NUMERIC);",
                                                    "CREATE TABLE Point2D (ID TEXT NOT NULL, X NUMERIC, Y NUMERIC);",
                                                    "CREATE TABLE ImportedLine (ID TEXT NOT NULL, StartPointId TEXT NOT NULL, EndPointId TEXT NOT NULL);",
                                                    "CREATE TABLE ImportedCircle (ID TEXT NOT NULL, CenterPointId TEXT NOT NULL, Radius NUMERIC);",
                                                    "CREATE TABLE SensorPoint (ID TEXT NOT NULL, Hz NUMERIC, V NUMERIC, Dist NUMERIC, NiHz NUMERIC, NiV NUMERIC, CompensatorState INTEGER NOT NULL);",
                                                    "CREATE TABLE SensorLocation (ID TEXT NOT NULL, R NUMERIC, ModelPointId TEXT, SensorSerialNumber INTEGER);",
                                                    "CREATE TABLE SensorDirection (ID TEXT NOT NULL, Hz NUMERIC, V NUMERIC, NiHz NUMERIC, NiV NUMERIC, CompensatorState INTEGER NOT NULL);",
                                                    "CREATE TABLE Vector (ID TEXT NOT NULL, DeltaEast NUMERIC, DeltaNorth NUMERIC, DeltaH NUMERIC);",
                                                    "CREATE TABLE Plane (ID TEXT NOT NULL, NormalId TEXT, Distance NUMERIC);",
                                                    "CREATE TABLE PointCloud (ID TEXT NOT NULL);",
                                                    "CREATE TABLE Grid (ID TEXT NOT NULL, Dy NUMERIC, Dx NUMERIC, Shifty NUMERIC, Shiftx NUMERIC);",
                                                    "CREATE TABLE ImportedPointCloud (ID TEXT NOT NULL, FileName TEXT, Point2DId TEXT);",
                                                    "CREATE TABLE ImportedCloudPoints (ImportedPointCloudID TEXT NOT NULL, Point2D TEXT NOT NULL, ItemIndex INTEGER NOT NULL);",
                                                    "CREATE TABLE ImportedCloudLines (ImportedPointCloudID TEXT NOT NULL, ImportedCloudLine, ItemIndex INTEGER NOT NULL);",
                                                    "CREATE TABLE ImportedCloudCircles (ImportedPointCloudID TEXT NOT NULL, ImportedCloudCircle TEXT NOT NULL, ItemIndex INTEGER NOT NULL);",
                                                    "CREATE TABLE PersistenImage (ID TEXT NOT NULL, JpgData BLOB, Length INTEGER);"};
            return creationStatements;
        }

        /// <summary>
        /// Each statement is bound with the same key. Child-list tables are matched on their owner
        /// column, such as AreaID or ScanID, so a removed owner also loses its item rows.
        /// </summary>
        private String[] _GetDeleteMeasurementStatements()
        {
            String[] deletionStatements = new string[]{"DELETE FROM Measurement WHERE ID=@Key;",
                                                    "DELETE FROM Point WHERE ID=@Key;",
                                                    "DELETE FROM SecurePoint WHERE ID=@Key;",
                                                    "DELETE FROM Line WHERE ID=@Key;",
                                                    "DELETE FROM Sequence WHERE ID=@Key;",
                                                    "DELETE FROM SequenceItem WHERE ID=@Key;",
                                                    "DELETE FROM Area WHERE ID=@Key;",
                                                    "DELETE FROM AreaItems WHERE AreaID=@Key;",
                                                    "DELETE FROM ProjectionSurface WHERE ID=@Key;",
                                                    "DELETE FROM ProjectionSurfaceItems WHERE ProjectionSurfaceID=@Key;",
                                                    "DELETE FROM Alignement WHERE ID=@Key;",                                                    
                                                    "DELETE FROM ProjectionSetOut WHERE ID=@Key;",
                                                    "DELETE FROM ProjectionTargetedPoints WHERE ProjectionSetOutID=@Key;",
                                                    "DELETE FROM Scan WHERE ID=@Key;",
                                                    "DELETE FROM ScanItems WHERE ScanID=@Key;",
                                                    "DELETE FROM Stationing WHERE ID=@Key;",
                                                    "DELETE FROM StationingSecurePoints WHERE StationingID=@Key;",
                                                    "DELETE FROM StationingMeasuredPoints WHERE StationingID=@Key;",
                                                    "DELETE FROM Snapshot WHERE ID=@Key;",                                                    
                                                    "DELETE FROM MeasurementError  WHERE ID=@Key;",
                                                    "DELETE FROM Circle WHERE ID=@Key;",
                                                    "DELETE FROM ReferenceHeight WHERE ID=@Key;"};

            return deletionStatements;
        }

        private String[] GetTableUpdaters(Version p_DbVersion)
        {
            List<String> statements = new List<string>();
            foreach (TableUpdater tableUpdater in GetTableUpdaters())
            {
                if (p_DbVersion < tableUpdater.Version)
                {
                    statements.Add(tableUpdater.UpdateStatement);
                }
            }
            return statements.ToArray();
        }

        /// <summary>
        /// Entries must stay in ascending version order, because GetTableUpdaters keeps this order
        /// when it selects statements and _ExecuteNonQueries runs them in sequence.
        /// </summary>
        private TableUpdater[] GetTableUpdaters()
        {
            TableUpdater[] tableUpdaters = new[]{new TableUpdater("1.3.0.0", "alter table ProjectionSurface add column Orientation INTEGER NOT NULL DEFAULT 1;"),
                                                 new TableUpdater("1.5.2.0", "CREATE TABLE ImportedLine (ID TEXT NOT NULL, StartPointId TEXT NOT NULL, EndPointId TEXT NOT NULL);"),
                                                 new TableUpdater("1.5.2.0", "CREATE TABLE ImportedCircle (ID TEXT NOT NULL, CenterPointId TEXT NOT NULL, Radius NUMERIC);"),
                                                 new TableUpdater("1.5.2.0", "CREATE TABLE ImportedCloudLines (ImportedPointCloudID TEXT NOT NULL, ImportedCloudLine, ItemIndex INTEGER NOT NULL);"),
                                                 new TableUpdater("1.5.2.0", "CREATE TABLE ImportedCloudCircles (ImportedPointCloudID TEXT NOT NULL, ImportedCloudCircle TEXT NOT NULL, ItemIndex INTEGER NOT NULL);"),                                                 
                                                 new TableUpdater("2.2.3.0", "alter table Point add column Offset NUMERIC NOT NULL DEFAULT 0;"),
                                                 new TableUpdater("2.2.3.2", "alter table ReferenceHeight add column Offset NUMERIC NOT NULL DEFAULT 0;"),
                                                 new TableUpdater("2.2.3.2", "alter table SecurePoint add column Offset NUMERIC NOT NULL DEFAULT 0;")
                                                };
            return tableUpdaters;
        }
    }
}
