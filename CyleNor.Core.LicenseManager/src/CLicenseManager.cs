/*
 * Decides which applications may run by combining stored license keys, the connected sensor's
 * equipment number and a demo window measured in sensor operating hours. Create builds the single
 * instance, whose table starts from InitLicenseTable. SetLicenses marks entries purchased when a
 * stored key validates against the last saved equipment number, and SetDemoLicenses then lifts
 * unlicensed entries to demo while the demo runs. OnSensorDataChanged drives these steps on
 * connect, disconnect and operating-hour updates, and CheckElapsedDemoTime raises warning levels
 * as the demo runs out. Changes are announced through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CyleNor.Core.Configuration;
using CyleNor.Core.LicenseKey;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Core.LicenseManager
{
    /// <summary>
    /// Available licenses. !Warning: Don't change the magic numbers
    /// </summary>
    public enum ELicense
    {
        /// <summary>
        /// Comfort Tools License
        /// </summary>
        ComfortTools = 780982,
        /// <summary>
        /// 3D Disto License
        /// </summary>
        RoomScan = 780984,
        /// <summary>
        /// 3D Disto Projector The License
        /// </summary>
        Projector = 780985,
        /// <summary>
        /// The Third Party License
        /// </summary>
        ThirdParty = 784472
    }

    public enum ELicensesChangedReason
    {
        eDifferentSensor,
        eDemoTimeEnded,
        eDemoTimeStarted,
        eNewLicenseAdded
    }

    public enum ELicenseType
    {
        eNotLicensed = 0,
        ePurchased,
        eDemoLicense,
        ePermanent
    }

    /// <summary>
    /// The LicenseManager class is a singleton that provides methods and properties
    /// to check and manage the software licenses.
    /// </summary>
    public class CLicenseManager
    {
        private static CLicenseManager            _Instance;
        private readonly CKeyEngine               _KeyEngine;
        /// <summary>
        /// Maps fixed application IDs to their license type. Every InitLicenseTable call replaces
        /// it with a new dictionary, so purchased and demo marks exist only after SetLicenses and
        /// SetDemoLicenses have run again.
        /// </summary>
        private Dictionary<string, ELicenseType>  _LicenseTable;
        private bool _IsLicensedDist;
        /// <summary>
        /// -1 means no sensor is known; it changes when a ready sensor reports a different number
        /// and resets on disconnect.
        /// </summary>
        private int               _EquipmentNumber = -1;
        /// <summary>
        /// Operating-hour reading at which the demo began for the current equipment number,
        /// overwritten as the out value of the lookup in IsDemoActive.
        /// </summary>
        private double            _DemoStartTime;
        /// <summary>
        /// Latest sensor operating hours; the demo is timed in these hours, not in wall-clock time.
        /// </summary>
        private double            _OperatingHours;
        private bool              _DemoActive;
        private bool              _AllLicensed;
        private bool              _IsMetricOnly;
        private int               _NewWarningLevel;
        /// <summary>
        /// Level last applied; a warning is sent only when the newly computed level rises above it.
        /// </summary>
        private int               _WarningLevel;
        private int               _DemoTimeLeft;
        /// <summary>
        /// Special keys fetched once from the key engine and compared by exact string equality.
        /// </summary>
        private readonly string   _DeleteLicensesKey;
        private readonly string   _MetricUnitsOnlyKey;

        /// <summary>
        /// Null until Create runs and again after Delete.
        /// </summary>
        public static CLicenseManager Instance
        {
            get { return _Instance; }
        }

        public bool AllLicensed 
        { 
            get { return _AllLicensed; }
            // SetLicenses and IsDemoActive recompute this flag, so a value written here lasts only
            // until the next of those calls.
            set { _AllLicensed = value; }
        }

        public int EquipmentNumber
        {
            get { return _EquipmentNumber; }
            private set
            {
                // Only a real change reruns SetLicenses, which validates against the
                // LastEquipmentNumber stored in settings rather than against this field.
                if (value != _EquipmentNumber)
                {
                    _EquipmentNumber = value;
                    SetLicenses();
                }
            }
        }

        /// <summary>
        /// True, if the software is licensed to run on the commercial market.
        /// </summary>
        public bool IsLicensedDist
        {
            get { return _IsLicensedDist; }
        }

        /// <summary>
        /// True, if the software is licensed to run in meter only.
        /// </summary>
        public bool IsMetricOnly
        {
            get { return _IsMetricOnly; }
        }
	
        /// <summary>
        /// Constructor
        /// </summary>
        private CLicenseManager()
        {
            _KeyEngine = new CKeyEngine();
            _DeleteLicensesKey = _KeyEngine.GetSpecialLicenseKey(ESpecialLicense.DeleteLicenses);
            _MetricUnitsOnlyKey = _KeyEngine.GetSpecialLicenseKey(ESpecialLicense.MetricUnits);
            // Fills the default entries so lookups work before any sensor connects; no stored keys
            // are applied yet.
            InitLicenseTable();
        }

        public static void Create()
        {
            _Instance = new CLicenseManager();
        }

        public static void Delete()
        {
            // Requires a prior Create, since it goes through _Instance.
            _Instance._KeyEngine.Dispose();

            _Instance = null;
        }

        /// <summary>
        /// Returns whether an application is licensed and how it is licensed.
        /// </summary>
        /// <param name="p_ApplicationID">The internal fixed names of applications.</param>
        /// <returns>The license type of the application.</returns>
        public ELicenseType IsLicensedApplication(string p_ApplicationID)
        {
            ELicenseType appLicense;
            // Unknown IDs report eNotLicensed instead of throwing.
            if (_LicenseTable.TryGetValue(p_ApplicationID, out appLicense))
            {
                return appLicense;
            }
            return ELicenseType.eNotLicensed;
        }

        /// <summary>
        /// Returns whether an application is licensed and how it is licensed.
        /// </summary>
        /// <param name="p_ApplicationID">The internal fixed names of applications.</param>
        /// <returns>Whether an application is licensed.</returns>
        public bool IsPurchasedApplication(string p_ApplicationID)
        {
            ELicenseType appLicense;
            if (!_LicenseTable.TryGetValue(p_ApplicationID, out appLicense))
            {
                return false;
            }
            // Only ePurchased counts here, so permanent and demo entries return false.
            if (appLicense == ELicenseType.ePurchased)
                return true;
            return false;
        }

        /// <summary>
        /// Returns a list of the installed software licenses.
        /// </summary>
        /// <returns>A list of the installed software licenses.</returns>
        public List<string> GetLicenses()
        {
            List<string> licenses = CConfiguration.Instance.SystemSettings.Licenses;
            return licenses;
        }

        /// <summary>
        /// Adds a software license to the list of installed software licenses.
        /// </summary>
        /// <param name="p_LicenseKey">A software license key.</param>
        /// <returns>True, if the license is added, else false.</returns>
        public bool AddLicense(string p_LicenseKey)
        {
            // The special delete key is never stored: it clears every stored key, and rebuilding
            // the table returns purchased entries to their defaults.
            if (p_LicenseKey == _DeleteLicensesKey)
            {
                CConfiguration.Instance.SystemSettings.Licenses.Clear();
                CConfiguration.Instance.SystemSettings.Save();
                SetLicenses();
                NotifyLicensingChanged(CMessageLicensingChanged.EChangedReason.LicenseAdded);
                return true;
            }

            // An exact, case-sensitive duplicate is rejected, returns false and sends no message.
            if (!CConfiguration.Instance.SystemSettings.Licenses.Contains(p_LicenseKey))
            {
                CConfiguration.Instance.SystemSettings.Licenses.Add(p_LicenseKey);
                // Saving comes before SetLicenses because SetLicenses reads the stored list back
                // from settings.
                CConfiguration.Instance.SystemSettings.Save();
                SetLicenses();
                NotifyLicensingChanged(CMessageLicensingChanged.EChangedReason.LicenseAdded);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Add licenses from the license files in the specified directory.
        /// </summary>
        /// <param name="p_FileCount">Out: The number of licence files in the specified directory.</param>
        /// <returns><code>true</code>, if at least one license is added.</returns>
        public bool LoadLicenses(string p_Path, out int p_FileCount, ILog p_Logger)
        {
            bool hasNewLicenses = false;
            p_FileCount = 0;
            try
            {
                string[] licenseFiles = CLicenseFileReader.FindLicenseFiles(p_Path);
                // Counts files, not keys, and stays 0 if the search fails.
                p_FileCount = licenseFiles.Length;

                foreach (string license in licenseFiles)
                {
                    var licenseKeys = CLicenseFileReader.ReadLicenses(license);

                    foreach (string key in licenseKeys)
                    {
                        // Each accepted key saves settings, rebuilds the table and sends a
                        // message, so three new keys cause three rounds.
                        if (AddLicense(key))
                        {
                            hasNewLicenses = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The reader already absorbs file errors, so this catch sees failures raised while
                // adding keys; keys added before the failure remain, and the return value reflects
                // them.
                if (p_Logger != null)
                {
                    p_Logger.Error("Load licenses failed", ex);
                }
            }
            return hasNewLicenses;
        }

        public void AddDemo(object p_State)
        {
            // Records the current operating hours as the demo start for the current equipment
            // number, keyed by its invariant-culture string, then applies demo marks.
            CConfiguration.Instance.SystemSettings.DemoCounts.Add(_EquipmentNumber.ToString(CultureInfo.InvariantCulture), _OperatingHours);
            CConfiguration.Instance.SystemSettings.Save();
            SetDemoLicenses();
        }

        /// <summary>
        /// Returns a list of applications that are licensed.
        /// </summary>
        /// <returns>A list of licensed applications.</returns>
        public List<string> GetLicensedApplications()
        {
            var applicationList = new List<string>();
            // Lists every table key, whatever its license type; "GSI" appears only where
            // InitLicenseTable or a ThirdParty key added it.
            foreach (string application in _LicenseTable.Keys)
            {
                applicationList.Add(application);
            }

            return applicationList;
        }

        /// <summary>
        /// Returns a list of known applications.
        /// </summary>
        /// <returns>A list of known application.</returns>
        public List<string> GetKnownApplications()
        {
            var applicationList = new List<string>();
            foreach (string application in _LicenseTable.Keys)
            {
                applicationList.Add(application);
            }

            return applicationList;
        }

        /// <summary>
        /// Returns whether a demo is active.
        /// </summary>
        /// <returns>True, if the demo still runs.</returns>
        public bool IsDemoActive()
        {
            // Without a known sensor the demo is reported inactive.
            if (EquipmentNumber != -1)
            {
                //Check if all licenses except GSI were purchased
                _AllLicensed = true;
                foreach (string licenseName in _LicenseTable.Keys)
                {
                    if (licenseName != "GSI")
                    {
                        // Demo entries count as unlicensed here, unlike in SetLicenses, so a table
                        // already lifted to demo never looks fully licensed; "GSI" is ignored.
                        if (_LicenseTable[licenseName] == ELicenseType.eNotLicensed ||
                            _LicenseTable[licenseName] == ELicenseType.eDemoLicense)
                        {
                            _AllLicensed = false;
                            break;
                        }
                    }
                }
                var demoCounts = CConfiguration.Instance.SystemSettings.DemoCounts;
                // With no entry for this equipment number the demo was never started for this
                // sensor, and it stays inactive.
                if (demoCounts.TryGetValue(EquipmentNumber.ToString(CultureInfo.InvariantCulture), out _DemoStartTime))
                {
                    if (!_AllLicensed)
                    {
                        // Example: start 100.0 and hours 139.5 give 39.5, so the demo is active;
                        // exactly 40.0 still counts as active, and 140.5 ends it.
                        _DemoActive = (_OperatingHours - _DemoStartTime) <= 40.0;
                        return _DemoActive;
                    }
                }
            }
            _DemoActive = false;
            return _DemoActive;

        }

        /// <summary>
        /// Checks which applications are licensed.
        /// </summary>
        public void SetLicenses()
        {
            // check custom licenses
            // re-fill test map with entries for all apps currently available

            InitLicenseTable();

            var licenses = CConfiguration.Instance.SystemSettings.Licenses;
            // Keys validate against the last saved equipment number, so settings must be saved
            // before this call for a new sensor to count.
            int equipmentNumber = CConfiguration.Instance.SystemSettings.LastEquipmentNumber;
            foreach (string license in licenses)
            {
                // The metric key only sets a flag and is never checked against a license number.
                if (license == _MetricUnitsOnlyKey)
                {
                    _IsMetricOnly = true;
                    continue;
                }

                // Each stored key is tried against every ELicense value, so a key that validates
                // for several numbers marks several entries.
                foreach (int lic in Enum.GetValues(typeof(ELicense)))
                {
                   if (IsValidLicense(license,lic,equipmentNumber))
                   {
                       switch ((ELicense) lic)
                       {
                           case ELicense.ComfortTools:
                               _LicenseTable["TOOLKIT"] = ELicenseType.ePurchased;
                               break;
                           case ELicense.RoomScan:
                               _LicenseTable["ROOMSCAN"] = ELicenseType.ePurchased;
                               break;
                           case ELicense.Projector:
                               _LicenseTable["PROJECTOR"] = ELicenseType.ePurchased;
                               break;
                           case ELicense.ThirdParty:
                               // Assigning through the indexer adds "GSI" even on the platform
                               // where InitLicenseTable left it out.
                               _LicenseTable["GSI"] = ELicenseType.ePurchased;
                               _IsLicensedDist = true;
                               break;
                           default:
                               //do nothing for unkown licenses
                               break;
                       }
                   }
                }
            }
            // Only eNotLicensed clears the flag here; at this point no entry can be eDemoLicense,
            // because the table was just rebuilt.
            _AllLicensed = true;
            foreach (string licenseName in _LicenseTable.Keys)
            {
                if (licenseName != "GSI")
                {
                    if (_LicenseTable[licenseName] == ELicenseType.eNotLicensed)
                    {
                        _AllLicensed = false;
                        break;
                    }
                }
            }
        }

        private bool IsValidLicense(string p_LicenseKey, int p_LicenseNumber, int p_SensorNumber)
        {
            // Both numbers are passed to the key engine as invariant-culture decimal strings.
            return _KeyEngine.IsValid(p_LicenseKey, p_LicenseNumber.ToString(CultureInfo.InvariantCulture), p_SensorNumber.ToString(CultureInfo.InvariantCulture), 0);
        }

        /// <summary>
        /// Determine if the demo applications are activated
        /// </summary>
        public void SetDemoLicenses()
        {
            // IsDemoActive also refreshes _AllLicensed and _DemoStartTime.
            bool demoActive = IsDemoActive();
            // Keys are copied first, so the loop below writes to the dictionary without
            // enumerating it at the same time.
            var keys = new List<string>();
            foreach (var licenseKey in _LicenseTable.Keys)
            {
                keys.Add(licenseKey);
            }

            foreach (string licenseKey in keys)
            {
                if (licenseKey != "GSI")
                {
                    // Entries move from NotLicensed to Demo while the demo is active and back when
                    // it is not; purchased and permanent entries stay untouched, and "GSI" never
                    // gets a demo.
                    if (_LicenseTable[licenseKey] == ELicenseType.eNotLicensed  && demoActive)
                    {
                        _LicenseTable[licenseKey] = ELicenseType.eDemoLicense;
                    }
                    else
                    {
                        if (_LicenseTable[licenseKey] == ELicenseType.eDemoLicense  && !demoActive)
                        {
                            _LicenseTable[licenseKey] = ELicenseType.eNotLicensed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Initialize the software license table
        /// </summary>
        private void InitLicenseTable()
        {
            _LicenseTable = new Dictionary<string, ELicenseType>();
            // Fill test map
            _LicenseTable.Add("DISTO", ELicenseType.ePermanent);
            _LicenseTable.Add("AREAVOL", ELicenseType.ePermanent);
            _LicenseTable.Add("VIEWFINDER", ELicenseType.ePermanent);
            _LicenseTable.Add("PROJECTMANAGER", ELicenseType.ePermanent);
            _LicenseTable.Add("USERCALIBRATION", ELicenseType.ePermanent);

            _LicenseTable.Add("TOOLKIT", ELicenseType.eNotLicensed);
            _LicenseTable.Add("ROOMSCAN", ELicenseType.eNotLicensed);
            _LicenseTable.Add("PROJECTOR", ELicenseType.eNotLicensed);

            // On this named platform there is no "GSI" entry and distribution counts as licensed
            // outright; elsewhere "GSI" needs the ThirdParty key.
            if (CConfiguration.Instance.Platform.Name == "Archos5")
            {
                _IsLicensedDist = true;
            }
            else
            {
                _LicenseTable.Add("GSI", ELicenseType.eNotLicensed);
                _IsLicensedDist = false;
            }
            _IsMetricOnly = false;

        }

        /// <summary>
        /// The callback for the OnDataChanged event of an ISensor
        /// </summary>
        /// <param name="p_Sender">The sender of this callback is an ISensorData object.</param>
        public void OnSensorDataChanged(object p_Sender)
        {
            // Throws if the sender is not an ISensorData.
            ISensorData data = (ISensorData)p_Sender;
            // Relicensing happens only when a ready sensor reports a number different from the
            // current one.
            if (data.EquipmentNumber != EquipmentNumber  && data.State == ESensorState.Ready)
            {
                // The setter already runs SetLicenses, but that pass reads the previously saved
                // LastEquipmentNumber; the pass below, after saving, validates against the new
                // sensor.
                EquipmentNumber = data.EquipmentNumber;

                if (EquipmentNumber != -1)
                {
                    CConfiguration.Instance.SystemSettings.LastEquipmentNumber = EquipmentNumber;
                    CConfiguration.Instance.SystemSettings.Save();
                    SetLicenses();
                    SetDemoLicenses();
                }
                NotifyLicensingChanged(CMessageLicensingChanged.EChangedReason.SensorConnected);
            }
            if (data.State == ESensorState.Disconnected)
            {
                // When the number changes, the setter rebuilds the table, which drops any demo
                // marks.
                EquipmentNumber = -1;
                NotifyLicensingChanged(CMessageLicensingChanged.EChangedReason.SensorConnected);
            }
            // NaN readings are skipped, so the stored hours and the demo clock keep their last
            // valid value.
            if (!Double.IsNaN(data.OperatingHours))
            {
                if (data.OperatingHours != _OperatingHours)
                {
                    _OperatingHours = data.OperatingHours;
                    CConfiguration.Instance.Statistics.SetCumulativeOperationTime(_OperatingHours);

                    //Check for remaining dem o time only if necessary
                    if (_DemoActive && !_AllLicensed)
                    {
                        CheckElapsedDemoTime();
                    }
                }
            }
        }

        /// <summary>
        /// Update demo warning leve if the time is almost over.
        /// </summary>
        private void CheckElapsedDemoTime()
        {
            // Example: start 100.0 and hours 125.3 give 41 − 25.3 = 15.7, truncated to 15 hours
            // left; at hours 140.2 the value is 0.8, truncated to 0, and the demo ends.
            _DemoTimeLeft = (int)Math.Truncate(40.0 +  1.0 - 
                            (_OperatingHours - _DemoStartTime));
            if (_DemoTimeLeft <= 0)
            {
                // Level 8 marks the end; DemoEnded is sent and the demo flag cleared, which stops
                // further checks from OnSensorDataChanged.
                _NewWarningLevel = 8;
                _WarningLevel = _NewWarningLevel;
                NotifyLicensingChanged(CMessageLicensingChanged.EChangedReason.DemoEnded);
                _DemoActive = false;
            }
            else
            {
                // These are cascading ifs, so the last true test wins: above 30 hours gives level
                // 0, and at or below 30, 20, 10, 8, 6, 4 and 2 hours gives levels 1 to 7.
                if (_DemoTimeLeft > 30)
                {
                    _NewWarningLevel = 0;
                }
                if (_DemoTimeLeft <= 30)
                {
                    _NewWarningLevel = 1;
                }
                if (_DemoTimeLeft <= 20)
                {
                    _NewWarningLevel = 2;
                }
                if (_DemoTimeLeft <= 10)
                {
                    _NewWarningLevel = 3;
                }
                if (_DemoTimeLeft <= 8)
                {
                    _NewWarningLevel = 4;
                }
                if (_DemoTimeLeft <= 6)
                {
                    _NewWarningLevel = 5;
                }
                if (_DemoTimeLeft <= 4)
                {
                    _NewWarningLevel = 6;
                }
                if (_DemoTimeLeft <= 2)
                {
                    _NewWarningLevel = 7;
                }
                // Warns only when the level rises, so repeated readings at the same level send one
                // message.
                if (_NewWarningLevel > _WarningLevel)
                {
                    NotifyDemoExpires(_NewWarningLevel);
                }
                _WarningLevel = _NewWarningLevel;
            }
        }

        private void NotifyLicensingChanged(CMessageLicensingChanged.EChangedReason p_LicensesChangedReason)
        {
            CDispatcher.Instance.SendMessageAsync(new CMessageLicensingChanged(this, p_LicensesChangedReason)).Synchronize();
        }

        private void NotifyDemoExpires(int p_TimeLeft)
        {
            var message = new CMessageDemoTimeWarning(this, p_TimeLeft);
            CDispatcher.Instance.SendMessageAsync(message).Synchronize();
        }
    }
}
