//----------------------------------------------------------------------
// Name:        CMeasurementFactory
// Description: Class creating the CMeasurement classes from 
//              the tables of the movable3D format and 
//              saving the CMeasurement classes to the file
//
//----------------------------------------------------------------------

using System;
using System.Data.SQLite;
using System.Reflection;
using CyleNor.GeoModel.Common;
using CyleNor.Core.GeoMath;
using System.Collections.Generic;

namespace CyleNor.GeoModel.Persistence
{
    /// <summary>
    /// Maps measurement objects to and from the tables of an SQLite file, using reflection in both
    /// directions. Loading starts from a Measurement row: the type code in its ID picks a Create
    /// helper. That helper builds the object through non-public constructors and setters, reads the
    /// subtype table and shared child objects, and resolves links to other measurements from a
    /// caller-supplied collection of already loaded ones. Saving asks the CPersistingContext for
    /// each object's state, writes an INSERT or UPDATE for the base row and then for the subtype
    /// row, and saves referenced child objects before the rows that point to them. The context also
    /// serves as an identity cache, so a child with a given ID is built once and shared, while NaN
    /// doubles and null references are stored as database NULLs.
    /// </summary>
    internal class CMeasurementFactory
    {
        /// <summary>
        /// Lets the reflection helpers reach public and non-public instance properties, including
        /// inherited ones, so loading can fill properties that have no public setter. A name that
        /// matches nothing makes Type.GetProperty return null, and the following SetValue or
        /// GetValue call then throws NullReferenceException.
        /// </summary>
        private const BindingFlags _BindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        #region INTERNAL METHODS

        /// <summary>
        /// Builds one measurement from the current row of a reader. The reader must expose ID,
        /// TimeStamp, Deleted, ApplicationID and IsAutomaticMeasurement. Plain points also need the
        /// ModelPoint, SensorPoint, SensorLocation, coordinate, angle, CompensatorState and Offset
        /// columns in the same row. Kinds that link to other measurements look them up only in
        /// p_LoadedMeasurements, so the caller has to read rows in an order that puts link targets
        /// into that collection first.
        /// </summary>
        public static CMeasurement Create(SQLiteConnection p_Connection, SQLiteDataReader p_Reader, CPersistingContext p_Context, CMeasurementCollection p_LoadedMeasurements)
        {
            string id = (string)p_Reader["ID"];
            // The type code is derived from the ID by CMeasurementTypeId and has to equal one of
            // the case strings exactly; any other code throws NotImplementedException before the
            // context is touched.
            string typeID = CMeasurementTypeId.GetTypeId(id);
            CMeasurement measurement;
            switch (typeID)
            {
                // A bare underscore code is a plain point, the only kind whose data is taken from
                // the caller's reader instead of a second query on its own table.
                case "_":
                    measurement = CreatePoint(id, p_Reader, p_Connection, p_Context);
                    break;
                case "_L_":
                    // Lines get no connection: both endpoints come only from the collection of
                    // loaded measurements.
                    measurement = CreateLine(id, p_Reader, p_LoadedMeasurements);
                    break;
                case "_F_":
                    measurement = CreateAreaVol(id, p_Reader, p_Connection, p_LoadedMeasurements);
                    break;
                case "_C_":
                    measurement = CreateCircle(id, p_Reader, p_Connection, p_LoadedMeasurements);
                    break;
                case "_GA_":
                    measurement = CreateAlignment(id, p_Reader, p_Connection, p_Context, p_LoadedMeasurements);
                    break;
                case "_E_":
                    measurement = CreateMeasurementError(id, p_Reader, p_Connection, p_Context);
                    break;
                case "_PS_":
                    measurement = CreateProjectionSetOut(id, p_Reader, p_Connection, p_Context, p_LoadedMeasurements);
                    break;
                case "_P_":
                    measurement = CreateProjectionSurface(id, p_Reader, p_Connection, p_Context, p_LoadedMeasurements);
                    break;
                case "_RH_":
                    measurement = CreateReferenceHeight(id, p_Reader, p_Connection, p_Context);
                    break;
                case "_A_":
                    measurement = CreateScan(id, p_Reader, p_Connection, p_Context, p_LoadedMeasurements);
                    break;
                case "_SP_":
                    measurement = CreateSecurePoint(id, p_Reader, p_Connection, p_Context);
                    break;
                case "_S_":
                    measurement = CreateSequence(id, p_Reader, p_Connection, p_Context);
                    break;
                case "_SS_":
                    measurement = CreateSnapshot(id, p_Reader, p_Connection, p_Context);
                    break;
                case "_SC_":
                    measurement = CreateStationing(id, p_Reader, p_Connection, p_Context, p_LoadedMeasurements);
                    break;
                default:
                    throw new NotImplementedException();
            }

            // The three shared columns are applied after the kind-specific build. Deleted is an
            // integer where any value above zero means deleted, so 1 gives true and 0 gives false.
            // IsAutomaticMeasurement is unboxed as a long and cast straight to EMeasurementKind,
            // so a NULL in any of these integer columns throws InvalidCastException.
            if(measurement != null)
            {
                measurement.Deleted = (long)p_Reader["Deleted"] > 0;
                measurement.ApplicationID = p_Reader["ApplicationID"] as string;
                measurement.MeasurementKind = (EMeasurementKind)(long)p_Reader["IsAutomaticMeasurement"];
            }
            // Registers the loaded measurement with the context, the same call Save makes after
            // writing one.
            p_Context.AddMeasurement(measurement);

            return measurement;
        }

        /// <summary>
        /// Loads a single measurement by ID with its own query and returns null when no Measurement
        /// row has that ID. The collection handed on is new and empty, so kinds that resolve links
        /// through it find no other measurement there.
        /// </summary>
        internal static CMeasurement Create(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_PersistingContext)
        {
            CMeasurement measurement = null;
            using (SQLiteCommand com = new SQLiteCommand("SELECT ID, MeasurementFileID, TimeStamp, Deleted, ApplicationID, IsAutomaticMeasurement FROM Measurement WHERE ID=@key", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        CMeasurementCollection loadedMeasurements = new CMeasurementCollection();
                        measurement = Create(p_Connection, reader, p_PersistingContext, loadedMeasurements);
                    }
                }
            }
            return measurement;
        }

        /// <summary>
        /// Writes one measurement in two layers: the shared Measurement row, then the row of its
        /// own subtype table under the same ID. p_MeasurementFileID ties the row to its file and
        /// p_MeasurementOrder gives its position there. The returned state is the one read before
        /// writing, so the caller gets Missing or Modified when rows were written and UpToDate when
        /// nothing was.
        /// </summary>
        internal static EPersistingState Save(CMeasurement p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, string p_MeasurementFileID, int p_MeasurementOrder)
        {
            string newCommand = null;

            // Missing selects an INSERT and Modified an UPDATE; for UpToDate no command text is
            // built and the whole write block below is skipped.
            EPersistingState persistingState = p_Context.GetState(p_Measurement);
            if (persistingState == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO Measurement (ID, TimeStamp, Deleted, ApplicationID, IsAutomaticMeasurement, MeasurementFileID, MeasurementOrder) VALUES (@key, @p1, @p2, @p3, @p4, @p5, @p6)";
            }
            else if (persistingState == EPersistingState.Modified)
            {
                newCommand = "UPDATE Measurement SET TimeStamp=@p1, Deleted=@p2, ApplicationID=@p3, IsAutomaticMeasurement=@p4, MeasurementFileID=@p5, MeasurementOrder=@p6 WHERE ID=@key";
            }

            if (persistingState != EPersistingState.UpToDate)
            {
                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    // The parameter names match the placeholders of both the INSERT and the UPDATE
                    // text, so one parameter list serves either statement. MeasurementKind goes
                    // into the IsAutomaticMeasurement column, which Create casts back to
                    // EMeasurementKind.
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", p_Measurement.TimeStamp));
                    com.Parameters.Add(new SQLiteParameter("@p2", p_Measurement.Deleted));
                    com.Parameters.Add(new SQLiteParameter("@p3", p_Measurement.ApplicationID));
                    com.Parameters.Add(new SQLiteParameter("@p4", p_Measurement.MeasurementKind));
                    com.Parameters.Add(new SQLiteParameter("@p5", p_MeasurementFileID));
                    com.Parameters.Add(new SQLiteParameter("@p6", p_MeasurementOrder));
                    com.ExecuteNonQuery();
                }
                // The base row is written before this dispatch, so each subtype row finds its
                // Measurement row in place. The type tests run in order and the first match wins,
                // so if one listed class derives from another, the derived one has to be tested
                // first. A class that matches no branch throws ArgumentException after its
                // Measurement row has already been executed.
                if (p_Measurement is CPoint)
                {
                    SavePoint((CPoint)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CLine)
                {
                    SaveLine((CLine)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CSecurePoint)
                {
                    SaveSecurePoint((CSecurePoint)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CMeasurementError)
                {
                    SaveMeasurementError((CMeasurementError)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CSequence)
                {
                    SaveSequence((CSequence)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CScan)
                {
                    SaveScan((CScan)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CSnapshot)
                {
                    SaveSnapshot((CSnapshot)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CReferenceHeight)
                {
                    SaveReferenceHeight((CReferenceHeight)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CCircle)
                {
                    SaveCircle((CCircle)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CStationing)
                {
                    SaveStationing((CStationing)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CAreaVol)
                {
                    SaveAreaVol((CAreaVol)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CProjectionSurface)
                {
                    SaveProjectionSurface((CProjectionSurface)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CAlignment)
                {
                    SaveAlignment((CAlignment)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else if (p_Measurement is CProjectionSetOut)
                {
                    SaveProjectionSetOut((CProjectionSetOut)p_Measurement, p_Connection, p_Context, persistingState);
                }
                else
                {
                    throw new ArgumentException("persisting class not supported");
                }
                // The measurement is recorded in the context only after both rows are written, so
                // an exception in between leaves it unregistered.
                p_Context.AddMeasurement(p_Measurement);
            }
            return persistingState;
        }

        /// <summary>
        /// Saves a shared child object such as a point, direction, image or cloud. Only the Missing
        /// state writes anything: first the common IdentifiedObject row, then the row of the
        /// concrete type. Modified and UpToDate objects are left untouched, so a changed child
        /// already in the file is not rewritten here. Each concrete save helper registers its
        /// object in the context after inserting it.
        /// </summary>
        internal static void Save(CIdentifiedObject p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            EPersistingState persistingState = p_Context.GetState(p_IdentObj);
            if (persistingState == EPersistingState.Missing)
            {
                using (SQLiteCommand com = new SQLiteCommand("INSERT INTO IdentifiedObject (ID) VALUES (@key)", p_Connection))
                {
                    string id = GetId(p_IdentObj);
                    com.Parameters.Add(new SQLiteParameter("@key", id));
                    com.ExecuteNonQuery();
                }
                // The same first-match rule applies as for measurements. An unlisted type throws
                // ArgumentException after its IdentifiedObject row was inserted.
                if (p_IdentObj is CModelPoint)
                {
                    SaveModelPoint((CModelPoint)p_IdentObj, p_Connection, p_Context);
                }
                else if (p_IdentObj is CSensorPoint)
                {
                    SaveSensorPoint((CSensorPoint)p_IdentObj, p_Connection, p_Context);
                }
                else if (p_IdentObj is CSensorLocation)
                {
                    SaveSensorLocation((CSensorLocation)p_IdentObj, p_Connection, p_Context);
                }
                else if (p_IdentObj is CPersistentImage)
                {
                    SavePersistentImage((CPersistentImage)p_IdentObj, p_Connection, p_Context);
                }
                else if (p_IdentObj is CSensorDirection)
                {
                    SaveSensorDirection((CSensorDirection)p_IdentObj, p_Connection, p_Context);
                }
                else if (p_IdentObj is CPlane)
                {
                    SavePlane((CPlane)p_IdentObj, p_Connection, p_Context);
                }
                else if (p_IdentObj is CVector)
                {
                    SaveVector((CVector)p_IdentObj, p_Connection, p_Context);
                }
                else if (p_IdentObj is CPointCloud)
                {
                    SavePointCloud((CPointCloud)p_IdentObj, p_Connection, p_Context);
                }
                else if (p_IdentObj is CPoint2D)
                {
                    SavePoint2D((CPoint2D)p_IdentObj, p_Connection, p_Context);
                }
                else if (p_IdentObj is CImportedLine)
                {
                    SaveImportedLine((CImportedLine)p_IdentObj, p_Connection, p_Context);
                }
                else if (p_IdentObj is CImportedCircle)
                {
                    SaveImportedCircle((CImportedCircle)p_IdentObj, p_Connection, p_Context);
                }
                else if (p_IdentObj is CProjectionSetOutItem)
                {
                    SaveProjectionSetOutItem((CProjectionSetOutItem)p_IdentObj, p_Connection, p_Context);
                }
                else
                {
                    throw new ArgumentException("persisting class not supported");
                }
            }
        }

        /// <summary>
        /// Saves one sequence item, writing the IdentifiedObject row and the SequenceItem row only
        /// when the context reports the item as Missing. p_ForeignKey is the owning sequence's ID
        /// and p_Index is the zero-based position that CreateSequence sorts by when loading.
        /// </summary>
        internal static void Save(CSequenceItem p_IdentObj, string p_ForeignKey, int p_Index, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            EPersistingState persistingState = p_Context.GetState(p_IdentObj);
            if (persistingState == EPersistingState.Missing)
            {
                using (SQLiteCommand com = new SQLiteCommand("INSERT INTO IdentifiedObject (ID) VALUES (@key)", p_Connection))
                {
                    string id = GetId(p_IdentObj);
                    com.Parameters.Add(new SQLiteParameter("@key", id));
                    com.ExecuteNonQuery();
                }
                SaveSequenceItem(p_IdentObj, p_ForeignKey, p_Index, p_Connection, p_Context);
            }
        }

        internal static Version GetSoftwareVersion(SQLiteConnection p_Connection, Version p_CurrentVersion)
        {
            Version softwareVersion = new Version(0, 0, 0, 0);
            using (SQLiteCommand com = new SQLiteCommand("SELECT SoftwareVersion FROM MeasurementFile", p_Connection))
            {
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string softwareVersionString = reader["SoftwareVersion"] as string;
                        if (!String.IsNullOrEmpty(softwareVersionString))
                        {
                            Version version = new Version(softwareVersionString);
                            //Make sure latest version is returned.
                            if (version > softwareVersion)
                            {
                                softwareVersion = version;
                            }
                        }
                    }
                }
            }
            if (!softwareVersion.Equals(new Version(0, 0, 0, 0)))
            {
                return softwareVersion;
            }
            else
            {
                //If all software versions of all meas files are 0, return version of EFS running.
                return p_CurrentVersion;
            }
        }

        internal static void SetSoftwareVersion(SQLiteConnection p_Connection, Version p_Version)
        {
            using (SQLiteTransaction transaction = p_Connection.BeginTransaction())
            {
                using (SQLiteCommand com = new SQLiteCommand("UPDATE MeasurementFile SET SoftwareVersion=@param;", p_Connection))
                {
                    //SNA#7473727
                    com.Parameters.Add(new SQLiteParameter("@param", p_Version.ToString()));
                    com.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Builds a CMeasurementFile for the given name. If a MeasurementFile row with that name
        /// exists, its columns are copied in; otherwise the object keeps only its name and default
        /// values, and the name is still registered in the context. BasicType is unboxed from a
        /// long, so a NULL there throws InvalidCastException. The current sensor location goes
        /// through the shared cache, so measurements naming the same location ID get the same
        /// instance.
        /// </summary>
        internal static CMeasurementFile CreateMeasurementFile(string p_Name, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CMeasurementFile measurementFile = new CMeasurementFile { Name = p_Name };
            using (SQLiteCommand com = new SQLiteCommand("SELECT DisplayName, ApplicationId, SoftwareVersion, Description, BasicType, ProjectName, SensorLocationID FROM MeasurementFile WHERE Name=@param", p_Connection))
            {
                //SNA#7424756 Special chars are not properly quoted while escaping.
                com.Parameters.Add(new SQLiteParameter("@param", p_Name));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        measurementFile.DisplayName = reader["DisplayName"] as string;
                        measurementFile.ApplicationId = reader["ApplicationId"] as string;
                        measurementFile.SoftwareVersion = reader["SoftwareVersion"] as string;
                        measurementFile.Description = reader["Description"] as string;
                        measurementFile.BasicType = (EMeasurementFileType)((long)reader["BasicType"]);
                        measurementFile.ProjectName = reader["ProjectName"] as string;
                        string sensorLocationId = reader["SensorLocationID"] as string;
                        if (sensorLocationId != null)
                        {
                            measurementFile.CurrentSensorLocation = CreateSensorLocation(sensorLocationId, p_Connection, p_Context);
                        }
                    }
                }
            }
            p_Context.AddMeasurementFile(measurementFile.Name);
            return measurementFile;
        }

        /// <summary>
        /// Writes the file header row, keyed by Name. The current sensor location is saved first,
        /// so the SensorLocationID written below names an existing row. Only Missing and Modified
        /// are accepted: an UpToDate file throws InvalidOperationException after its location has
        /// been saved, so callers check the state before calling. A file with no location gets a
        /// NULL SensorLocationID through GetId.
        /// </summary>
        internal static void SaveMeasurementFile(CMeasurementFile p_MeasurementFile, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            if (p_MeasurementFile.CurrentSensorLocation != null)
            {
                Save(p_MeasurementFile.CurrentSensorLocation, p_Connection, p_Context);
            }

            string query;
            EPersistingState persistingState = p_Context.GetState(p_MeasurementFile);
            if (persistingState == EPersistingState.Missing)
            {
                query = "INSERT INTO MeasurementFile (Name, DisplayName, ApplicationId, SoftwareVersion, Description, BasicType, ProjectName, SensorLocationID) VALUES (@key, @p1, @p2, @p3, @p4, @p5, @p6, @p7)";
            }
            else if (persistingState == EPersistingState.Modified)
            {
                query = "UPDATE MeasurementFile SET DisplayName=@p1, ApplicationId=@p2, SoftwareVersion=@p3, Description=@p4, BasicType=@p5, ProjectName=@p6, SensorLocationID=@p7 WHERE Name=@key";
            }
            else
            {
                throw new InvalidOperationException();
            }

            using (SQLiteCommand com = new SQLiteCommand(query, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_MeasurementFile.Name));
                com.Parameters.Add(new SQLiteParameter("@p1", p_MeasurementFile.DisplayName));
                com.Parameters.Add(new SQLiteParameter("@p2", p_MeasurementFile.ApplicationId));
                com.Parameters.Add(new SQLiteParameter("@p3", p_MeasurementFile.SoftwareVersion));
                com.Parameters.Add(new SQLiteParameter("@p4", p_MeasurementFile.Description));
                com.Parameters.Add(new SQLiteParameter("@p5", p_MeasurementFile.BasicType));
                com.Parameters.Add(new SQLiteParameter("@p6", p_MeasurementFile.ProjectName));
                com.Parameters.Add(new SQLiteParameter("@p7", GetId(p_MeasurementFile.CurrentSensorLocation)));
                com.ExecuteNonQuery();
            }

            p_Context.AddMeasurementFile(p_MeasurementFile.Name);
        }
        #endregion

        #region PRIVATE METHODS - CPoint
        /// <summary>
        /// Builds a plain point from the caller's joined row, attaching model point, sensor point
        /// and sensor location only when their ID columns hold non-empty strings. Model and sensor
        /// points are built from values in this same row but pass through the context cache. If an
        /// object with that ID already exists, the earlier instance and its values are reused and
        /// this row's values are ignored. The sensor location needs a query of its own.
        /// </summary>
        private static CPoint CreatePoint(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            Type measType = typeof(CPoint);
            CPoint point = (CPoint)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);
            string modelPointId = p_Reader["ModelPoint"] as string;
            string sensorPointId = p_Reader["SensorPoint"] as string;
            string sensorLocationId = p_Reader["SensorLocation"] as string;
            if (!string.IsNullOrEmpty(modelPointId))
            {
                double east = GetDoubleValue(p_Reader["East"]);
                double north = GetDoubleValue(p_Reader["North"]);
                double h = GetDoubleValue(p_Reader["H"]);
                CModelPoint modelPoint = CreateModelPoint(modelPointId, east, north, h, p_Context);
                SetProperty(measType, point, "ModelPoint", modelPoint);
            }
            if (!string.IsNullOrEmpty(sensorPointId))
            {
                double hz = GetDoubleValue(p_Reader["Hz"]);
                double v = GetDoubleValue(p_Reader["V"]);
                double dist = GetDoubleValue(p_Reader["Dist"]);
                double niHz = GetDoubleValue(p_Reader["NiHz"]);
                double niV = GetDoubleValue(p_Reader["NiV"]);
                // CompensatorState is unboxed as long and narrowed to int, so a NULL in that
                // column throws InvalidCastException whenever a sensor point ID is present.
                int compensatorState = (int)((long)p_Reader["CompensatorState"]);
                CSensorPoint sensorPoint = CreateSensorPoint(sensorPointId, hz, v, dist, niHz, niV, compensatorState, p_Context);
                SetProperty(measType, point, "SensorPoint", sensorPoint);
            }
            if (!string.IsNullOrEmpty(sensorLocationId))
            {
                CSensorLocation sensorLocation = CreateSensorLocation(sensorLocationId, p_Connection, p_Context);
                SetProperty(measType, point, "SensorLocation", sensorLocation);
            }
            // Offset is read for every point whatever the ID columns hold; a NULL becomes NaN
            // through GetDoubleValue.
            double offset = GetDoubleValue(p_Reader["Offset"]);
            SetProperty(measType, point, "Offset", offset);

            return point;
        }

        /// <summary>
        /// Writes the Point row. The three children are saved first through the identified-object
        /// Save, which inserts only Missing objects, so their rows exist before their IDs are
        /// written here. Offset is passed as the raw double, while many other numeric columns pass
        /// through GetDbValue.
        /// </summary>
        private static void SavePoint(CPoint p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;

            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO Point (ID, ModelPoint, SensorPoint, SensorLocation, Offset) VALUES (@key, @p1, @p2, @p3, @p4)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE Point SET ModelPoint=@p1, SensorPoint=@p2, SensorLocation=@p3, Offset=@p4 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                if (p_Measurement.ModelPoint != null)
                {
                    Save(p_Measurement.ModelPoint, p_Connection, p_Context);
                }
                if (p_Measurement.SensorPoint != null)
                {
                    Save(p_Measurement.SensorPoint, p_Connection, p_Context);
                }
                if (p_Measurement.SensorLocation != null)
                {
                    Save(p_Measurement.SensorLocation, p_Connection, p_Context);
                }

                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", GetId(p_Measurement.ModelPoint)));
                    com.Parameters.Add(new SQLiteParameter("@p2", GetId(p_Measurement.SensorPoint)));
                    com.Parameters.Add(new SQLiteParameter("@p3", GetId(p_Measurement.SensorLocation)));
                    com.Parameters.Add(new SQLiteParameter("@p4", p_Measurement.Offset));
                    com.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CLine
        /// <summary>
        /// Builds a line whose endpoints are taken from already loaded measurements rather than
        /// read from the file again, so both endpoint measurements have to be loaded before the
        /// line. A NULL endpoint ID leaves that end null.
        /// </summary>
        private static CLine CreateLine(string p_Id, SQLiteDataReader p_Reader, CMeasurementCollection p_LoadedMeasurements)
        {
            Type lineType = typeof(CLine);
            CLine line = (CLine)CreateMeasurement(lineType, p_Id, (DateTime)p_Reader["TimeStamp"]);
            CMeasurement startPoint = null;
            if (p_Reader["StartPointID"] != System.DBNull.Value)
            {
                string startPointId = (string)p_Reader["StartPointID"];
                startPoint = p_LoadedMeasurements.Find(startPointId);
            }
            CMeasurement endPoint = null;
            if (p_Reader["EndPointID"] != System.DBNull.Value)
            {
                string endPointId = (string)p_Reader["EndPointID"];
                endPoint = p_LoadedMeasurements.Find(endPointId);
            }
            // Both ends are assigned even when null, so the line object never keeps an endpoint it
            // had before this call.
            SetProperty(lineType, line, "StartPoint", startPoint);
            SetProperty(lineType, line, "EndPoint", endPoint);
            return line;
        }

        /// <summary>
        /// Writes the Line row with only the two endpoint IDs. The endpoint measurements are not
        /// saved here and need their own call of the measurement Save. A null endpoint is stored as
        /// a NULL ID.
        /// </summary>
        private static void SaveLine(CLine p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;

            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO Line (ID, StartPointId, EndPointId) VALUES (@key, @p1, @p2)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE Line SET StartPointId=@p1, EndPointId=@p2 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));

                    com.Parameters.Add(new SQLiteParameter("@p1", p_Measurement.StartPoint != null ? p_Measurement.StartPoint.Id : null));
                    com.Parameters.Add(new SQLiteParameter("@p2", p_Measurement.EndPoint != null ? p_Measurement.EndPoint.Id : null));
                    com.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CMeasurementError
        /// <summary>
        /// Reads the MeasurementError row with a second query on the same connection. If no row
        /// exists, the error keeps only its ID and timestamp. The image and the sensor direction
        /// are attached only for non-empty IDs, and both come through the shared cache.
        /// </summary>
        private static CMeasurementError CreateMeasurementError(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            Type measType = typeof(CMeasurementError);
            CMeasurementError meas = (CMeasurementError)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            using (SQLiteCommand com = new SQLiteCommand("SELECT ErrorId, SensorErrorId, Image, Angle FROM MeasurementError WHERE ID=@key", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // Both error codes are unboxed as long and cast to uint. In an unchecked
                        // context a stored -1 becomes 4294967295, and a NULL throws
                        // InvalidCastException.
                        SetProperty(measType, meas, "ErrorId", GetUIntValue(reader["ErrorId"]));
                        SetProperty(measType, meas, "SensorErrorId", GetUIntValue(reader["SensorErrorId"]));
                        string imageId = reader["Image"] as string;
                        if (!string.IsNullOrEmpty(imageId))
                        {
                            SetProperty(measType, meas, "PersistentImage", CreatePersistentImage(imageId, p_Connection, p_Context));
                        }
                        string angleId = reader["Angle"] as string;
                        if (!string.IsNullOrEmpty(angleId))
                        {
                            SetProperty(measType, meas, "SensorDirection", CreateSensorDirection(angleId, p_Connection, p_Context));
                        }
                    }
                }
            }

            return meas;
        }

        /// <summary>
        /// Saves the image and the sensor direction before the MeasurementError row that references
        /// them. The two error codes are written as the uint values the object holds.
        /// </summary>
        private static void SaveMeasurementError(CMeasurementError p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;
            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO MeasurementError (ID, ErrorId, SensorErrorId, Image, Angle) VALUES (@key, @p1, @p2, @p3, @p4)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE MeasurementError SET ErrorId=@p1, SensorErrorId=@p2, Image=@p3, Angle=@p4 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                if (p_Measurement.PersistentImage != null)
                {
                    Save(p_Measurement.PersistentImage, p_Connection, p_Context);
                }
                if (p_Measurement.SensorDirection != null)
                {
                    Save(p_Measurement.SensorDirection, p_Connection, p_Context);
                }

                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", p_Measurement.ErrorId));
                    com.Parameters.Add(new SQLiteParameter("@p2", p_Measurement.SensorErrorId));
                    com.Parameters.Add(new SQLiteParameter("@p3", GetId(p_Measurement.PersistentImage)));
                    com.Parameters.Add(new SQLiteParameter("@p4", GetId(p_Measurement.SensorDirection)));
                    com.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CReferenceHeight
        /// <summary>
        /// Loads the ReferenceHeight row, which is expected to exist because Read's result is not
        /// tested. The model and sensor points are read by ID from their own tables through the
        /// shared cache, and each is attached only for a non-empty ID.
        /// </summary>
        private static CReferenceHeight CreateReferenceHeight(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            Type measType = typeof(CReferenceHeight);
            CReferenceHeight meas = (CReferenceHeight)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            using (SQLiteCommand com = new SQLiteCommand("SELECT ReferenceHeight, ModelPoint, SensorPoint, Offset FROM ReferenceHeight WHERE ID=@key", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    reader.Read();
                    // Height and offset come back as NaN when their columns are NULL, and
                    // SaveReferenceHeight turns NaN back into NULL through GetDbValue.
                    SetProperty(measType, meas, "ReferenceHeight", GetDoubleValue(reader["ReferenceHeight"]));
                    SetProperty(measType, meas, "Offset", GetDoubleValue(reader["Offset"]));
                    string mPointId = reader["ModelPoint"] as string;
                    if (!string.IsNullOrEmpty(mPointId))
                    {
                        SetProperty(measType, meas, "ModelPoint", CreateModelPoint(mPointId, p_Connection, p_Context));
                    }
                    string sPointId = reader["SensorPoint"] as string;
                    if (!string.IsNullOrEmpty(sPointId))
                    {
                        SetProperty(measType, meas, "SensorPoint", CreateSensorPoint(sPointId, p_Connection, p_Context));
                    }
                }
            }

            return meas;
        }

        /// <summary>
        /// Writes the ReferenceHeight row after saving its model and sensor points. Both doubles
        /// pass through GetDbValue, so NaN is stored as NULL and a value such as 1.25 is stored as
        /// the decimal 1.25.
        /// </summary>
        private static void SaveReferenceHeight(CReferenceHeight p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;

            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO ReferenceHeight (ID, ReferenceHeight, ModelPoint, SensorPoint, Offset) VALUES (@key, @p1, @p2, @p3, @p4)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE ReferenceHeight SET ReferenceHeight=@p1, ModelPoint=@p2, SensorPoint=@p3, Offset=@p4 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                if (p_Measurement.ModelPoint != null)
                {
                    Save(p_Measurement.ModelPoint, p_Connection, p_Context);
                }
                if (p_Measurement.SensorPoint != null)
                {
                    Save(p_Measurement.SensorPoint, p_Connection, p_Context);
                }

                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", GetDbValue(p_Measurement.ReferenceHeight)));
                    com.Parameters.Add(new SQLiteParameter("@p2", GetId(p_Measurement.ModelPoint)));
                    com.Parameters.Add(new SQLiteParameter("@p3", GetId(p_Measurement.SensorPoint)));
                    com.Parameters.Add(new SQLiteParameter("@p4", GetDbValue(p_Measurement.Offset)));
                    com.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CSnapshot
        /// <summary>
        /// Loads the Snapshot row. The image and the sensor direction held in the Angle column come
        /// from the shared cache, while AssociatedPointId stays a plain string and is not resolved
        /// to an object.
        /// </summary>
        private static CSnapshot CreateSnapshot(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            Type measType = typeof(CSnapshot);
            CSnapshot meas = (CSnapshot)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            using (SQLiteCommand com = new SQLiteCommand("SELECT Image, AssociatedPointId, Angle FROM Snapshot WHERE ID=@key", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    reader.Read();
                    string imageId = reader["Image"] as string;
                    if (!string.IsNullOrEmpty(imageId))
                    {
                        SetProperty(measType, meas, "PersistentImage", CreatePersistentImage(imageId, p_Connection, p_Context));
                    }
                    SetProperty(measType, meas, "AssociatedPointId", reader["AssociatedPointId"] as string);
                    string angleId = reader["Angle"] as string;
                    if (!string.IsNullOrEmpty(angleId))
                    {
                        SetProperty(measType, meas, "Angle", CreateSensorDirection(angleId, p_Connection, p_Context));
                    }
                }
            }

            return meas;
        }

        /// <summary>
        /// Saves the image and the direction held in Angle before the Snapshot row that points to
        /// them. AssociatedPointId is written back as it is, including null.
        /// </summary>
        private static void SaveSnapshot(CSnapshot p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;
            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO Snapshot (ID, Image, AssociatedPointId, Angle) VALUES (@key, @p1, @p2, @p3)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE Snapshot SET Image=@p1, AssociatedPointId=@p2, Angle=@p3 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                if (p_Measurement.PersistentImage != null)
                {
                    Save(p_Measurement.PersistentImage, p_Connection, p_Context);
                }
                if (p_Measurement.Angle != null)
                {
                    Save(p_Measurement.Angle, p_Connection, p_Context);
                }

                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", GetId(p_Measurement.PersistentImage)));
                    com.Parameters.Add(new SQLiteParameter("@p2", p_Measurement.AssociatedPointId));
                    com.Parameters.Add(new SQLiteParameter("@p3", GetId(p_Measurement.Angle)));
                    com.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CSecurePoint
        /// <summary>
        /// Loads the SecurePoint row with its model point, sensor point and two separate images,
        /// raw and reworked, each attached only for a non-empty ID. IsValid is an integer where any
        /// value above zero means true, and a NULL there throws InvalidCastException.
        /// </summary>
        private static CSecurePoint CreateSecurePoint(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            Type measType = typeof(CSecurePoint);
            CSecurePoint meas = (CSecurePoint)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            using (SQLiteCommand com = new SQLiteCommand("SELECT ModelPoint, SensorPoint, Offset, IsValid, ImageRaw, ImageReworked  FROM SecurePoint WHERE ID=@key", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    reader.Read();
                    string mPointId = reader["ModelPoint"] as string;
                    if (!string.IsNullOrEmpty(mPointId))
                    {
                        SetProperty(measType, meas, "ModelPoint", CreateModelPoint(mPointId, p_Connection, p_Context));
                    }
                    string sPointId = reader["SensorPoint"] as string;
                    if (!string.IsNullOrEmpty(sPointId))
                    {
                        SetProperty(measType, meas, "SensorPoint", CreateSensorPoint(sPointId, p_Connection, p_Context));
                    }
                    SetProperty(measType, meas, "Offset", GetDoubleValue(reader["Offset"]));
                    SetProperty(measType, meas, "IsValid", GetBoolValue(reader["IsValid"]));
                    string imageId = reader["ImageRaw"] as string;
                    if (!string.IsNullOrEmpty(imageId))
                    {
                        SetProperty(measType, meas, "PersistentImageRaw", CreatePersistentImage(imageId, p_Connection, p_Context));
                    }
                    imageId = reader["ImageReworked"] as string;
                    if (!string.IsNullOrEmpty(imageId))
                    {
                        SetProperty(measType, meas, "PersistentImageReworked", CreatePersistentImage(imageId, p_Connection, p_Context));
                    }
                }
            }

            return meas;
        }

        /// <summary>
        /// Saves all four children before the SecurePoint row so every referenced ID exists. Offset
        /// and IsValid are passed as the object's own values, without GetDbValue.
        /// </summary>
        private static void SaveSecurePoint(CSecurePoint p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;
            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO SecurePoint (ID, ModelPoint, SensorPoint, Offset, IsValid, ImageRaw, ImageReworked) VALUES (@key, @p1, @p2, @p3, @p4, @p5, @p6)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE SecurePoint SET ModelPoint=@p1, SensorPoint=@p2, Offset=@p3, IsValid=@p4, ImageRaw=@p5, ImageReworked=@p6 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                if (p_Measurement.ModelPoint != null)
                {
                    Save(p_Measurement.ModelPoint, p_Connection, p_Context);
                }
                if (p_Measurement.SensorPoint != null)
                {
                    Save(p_Measurement.SensorPoint, p_Connection, p_Context);
                }
                if (p_Measurement.PersistentImageRaw != null)
                {
                    Save(p_Measurement.PersistentImageRaw, p_Connection, p_Context);
                }
                if (p_Measurement.PersistentImageReworked != null)
                {
                    Save(p_Measurement.PersistentImageReworked, p_Connection, p_Context);
                }

                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", GetId(p_Measurement.ModelPoint)));
                    com.Parameters.Add(new SQLiteParameter("@p2", GetId(p_Measurement.SensorPoint)));
                    com.Parameters.Add(new SQLiteParameter("@p3", p_Measurement.Offset));
                    com.Parameters.Add(new SQLiteParameter("@p4", p_Measurement.IsValid));
                    com.Parameters.Add(new SQLiteParameter("@p5", GetId(p_Measurement.PersistentImageRaw)));
                    com.Parameters.Add(new SQLiteParameter("@p6", GetId(p_Measurement.PersistentImageReworked)));
                    com.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CSequence
        /// <summary>
        /// Rebuilds a sequence from its SequenceItem rows in ItemIndex order. An item already in
        /// the context under that ID is reused as it is. Otherwise a new item is made, filled with
        /// LineId and SequenceOperation, and registered. LineId stays a string and is not resolved
        /// to a line measurement.
        /// </summary>
        private static CSequence CreateSequence(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            Type seqType = typeof(CSequence);
            Type seqItemType = typeof(CSequenceItem);
            CSequence seq = (CSequence)CreateMeasurement(seqType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            List<CSequenceItem> seqItems = new List<CSequenceItem>();
            using (SQLiteCommand com = new SQLiteCommand("SELECT ID, LineId, SequenceOperation FROM SequenceItem WHERE SequenceId=@key ORDER BY ItemIndex ASC", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string id = reader["ID"] as string;

                        CSequenceItem item = (CSequenceItem)p_Context.GetIdentifiedObject(id);
                        if (item == null)
                        {
                            string lineId = reader["LineId"] as string;
                            // SequenceOperation is unboxed as a long and cast to the enum, so a
                            // NULL there throws InvalidCastException.
                            ESequenceOperation operation = (ESequenceOperation)((long)reader["SequenceOperation"]);
                            item = (CSequenceItem)CreateIdentifiedObject(seqItemType, id);
                            SetProperty(seqItemType, item, "LineId", lineId);
                            SetProperty(seqItemType, item, "SequenceOperation", operation);
                            p_Context.AddIdentifiedObject(item);
                        }
                        seqItems.Add(item);

                    }
                }
            }

            // Items is set to the new list even when no rows matched, which gives the sequence an
            // empty list.
            SetProperty(seqType, seq, "Items", seqItems);
            return seq;
        }

        /// <summary>
        /// Sequence items belong to exactly one sequence, so a Modified sequence drops all its
        /// stored items and writes the current list again. A Missing sequence first inserts a
        /// Sequence row that holds only the ID. For both states, each item is then saved with its
        /// list position as ItemIndex, e.g. three items get 0, 1 and 2. The Sequence row itself has
        /// no other column to update.
        /// </summary>
        private static void SaveSequence(CSequence p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            if (p_State == EPersistingState.Missing)
            {
                // First create the meas only.
                using (SQLiteCommand com = new SQLiteCommand("INSERT INTO Sequence (ID) VALUES (@key)", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.ExecuteNonQuery();
                }
            }
            else if (p_State == EPersistingState.Modified)
            {
                // Cleanup sequence items first: Sequence items are embedded in sequence and 
                // they will have to be REMOVED and rewritten.
                List<string> sequenceItemIdList = new List<string>();
                // Collecting the IDs first lets the deletes run after this reader is disposed
                // rather than while it still reads the same table. Each item also leaves the
                // context before the rewrite loop, whose Save inserts only items the context
                // reports as Missing.
                using (SQLiteCommand com = new SQLiteCommand("SELECT ID FROM SequenceItem WHERE SequenceId=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string itemId = reader["ID"] as string;
                            p_Context.RemoveIdentifiedObject(itemId); // Remove item from context so that it does not interfere
                            sequenceItemIdList.Add(itemId);
                        }
                    }
                }
                foreach (string itemId in sequenceItemIdList)
                {
                    RemoveSequenceItem(itemId, p_Connection);
                }
            }

            if (p_State != EPersistingState.UpToDate)
            {
                // Items are written in list order, so the index stored for each item is its
                // current position, not the one it had when loaded.
                for (int i = 0; i < p_Measurement.Items.Count; ++i)
                {
                    Save(p_Measurement.Items[i], p_Measurement.Id, i, p_Connection, p_Context);
                }
            }
        }

        /// <summary>
        /// Deletes one item in two steps, the SequenceItem row and then the IdentifiedObject row
        /// under the same ID, undoing the two inserts made when the item was saved.
        /// </summary>
        private static void RemoveSequenceItem(string p_ItemId, SQLiteConnection p_Connection)
        {
            // Remove sequence items
            string newCommand = "DELETE FROM SequenceItem WHERE ID=@key";
            using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_ItemId));
                com.ExecuteNonQuery();
            }

            // And their common identifiedobject part
            newCommand = "DELETE FROM IdentifiedObject WHERE ID=@key";
            using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_ItemId));
                com.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Inserts the SequenceItem row for an item whose IdentifiedObject row the public Save
        /// overload has just written, then registers the item in the context.
        /// </summary>
        private static void SaveSequenceItem(CSequenceItem p_IdentObj, string p_SequenceId, int p_Index, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            string seqItemId = GetId(p_IdentObj); //  Always save with new id (as sequence is a conglomerate of items which have to be reinforced again)
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO SequenceItem (ID, LineId, SequenceOperation, SequenceId, ItemIndex) VALUES (@key, @p1, @p2, @p3, @p4)", p_Connection))
            {
                //SNA#7423544 If special characters - this time even single quote - are contained in string String to escape '
                com.Parameters.Add(new SQLiteParameter("@key", seqItemId));
                com.Parameters.Add(new SQLiteParameter("@p1", p_IdentObj.LineId));
                com.Parameters.Add(new SQLiteParameter("@p2", p_IdentObj.SequenceOperation));
                com.Parameters.Add(new SQLiteParameter("@p3", p_SequenceId));
                com.Parameters.Add(new SQLiteParameter("@p4", p_Index));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }
        #endregion

        #region PRIVATE METHODS - CScan
        /// <summary>
        /// Loads a scan: first an optional plane from the Scan row, then the ordered list of
        /// measurements it groups. The grouped measurements are resolved from p_LoadedMeasurements,
        /// so they have to be loaded before the scan.
        /// </summary>
        private static CScan CreateScan(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CPersistingContext p_Context, CMeasurementCollection p_LoadedMeasurements)
        {
            Type measType = typeof(CScan);
            CScan meas = (CScan)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            string commandString = "SELECT PlaneId FROM Scan WHERE ID=@key";
            using (SQLiteCommand com = new SQLiteCommand(commandString, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    reader.Read();
                    string planeId = reader["PlaneId"] as string; // With the Version >= 2.0 Plane can be null.
                    if (!string.IsNullOrEmpty(planeId))
                    {
                        CPlane plane = CreatePlane(planeId, p_Connection, p_Context);
                        SetProperty(measType, meas, "Plane", plane);
                    }
                }
            }

            commandString = "SELECT Measurement FROM ScanItems WHERE ScanId=@key ORDER BY ItemIndex ASC";
            // Each ScanItems row adds whatever Find returns for its ID, so the list has one entry
            // per row in ItemIndex order.
            CMeasurementCollection scanItems = new CMeasurementCollection();
            using (SQLiteCommand com = new SQLiteCommand(commandString, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string itemId = reader["Measurement"] as string;
                        CMeasurement item = p_LoadedMeasurements.Find(itemId);
                        scanItems.Add(item);
                    }
                }
            }

            SetProperty(measType, meas, "Items", scanItems);

            return meas;
        }

        /// <summary>
        /// Writes the Scan row after saving its plane, then replaces the link rows. The grouped
        /// measurements themselves are not saved here; only their IDs are linked.
        /// </summary>
        private static void SaveScan(CScan p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;

            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO Scan (ID, PlaneId) VALUES (@key, @p1)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE Scan SET PlaneId=@p1 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                if (p_Measurement.Plane != null)
                {
                    Save(p_Measurement.Plane, p_Connection, p_Context);
                }

                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", GetId(p_Measurement.Plane)));
                    com.ExecuteNonQuery();
                }
                // A Modified scan first deletes all its ScanItems rows, so the inserts below never
                // mix with stale links. A Missing scan has none to delete.
                if (p_State == EPersistingState.Modified)
                {
                    newCommand = "DELETE FROM ScanItems WHERE ScanId=@key";
                    using (SQLiteCommand deleteCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        deleteCommand.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                        deleteCommand.ExecuteNonQuery();
                    }
                }
                // The current items are linked with indexes 0, 1, 2 and so on, which CreateScan
                // uses to restore the order.
                for (int i = 0; i < p_Measurement.Items.Count; ++i)
                {
                    newCommand = "INSERT INTO ScanItems (ScanID, Measurement, ItemIndex) VALUES (@p1, @p2, @p3)";
                    using (SQLiteCommand itemCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        itemCommand.Parameters.Add(new SQLiteParameter("@p1", p_Measurement.Id));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p2", p_Measurement.Items[i].Id));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p3", i));
                        itemCommand.ExecuteNonQuery();
                    }
                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CCircle
        /// <summary>
        /// Loads the radius and the center of a circle. The center is looked up among the loaded
        /// measurements and cast to CPoint, so a center of another kind throws
        /// InvalidCastException. A NULL radius becomes NaN.
        /// </summary>
        private static CCircle CreateCircle(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CMeasurementCollection p_LoadedMeasurements)
        {
            Type measType = typeof(CCircle);
            CCircle meas = (CCircle)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            using (SQLiteCommand com = new SQLiteCommand("SELECT Radius, CenterId FROM Circle WHERE ID=@key", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    reader.Read();
                    double radius = GetDoubleValue(reader["Radius"]);
                    SetProperty(measType, meas, "Radius", radius);
                    string centerId = reader["CenterId"] as string;
                    CPoint center = (CPoint)p_LoadedMeasurements.Find(centerId);
                    SetProperty(measType, meas, "Center", center);
                }
            }

            return meas;
        }

        /// <summary>
        /// Writes the Circle row, storing a NaN radius as NULL. The center point is not saved here
        /// and has to be set, because its Id is read without a null check.
        /// </summary>
        private static void SaveCircle(CCircle p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;

            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO Circle (ID, Radius, CenterId) VALUES (@key, @p1, @p2)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE Circle SET Radius=@p1, CenterId=@p2 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", GetDbValue(p_Measurement.Radius)));
                    com.Parameters.Add(new SQLiteParameter("@p2", p_Measurement.Center.Id));
                    com.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CStationing
        /// <summary>
        /// Loads a stationing in three queries: the Stationing row with its old and new sensor
        /// locations; the secure points in ItemIndex order, taken from the loaded measurements; and
        /// the measured sensor points, read by ID from the SensorPoint table through the shared
        /// cache. StationingType is cast from a long, Passed counts as true above zero, and a NULL
        /// in either throws.
        /// </summary>
        private static CStationing CreateStationing(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CPersistingContext p_Context, CMeasurementCollection p_LoadedMeasurements)
        {
            Type measType = typeof(CStationing);
            CStationing meas = (CStationing)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            string commandString = "SELECT OldSensorLocation, NewSensorLocation, StationingType, Tolerance, Passed FROM Stationing WHERE ID=@key";
            using (SQLiteCommand com = new SQLiteCommand(commandString, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    reader.Read();
                    string oldSensorLocationId = reader["OldSensorLocation"] as string;
                    CSensorLocation oldSensorLocation;
                    if (!string.IsNullOrEmpty(oldSensorLocationId))
                    {
                        oldSensorLocation = CreateSensorLocation(oldSensorLocationId, p_Connection, p_Context);
                        SetProperty(measType, meas, "OldSensorLocation", oldSensorLocation);
                    }
                    string newSensorLocationId = reader["NewSensorLocation"] as string;
                    CSensorLocation newSensorLocation;
                    if (!string.IsNullOrEmpty(newSensorLocationId))
                    {
                        newSensorLocation = CreateSensorLocation(newSensorLocationId, p_Connection, p_Context);
                        SetProperty(measType, meas, "NewSensorLocation", newSensorLocation);
                    }
                    EStationingType stationingType = (EStationingType)((long)reader["StationingType"]);
                    double tolerance = GetDoubleValue(reader["Tolerance"]);
                    bool passed = GetBoolValue(reader["Passed"]);
                    SetProperty(measType, meas, "StationingType", stationingType);
                    SetProperty(measType, meas, "Tolerance", tolerance);
                    SetProperty(measType, meas, "Passed", passed);
                }
            }

            commandString = "SELECT SecurePoint FROM StationingSecurePoints WHERE StationingID=@key ORDER BY ItemIndex ASC";
            List<CSecurePoint> securePoints = new List<CSecurePoint>();
            using (SQLiteCommand com = new SQLiteCommand(commandString, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string securePointId = reader["SecurePoint"] as string;
                        // The cast requires each linked measurement to be a CSecurePoint; another
                        // kind throws InvalidCastException.
                        CSecurePoint point = (CSecurePoint)p_LoadedMeasurements.Find(securePointId);
                        securePoints.Add(point);
                    }
                }
            }
            SetProperty(measType, meas, "SecurePoints", securePoints);

            commandString = "SELECT SensorPoint FROM StationingMeasuredPoints WHERE StationingID=@key ORDER BY ItemIndex ASC";
            List<CSensorPoint> measuredPoints = new List<CSensorPoint>();
            using (SQLiteCommand com = new SQLiteCommand(commandString, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string sensorPointId = reader["SensorPoint"] as string;
                        CSensorPoint point = CreateSensorPoint(sensorPointId, p_Connection, p_Context);
                        measuredPoints.Add(point);
                    }
                }
            }
            SetProperty(measType, meas, "MeasuredPoints", measuredPoints);

            return meas;
        }

        /// <summary>
        /// Saves the old and new sensor locations, writes the Stationing row, then rebuilds both
        /// link tables. Secure points are linked by ID only, while each measured sensor point is
        /// passed to the identified-object Save before its link row. Tolerance goes through
        /// GetDbValue, so NaN is stored as NULL.
        /// </summary>
        private static void SaveStationing(CStationing p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;
            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO Stationing (ID, OldSensorLocation, NewSensorLocation, StationingType, Tolerance, Passed) VALUES (@key, @p1, @p2, @p3, @p4, @p5)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE Stationing SET OldSensorLocation=@p1, NewSensorLocation=@p2, StationingType=@p3, Tolerance=@p4, Passed=@p5 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                if (p_Measurement.OldSensorLocation != null)
                {
                    Save(p_Measurement.OldSensorLocation, p_Connection, p_Context);
                }
                if (p_Measurement.NewSensorLocation != null)
                {
                    Save(p_Measurement.NewSensorLocation, p_Connection, p_Context);
                }

                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", GetId(p_Measurement.OldSensorLocation)));
                    com.Parameters.Add(new SQLiteParameter("@p2", GetId(p_Measurement.NewSensorLocation)));
                    com.Parameters.Add(new SQLiteParameter("@p3", p_Measurement.StationingType));
                    com.Parameters.Add(new SQLiteParameter("@p4", GetDbValue(p_Measurement.Tolerance)));
                    com.Parameters.Add(new SQLiteParameter("@p5", p_Measurement.Passed));
                    com.ExecuteNonQuery();
                }

                // For a Modified stationing each link table is cleared just before it is refilled;
                // for both states the items are inserted with zero-based positions.
                if (p_State == EPersistingState.Modified)
                {
                    newCommand = "DELETE FROM StationingSecurePoints WHERE StationingID=@key";
                    using (SQLiteCommand deleteCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        deleteCommand.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                        deleteCommand.ExecuteNonQuery();
                    }
                }
                for (int i = 0; i < p_Measurement.SecurePoints.Count; ++i)
                {
                    newCommand = "INSERT INTO StationingSecurePoints (StationingID, SecurePoint, ItemIndex) VALUES (@p1, @p2, @p3)";
                    using (SQLiteCommand itemCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        itemCommand.Parameters.Add(new SQLiteParameter("@p1", p_Measurement.Id));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p2", p_Measurement.SecurePoints[i].Id));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p3", i));
                        itemCommand.ExecuteNonQuery();
                    }
                }

                if (p_State == EPersistingState.Modified)
                {
                    newCommand = "DELETE FROM StationingMeasuredPoints WHERE StationingID=@key";
                    using (SQLiteCommand deleteCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        deleteCommand.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                        deleteCommand.ExecuteNonQuery();
                    }
                }
                // A sensor point already in the context is not inserted again, so only the link
                // row is new.
                for (int i = 0; i < p_Measurement.MeasuredPoints.Count; ++i)
                {
                    Save(p_Measurement.MeasuredPoints[i], p_Connection, p_Context);
                    newCommand = "INSERT INTO StationingMeasuredPoints (StationingID, SensorPoint, ItemIndex) VALUES (@p1, @p2, @p3)";
                    using (SQLiteCommand itemCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        itemCommand.Parameters.Add(new SQLiteParameter("@p1", p_Measurement.Id));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p2", GetId(p_Measurement.MeasuredPoints[i])));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p3", i));
                        itemCommand.ExecuteNonQuery();
                    }

                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CAreaVol & CSquare
        /// <summary>
        /// Loads an area with its two heights, an optional sequence and its ordered border lines,
        /// all links resolved from p_LoadedMeasurements. The sequence and every border line have to
        /// be loaded before the area. A border line of another kind makes the CLine cast throw.
        /// </summary>
        private static CAreaVol CreateAreaVol(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CMeasurementCollection p_LoadedMeasurements)
        {
            Type measType = typeof(CAreaVol);
            CAreaVol area = (CAreaVol)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            string commandString = "SELECT Height, SlopeHeight, SequenceId FROM Area WHERE ID=@key";
            using (SQLiteCommand com = new SQLiteCommand(commandString, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    reader.Read();
                    double height = GetDoubleValue(reader["Height"]);
                    double slopeHeight = GetDoubleValue(reader["SlopeHeight"]);
                    string sequenceId = reader["SequenceId"] as string;
                    CSequence sequence = null;
                    if (!string.IsNullOrEmpty(sequenceId))
                    {
                        sequence = (CSequence)p_LoadedMeasurements.Find(sequenceId);
                    }
                    SetProperty(measType, area, "Height", height);
                    SetProperty(measType, area, "SlopeHeight", slopeHeight);
                    SetProperty(measType, area, "Sequence", sequence);
                }
            }

            commandString = "SELECT Line FROM AreaItems WHERE AreaId=@key ORDER BY ItemIndex ASC";
            List<CLine> borderLines = new List<CLine>();
            using (SQLiteCommand com = new SQLiteCommand(commandString, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string lineId = reader["Line"] as string;
                        CLine line = (CLine)p_LoadedMeasurements.Find(lineId);
                        borderLines.Add(line);
                    }
                }
            }
            SetProperty(measType, area, "BorderLines", borderLines);

            return area;
        }

        /// <summary>
        /// Writes the Area row and then relinks the border lines the way scans are relinked: a
        /// Modified area deletes its old AreaItems rows, and the current lines are inserted with
        /// positions starting at 0. The lines and the sequence are referenced by ID only and are
        /// not saved here.
        /// </summary>
        private static void SaveAreaVol(CAreaVol p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;

            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO Area (ID, Height, SlopeHeight, SequenceId) VALUES (@key, @p1, @p2, @p3)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE Area SET Height=@p1, SlopeHeight=@p2, SequenceId=@p3 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", GetDbValue(p_Measurement.Height)));
                    com.Parameters.Add(new SQLiteParameter("@p2", GetDbValue(p_Measurement.SlopeHeight)));
                    com.Parameters.Add(new SQLiteParameter("@p3", p_Measurement.Sequence != null ? p_Measurement.Sequence.Id : null));
                    com.ExecuteNonQuery();
                }

                if (p_State == EPersistingState.Modified)
                {
                    newCommand = "DELETE FROM AreaItems WHERE AreaID=@key";
                    using (SQLiteCommand deleteCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        deleteCommand.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                        deleteCommand.ExecuteNonQuery();
                    }
                }
                for (int i = 0; i < p_Measurement.BorderLines.Count; ++i)
                {
                    newCommand = "INSERT INTO AreaItems (AreaID, Line, ItemIndex) VALUES (@p1, @p2, @p3)";
                    using (SQLiteCommand itemCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        itemCommand.Parameters.Add(new SQLiteParameter("@p1", p_Measurement.Id));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p2", p_Measurement.BorderLines[i].Id));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p3", i));
                        itemCommand.ExecuteNonQuery();
                    }
                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CProjectionSurface
        /// <summary>
        /// Loads the orientation and sensor location of a surface, then its ordered border lines
        /// from the loaded measurements. The location is read through CreateModelPoint, so it is
        /// looked up in the ModelPoint table and is null when no row there has that ID. Orientation
        /// is unboxed from a long and cast to the enum.
        /// </summary>
        private static CProjectionSurface CreateProjectionSurface(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CPersistingContext p_Context, CMeasurementCollection p_LoadedMeasurements)
        {
            Type measType = typeof(CProjectionSurface);
            CProjectionSurface prSurface = (CProjectionSurface)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            string commandString = "SELECT SensorLocation, Orientation FROM ProjectionSurface WHERE ID=@key";
            using (SQLiteCommand com = new SQLiteCommand(commandString, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    reader.Read();
                    string sensorLocationId = reader["SensorLocation"] as string;
                    CModelPoint sensorLocation = CreateModelPoint(sensorLocationId, p_Connection, p_Context);
                    SetProperty(measType, prSurface, "SensorLocation", sensorLocation);
                    ESurfaceOrientation orientation = (ESurfaceOrientation)((long)reader["Orientation"]);
                    SetProperty(measType, prSurface, "Orientation", orientation);
                }
            }

            commandString = "SELECT Line FROM ProjectionSurfaceItems WHERE ProjectionSurfaceID=@key ORDER BY ItemIndex ASC";
            List<CLine> borderLines = new List<CLine>();
            using (SQLiteCommand com = new SQLiteCommand(commandString, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string lineId = reader["Line"] as string;
                        CLine line = (CLine)p_LoadedMeasurements.Find(lineId);
                        borderLines.Add(line);
                    }
                }
            }
            SetProperty(measType, prSurface, "BorderLines", borderLines);

            return prSurface;
        }

        /// <summary>
        /// The sensor location is handed to the identified-object Save before the state check, so
        /// this happens even for an UpToDate surface. The ProjectionSurface row and its
        /// ProjectionSurfaceItems links are then written the way areas are.
        /// </summary>
        private static void SaveProjectionSurface(CProjectionSurface p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;
            if (p_Measurement.SensorLocation != null)
            {
                Save(p_Measurement.SensorLocation, p_Connection, p_Context);
            }

            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO ProjectionSurface (ID, SensorLocation, Orientation) VALUES (@key, @p1, @p2)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE ProjectionSurface SET SensorLocation=@p1, Orientation=@p2 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", GetId(p_Measurement.SensorLocation)));
                    com.Parameters.Add(new SQLiteParameter("@p2", p_Measurement.Orientation));
                    com.ExecuteNonQuery();
                }

                if (p_State == EPersistingState.Modified)
                {
                    newCommand = "DELETE FROM ProjectionSurfaceItems WHERE ProjectionSurfaceID=@key";
                    using (SQLiteCommand deleteCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        deleteCommand.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                        deleteCommand.ExecuteNonQuery();
                    }
                }
                for (int i = 0; i < p_Measurement.BorderLines.Count; i++)
                {
                    newCommand = "INSERT INTO ProjectionSurfaceItems (ProjectionSurfaceID, Line, ItemIndex) VALUES (@p1, @p2, @p3)";
                    using (SQLiteCommand itemCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        itemCommand.Parameters.Add(new SQLiteParameter("@p1", p_Measurement.Id));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p2", p_Measurement.BorderLines[i].Id));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p3", i));
                        itemCommand.ExecuteNonQuery();
                    }
                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CProjectionSetOut
        /// <summary>
        /// Loads the optional alignment from the loaded measurements and the targeted points in
        /// ItemIndex order. Each targeted point is a separate identified object, read by
        /// CreateProjectionSetOutItem through the shared cache.
        /// </summary>
        private static CProjectionSetOut CreateProjectionSetOut(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CPersistingContext p_Context, CMeasurementCollection p_LoadedMeasurements)
        {
            Type measType = typeof(CProjectionSetOut);
            CProjectionSetOut setOut = (CProjectionSetOut)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            string commandString = "SELECT AlignmentID FROM ProjectionSetOut WHERE ID=@key";
            using (SQLiteCommand com = new SQLiteCommand(commandString, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    reader.Read();
                    string alignmentId = reader["AlignmentID"] as string;
                    CAlignment alignment = null;
                    if (!string.IsNullOrEmpty(alignmentId))
                    {
                        alignment = (CAlignment)p_LoadedMeasurements.Find(alignmentId);
                    }
                    SetProperty(measType, setOut, "Alignment", alignment);
                }
            }

            commandString = "SELECT SetOutItem FROM ProjectionTargetedPoints WHERE ProjectionSetOutId=@key ORDER BY ItemIndex ASC";
            List<CProjectionSetOutItem> targetedPoints = new List<CProjectionSetOutItem>();
            using (SQLiteCommand com = new SQLiteCommand(commandString, p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string id = reader["SetOutItem"] as string;
                        CProjectionSetOutItem item = CreateProjectionSetOutItem(id, p_Connection, p_Context);
                        targetedPoints.Add(item);
                    }
                }
            }
            SetProperty(measType, setOut, "TargetedPoints", targetedPoints);
            return setOut;
        }

        /// <summary>
        /// Writes the ProjectionSetOut row with the alignment's ID, or NULL when there is none,
        /// then relinks the targeted points. A Modified set-out first clears its old link rows.
        /// Each item goes through the identified-object Save before its link row with its
        /// zero-based index.
        /// </summary>
        private static void SaveProjectionSetOut(CProjectionSetOut p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;

            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO ProjectionSetOut (ID, AlignmentID) VALUES (@key, @p1)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE ProjectionSetOut SET AlignmentID=@p1 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", p_Measurement.Alignment != null ? p_Measurement.Alignment.Id : null));
                    com.ExecuteNonQuery();
                }

                if (p_State == EPersistingState.Modified)
                {
                    newCommand = "DELETE FROM ProjectionTargetedPoints WHERE ProjectionSetOutID=@key";
                    using (SQLiteCommand deleteCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        deleteCommand.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                        deleteCommand.ExecuteNonQuery();
                    }
                }
                for (int i = 0; i < p_Measurement.TargetedPoints.Count; ++i)
                {
                    Save(p_Measurement.TargetedPoints[i], p_Connection, p_Context);

                    newCommand = "INSERT INTO ProjectionTargetedPoints (ProjectionSetOutID, SetOutItem, ItemIndex) VALUES (@p1, @p2, @p3)";
                    using (SQLiteCommand itemCommand = new SQLiteCommand(newCommand, p_Connection))
                    {
                        itemCommand.Parameters.Add(new SQLiteParameter("@p1", p_Measurement.Id));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p2", GetId(p_Measurement.TargetedPoints[i])));
                        itemCommand.Parameters.Add(new SQLiteParameter("@p3", i));
                        itemCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached item when the context has one for this ID. Otherwise it builds the
        /// item and fills it from the ProjectionSetOutItem row: the targeted point becomes a 2D
        /// point and the measured point stays an ID string. The item is registered only when that
        /// row exists, so an ID with no row yields an unregistered item carrying only its ID.
        /// </summary>
        private static CProjectionSetOutItem CreateProjectionSetOutItem(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CProjectionSetOutItem item = (CProjectionSetOutItem)p_Context.GetIdentifiedObject(p_Id);
            if (item == null)
            {
                Type setOutItemType = typeof(CProjectionSetOutItem);
                item = (CProjectionSetOutItem)CreateIdentifiedObject(setOutItemType, p_Id);
                using (SQLiteCommand com = new SQLiteCommand("SELECT TargetedPointId, MeasuredPointId FROM ProjectionSetOutItem WHERE ID=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            string targetedPointId = reader["TargetedPointId"] as string;
                            CPoint2D targetedPoint = CreatePoint2D(targetedPointId, p_Connection, p_Context);
                            SetProperty(setOutItemType, item, "TargetedPoint", targetedPoint);
                            string measPointId = reader["MeasuredPointId"] as string;
                            SetProperty(setOutItemType, item, "MeasuredPointId", measPointId);

                            p_Context.AddIdentifiedObject(item);
                        }
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Inserts the ProjectionSetOutItem row after saving its 2D point, then registers the item.
        /// The public Save calls it only for Missing items, after the IdentifiedObject row.
        /// </summary>
        private static void SaveProjectionSetOutItem(CProjectionSetOutItem p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            if (p_IdentObj.TargetedPoint != null)
            {
                Save(p_IdentObj.TargetedPoint, p_Connection, p_Context);
            }

            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO ProjectionSetOutItem (ID, TargetedPointId, MeasuredPointId) VALUES (@key, @p1, @p2)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetId(p_IdentObj.TargetedPoint)));
                com.Parameters.Add(new SQLiteParameter("@p2", p_IdentObj.MeasuredPointId));
                com.ExecuteNonQuery();
            }

            p_Context.AddIdentifiedObject(p_IdentObj);
        }
        #endregion

        #region PRIVATE METHODS - CAlignment
        /// <summary>
        /// Loads the Alignement row: the orientation, the optional projection surface from the
        /// loaded measurements, the base model point and the point cloud. The base point and cloud
        /// IDs have no empty check and are passed to their lookups unchanged.
        /// </summary>
        private static CAlignment CreateAlignment(string p_Id, SQLiteDataReader p_Reader, SQLiteConnection p_Connection, CPersistingContext p_Context, CMeasurementCollection p_LoadedMeasurements)
        {
            Type measType = typeof(CAlignment);
            CAlignment alignment = (CAlignment)CreateMeasurement(measType, p_Id, (DateTime)p_Reader["TimeStamp"]);

            using (SQLiteCommand com = new SQLiteCommand("SELECT PointCloud, ProjectionSurfaceId, BasePoint, Orientation FROM Alignement WHERE ID=@key", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    reader.Read();
                    string prSurfaceId = reader["ProjectionSurfaceId"] as string;
                    string basePointId = reader["BasePoint"] as string;
                    double orientation = GetDoubleValue(reader["Orientation"]);

                    CProjectionSurface projectionSurface = null;
                    if (!string.IsNullOrEmpty(prSurfaceId))
                    {
                        projectionSurface = (CProjectionSurface)p_LoadedMeasurements.Find(prSurfaceId);
                    }
                    CModelPoint basePoint = CreateModelPoint(basePointId, p_Connection, p_Context);

                    SetProperty(measType, alignment, "Orientation", orientation);
                    SetProperty(measType, alignment, "ProjectionSurface", projectionSurface);
                    SetProperty(measType, alignment, "BasePoint", basePoint);

                    string pointCloudId = reader["PointCloud"] as string;
                    SetProperty(measType, alignment, "PointCloud", CreatePointCloud(pointCloudId, p_Connection, p_Context));
                }
            }
            return alignment;
        }

        /// <summary>
        /// Saves the point cloud and base point before the Alignement row. The projection surface
        /// is linked by ID only, and a NaN orientation is stored as NULL.
        /// </summary>
        private static void SaveAlignment(CAlignment p_Measurement, SQLiteConnection p_Connection, CPersistingContext p_Context, EPersistingState p_State)
        {
            string newCommand = null;

            if (p_State == EPersistingState.Missing)
            {
                newCommand = "INSERT INTO Alignement (ID, PointCloud, ProjectionSurfaceId, BasePoint, Orientation) VALUES (@key, @p1, @p2, @p3, @p4)";
            }
            else if (p_State == EPersistingState.Modified)
            {
                newCommand = "UPDATE Alignement SET PointCloud=@p1, ProjectionSurfaceId=@p2, BasePoint=@p3, Orientation=@p4 WHERE ID=@key";
            }

            if (p_State != EPersistingState.UpToDate)
            {
                if (p_Measurement.PointCloud != null)
                {
                    Save(p_Measurement.PointCloud, p_Connection, p_Context);
                }
                if (p_Measurement.BasePoint != null)
                {
                    Save(p_Measurement.BasePoint, p_Connection, p_Context);
                }
                using (SQLiteCommand com = new SQLiteCommand(newCommand, p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Measurement.Id));
                    com.Parameters.Add(new SQLiteParameter("@p1", GetId(p_Measurement.PointCloud)));
                    com.Parameters.Add(new SQLiteParameter("@p2", p_Measurement.ProjectionSurface != null ? p_Measurement.ProjectionSurface.Id : null));
                    com.Parameters.Add(new SQLiteParameter("@p3", GetId(p_Measurement.BasePoint)));
                    com.Parameters.Add(new SQLiteParameter("@p4", GetDbValue(p_Measurement.Orientation)));
                    com.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region PRIVATE METHODS - CPointCloud
        /// <summary>
        /// Returns the cached cloud for this ID, or loads it. A matching Grid row takes precedence,
        /// and only when there is none is the ID read as an imported cloud. The result is
        /// registered in the context after all its parts are loaded.
        /// </summary>
        private static CPointCloud CreatePointCloud(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CPointCloud cloud = (CPointCloud)p_Context.GetIdentifiedObject(p_Id);
            if (cloud == null)
            {
                CPointCloud grid = CreateGrid(p_Id, p_Connection);
                if (grid == null)
                {
                    grid = CreateImportedPointCloud(p_Id, p_Connection, p_Context);
                }

                cloud = grid;
                p_Context.AddIdentifiedObject(cloud);
            }
            return cloud;
        }

        /// <summary>
        /// Inserts the PointCloud row and then the row for the concrete kind. A cloud that is
        /// neither CGrid nor CImportedPointCloud throws ArgumentException after the PointCloud row
        /// was written.
        /// </summary>
        private static void SavePointCloud(CPointCloud p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO PointCloud (ID) VALUES (@key)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.ExecuteNonQuery();
            }

            if (p_IdentObj is CGrid)
            {
                SaveGrid((CGrid)p_IdentObj, p_Connection, p_Context);
            }
            else if (p_IdentObj is CImportedPointCloud)
            {
                SaveImportedPointCloud((CImportedPointCloud)p_IdentObj, p_Connection, p_Context);
            }
            else
            {
                throw new ArgumentException();
            }

            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Returns null when no Grid row has this ID, which CreatePointCloud takes as the signal to
        /// try the imported cloud tables. Each of the four values becomes NaN when its column is
        /// NULL.
        /// </summary>
        private static CGrid CreateGrid(string p_Id, SQLiteConnection p_Connection)
        {
            CGrid grid = null;

            using (SQLiteCommand com = new SQLiteCommand("SELECT Dy, Dx, Shifty, Shiftx FROM Grid WHERE ID=@key", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        Type gridType = typeof(CGrid);
                        grid = (CGrid)CreateIdentifiedObject(gridType, p_Id);
                        SetProperty(gridType, grid, "Dy", GetDoubleValue(reader["Dy"]));
                        SetProperty(gridType, grid, "Dx", GetDoubleValue(reader["Dx"]));
                        SetProperty(gridType, grid, "Shifty", GetDoubleValue(reader["Shifty"]));
                        SetProperty(gridType, grid, "Shiftx", GetDoubleValue(reader["Shiftx"]));
                    }
                }
            }
            return grid;
        }

        /// <summary>
        /// Inserts the Grid row, storing NaN values as NULL, and registers the grid.
        /// </summary>
        private static void SaveGrid(CGrid p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO Grid (ID, Dy, Dx, Shifty, Shiftx) VALUES (@key, @p1, @p2, @p3, @p4)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetDbValue(p_IdentObj.Dy)));
                com.Parameters.Add(new SQLiteParameter("@p2", GetDbValue(p_IdentObj.Dx)));
                com.Parameters.Add(new SQLiteParameter("@p3", GetDbValue(p_IdentObj.Shifty)));
                com.Parameters.Add(new SQLiteParameter("@p4", GetDbValue(p_IdentObj.Shiftx)));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Builds an imported cloud from its ImportedPointCloud row, whose origin is a 2D point,
        /// then loads its points, lines and circles from three link tables in ItemIndex order.
        /// CreatePointCloud registers the cloud only after all three lists are set.
        /// </summary>
        private static CImportedPointCloud CreateImportedPointCloud(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            Type gridType = typeof(CImportedPointCloud);
            CImportedPointCloud cloud = (CImportedPointCloud)CreateIdentifiedObject(gridType, p_Id);

            using (SQLiteCommand com = new SQLiteCommand("SELECT FileName, Point2DId FROM ImportedPointCloud WHERE ID=@key", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    reader.Read();
                    string fileName = reader["FileName"] as string;
                    string origin = reader["Point2DId"] as string;
                    CPoint2D point = CreatePoint2D(origin, p_Connection, p_Context);
                    SetProperty(gridType, cloud, "FileName", fileName);
                    SetProperty(gridType, cloud, "CloudOrigin", point);
                }
            }

            LoadImportedCloudPoints(p_Id, p_Connection, p_Context, cloud, gridType);
            LoadImportedLines(p_Id, p_Connection, p_Context, cloud, gridType);
            LoadImportedCircles(p_Id, p_Connection, p_Context, cloud, gridType);
            return cloud;
        }

        /// <summary>
        /// Resolves each linked 2D point through the cache, so an ID that also appears as a line
        /// endpoint or circle center ends up as one shared object. ImportedCloudPoints is then set
        /// to the ordered list.
        /// </summary>
        private static void LoadImportedCloudPoints(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context, CImportedPointCloud p_Cloud, Type p_Type)
        {
            List<CPoint2D> pointList = new List<CPoint2D>();
            using (SQLiteCommand com = new SQLiteCommand("SELECT Point2D FROM ImportedCloudPoints WHERE ImportedPointCloudID=@key ORDER BY ItemIndex ASC", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string pointId = reader["Point2D"] as string;
                        CPoint2D point = CreatePoint2D(pointId, p_Connection, p_Context);
                        pointList.Add(point);
                    }
                }
            }
            SetProperty(p_Type, p_Cloud, "ImportedCloudPoints", pointList);
        }
        /// <summary>
        /// Collects the imported lines in ItemIndex order; each line loads its two endpoints as 2D
        /// points through the same cache.
        /// </summary>
        private static void LoadImportedLines(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context, CImportedPointCloud p_Cloud, Type p_Type)
        {
            List<CImportedLine> lineList = new List<CImportedLine>();
            using (SQLiteCommand com = new SQLiteCommand("SELECT ImportedCloudLine FROM ImportedCloudLines WHERE ImportedPointCloudID=@key ORDER BY ItemIndex ASC", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string lineId = reader["ImportedCloudLine"] as string;
                        CImportedLine line = CreateImportedLine(lineId, p_Connection, p_Context);
                        lineList.Add(line);
                    }
                }
            }
            SetProperty(p_Type, p_Cloud, "ImportedLines", lineList);
        }
        /// <summary>
        /// Collects the imported circles in ItemIndex order; each circle loads its center point
        /// through the cache along with its radius.
        /// </summary>
        private static void LoadImportedCircles(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context, CImportedPointCloud p_Cloud, Type p_Type)
        {
            List<CImportedCircle> circleList = new List<CImportedCircle>();
            using (SQLiteCommand com = new SQLiteCommand("SELECT ImportedCloudCircle FROM ImportedCloudCircles WHERE ImportedPointCloudID=@key ORDER BY ItemIndex ASC", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                using (SQLiteDataReader reader = com.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string circleId = reader["ImportedCloudCircle"] as string;
                        CImportedCircle circle = CreateImportedCircle(circleId, p_Connection, p_Context);
                        circleList.Add(circle);
                    }
                }
            }
            SetProperty(p_Type, p_Cloud, "ImportedCircles", circleList);
        }

        /// <summary>
        /// Saves the origin point, inserts the ImportedPointCloud row, then writes the three
        /// ordered link lists.
        /// </summary>
        private static void SaveImportedPointCloud(CImportedPointCloud p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            if (p_IdentObj.CloudOrigin != null)
            {
                Save(p_IdentObj.CloudOrigin, p_Connection, p_Context);
            }

            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO ImportedPointCloud (ID, FileName, Point2DId) VALUES (@key, @p1, @p2)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", p_IdentObj.FileName));
                com.Parameters.Add(new SQLiteParameter("@p2", GetId(p_IdentObj.CloudOrigin)));
                com.ExecuteNonQuery();
            }

            // The points are saved before the lines and circles, so endpoints and centers that are
            // also cloud points already have rows when their owners are written.
            SaveImportedCloudPoints(p_IdentObj, p_Connection, p_Context, id);
            SaveImportedCloudLines(p_IdentObj, p_Connection, p_Context, id);
            SaveImportedCloudCircles(p_IdentObj, p_Connection, p_Context, id);
        }

        /// <summary>
        /// The list is read by reflection, as are the lines and circles below, so the property need
        /// not be public. Each point goes through the identified-object Save, is then linked with
        /// its index, and the cloud is registered in the context at the end.
        /// </summary>
        private static void SaveImportedCloudPoints(CImportedPointCloud p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context, string p_ID)
        {
            IList<CPoint2D> pointList = (IList<CPoint2D>)GetProperty(typeof(CImportedPointCloud), p_IdentObj, "ImportedCloudPoints");

            for (int i = 0; i < pointList.Count; ++i)
            {
                Save(pointList[i], p_Connection, p_Context);
                using (SQLiteCommand com = new SQLiteCommand("INSERT INTO ImportedCloudPoints (ImportedPointCloudID, Point2D, ItemIndex) VALUES (@p1, @p2, @p3)", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@p1", p_ID));
                    com.Parameters.Add(new SQLiteParameter("@p2", GetId(pointList[i])));
                    com.Parameters.Add(new SQLiteParameter("@p3", i));
                    com.ExecuteNonQuery();
                }
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Same pattern for lines: each line is saved, then linked to the cloud with its zero-based
        /// index.
        /// </summary>
        private static void SaveImportedCloudLines(CImportedPointCloud p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context, string p_ID)
        {
            IList<CImportedLine> lines = (IList<CImportedLine>)GetProperty(typeof(CImportedPointCloud), p_IdentObj, "ImportedLines");

            for (int i = 0; i < lines.Count; ++i)
            {
                Save(lines[i], p_Connection, p_Context);
                using (SQLiteCommand com = new SQLiteCommand("INSERT INTO ImportedCloudLines (ImportedPointCloudID, ImportedCloudLine, ItemIndex) VALUES (@p1, @p2, @p3)", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@p1", p_ID));
                    com.Parameters.Add(new SQLiteParameter("@p2", GetId(lines[i])));
                    com.Parameters.Add(new SQLiteParameter("@p3", i));
                    com.ExecuteNonQuery();
                }
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Same pattern for circles: each circle is saved, then linked to the cloud with its
        /// zero-based index.
        /// </summary>
        private static void SaveImportedCloudCircles(CImportedPointCloud p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context, string p_ID)
        {
            IList<CImportedCircle> circles = (IList<CImportedCircle>)GetProperty(typeof(CImportedPointCloud), p_IdentObj, "ImportedCircles");

            for (int i = 0; i < circles.Count; ++i)
            {
                Save(circles[i], p_Connection, p_Context);
                using (SQLiteCommand com = new SQLiteCommand("INSERT INTO ImportedCloudCircles (ImportedPointCloudID, ImportedCloudCircle, ItemIndex) VALUES (@p1, @p2, @p3)", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@p1", p_ID));
                    com.Parameters.Add(new SQLiteParameter("@p2", GetId(circles[i])));
                    com.Parameters.Add(new SQLiteParameter("@p3", i));
                    com.ExecuteNonQuery();
                }
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }
        #endregion

        #region OTHER PRIVATE METHODS

        /// <summary>
        /// Creates a measurement of the given concrete type through its parameterless constructor,
        /// which may be non-public because the second argument of Activator.CreateInstance is true.
        /// It then sets Id and TimeStamp by reflection. The type needs such a constructor and
        /// findable Id and TimeStamp properties, or the call throws.
        /// </summary>
        private static CMeasurement CreateMeasurement(Type p_MeasurementType, string p_Id, DateTime p_TimeStamp)
        {
            CMeasurement measurement = (CMeasurement)Activator.CreateInstance(p_MeasurementType, true);
            SetProperty(p_MeasurementType, measurement, "Id", p_Id);
            SetProperty(p_MeasurementType, measurement, "TimeStamp", p_TimeStamp);

            return measurement;
        }

        /// <summary>
        /// Cached variant for a point whose coordinates were already read from the caller's row.
        /// When the ID is known, the cached instance is returned and the passed values are not
        /// applied.
        /// </summary>
        private static CModelPoint CreateModelPoint(string p_Id, double p_East, double p_North, double p_H, CPersistingContext p_Context)
        {
            CModelPoint modelPoint = (CModelPoint)p_Context.GetIdentifiedObject(p_Id);
            if (modelPoint == null)
            {
                Type modelPointType = typeof(CModelPoint);
                modelPoint = (CModelPoint)CreateIdentifiedObject(modelPointType, p_Id);
                SetProperty(modelPointType, modelPoint, "East", p_East);
                SetProperty(modelPointType, modelPoint, "North", p_North);
                SetProperty(modelPointType, modelPoint, "H", p_H);

                p_Context.AddIdentifiedObject(modelPoint);
            }
            return modelPoint;
        }

        /// <summary>
        /// Queried variant: returns the cached point or reads the ModelPoint row. When neither
        /// exists it returns null and registers nothing.
        /// </summary>
        private static CModelPoint CreateModelPoint(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CModelPoint modelPoint = (CModelPoint)p_Context.GetIdentifiedObject(p_Id);
            if (modelPoint == null)
            {
                using (SQLiteCommand com = new SQLiteCommand("SELECT East, North, H FROM ModelPoint WHERE ID=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Type modelPointType = typeof(CModelPoint);
                            modelPoint = (CModelPoint)CreateIdentifiedObject(modelPointType, p_Id);
                            SetProperty(modelPointType, modelPoint, "East", GetDoubleValue(reader["East"]));
                            SetProperty(modelPointType, modelPoint, "North", GetDoubleValue(reader["North"]));
                            SetProperty(modelPointType, modelPoint, "H", GetDoubleValue(reader["H"]));

                            p_Context.AddIdentifiedObject(modelPoint);
                        }
                    }
                }
            }
            return modelPoint;
        }

        /// <summary>
        /// Inserts the ModelPoint row. NaN coordinates are stored as NULL and read back as NaN.
        /// </summary>
        private static void SaveModelPoint(CModelPoint p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO ModelPoint (ID, East, North, H) VALUES (@key, @p1, @p2, @p3)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetDbValue(p_IdentObj.East)));
                com.Parameters.Add(new SQLiteParameter("@p2", GetDbValue(p_IdentObj.North)));
                com.Parameters.Add(new SQLiteParameter("@p3", GetDbValue(p_IdentObj.H)));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Returns the cached 2D point or reads the Point2D row; returns null when no row has the
        /// ID.
        /// </summary>
        private static CPoint2D CreatePoint2D(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CPoint2D point = (CPoint2D)p_Context.GetIdentifiedObject(p_Id);
            if (point == null)
            {
                using (SQLiteCommand com = new SQLiteCommand("SELECT X, Y FROM Point2D WHERE ID=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Type pointType = typeof(CPoint2D);
                            point = (CPoint2D)CreateIdentifiedObject(pointType, p_Id);
                            SetProperty(pointType, point, "X", GetDoubleValue(reader["X"]));
                            SetProperty(pointType, point, "Y", GetDoubleValue(reader["Y"]));

                            p_Context.AddIdentifiedObject(point);
                        }
                    }
                }
            }
            return point;
        }

        /// <summary>
        /// Returns the cached line or reads the ImportedLine row. Both endpoint IDs are cast to
        /// string directly, so a NULL there throws InvalidCastException rather than giving a null
        /// endpoint.
        /// </summary>
        private static CImportedLine CreateImportedLine(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CImportedLine line = (CImportedLine)p_Context.GetIdentifiedObject(p_Id);
            if (line == null)
            {
                using (SQLiteCommand com = new SQLiteCommand("SELECT StartPointId, EndPointId FROM ImportedLine WHERE ID=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Type importedLineType = typeof(CImportedLine);
                            line = (CImportedLine)CreateIdentifiedObject(importedLineType, p_Id);
                            SetProperty(importedLineType, line, "StartPoint", CreatePoint2D(((string)reader["StartPointId"]), p_Connection, p_Context));
                            SetProperty(importedLineType, line, "EndPoint", CreatePoint2D(((string)reader["EndPointId"]), p_Connection, p_Context));

                            p_Context.AddIdentifiedObject(line);
                        }
                    }
                }
            }
            return line;
        }

        /// <summary>
        /// Returns the cached circle or reads the ImportedCircle row. The center ID is cast to
        /// string directly, so a NULL center throws InvalidCastException. A NULL radius becomes
        /// NaN.
        /// </summary>
        private static CImportedCircle CreateImportedCircle(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CImportedCircle circle = (CImportedCircle)p_Context.GetIdentifiedObject(p_Id);
            if (circle == null)
            {
                using (SQLiteCommand com = new SQLiteCommand("SELECT CenterPointId, Radius FROM ImportedCircle WHERE ID=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Type importedCircleType = typeof(CImportedCircle);
                            circle = (CImportedCircle)CreateIdentifiedObject(importedCircleType, p_Id);
                            SetProperty(importedCircleType, circle, "Center", CreatePoint2D(((string)reader["CenterPointId"]), p_Connection, p_Context));
                            SetProperty(importedCircleType, circle, "Radius", GetDoubleValue(reader["Radius"]));

                            p_Context.AddIdentifiedObject(circle);
                        }
                    }
                }
            }
            return circle;
        }

        /// <summary>
        /// Inserts the Point2D row, storing NaN coordinates as NULL, and registers the point.
        /// </summary>
        private static void SavePoint2D(CPoint2D p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO Point2D (ID, X, Y) VALUES (@key, @p1, @p2)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetDbValue(p_IdentObj.X)));
                com.Parameters.Add(new SQLiteParameter("@p2", GetDbValue(p_IdentObj.Y)));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Writes only the endpoint IDs; the endpoints themselves are saved by
        /// SaveImportedCloudPoints when they are cloud points.
        /// </summary>
        private static void SaveImportedLine(CImportedLine p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO ImportedLine (ID, StartPointId, EndPointId) VALUES (@key, @p1, @p2)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetId(p_IdentObj.StartPoint)));
                com.Parameters.Add(new SQLiteParameter("@p2", GetId(p_IdentObj.EndPoint)));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Writes the center ID and the radius, with a NaN radius stored as NULL; the center is
        /// linked by ID only.
        /// </summary>
        private static void SaveImportedCircle(CImportedCircle p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO ImportedCircle (ID, CenterPointId, Radius) VALUES (@key, @p1, @p2)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetId(p_IdentObj.Center)));
                com.Parameters.Add(new SQLiteParameter("@p2", GetDbValue(p_IdentObj.Radius)));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Returns the cached plane or reads the Plane row, loading its normal vector by ID through
        /// the cache; returns null when no row exists.
        /// </summary>
        private static CPlane CreatePlane(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CPlane plane = (CPlane)p_Context.GetIdentifiedObject(p_Id);
            if (plane == null)
            {
                using (SQLiteCommand com = new SQLiteCommand("SELECT NormalId, Distance FROM Plane WHERE ID=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Type planeType = typeof(CPlane);
                            plane = (CPlane)CreateIdentifiedObject(planeType, p_Id);
                            string normalId = reader["NormalId"] as string;
                            SetProperty(planeType, plane, "Normal", CreateVector(normalId, p_Connection, p_Context));
                            SetProperty(planeType, plane, "Distance", GetDoubleValue(reader["Distance"]));

                            p_Context.AddIdentifiedObject(plane);
                        }
                    }
                }
            }
            return plane;
        }

        /// <summary>
        /// Inserts the Vector row, storing NaN components as NULL, and registers the vector.
        /// </summary>
        private static void SaveVector(CVector p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO Vector (ID, DeltaEast, DeltaNorth, DeltaH) VALUES (@key, @p1, @p2, @p3)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetDbValue(p_IdentObj.DeltaEast)));
                com.Parameters.Add(new SQLiteParameter("@p2", GetDbValue(p_IdentObj.DeltaNorth)));
                com.Parameters.Add(new SQLiteParameter("@p3", GetDbValue(p_IdentObj.DeltaH)));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// The normal is saved first, so its ID exists before the Plane row that references it.
        /// Distance is stored as NULL when NaN.
        /// </summary>
        private static void SavePlane(CPlane p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            Save(p_IdentObj.Normal, p_Connection, p_Context);

            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO Plane (ID, NormalId, Distance) VALUES (@key, @p1, @p2)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetId(p_IdentObj.Normal)));
                com.Parameters.Add(new SQLiteParameter("@p2", GetDbValue(p_IdentObj.Distance)));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Returns the cached vector or reads the Vector row; returns null when no row has the ID.
        /// </summary>
        private static CVector CreateVector(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CVector vector = (CVector)p_Context.GetIdentifiedObject(p_Id);
            if (vector == null)
            {
                using (SQLiteCommand com = new SQLiteCommand("SELECT DeltaEast, DeltaNorth, DeltaH FROM Vector WHERE ID=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Type vectorType = typeof(CVector);
                            vector = (CVector)CreateIdentifiedObject(vectorType, p_Id);
                            SetProperty(vectorType, vector, "DeltaEast", GetDoubleValue(reader["DeltaEast"]));
                            SetProperty(vectorType, vector, "DeltaNorth", GetDoubleValue(reader["DeltaNorth"]));
                            SetProperty(vectorType, vector, "DeltaH", GetDoubleValue(reader["DeltaH"]));

                            p_Context.AddIdentifiedObject(vector);
                        }
                    }
                }
            }
            return vector;
        }

        /// <summary>
        /// Returns the cached image or reads the PersistenImage row. JpgData becomes null when
        /// NULL, while Length is unboxed from a long, so a NULL length throws InvalidCastException.
        /// </summary>
        private static CPersistentImage CreatePersistentImage(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CPersistentImage persistentImage = (CPersistentImage)p_Context.GetIdentifiedObject(p_Id);
            if (persistentImage == null)
            {
                using (SQLiteCommand com = new SQLiteCommand("SELECT JpgData, Length FROM PersistenImage WHERE ID=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Type persistentImageType = typeof(CPersistentImage);
                            persistentImage = (CPersistentImage)CreateIdentifiedObject(persistentImageType, p_Id);
                            SetProperty(persistentImageType, persistentImage, "JpgData", GetByteArrayValue(reader["JpgData"]));
                            SetProperty(persistentImageType, persistentImage, "Length", GetIntValue(reader["Length"]));

                            p_Context.AddIdentifiedObject(persistentImage);
                        }
                    }
                }
            }
            return persistentImage;
        }

        /// <summary>
        /// Inserts the image row and registers the image; GetByteArrayValue passes the object's
        /// byte array, or null, through unchanged.
        /// </summary>
        private static void SavePersistentImage(CPersistentImage p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO PersistenImage (ID, JpgData, Length) VALUES (@key, @p1, @p2)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetByteArrayValue(p_IdentObj.JpgData)));
                com.Parameters.Add(new SQLiteParameter("@p2", p_IdentObj.Length));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Cached variant for values taken from a point row. As with model points, a cached
        /// instance takes precedence over the passed values.
        /// </summary>
        private static CSensorPoint CreateSensorPoint(string p_Id, double p_Hz, double p_V, double p_Dist, double p_NiHz, double p_NiV, int p_CompensatorState, CPersistingContext p_Context)
        {
            CSensorPoint sensorPoint = (CSensorPoint)p_Context.GetIdentifiedObject(p_Id);
            if (sensorPoint == null)
            {
                Type pointType = typeof(CSensorPoint);
                sensorPoint = (CSensorPoint)CreateIdentifiedObject(pointType, p_Id);
                SetProperty(pointType, sensorPoint, "Hz", p_Hz);
                SetProperty(pointType, sensorPoint, "V", p_V);
                SetProperty(pointType, sensorPoint, "Dist", p_Dist);
                SetProperty(pointType, sensorPoint, "NiHz", p_NiHz);
                SetProperty(pointType, sensorPoint, "NiV", p_NiV);
                SetProperty(pointType, sensorPoint, "CompensatorState", p_CompensatorState);

                p_Context.AddIdentifiedObject(sensorPoint);
            }
            return sensorPoint;
        }

        /// <summary>
        /// Queried variant: returns the cached sensor point or reads the SensorPoint row, and
        /// returns null when neither exists.
        /// </summary>
        private static CSensorPoint CreateSensorPoint(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CSensorPoint sensorPoint = (CSensorPoint)p_Context.GetIdentifiedObject(p_Id);
            if (sensorPoint == null)
            {
                using (SQLiteCommand com = new SQLiteCommand("SELECT Hz, V, Dist, NiHz, NiV, CompensatorState FROM SensorPoint WHERE ID=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Type pointType = typeof(CSensorPoint);
                            sensorPoint = (CSensorPoint)CreateIdentifiedObject(pointType, p_Id);
                            SetProperty(pointType, sensorPoint, "Hz", GetDoubleValue(reader["Hz"]));
                            SetProperty(pointType, sensorPoint, "V", GetDoubleValue(reader["V"]));
                            SetProperty(pointType, sensorPoint, "Dist", GetDoubleValue(reader["Dist"]));
                            SetProperty(pointType, sensorPoint, "NiHz", GetDoubleValue(reader["NiHz"]));
                            SetProperty(pointType, sensorPoint, "NiV", GetDoubleValue(reader["NiV"]));
                            SetProperty(pointType, sensorPoint, "CompensatorState", GetIntValue(reader["CompensatorState"]));

                            p_Context.AddIdentifiedObject(sensorPoint);
                        }
                    }
                }
            }
            return sensorPoint;
        }

        /// <summary>
        /// Inserts the SensorPoint row. The angles and distance go through GetDbValue, and
        /// CompensatorState is written as the int.
        /// </summary>
        private static void SaveSensorPoint(CSensorPoint p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO SensorPoint (ID, Hz, V, Dist, NiHz, NiV, CompensatorState) VALUES (@key, @p1, @p2, @p3, @p4, @p5, @p6)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetDbValue(p_IdentObj.Hz)));
                com.Parameters.Add(new SQLiteParameter("@p2", GetDbValue(p_IdentObj.V)));
                com.Parameters.Add(new SQLiteParameter("@p3", GetDbValue(p_IdentObj.Dist)));
                com.Parameters.Add(new SQLiteParameter("@p4", GetDbValue(p_IdentObj.NiHz)));
                com.Parameters.Add(new SQLiteParameter("@p5", GetDbValue(p_IdentObj.NiV)));
                com.Parameters.Add(new SQLiteParameter("@p6", p_IdentObj.CompensatorState));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Sensor directions carry the same angle and compensator columns as sensor points but no
        /// distance; returns null when no row exists.
        /// </summary>
        private static CSensorDirection CreateSensorDirection(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CSensorDirection sensorDirection = (CSensorDirection)p_Context.GetIdentifiedObject(p_Id);
            if (sensorDirection == null)
            {
                using (SQLiteCommand com = new SQLiteCommand("SELECT Hz, V, NiHz, NiV, CompensatorState FROM SensorDirection WHERE ID=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Type dirType = typeof(CSensorDirection);
                            sensorDirection = (CSensorDirection)CreateIdentifiedObject(dirType, p_Id);
                            SetProperty(dirType, sensorDirection, "Hz", GetDoubleValue(reader["Hz"]));
                            SetProperty(dirType, sensorDirection, "V", GetDoubleValue(reader["V"]));
                            SetProperty(dirType, sensorDirection, "NiHz", GetDoubleValue(reader["NiHz"]));
                            SetProperty(dirType, sensorDirection, "NiV", GetDoubleValue(reader["NiV"]));
                            SetProperty(dirType, sensorDirection, "CompensatorState", GetIntValue(reader["CompensatorState"]));

                            p_Context.AddIdentifiedObject(sensorDirection);
                        }
                    }
                }
            }
            return sensorDirection;
        }

        /// <summary>
        /// Inserts the SensorDirection row with NaN angles stored as NULL, and registers the
        /// direction.
        /// </summary>
        private static void SaveSensorDirection(CSensorDirection p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO SensorDirection (ID, Hz, V, NiHz, NiV, CompensatorState) VALUES (@key, @p1, @p2, @p3, @p4, @p5)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetDbValue(p_IdentObj.Hz)));
                com.Parameters.Add(new SQLiteParameter("@p2", GetDbValue(p_IdentObj.V)));
                com.Parameters.Add(new SQLiteParameter("@p3", GetDbValue(p_IdentObj.NiHz)));
                com.Parameters.Add(new SQLiteParameter("@p4", GetDbValue(p_IdentObj.NiV)));
                com.Parameters.Add(new SQLiteParameter("@p5", p_IdentObj.CompensatorState));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Returns the cached location or reads the SensorLocation row, loading its model point by
        /// ID through the cache. SensorSerialNumber is unboxed from a long and narrowed to int.
        /// </summary>
        private static CSensorLocation CreateSensorLocation(string p_Id, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            CSensorLocation sensorlocation = (CSensorLocation)p_Context.GetIdentifiedObject(p_Id);
            if (sensorlocation == null)
            {
                using (SQLiteCommand com = new SQLiteCommand("SELECT R, ModelPointId, SensorSerialNumber FROM SensorLocation WHERE ID=@key", p_Connection))
                {
                    com.Parameters.Add(new SQLiteParameter("@key", p_Id));
                    using (SQLiteDataReader reader = com.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Type locationType = typeof(CSensorLocation);
                            sensorlocation = (CSensorLocation)CreateIdentifiedObject(locationType, p_Id);
                            string modelPointID = reader["ModelPointId"] as string;
                            SetProperty(locationType, sensorlocation, "Location", CreateModelPoint(modelPointID, p_Connection, p_Context));
                            SetProperty(locationType, sensorlocation, "R", GetDoubleValue(reader["R"]));
                            SetProperty(locationType, sensorlocation, "SensorSerialNumber", GetIntValue(reader["SensorSerialNumber"]));

                            p_Context.AddIdentifiedObject(sensorlocation);
                        }
                    }
                }
            }
            return sensorlocation;
        }

        /// <summary>
        /// Saves the location's model point before the SensorLocation row that references it.
        /// </summary>
        private static void SaveSensorLocation(CSensorLocation p_IdentObj, SQLiteConnection p_Connection, CPersistingContext p_Context)
        {
            Save(p_IdentObj.Location, p_Connection, p_Context);

            string id = GetId(p_IdentObj);
            using (SQLiteCommand com = new SQLiteCommand("INSERT INTO SensorLocation (ID, R, ModelPointId, SensorSerialNumber) VALUES (@key, @p1, @p2, @p3)", p_Connection))
            {
                com.Parameters.Add(new SQLiteParameter("@key", id));
                com.Parameters.Add(new SQLiteParameter("@p1", GetDbValue(p_IdentObj.R)));
                com.Parameters.Add(new SQLiteParameter("@p2", GetId(p_IdentObj.Location)));
                com.Parameters.Add(new SQLiteParameter("@p3", p_IdentObj.SensorSerialNumber));
                com.ExecuteNonQuery();
            }
            p_Context.AddIdentifiedObject(p_IdentObj);
        }

        /// <summary>
        /// Counterpart of CreateMeasurement for shared child objects: constructs the type, allowing
        /// a non-public constructor, and sets IdString by reflection. No other property is set
        /// here.
        /// </summary>
        private static CIdentifiedObject CreateIdentifiedObject(Type p_ObjectType, string p_Id)
        {
            CIdentifiedObject identifiedObject = (CIdentifiedObject)Activator.CreateInstance(p_ObjectType, true);
            SetProperty(p_ObjectType, identifiedObject, "IdString", p_Id);
            return identifiedObject;
        }

        /// <summary>
        /// Reads IdString by reflection on CIdentifiedObject, so the save helpers can write IDs of
        /// any child type. A null object gives a null ID, which is what every "no reference" column
        /// receives.
        /// </summary>
        private static string GetId(CIdentifiedObject p_IdentifiedObject)
        {
            if (p_IdentifiedObject != null)
            {
                Type idenetfiedObjectType = typeof(CIdentifiedObject);
                return (string)GetProperty(idenetfiedObjectType, p_IdentifiedObject, "IdString");
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Looks the property up on the given type on each call. A missing name leaves the
        /// PropertyInfo null and SetValue throws NullReferenceException. The value has to be
        /// assignable to the property, e.g. a boxed double for a double property.
        /// </summary>
        private static void SetProperty(Type p_ObjectType, Object p_Instance, string p_PropertyName, Object p_Value)
        {
            PropertyInfo property = p_ObjectType.GetProperty(p_PropertyName, _BindingFlags);
            property.SetValue(p_Instance, p_Value, null);
        }

        /// <summary>
        /// Reading counterpart of SetProperty, used for IDs and for the imported cloud lists; it
        /// fails the same way on an unknown name.
        /// </summary>
        private static Object GetProperty(Type p_ObjectType, Object p_Instance, string p_PropertyName)
        {
            PropertyInfo property = p_ObjectType.GetProperty(p_PropertyName, _BindingFlags);
            return property.GetValue(p_Instance, null);
        }

        /// <summary>
        /// Converts a numeric column that the provider returns as a boxed decimal. NULL becomes
        /// NaN, and anything else is unboxed as decimal and converted to double. A field boxed as
        /// another type, such as long or double, throws InvalidCastException, because unboxing
        /// needs the exact type.
        /// </summary>
        private static double GetDoubleValue(object p_DbField)
        {
            if (p_DbField is DBNull)
            {
                return double.NaN;
            }
            else
            {
                return (double)(decimal)p_DbField;
            }
        }

        /// <summary>
        /// Inverse of GetDoubleValue, so NaN and NULL map onto each other; for example, 0.125 is
        /// passed as 0.125m. Infinities and magnitudes beyond decimal's range make the conversion
        /// throw OverflowException. Values smaller than about 1e-28 become 0.
        /// </summary>
        private static Object GetDbValue(double p_Value)
        {
            if (Double.IsNaN(p_Value))
            {
                return DBNull.Value;
            }
            else
            {
                return (decimal)p_Value;
            }
        }

        /// <summary>
        /// Unboxes the column as a long and narrows it to int. A NULL, or a field boxed as another
        /// type, throws InvalidCastException. In an unchecked context, 4294967297 becomes 1.
        /// </summary>
        private static int GetIntValue(object p_DbField)
        {
            return (int)(long)p_DbField;
        }

        /// <summary>
        /// Same unboxing as GetIntValue but narrowed to uint, so in an unchecked context a stored
        /// -1 becomes 4294967295.
        /// </summary>
        private static uint GetUIntValue(object p_DbField)
        {
            return (uint)(long)p_DbField;
        }

        /// <summary>
        /// Used in both directions. When loading, it turns NULL into null. When saving, it receives
        /// the object's own array, which is not DBNull, so the array or a null reference comes back
        /// unchanged.
        /// </summary>
        private static byte[] GetByteArrayValue(object p_DbField)
        {
            if (p_DbField is DBNull)
            {
                return null;
            }
            else
            {
                return (byte[])p_DbField;
            }
        }

        /// <summary>
        /// Any stored integer above zero is true, so 1 and 2 give true while 0 and -1 give false.
        /// NULL throws InvalidCastException.
        /// </summary>
        private static bool GetBoolValue(object p_DbField)
        {
            return ((long)p_DbField) > 0;
        }

        #endregion
    }
}
