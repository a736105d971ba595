/*
 * Holds the diagnostic counters and version strings and stores them as XML through XmlSerializer,
 * which writes each public read/write property. LoadSystemDiagnostics sets the static file path
 * and must run before Save, since every instance writes to that one shared path. When the file is
 * missing or cannot be deserialized, a fresh instance with zero counters and empty strings is
 * created and saved at once. As a result, the file exists after the first load.
 */
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace CyleNor.Core.Configuration
{
    public class CSystemDiagnostics
    {
        /// <summary>
        /// Appended to the folder given to LoadSystemDiagnostics; the content is XML despite the
        /// extension.
        /// </summary>
        private const string _FileName = ".systemdiagnostics.log";

        /// <summary>
        /// String fields start empty and numbers start at zero; these are the values written for a
        /// new record.
        /// </summary>
        private string _SensorEquipmentNumber = string.Empty;
        private string _SensorSerialNumber = string.Empty;

        private string _ControlUnitSoftwareVersion = string.Empty;
        private string _ControlUnitPlatformVersion = string.Empty;
        private string _SensorSoftwareVersion = string.Empty;
        private string _SensorPlatformVersion = string.Empty;

        /// <summary>
        /// Stored as a double, so fractional hours are kept.
        /// </summary>
        private double _OperationTimeHours = 0;
        private int _ProgramStarts = 0;
        /// <summary>
        /// Kilobytes; CStatistics only ever raises this value.
        /// </summary>
        private long _MaxMemoryUsageKb = 0;

        private int _AppStartsProjector = 0;
        private int _AppStartsRoomscan = 0;
        private int _AppStartsToolkit = 0;
        private int _AppStartsCalibration = 0;

        private int _StationRelocationCount = 0;
        private int _StationCheckCount = 0;

        /// <summary>
        /// One counter per 5 m distance band, filled by CStatistics.CounterDistAdd; ManualDist_45m
        /// holds 45 m and beyond.
        /// </summary>
        private int _ManualDist_00_05m = 0;
        private int _ManualDist_05_10m = 0;
        private int _ManualDist_10_15m = 0;
        private int _ManualDist_15_20m = 0;
        private int _ManualDist_20_25m = 0;
        private int _ManualDist_25_30m = 0;
        private int _ManualDist_30_35m = 0;
        private int _ManualDist_35_40m = 0;
        private int _ManualDist_40_45m = 0;
        private int _ManualDist_45m = 0;
        private int _ManualDistError = 0;

        /// <summary>
        /// Static, so it is shared by all instances, and the last load decides where every Save
        /// writes.
        /// </summary>
        private static string _DiagnosticsFileName;

        /// <summary>
        /// Each property needs both accessors, because XmlSerializer only writes and reads public
        /// properties that have a getter and a setter.
        /// </summary>
        public string SensorEquipmentNumber
        {
            get { return _SensorEquipmentNumber; }
            set { _SensorEquipmentNumber = value; }
        }

        public string SensorSerialNumber
        {
            get { return _SensorSerialNumber; }
            set { _SensorSerialNumber = value; }
        }

        public string ControlUnitSoftwareVersion
        {
            get { return _ControlUnitSoftwareVersion; }
            set { _ControlUnitSoftwareVersion = value; }
        }

        public string ControlUnitPlatformVersion
        {
            get { return _ControlUnitPlatformVersion; }
            set { _ControlUnitPlatformVersion = value; }
        }

        public string SensorSoftwareVersion
        {
            get { return _SensorSoftwareVersion; }
            set { _SensorSoftwareVersion = value; }
        }

        public string SensorPlatformVersion
        {
            get { return _SensorPlatformVersion; }
            set { _SensorPlatformVersion = value; }
        }

        public double OperationTimeHours
        {
            get { return _OperationTimeHours; }
            set { _OperationTimeHours = value; }
        }

        public int ProgramStarts
        {
            get { return _ProgramStarts; }
            set { _ProgramStarts = value; }
        }

        public long MaxMemoryUsageKb
        {
            get { return _MaxMemoryUsageKb; }
            set { _MaxMemoryUsageKb = value; }
        }

        public int AppStartsProjector
        {
            get { return _AppStartsProjector; }
            set { _AppStartsProjector = value; }
        }

        public int AppStartsRoomscan
        {
            get { return _AppStartsRoomscan; }
            set { _AppStartsRoomscan = value; }
        }

        public int AppStartsToolkit
        {
            get { return _AppStartsToolkit; }
            set { _AppStartsToolkit = value; }
        }

        public int AppStartsCalibration
        {
            get { return _AppStartsCalibration; }
            set { _AppStartsCalibration = value; }
        }

        public int StationRelocationCount
        {
            get { return _StationRelocationCount; }
            set { _StationRelocationCount = value; }
        }

        public int StationCheckCount
        {
            get { return _StationCheckCount; }
            set { _StationCheckCount = value; }
        }

        public int ManualDist_00_05m
        {
            get { return _ManualDist_00_05m; }
            set { _ManualDist_00_05m = value; }
        }

        public int ManualDist_05_10m
        {
            get { return _ManualDist_05_10m; }
            set { _ManualDist_05_10m = value; }
        }

        public int ManualDist_10_15m
        {
            get { return _ManualDist_10_15m; }
            set { _ManualDist_10_15m = value; }
        }

        public int ManualDist_15_20m
        {
            get { return _ManualDist_15_20m; }
            set { _ManualDist_15_20m = value; }
        }

        public int ManualDist_20_25m
        {
            get { return _ManualDist_20_25m; }
            set { _ManualDist_20_25m = value; }
        }

        public int ManualDist_25_30m
        {
            get { return _ManualDist_25_30m; }
            set { _ManualDist_25_30m = value; }
        }

        public int ManualDist_30_35m
        {
            get { return _ManualDist_30_35m; }
            set { _ManualDist_30_35m = value; }
        }

        public int ManualDist_35_40m
        {
            get { return _ManualDist_35_40m; }
            set { _ManualDist_35_40m = value; }
        }

        public int ManualDist_40_45m
        {
            get { return _ManualDist_40_45m; }
            set { _ManualDist_40_45m = value; }
        }

        public int ManualDist_45m
        {
            get { return _ManualDist_45m; }
            set { _ManualDist_45m = value; }
        }

        public int ManualDistError
        {
            get { return _ManualDistError; }
            set { _ManualDistError = value; }
        }

        public void Save()
        {
            FileStream stream = null;
            try
            {
                // FileMode.Create replaces the whole previous file.
                stream = new FileStream(_DiagnosticsFileName, FileMode.Create);
                // The serializer needs a public parameterless constructor; this class declares
                // none, so the default one is used.
                XmlSerializer serializer = new XmlSerializer(typeof(CSystemDiagnostics));
                serializer.Serialize(stream, this);
            }
            catch
            {
                // Write errors are logged and caught here, so Save does not throw them to its
                // callers.
                ILog logger = LogManager.GetLogger("Platform");
                logger.Error("Error saving system diagnostics to " + _DiagnosticsFileName);
            }
            finally
            {
                // The stream is null when opening the file threw, so only a stream that was opened
                // is closed.
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        public static CSystemDiagnostics LoadSystemDiagnostics(string p_Path)
        {
            CSystemDiagnostics systemDiagnostics = null;
            // The path is stored before the existence check so that every Save, including the one
            // in Create, writes to the same file; "/data" gives "/data/.systemdiagnostics.log".
            _DiagnosticsFileName = Path.Combine(p_Path, _FileName);
            if (File.Exists(_DiagnosticsFileName))
            {
                // FileMode.Open keeps the existing contents for reading; the check above ensures
                // the file exists.
                FileStream stream = new FileStream(_DiagnosticsFileName, FileMode.Open);
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(CSystemDiagnostics));
                    systemDiagnostics = (CSystemDiagnostics)serializer.Deserialize(stream);
                    // Returning inside the try still runs the finally block, so the stream is
                    // closed on success as well.
                    return systemDiagnostics;
                }
                catch
                {
                    ILog logger = LogManager.GetLogger("Platform");
                    // After a failed read systemDiagnostics stays null, so the code below replaces
                    // the file with a fresh default record.
                    logger.Error("Error loading system diagnostics from " + p_Path);
                }
                finally
                {
                    stream.Close();
                }
            }

            // True when the file was missing or deserialization failed.
            if (systemDiagnostics == null)
            {
                systemDiagnostics = Create();
            }

            return systemDiagnostics;
        }

        /// <summary>
        /// Private helper, called only by LoadSystemDiagnostics when no record could be read.
        /// </summary>
        private static CSystemDiagnostics Create()
        {
            //pump the instance up with default values: 	
            CSystemDiagnostics systemDiagnostics = new CSystemDiagnostics();
            // Saving right away creates the file with default values, so a missing or unreadable
            // file is overwritten before any counter changes.
            systemDiagnostics.Save();
            return systemDiagnostics;
        }
    }
}
