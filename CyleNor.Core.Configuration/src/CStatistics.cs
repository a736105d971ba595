/*
 * Counts usage events on a CSystemDiagnostics record. In persistent mode, the constructor makes
 * sure the folder exists, loads the record from it and counts one program start, and Save writes
 * the record back. Otherwise the counters live only in memory and Save does nothing. The counter
 * methods only change the record, so nothing reaches disk until Save is called.
 */
using System;
using System.Diagnostics;
using System.IO;
using log4net;

namespace CyleNor.Core.Configuration
{
    public class CStatistics
    {
        private CSystemDiagnostics _Data;
        private bool _Persistent;

        private CStatistics(string p_Path, bool p_Persistent)
        {
            _Persistent = p_Persistent;
            // The persistence flag is fixed at construction, and Save checks it again.
            if (_Persistent)
            {
                // Create path if it doesn't exist
                if (!Directory.Exists(p_Path))
                {
                    try
                    {
                        // A failure to create the folder is only logged; loading then continues
                        // with the same path.
                        Directory.CreateDirectory(p_Path);
                    }
                    catch
                    {
                        ILog logger = LogManager.GetLogger("Platform");
                        logger.Debug("Error crating dir " + p_Path);
                    }
                }

                _Data = CSystemDiagnostics.LoadSystemDiagnostics(p_Path);
                // Counted on every persistent load, including the first one, when the record has
                // just been created.
                _Data.ProgramStarts++;
            }
            else
            {
                _Data = new CSystemDiagnostics();
            }
        }

        public static CStatistics Load(string p_Path, bool p_Persistent)
        {
            return new CStatistics(p_Path, p_Persistent);
        }

        public void Save()
        {
            if (_Persistent)
            {
                _Data.Save();
            }
        }

        /// <summary>
        /// Adds to a rough counter of distance measurements
        /// </summary>
        /// <param name="p_Distance">measured distance in meter</param>
        public void CounterDistAdd(double p_Distance)
        {
            // Buckets are 5 m wide with an inclusive lower bound: 12.3 goes to 10–15 m and 45 to
            // the last bucket. Negative values fall in the first bucket, and NaN, which fails
            // every comparison, falls in the last.
            if (p_Distance < 5)
                _Data.ManualDist_00_05m++;
            else if (p_Distance < 10)
                _Data.ManualDist_05_10m++;
            else if (p_Distance < 15)
                _Data.ManualDist_10_15m++;
            else if (p_Distance < 20)
                _Data.ManualDist_15_20m++;
            else if (p_Distance < 25)
                _Data.ManualDist_20_25m++;
            else if (p_Distance < 30)
                _Data.ManualDist_25_30m++;
            else if (p_Distance < 35)
                _Data.ManualDist_30_35m++;
            else if (p_Distance < 40)
                _Data.ManualDist_35_40m++;
            else if (p_Distance < 45)
                _Data.ManualDist_40_45m++;
            else
                _Data.ManualDist_45m++;
        }

        /// <summary>
        /// Counts manual distance errors.
        /// </summary>
        /// <param name="p_Error">Unused.</param>
        public void CounterDistAdd(int p_Error)
        {
            // An int argument selects this overload over the double one, so CounterDistAdd(7)
            // counts an error, not a 7 m distance.
            _Data.ManualDistError++;
        }

        /// <summary>
        /// Counts application starts of specified application.
        /// </summary>
        public void CounterAppStartAdd(string p_ApplicationId)
        {
            // Only these four IDs are counted. Matching is case-sensitive, and any other ID, such
            // as "DISTO", is ignored.
            switch (p_ApplicationId)
            {
                case "PROJECTOR":
                    _Data.AppStartsProjector++;
                    break;
                case "ROOMSCAN":
                    _Data.AppStartsRoomscan++;
                    break;
                case "TOOLKIT":
                    _Data.AppStartsToolkit++;
                    break;
                case "USERCALIBRATION":
                    _Data.AppStartsCalibration++;
                    break;
            }
        }

        /// <summary>
        /// Counts station relocations.
        /// </summary>
        public void CounterStationRelocationsAdd()
        {
            _Data.StationRelocationCount++;
        }

        /// <summary>
        /// Counts station checks.
        /// </summary>
        public void CounterStationChecksAdd()
        {
            _Data.StationCheckCount++;
        }

        /// <summary>
        /// Sets maximum memory usage.
        /// </summary>
        public void SetMaxMemoryUsage(long p_Kilobytes)
        {
            // Keeps the largest value seen, so a smaller reading leaves the stored maximum
            // unchanged.
            if (p_Kilobytes > _Data.MaxMemoryUsageKb)
            {
                _Data.MaxMemoryUsageKb = p_Kilobytes;
            }
        }


        /// <summary>
        /// Sets cumulated operating time in hours.
        /// </summary>
        public void SetCumulativeOperationTime(double p_Hours)
        {
            // Overwrites the stored value instead of adding to it.
            _Data.OperationTimeHours = p_Hours;
        }

        internal void SetCuVersions(string p_SoftwareVersion, string p_PlatformVersion)
        {
            // Called by CConfiguration right after loading, so each run stamps its own versions.
            _Data.ControlUnitSoftwareVersion = p_SoftwareVersion;
            _Data.ControlUnitPlatformVersion = p_PlatformVersion;
        }

        public void SetSnsVersion(string p_SoftwareVersion)
        {
            // Null or empty input keeps the previous value instead of clearing it.
            if (!String.IsNullOrEmpty(p_SoftwareVersion))
                _Data.SensorSoftwareVersion = p_SoftwareVersion;
        }

        public void SetSensorData(string p_EquipmentNumber, string p_SerialNumber)
        {
            if (!String.IsNullOrEmpty(p_EquipmentNumber))
                _Data.SensorEquipmentNumber = p_EquipmentNumber;

            if (!String.IsNullOrEmpty(p_SerialNumber))
                _Data.SensorSerialNumber = p_SerialNumber;
        }
    }
}
