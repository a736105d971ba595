using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.Configuration
{
    /// <summary>
    /// Settings the user chooses (units, language, texts, folders, last values).
    /// Kept in an XML file in the platform's user settings location.
    /// </summary>
    public class CUserSettings
    {
        #region private members

        private const string _FileName = "./CyleNor.Core.Configuration.UserSettings.xml";
        private const int _FreeTextCount = 4;

        // Localization
        private string _Language;
        private EUnitDistance _UnitDistance;
        private EUnitAngle _UnitAngle;
        private EUnitSlope _UnitSlope;
        private EDecimalSeparator _DecimalSeparator;
        private EHorizon _Horizon;
        private ETimeFormat _TimeFormat;

        // Operation
        private EAssistant _Assistant;
        private ESnapRadius _SnapRadius;
        private EWlan _Wlan;
        private string[] _FreeText;

        // Folders
        private string _ProjectRootPath;
        private string _ImportPath;
        private string _ExportPath;
        private string _UpdatePath;
        private string _LicensePath;

        // Import / Export
        private EImpExpFormat _ImpExpFormat;
        private EImpExpSeparator _ImpExpSeparator;
        private double _FirstPointEast;
        private double _FirstPointNorth;
        private double _FirstPointHeight;

        // Projector
        private double _ProjectorGridDx;
        private double _ProjectorGridDy;
        private double _ProjectorGridXShift;
        private double _ProjectorGridYShift;

        // Viewfinder
        private double _CustomVerticalOffset;
        private double _CustomRulerOffset;

        // Languages offered by the localization, in menu order
        private List<string> _Languages = new List<string>();

        private static string _SettingsFileName;

        #endregion

        #region public properties

        /// <summary>
        /// Language code of the texts.
        /// </summary>
        public string Language
        {
            get { return _Language; }
            set { _Language = value; }
        }

        /// <summary>
        /// Unit of distances.
        /// </summary>
        public EUnitDistance UnitDistance
        {
            get { return _UnitDistance; }
            set { _UnitDistance = value; }
        }

        /// <summary>
        /// Unit of angles.
        /// </summary>
        public EUnitAngle UnitAngle
        {
            get { return _UnitAngle; }
            set { _UnitAngle = value; }
        }

        /// <summary>
        /// Unit of slopes.
        /// </summary>
        public EUnitSlope UnitSlope
        {
            get { return _UnitSlope; }
            set { _UnitSlope = value; }
        }

        /// <summary>
        /// Decimal separator.
        /// </summary>
        public EDecimalSeparator DecimalSeparator
        {
            get { return _DecimalSeparator; }
            set { _DecimalSeparator = value; }
        }

        /// <summary>
        /// Vertical angle convention.
        /// </summary>
        public EHorizon Horizon
        {
            get { return _Horizon; }
            set { _Horizon = value; }
        }

        /// <summary>
        /// Time format.
        /// </summary>
        public ETimeFormat TimeFormat
        {
            get { return _TimeFormat; }
            set { _TimeFormat = value; }
        }

        /// <summary>
        /// Show assistant popups?
        /// </summary>
        public EAssistant Assistant
        {
            get { return _Assistant; }
            set { _Assistant = value; }
        }

        /// <summary>
        /// Step of the snap radius slider.
        /// </summary>
        public ESnapRadius SnapRadius
        {
            get { return _SnapRadius; }
            set { _SnapRadius = value; }
        }

        /// <summary>
        /// Was the sensor last connected over WLAN?
        /// </summary>
        public EWlan Wlan
        {
            get { return _Wlan; }
            set { _Wlan = value; }
        }

        /// <summary>
        /// The welcome texts shown on the startup panel.
        /// </summary>
        public string[] FreeText
        {
            get { return _FreeText; }
            set { _FreeText = value; }
        }

        /// <summary>
        /// Folder of the project folders.
        /// </summary>
        public string ProjectRootPath
        {
            get { return _ProjectRootPath; }
            set { _ProjectRootPath = value; }
        }

        /// <summary>
        /// Import folder, relative to the shared folder or the file location if not rooted.
        /// </summary>
        public string ImportPath
        {
            get { return _ImportPath; }
            set { _ImportPath = value; }
        }

        /// <summary>
        /// Export folder, relative to the file location if not rooted.
        /// </summary>
        public string ExportPath
        {
            get { return _ExportPath; }
            set { _ExportPath = value; }
        }

        /// <summary>
        /// Folder of software updates, relative to the file location.
        /// </summary>
        public string UpdatePath
        {
            get { return _UpdatePath; }
            set { _UpdatePath = value; }
        }

        /// <summary>
        /// Folder of license files, relative to the file location if not rooted.
        /// </summary>
        public string LicensePath
        {
            get { return _LicensePath; }
            set { _LicensePath = value; }
        }

        /// <summary>
        /// Coordinate order of imported and exported files.
        /// </summary>
        public EImpExpFormat ImpExpFormat
        {
            get { return _ImpExpFormat; }
            set { _ImpExpFormat = value; }
        }

        /// <summary>
        /// List separator of imported and exported files.
        /// </summary>
        public EImpExpSeparator ImpExpSeparator
        {
            get { return _ImpExpSeparator; }
            set { _ImpExpSeparator = value; }
        }

        /// <summary>
        /// East coordinate of the first measured point [m].
        /// </summary>
        public double FirstPointEast
        {
            get { return _FirstPointEast; }
            set { _FirstPointEast = value; }
        }

        /// <summary>
        /// North coordinate of the first measured point [m].
        /// </summary>
        public double FirstPointNorth
        {
            get { return _FirstPointNorth; }
            set { _FirstPointNorth = value; }
        }

        /// <summary>
        /// Height of the first measured point [m].
        /// </summary>
        public double FirstPointHeight
        {
            get { return _FirstPointHeight; }
            set { _FirstPointHeight = value; }
        }

        /// <summary>
        /// Spacing of the last projector grid along x [m]; negative if there is no last grid.
        /// </summary>
        public double ProjectorGridDx
        {
            get { return _ProjectorGridDx; }
            set { _ProjectorGridDx = value; }
        }

        /// <summary>
        /// Spacing of the last projector grid along y [m]; negative if there is no last grid.
        /// </summary>
        public double ProjectorGridDy
        {
            get { return _ProjectorGridDy; }
            set { _ProjectorGridDy = value; }
        }

        /// <summary>
        /// Shift of the last projector grid along x [m].
        /// </summary>
        public double ProjectorGridXShift
        {
            get { return _ProjectorGridXShift; }
            set { _ProjectorGridXShift = value; }
        }

        /// <summary>
        /// Shift of the last projector grid along y [m].
        /// </summary>
        public double ProjectorGridYShift
        {
            get { return _ProjectorGridYShift; }
            set { _ProjectorGridYShift = value; }
        }

        /// <summary>
        /// Last offset of the vertical ruler tool [m].
        /// </summary>
        public double CustomVerticalOffset
        {
            get { return _CustomVerticalOffset; }
            set { _CustomVerticalOffset = value; }
        }

        /// <summary>
        /// Last offset of the custom ruler tool [m].
        /// </summary>
        public double CustomRulerOffset
        {
            get { return _CustomRulerOffset; }
            set { _CustomRulerOffset = value; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Saves the object to XML file.
        /// </summary>
        public void Save()
        {
            FileStream l_TargetStream;

            l_TargetStream = new FileStream(_SettingsFileName, FileMode.Create);
            try
            {
                XmlSerializer l_Serializer = new XmlSerializer(typeof(CUserSettings));
                l_Serializer.Serialize(l_TargetStream, this);
            }
            finally
            {
                l_TargetStream.Close();
            }
        }

        /// <summary>
        /// Loads the user configuration. Creates default setting if config file missing or corrupted.
        /// </summary>
        /// <param name="p_SettingsPath">Configuration path.</param>
        /// <returns>User configuration object.</returns>
        public static CUserSettings LoadSettings(string p_SettingsPath)
        {
            CUserSettings l_UserSettings = null;
            _SettingsFileName = Path.Combine(p_SettingsPath, _FileName);

            if (File.Exists(_SettingsFileName) == true)
            {
                FileStream l_FileStream = new FileStream(_SettingsFileName, FileMode.Open);
                try
                {
                    XmlSerializer l_Serializer = new XmlSerializer(typeof(CUserSettings));
                    XmlReaderSettings l_ReaderSettings = new XmlReaderSettings();
                    l_ReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                    l_ReaderSettings.XmlResolver = null;
                    l_UserSettings = (CUserSettings)l_Serializer.Deserialize(XmlReader.Create(l_FileStream, l_ReaderSettings));

                    return l_UserSettings;
                }
                catch
                {
                    // create default settings
                }
                finally
                {
                    l_FileStream.Close();
                }
            }

            return l_UserSettings ?? Create();
        }

        /// <summary>
        /// Writes the factory user settings file into the given folder.
        /// </summary>
        /// <param name="p_Path">Folder of the settings file.</param>
        public static void GenerateFactorySettings(string p_Path)
        {
            _SettingsFileName = Path.Combine(p_Path, _FileName);

            CUserSettings l_UserSettings;

            l_UserSettings = new CUserSettings();

            // Set default components.
            l_UserSettings.ToFactoryDefault();
            l_UserSettings.Save();
        }

        /// <summary>
        /// Sets the languages offered by the localization, in the order of the language lists.
        /// </summary>
        /// <param name="p_Languages">The language codes.</param>
        public void SetLanguages(List<string> p_Languages)
        {
            _Languages = p_Languages;
        }

        public void ToFactoryDefault()
        {
            _Language = "en";
            _UnitDistance = EUnitDistance.Meter;
            _UnitAngle = EUnitAngle.BACON;
            _UnitSlope = EUnitSlope.PERCENT;
            _DecimalSeparator = EDecimalSeparator.Point;
            _Horizon = EHorizon.STANDARD;
            _TimeFormat = ETimeFormat.Format24hh;

            _Assistant = EAssistant.On;
            _SnapRadius = ESnapRadius.Medium;
            _Wlan = EWlan.No;
            _FreeText = new string[_FreeTextCount];
            for (int l_I = 0; l_I < _FreeTextCount; l_I++)
            {
                _FreeText[l_I] = String.Empty;
            }

            _ProjectRootPath = "projects";
            _ImportPath = "Import";
            _ExportPath = "Export";
            _UpdatePath = "Update";
            _LicensePath = "License";

            _ImpExpFormat = EImpExpFormat.EastNorthHeight;
            _ImpExpSeparator = EImpExpSeparator.Semicolon;
            _FirstPointEast = 250.0;
            _FirstPointNorth = 450.0;
            _FirstPointHeight = 650.0;

            _ProjectorGridDx = -1.0;
            _ProjectorGridDy = -1.0;
            _ProjectorGridXShift = 0.0;
            _ProjectorGridYShift = 0.0;

            _CustomVerticalOffset = 0.0;
            _CustomRulerOffset = 0.0;
        }

        #endregion

        #region change handlers

        // Menu option change handlers (MenuOptionChangeHandler): the new option index is the new
        // value. Each stores and saves the value; a changed language or unit is announced so the
        // views show the texts and values anew.

        public bool ChangedLanguage(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
        {
            if (p_NewOptionIndex >= 0 && p_NewOptionIndex < _Languages.Count && _Language != _Languages[p_NewOptionIndex])
            {
                _Language = _Languages[p_NewOptionIndex];
                Save();
                NotifyLocalizationChanged();
            }
            return true;
        }

        public bool ChangedUnitDistance(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
        {
            ChangeUnitDistance((EUnitDistance)p_NewOptionIndex);
            return true;
        }

        public bool ChangedUnitAngle(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
        {
            ChangeUnitAngle((EUnitAngle)p_NewOptionIndex);
            return true;
        }

        public bool ChangedUnitSlope(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
        {
            ChangeUnitSlope((EUnitSlope)p_NewOptionIndex);
            return true;
        }

        public bool ChangedDecimalSeparator(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
        {
            if (_DecimalSeparator != (EDecimalSeparator)p_NewOptionIndex)
            {
                _DecimalSeparator = (EDecimalSeparator)p_NewOptionIndex;
                Save();
                NotifyLocalizationChanged();
            }
            return true;
        }

        public bool ChangedHorizon(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
        {
            if (_Horizon != (EHorizon)p_NewOptionIndex)
            {
                _Horizon = (EHorizon)p_NewOptionIndex;
                Save();
                NotifyLocalizationChanged();
            }
            return true;
        }

        public bool ChangedTimeFormat(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
        {
            if (_TimeFormat != (ETimeFormat)p_NewOptionIndex)
            {
                _TimeFormat = (ETimeFormat)p_NewOptionIndex;
                Save();
                NotifyLocalizationChanged();
            }
            return true;
        }

        public bool ChangedAssistant(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
        {
            _Assistant = (EAssistant)p_NewOptionIndex;
            Save();
            return true;
        }

        public bool ChangedImpExpFormat(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
        {
            _ImpExpFormat = (EImpExpFormat)p_NewOptionIndex;
            Save();
            return true;
        }

        public bool ChangedImpExpSeparator(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
        {
            _ImpExpSeparator = (EImpExpSeparator)p_NewOptionIndex;
            Save();
            return true;
        }

        /// <summary>
        /// Sets, saves and announces a new distance unit.
        /// </summary>
        public void ChangeUnitDistance(EUnitDistance p_Unit)
        {
            if (_UnitDistance != p_Unit)
            {
                _UnitDistance = p_Unit;
                Save();
                NotifyLocalizationChanged();
            }
        }

        /// <summary>
        /// Sets, saves and announces a new angle unit.
        /// </summary>
        public void ChangeUnitAngle(EUnitAngle p_Unit)
        {
            if (_UnitAngle != p_Unit)
            {
                _UnitAngle = p_Unit;
                Save();
                NotifyLocalizationChanged();
            }
        }

        /// <summary>
        /// Sets, saves and announces a new slope unit.
        /// </summary>
        public void ChangeUnitSlope(EUnitSlope p_Unit)
        {
            if (_UnitSlope != p_Unit)
            {
                _UnitSlope = p_Unit;
                Save();
                NotifyLocalizationChanged();
            }
        }

        #endregion

        #region private methods

        private static CUserSettings Create()
        {
            CUserSettings l_UserSettings;

            l_UserSettings = new CUserSettings();

            // Set default components.
            l_UserSettings.ToFactoryDefault();

            l_UserSettings.Save();

            return l_UserSettings;
        }

        private void NotifyLocalizationChanged()
        {
            if (CDispatcher.Instance != null)
            {
                CDispatcher.Instance.SendMessageAsync(new CMessageLocalizationChanged(this));
            }
        }

        #endregion
    }
}
