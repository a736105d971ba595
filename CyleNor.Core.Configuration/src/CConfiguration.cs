/*
 * Holds the process-wide configuration. Create builds the single instance and registers the error
 * tables. Delete optionally powers off, stops the platform, unregisters the tables and clears the
 * instance. The private constructor creates the platform first, then the colors and the
 * application table. It loads system settings from the assembly folder and user settings from the
 * platform, then loads statistics from a path built from the shared folder and the user settings.
 * Instance is null until Create and again after Delete. GetApplicationInfo maps an application ID
 * to the CApplicationInfo used to load that application.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Platform;
using log4net;

namespace CyleNor.Core.Configuration
{
    /// <summary>
    /// Central singleton class for creating and accessing configurable settings
    /// </summary>
    public class CConfiguration
    {
        /// <summary>
        /// Set only by Create and cleared by Delete.
        /// </summary>
        static CConfiguration _Instance;

        #region Fields
        private readonly CConfiguredColors _Colors;
        private readonly CUserSettings _UserSettings;
        private readonly CSystemSettings _SystemSettings;
        private readonly IPlatform _Platform;
        private readonly CStatistics _Statistics;
        private bool _PowerOffOnShutdown = false;
        private Dictionary<string, CApplicationInfo> _AppInfoTable;
        #endregion

        #region Properties

        /// <summary>
        /// The singleton instance of the COnfiguration instance
        /// </summary>
        public static CConfiguration Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// The user settings in the configuration
        /// </summary>
        public CUserSettings UserSettings
        {
            get { return _UserSettings; }
        }

        /// <summary>
        /// The system settings in the configuration
        /// </summary>
        public CSystemSettings SystemSettings
        {
            get { return _SystemSettings; }
        }

        /// <summary>
        /// Reference to the platform that the software is running on
        /// </summary>
        public IPlatform Platform
        {
            get { return _Platform; }
        }

        /// <summary>
        /// Statistics about usage of the control unit
        /// </summary>
        public CStatistics Statistics
        {
            get { return _Statistics; }
        }

        /// <summary>
        /// Set to true to have the system be powered off when shutting down
        /// </summary>
        public bool PowerOffOnShutdown
        {
            get { return _PowerOffOnShutdown; }
            set { _PowerOffOnShutdown = value; }
        }

        /// <summary>
        /// The version string
        /// </summary>
        public string Version
        {
            // Reads the version of the executing assembly, which the constructor also stamps into
            // the statistics.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Checks whether this version is a prerelease version
        /// </summary>
        public bool IsBetaVersion
        {
            get
            {
                return false;
            }
        }
        #endregion

        private CConfiguration()
        {
            // The platform must exist first: InitApplicationInfoTable reads its Name, and the user
            // settings and statistics paths come from it.
            _Platform = CPlatformFactory.CreatePlatform(true);
            _Colors = new CConfiguredColors();
            InitApplicationInfoTable();

            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The check ignores case. An assembly folder such as C:\Temp\Bin, or one containing
            // "shadow", is replaced by an empty string before it is passed to
            // CSystemSettings.LoadSettings.
            if (string.IsNullOrEmpty(path) || path.ToLower().Contains("shadow") || path.ToLower().Contains("temp")) path = string.Empty;

            _SystemSettings = CSystemSettings.LoadSettings(path);
            _UserSettings = CUserSettings.LoadSettings(_Platform.UserSettingsLocation);

            // prefix statistics with SharedFolder path
            string statisticsPath = _UserSettings.UpdatePath;

            if (!String.IsNullOrEmpty(_Platform.SharedFolder))
            {
                // Path.Combine joins the shared folder and UpdatePath, so "\Shared" and "stats"
                // give "\Shared\stats"; if UpdatePath is already rooted it is returned unchanged.
                statisticsPath = Path.Combine(_Platform.SharedFolder, statisticsPath);
            }

            ILog logger = LogManager.GetLogger("Platform");
            logger.Debug(String.Format("Load Statistics from {0}, enabled={1}", statisticsPath, _SystemSettings.EnableSystemdiagnostics));

            // EnableSystemdiagnostics decides whether statistics are read from and saved to disk
            // or only kept in memory.
            _Statistics = CStatistics.Load(statisticsPath, _SystemSettings.EnableSystemdiagnostics);
            _Statistics.SetCuVersions(Version, _Platform.GetPlatformVersion());
        }

        /// <summary>
        /// Create the application structure instances
        /// </summary>
        public static void Create()
        {
            // The instance is assigned before the error tables are registered. Reading this unit's
            // CInternalErrorMessageTable.Instance creates the table on first use, which registers
            // its mapping with CExceptionManager.
            _Instance = new CConfiguration();
            CExceptionManager.Instance.RegisterTable(CInternalErrorMessageTable.Instance);
            CExceptionManager.Instance.RegisterTable(CyleNor.Core.Platform.CInternalErrorMessageTable.Instance);
        }

        /// <summary>
        /// Delete the application structure instances
        /// </summary>
        public static void Delete()
        {
            // Delete requires a prior Create because it reads _Instance directly. The platform is
            // shut down only when PowerOffOnShutdown was set, and it is stopped in every case.
            if (_Instance._PowerOffOnShutdown)
                _Instance.Platform.Shutdown(false);

            _Instance.Platform.Stop();

            // Tables are unregistered in the reverse order of their registration in Create.
            CExceptionManager.Instance.UnregisterTable(CyleNor.Core.Platform.CInternalErrorMessageTable.Instance);
            CExceptionManager.Instance.UnregisterTable(CInternalErrorMessageTable.Instance);
            _Instance = null;
        }

        #region Public Methods

        /// <summary>
        /// Returns a color referenced by a color ID
        /// </summary>
        /// <param name="p_Id">The color ID - see CColorID</param>
        /// <returns>The color referenced by the color ID</returns>
        public Color GetColor(int p_Id)
        {
            // Throws SystemException for an ID that is not in the factory table built by
            // CConfiguredColors.
            return _Colors.GetColor(p_Id);
        }
		
		public CApplicationInfo GetApplicationInfo(string p_ApplicationID)
		{
			CApplicationInfo appInfo;
			
			// Keys use the default case-sensitive comparer: "DISTO" is found, while "disto" throws
			// CExceptionConfiguration with error 10601 (IdeConfigError).
			if (! _AppInfoTable.TryGetValue(p_ApplicationID, out appInfo))
                throw new CExceptionConfiguration(ID.Id, ID.IdeConfigError, null);
			
			return appInfo;
		}
        #endregion

        #region Private Methods
		
		private void InitApplicationInfoTable()
		{
			// Each key maps to a namespace, an application type and a view type; Add throws on a
			// duplicate key, so every ID must be unique.
			_AppInfoTable = new Dictionary<string, CApplicationInfo>();			
			_AppInfoTable.Add("DISTO", 
                              new CApplicationInfo("CyleNor.Application.Disto", 
			                                       "CAppDisto",
			                                       "CDistoAppViewND"));
			
			_AppInfoTable.Add("AREAVOL", 
                              new CApplicationInfo("CyleNor.Application.AreaVol", 
			                                       "CAppAreaVol",
			                                       "CAreaVolAppViewND"));
			
			_AppInfoTable.Add("VIEWFINDER",
                              new CApplicationInfo("CyleNor.Application.Viewfinder", 
			                                       "CAppViewfinder",
			                                       "CViewfinderAppView"));
			
			_AppInfoTable.Add("PROJECTMANAGER",
                              new CApplicationInfo("CyleNor.Application.ProjectManager", 
			                                       "CAppProjectManager",
			                                       "CProjectManagerAppView"));
			
			_AppInfoTable.Add("TOOLKIT",
                              new CApplicationInfo("CyleNor.Application.Toolkit",
			                                       "CAppToolkit",
			                                       "CToolkitAppViewND"));
			
			_AppInfoTable.Add("ROOMSCAN",
                              new CApplicationInfo("CyleNor.Application.RoomScan",
			                                       "CAppRoomScan",
			                                       "CRoomScanAppViewND"));
			
			_AppInfoTable.Add("PROJECTOR",
                              new CApplicationInfo("CyleNor.Application.Projector",
			                                       "CAppProjector",
			                                       "CProjectorAppViewND"));
			
			_AppInfoTable.Add("USERCALIBRATION",
                              new CApplicationInfo("CyleNor.Application.UserCalibration",
			                                       "CAppUserCalibration",
			                                       "CUserCalibrationAppViewND"));

		    // The GSI entry is added on every platform except the one whose Name matches this
		    // literal; on that platform GetApplicationInfo("GSI") throws.
		    if (_Platform.Name != "Archos5")
		    {
                _AppInfoTable.Add("GSI",
                              new CApplicationInfo("CyleNor.Application.Gsi",
                                                   "CAppGsi",
                                                   "CGsiAppView"));
		    }
		}		
        #endregion
    }
}
