using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using log4net;

namespace CyleNor.Core.Platform
{
    // <summary>Location of files</summary>
    public enum EFileLocation
    {
        Local               = 1,
        SharedFolder        = 2,
        MemoryStick         = 4,
        NoLocation          = 5,

    }

    // <summary>States of the start-up sequence</summary>
    public enum EStartState
    {
        Undefined = 0,
        Launch = 1,
        Initialization = 2,
        CyleNor = 3,
        Subsystems = 4,
        ExceptionManager = 5,
        Configuration = 6,
        LicenseManager = 7,
        LocalizationManager = 8,
        Messaging = 9,
        IconFactory = 10,
        MainApplication = 11,
        Completed = 12,
    }

    public interface IPlatform
    {
        /// <summary>
        /// Single place to document the form of the logging framework which is
        /// actually being used under this platform "personality".
        /// </summary>
        log4net.ILog Logger { get; }

        /// <summary>
        /// Profile name, actually being used under this platform "personality".
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Mono platform or not
        /// </summary>
        bool IsMono { get; }

        /// <summary>
        /// Whether platform checks licenses on startup or not
        /// </summary>
        bool CheckLicansesAtStartup { get; }

        /// <summary>
        /// Whether opening a project from outside the GuiClient can be performed or not
        /// </summary>
        bool ProjectsCanBeChangedFromOutside { get; }


        /// <summary>
        /// EdgeDetection is available in this platform
        /// </summary>
        bool EdgeDetectionEnabled { get; }

        /// <summary>
        /// Brightness of display expressed in percent 0-100%
        /// </summary>
        int DisplayBrightness { get; set; }

        /// <summary>
        /// Power management is done by application or by the OS (Windows Embedded)
        /// </summary>
        bool PowerManagementByApplication { get; }

        /// <summary>
        /// Current battery charge value (1-100%)
        /// </summary>
        int BatteryLevel { get; }

        /// <summary>
        /// Is the battery operated device connected with
        /// power via Ac adapter or docking station?
        /// </summary>
        bool PowerLine { get; }

        /// <summary>Absolute x position of labels</summary>
        int LabelOffsetX { get; }

        /// <summary>Absolute x position of target symbol</summary>
        int SymbolOffsetX { get; }

        /// <summary>Absolute y position of target symbol</summary>
        int SymbolOffsetY { get; }

        /// <summary>Height of header panel for a keyboard containing toolbar</summary>
        int PanelOffset { get; }

        /// <summary>
        /// Fixed location of settings-file
        /// </summary>
        string UserSettingsLocation { get; }

        /// <summary>Indicates an available memory stick on target platform</summary>
        bool HasMemoryStick { get; }

        /// <summary>Dev name of memory stick on target platform</summary>
        string DevMemoryStick { get; }

        /// <summary>MountPoint of memory stick on target platform</summary>
        string MemoryStickMountPoint { get; }

        /// <summary>Shared folder dir</summary>
        string SharedFolder { get; }


        bool IsOverlayToBePainted(bool p_CrosshairChanged, bool p_ButtonsChanged);

        /// <summary>Is this device multitouch capable</summary>
        bool IsMultiTouchReady { get; }


        /// <summary>Checks whether a live view window can be drawn separately from main window or not</summary>
        bool HasLiveWindow { get; }

        /// <summary>
        /// Enables or disables the right click via a long press
        /// on the touch display.
        /// </summary>
        ///<param name="p_Enabled">true = enable</param>
        void SetRightClickEmulator(bool p_Enabled, Form p_Form);

        /// <summary>
        /// Checks whether a Shutdown (or reboot) should be performed
        /// </summary>
        /// <returns>Shutdown should be performed (or not)</returns>
        bool CheckShutdown();

        /// <summary>
        /// This methode should be called once during startup.
        /// No other instances will be allowed if one instance is still existing.
        /// A warning will be sent and the startup sequence will be aborted.
        /// </summary>
        void EnsureUniqueExecution();

        /// <summary>
        /// Opens a window on the 3rd display to show the camera's live image
        /// while setting up the camera.
        /// This is necessary on systems which do not have an overlay engine
        /// or which do not allow to draw directly in the camera's frame buffer.
        /// This function is not supported on single-display systems obviously.
        /// </summary>
        void OpenLiveWindow();

        /// <summary>
        /// Draws the (atlas) camera's live image in the frame buffer. This again is necessary
        /// on systems which can not draw overlays in another device's frame buffer.
        /// On other systems (e.g. atlas) this function does nothing.
        /// </summary>
        /// <param name="p_Image">Image with live view property</param>
        void PaintLiveImage(Bitmap p_Image);

        /// <summary>
        /// Paints the overlay on the primary monitor. On Windows Mobile (atlas)
        /// the primary display is the camera's display and the overlay is drawn
        /// by the camera's overlay engine. On other systems the overlay is drawn
        /// transparently in a window on the primary monitor.
        /// </summary>
        /// <param name="p_Image">Image with overlay</param>
        void PaintOverlay(Bitmap p_Image);

        /// <summary>
        /// Starts touch screen calibration tool in a separate process and
        /// wait for it's termination. Primary output is written to a log file.
        /// </summary>
        void TouchScreenCalibrate();



        /// <summary>
        /// Stops calibration which is running and reset to device defaults.
        /// </summary>
        void TouchScreenReset();



        /// <summary>
        /// copies alrinor 3dd related files shared folder target path and unmounts
        /// memory folder.
        /// </summary>
        void ExportSharedFolder();



        /// <summary>
        /// mounts shared folder and mkdir 3dd folder for target import/export,
        /// if not already exist.
        /// </summary>
        void MountSharedFolder();



        /// <summary>
        /// deletes and reinitiates shared folder target import/export folder.
        /// </summary>
        void ResetSharedFolder();



        int GetSharedFolderUse();
        int GetProjectFolderUse();



        /// <summary>
        /// return absolute dir path for alrinor specific import/export
        /// accorrding given location.
        /// </summary>
        /// <param name="p_Location"> absolute import/export path</param>
        /// <returns></returns>
        string GetImportExportPath(EFileLocation p_Location);



        /// <summary>
        /// mounts memory stick, and creates import/export folder if not already exists.
        /// </summary>
        void MountMemoryStick();



        /// <summary>
        /// unmounts memory stick and goes to standby mode
        /// </summary>
        void UnmountMemoryStick();



        
        bool IsMemoryStickMounted();



        /// <summary>
        /// check for a new version in update path and get path and version
        /// </summary>
        /// <param name="p_Location"> contains update path if update path is at memory stick;
        /// if no memory stick update path is in sharedFolder path</param>
        /// <param name="p_IncludeMassStorage">should a connected mass storage device (e.g. USB stick) be considered</param>
        /// <param name="p_UpdatePath">absolute path to the new updates</param>
        /// <returns>version number as string in the format w.x.y</returns>
        string GetNewVersion(bool p_IncludeMassStorage, out EFileLocation p_Location, string p_UpdatePath);



        /// <summary>
        /// change the version to version which should be found in given
        /// location
        /// </summary>
        /// <param name="p_CurrVersion">current version number</param>
        /// <param name="p_NewVersion">new version number</param>
        /// <param name="p_Location"></param>
        /// <param name="p_UpdatePath">absolute path to the new updates</param>
        void ChangeVersion(string p_CurrVersion, string p_NewVersion,
                          EFileLocation p_Location, string p_UpdatePath);



        /// <summary>
        /// Create versioninfo and postupdate.xml versionsinfo file
        /// </summary>
        /// <param name="p_PreviousVersion"></param>
        /// <param name="p_NewVersion"></param>
        void CompleteSwUpdate(string p_PreviousVersion, string p_NewVersion);



        /// <summary>
        /// platform file to device version file
        /// </summary>
        void DeployPlatformSettings();


        /// <summary>
        /// Name of the versioninformation filename where 
        /// the appliations and their versions are listed
        /// First file will be searched in BinDir, than in StateDir
        /// </summary>
        string VersionInfoFile {get;}



        /// <summary>
        /// Read the current platform version from platform 'Version.txt' file.
        /// </summary>
        /// <returns>potentially empty string</returns>
        string GetPlatformVersion();



        /// <summary>
        /// Read the active version of an application from VersionInfo file
        /// </summary>
        /// <param name="p_Application">identifier in the device's versioninfo</param>
        /// <returns>current version number</returns>
        string GetCurrentVersionInfo(string p_Application);



        /// <summary>
        /// Replaces the platform fonts files from the given folder
        /// </summary>
        /// <param name="p_FileLocation">memory stick or shared folder</param>
        /// <param name="p_SourceDir">folder containing the fonts together with their md5 sums</param>
        /// <param name="p_FontExtension">extensions of the font files</param>
        void UpdateFonts(EFileLocation p_FileLocation, string p_SourceDir, string p_FontExtension);



        /// <summary>
        /// Read the version of an application from DesiredVersionInfo
        /// </summary>
        /// <param name="p_Application">identifier in the device's versioninfo</param>
        /// <returns>selected version number</returns>
        string GetDesiredVersionInfo(string p_Application);



        /// <summary>
        /// Read the backup version of an application from VersionInfo file (rollback information)
        /// </summary>
        /// <param name="p_Application">identifier in the device's versioninfo</param>
        /// <returns>backup version number</returns>
        string GetRollbackVersionInfo(string p_Application);



        void RepairVersionInfo();



        /// <summary>
        /// update versionInfo file with a new current version and a backup version for rollback.
        /// </summary>
        /// <param name="p_Application">identifier in the device's versioninfo</param>
        /// <param name="p_NewVersion">new available package version</param>
        /// <param name="p_RollbackVersion">current installed package version</param>
        void SetVersionInfo(string p_Application, string p_NewVersion, string p_RollbackVersion);

        /// <summary>
        /// update versionInfo file with a new desired version for rollback.
        /// </summary>
        /// <param name="p_Application">identifier in the device's versioninfo</param>
        /// <param name="p_CurrVersion">new available package version</param>
        void SetVersionInfo(string p_Application, string p_CurrVersion);

        /// <summary>
        /// change current version number to rollback version number,
        /// but keep in mind the the higher version still exists, which was replaced previously
        /// </summary>
        void Rollback();



        /// <summary>
        /// Check minimum required platform version for new application to be installed.
        /// </summary>
        /// <returns>New software update is/isn't allowed</returns>
        bool CheckPlatformRequirement();



        /// <summary>
        /// upgrade targeted platform version.
        /// </summary>
        /// <returns>latest available version number of platform upgrade</returns>
        string GetNewPlatformVersion(EFileLocation p_Location, string p_UpdateDir, out string p_Version);



        /// <summary>
        /// check if file can be found under given location.
        /// </summary>
        /// <param name="p_FileLocation"></param>
        /// <param name="p_FullFileName"></param>
        /// <returns></returns>
        bool FileExists(EFileLocation p_FileLocation, string p_FullFileName);



        /// <summary>
        /// update texts file under from shared folder or usb stick.
        /// </summary>
        /// <param name="p_FileLocation"></param>
        /// <returns></returns>
        bool UpdateTextsFile(EFileLocation p_FileLocation, string p_FullFileName, string p_DestFileName);



        /// <summary>
        /// depending on file type this function updates the current platform
        /// with a new platform image or an update rootzip-package from a spdefined location.
        /// </summary>
        /// <param name="p_Location">file location</param>
        /// <param name="p_SourceFile">full file name with path</param>
        /// <returns></returns>
        bool UpdatePlatform(EFileLocation p_Location, string p_SourceFile);



        /// <summary>
        /// Set the current date and time
        /// </summary>
        /// <param name="p_DateTime">Date and time to be set</param>
        void SetDateTime(System.DateTime p_DateTime);



        /// <summary>
        /// Get the current date and time
        /// </summary>
        /// <returns>Date and time read from device</returns>
        System.DateTime GetDateTime();



        /// <summary>
        /// Enables the USBNet port: TSFlex/MELog/GRZ80: usb0/10.0.0.1
        /// If the iface is available and up two files are written:
        ///  -active interface \var\state\3dd\WlanDetection
        ///  -print last 20 lines /etc/ppp/wvdial.log to \var\state\3dd\WlanDetectionLog
        /// </summary>
        /// <returns>true=OK false=TimeOut</returns>
        bool EnableUsbHostNet();



        /// <summary>
        /// Check whether the USBHostMode is enabled.
        /// USBNetMode = com.socket.android (Hub12)
        /// USBHostMode = net.dynalink.android (Sensor)
        /// </summary>
        /// <returns>true = enabled</returns>
        bool IsUsbHostModeEnabled();



        /// <summary>
        /// Read and return the Wlan interfaces.
        /// </summary>
        /// <returns>String array containing the Wlan adapter names</returns>
        string[] GetWlanInterfaces();



        /// <summary>
        /// Enables the Hub12 Wlan-Net: wlan0/wlan1
        /// If the iface is available and up two files are written:
        ///  -active interface \var\state\3dd\WlanDetection
        ///  -print last 20 lines /DataBase/Camera/wifi_monitor.log to \var\state\3dd\WlanDetectionLog
        /// </summary>
        /// <param name="p_AdapterName">Name of the adapter to use</param>
        /// <param name="p_Essid">ESSID of the sensor to connect WLAN</param>
        /// <param name="p_Channel">Channel to use for connection</param>
        /// <param name="p_SensorIp">RNDIS IP of the sensor to connect</param>
        /// <returns>true=OK false=TimeOut</returns>
        bool EnableWlan(string p_AdapterName, string p_Essid, int p_Channel, string p_SensorIp);



        /// <summary>
        /// Disable USBNet.
        /// Check active adapter:
        ///  -if wlan adapater call DisableWlan()
        ///  For the different device in the field:
        ///  -TSflex usb0
        ///  -MELog  usb0
        ///  -GRZ80  usb0
        ///  -Hub12  usbnet
        ///  -ATLAS  plat0
        ///  Check for each if the interface is still active and bring them down.
        /// </summary>
        /// <returns>True=OK false=TimeOut</returns>
        bool DisableUsbNet();



        /// <summary>
        /// Disable Wlan and stop wpa_supplicant to stop to search for connetions
        /// </summary>
        /// <returns>True=OK false=TimeOut</returns>
        bool DisableWlan();



        /// <summary>
        /// Check connection within a timeout by sending 2 pings with a 1s timeout to the RNDIS IP of the SD.
        /// A connection to the RNDIS IP is a mandatory requirement for establishing further network communication.
        /// </summary>
        /// <param name="p_SensorRndisIp"> RNDIS IP of the sensor to be reached</param>
        /// <param name="p_CheckDefaultGateway">Check ip forwarding via gateway</param>
        /// <returns>True=Ipaddress reachable, False=Ipaddress not reachable</returns>
        bool CheckRndisIP(string p_SensorRndisIp, bool p_CheckDefaultGateway);



        /// <summary>
        /// Check whether the given host is reachable via ICMP.
        /// If not everything should be restored to the default state.
        /// </summary>
        /// <param name="p_Host">Host to check e.g. the DNS server</param>
        /// <returns>True=Ipaddress reachable, False=Ipaddress not reachable</returns>
        bool IsReachable(string p_Host);


        /// <summary>
        /// Create a file and send one command to the shutdown process.
        /// powerOn or shutdown
        /// </summary>
        /// <param name="p_Restart">Send powerOn or shutdown command</param>
        void Shutdown(bool p_Restart);



        /// <summary>
        /// Write a file and send the state asynchron. After n seconds a time out should be given at the platform layer.
        /// </summary>
        /// <param name="p_State">state of the start-up sequence</param>
        void SetState(EStartState p_State);

         
        /// <summary>
        /// Read the state file
        /// </summary>
        /// <returns>state of the start-up sequence</returns>
        EStartState GetState();



        void CreateSyncFile();



        void DeleteSyncFile();



        bool SyncFileExists();



        string StateDir { get; }



        string StateFile { get; }



        System.DateTime GetLaunchTime();



        string BinDir { get; }


        /// <summary>
        /// Read expected timings and expected completion fraction.
        /// </summary>
        /// <param name="p_TimerInterval"></param>
        /// <param name="p_CompletionFractions"></param>
        /// <returns>bool</returns>
        bool ReadIncrements(out double p_TimerInterval, out List<double> p_CompletionFractions);



        /// <summary>
        /// Store actually values for later SplashScreen usage
        /// </summary>
        /// <param name="p_ActualTicks"></param>
        /// <param name="p_ElapsedMs"></param>
        void StoreIncrements(int p_ActualTicks, double p_ElapsedMs, List<double> p_ActualTimes);



        /// <summary>
        /// Some systems have higher resolution, so the Splashscreen needs to be bigger to prevent
        /// rendering artifacts.
        /// </summary>
        /// <returns></returns>
        float GetDisplayScalingFactor();



        /// <summary>
        /// adjust systems display resolution.
        /// </summary>
        /// <param name="p_Dimension"></param>
        /// <returns></returns>
        int GetScaledDimension(int p_Dimension);



        /// <summary>
        /// Scale the given size according to system's display resolution.
        /// </summary>
        /// <param name="p_Size"></param>
        /// <returns>scaled new size.</returns>
        Size GetScaledSize(Size p_Size);



        /// <summary>
        /// provides a platform independent location adjustment which
        /// has been scaled according to system's display resolution.
        /// </summary>
        /// <param name="p_Location"></param>
        /// <returns></returns>
        Point GetScaledLocation(Point p_Location);



        /// <summary>
        /// Decode a JPEG buffer into a Bitmap.
        /// </summary>
        /// <param name="p_Buffer"></param>
        /// <param name="p_DataLength"></param>
        /// <returns></returns>
        Bitmap JpgDecode(byte[] p_Buffer, int p_DataLength);



        /// <summary>
        /// Encode an image into a JPEG buffer.
        /// </summary>
        /// <param name="p_Image"></param>
        /// <returns></returns>
        byte[] JpgEncode(Image p_Image);



        /// <summary>
        /// Release all used resources.
        /// </summary>
        void Stop();
    }
}
