/*
 * Windows implementation of the IPlatform contract, where many members return fixed values or do
 * nothing and the real work is in networking, display scaling, JPEG conversion and registry-backed
 * state. WLAN handling runs in a set order: EnableWlan snapshots the interface's current
 * connection, connects through WlanClient and netsh, snapshots the adapter's TCP settings, then
 * moves the adapter's IPv4 address into the sensor's subnet. DisableWlan later uses those
 * snapshots and the shared _WlanInterface field to restore the earlier state. RNDIS adapters are
 * found through WMI Win32_NetworkAdapterConfiguration and re-addressed through TcpConfig, while
 * start state and progress-bar timing are stored as registry strings through CRegistryAccess.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Platform.Windows;
using Wlan = CyleNor.Core.Platform.Windows.Wlan;
using CRegistryAccess = Skywalker.Core.Windows.CRegistryAccess;

namespace CyleNor.Core.Platform
{
  internal class CPlatformWindowsNet : IPlatform
  {
    #region attributes
    /// <summary>
    /// Static logger named after the Platform package, shared by every instance and exposed through
    /// the Logger property.
    /// </summary>
    protected static readonly log4net.ILog _Logger = log4net.LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.Platform));

    private const int ASPECTX = 0x28;
    private const int ASPECTY = 0x2A;

    /// <summary>
    /// Used only by GetDpi to open a display device context; every handle it returns must be
    /// released with DeleteDC.
    /// </summary>
    [DllImport("gdi32.dll", EntryPoint = "CreateDC",
    CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr CreateDC(string lpszDriver, string lpszDeviceName,
                                          string lpszOutput, IntPtr devMode);
    [DllImport("gdi32.dll", EntryPoint = "DeleteDC", ExactSpelling = true, SetLastError = true)]
    private static extern bool DeleteDC(IntPtr hdc);
    [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps", SetLastError = true)]
    private static extern int GetDeviceCaps(IntPtr hdc, int capindex);

    /// <summary>
    /// GetDeviceCaps index for horizontal logical pixels per inch, read by GetDpi.
    /// </summary>
    private const int LOGPIXELSX = 0x58;
    /// <summary>
    /// DPI cache shared by all instances: -1 means not read yet, and after the first GetDpi call it
    /// holds a positive value for the rest of the process.
    /// </summary>
    private static int _dpi = -1;

    private const string _Name = "Windows";

    /// <summary>
    /// Source for BatteryLevel and PowerLine, taken once in the constructor.
    /// </summary>
    private readonly PowerStatus _Power;

    private const string REG_KEY_INITIALIZATION = "Initialization";
    /// <summary>
    /// Registry value names that the progress-bar and start-state methods pass to CRegistryAccess.
    /// </summary>
    private const string REGVALUE_PB_MILISECOND_INCREMENT = "Increment";
    private const string REGVALUE_PB_PERCENTS = "Percents";
    private const string REG_KEY_STARTSTATE = "StartState";
    private const string REGVALUE_PB_CURRENT = "Current";
    private const string REGVALUE_PB_LAUNCH = "Launch";

    /// <summary>
    /// Interface this class currently drives. ConnectWlan sets it on the first connectable network
    /// and attaches the reason handler; DisableWlan detaches the handler and clears it.
    /// </summary>
    private WlanClient.WlanInterface _WlanInterface = null;
    /// <summary>
    /// Null when the constructor could not create the client; the WLAN methods check for this
    /// before use.
    /// </summary>
    private readonly WlanClient _WlanClient = null;
    /// <summary>
    /// Connection captured by EnableWlan before it connects, so DisableWlan can reconnect to it
    /// when _WlanWasConnected is true.
    /// </summary>
    private Wlan.WlanConnectionAttributes _WlanPreviousConnection;
    /// <summary>
    /// TCP settings captured after a successful connect; DisableWlan restores them, and FixWlanIp
    /// clears them when the adapter cannot be found.
    /// </summary>
    private TcpConfig _WlanPreviousTcpConfig;
    private bool _WlanWasConnected;
    /// <summary>
    /// Lazily filled by GetWlanInterfaces and never refreshed afterwards.
    /// </summary>
    private string[] _WlanInterfaceNames = null;

    /// <summary>
    /// Matched case-sensitively as prefixes of WMI adapter captions by GetNetworkAdapter.
    /// </summary>
    private string[] _RndisDriverAliases =
        { "Linux USB Ethernet/RNDIS Gadget", "Remote NDIS based Device", "USB Ethernet/RNDIS Gadget" };

    #endregion

    #region construction
    /// <summary>
    /// A failing WlanClient is only logged, so the platform still works without WLAN and
    /// _WlanClient stays null.
    /// </summary>
    internal CPlatformWindowsNet()
    {
      _Power = SystemInformation.PowerStatus;
      try {
        _WlanClient = new WlanClient();
      } catch(Exception ex) {
        _Logger.Error("Creating WlanClient failed!", ex);
      }
    }
    #endregion construction

    #region properties
    public log4net.ILog Logger
    {
      get {
        return _Logger;
      }
    }

    public string Name
    {
      get { return _Name; }
    }

    public bool IsMono
    {
      get { return false; }
    }

    public bool CheckLicansesAtStartup
    {
      get { return true; }
    }

    public bool EdgeDetectionEnabled
    {
      get { return true; }
    }

    public bool IsMultiTouchReady
    {
      get { return Windows7.Multitouch.Handler.DigitizerCapabilities.IsMultiTouchReady; }
    }

    public virtual bool HasLiveWindow
    {
      get { return false; }
    }

    public int DisplayBrightness
    {
      get { return 0; }
      // The setter ignores the value, and the getter always reports 0.
      set { }
    }

    public bool ProjectsCanBeChangedFromOutside
    {
      get { return true; }
    }

    public virtual bool PowerManagementByApplication
    {
      get { return false; }
    }

    /// <summary>
    /// BatteryLifePercent is a fraction, so 0.75 becomes 75; any result above 100 is reported as 0.
    /// </summary>
    public int BatteryLevel
    {
      get {
        int level = (int)(_Power.BatteryLifePercent * 100);
        if(level > 100) {
          level = 0;
        }
        return level;
      }
    }

    public bool PowerLine
    {
      get { return _Power.PowerLineStatus == PowerLineStatus.Online; }
    }

    public virtual int LabelOffsetX
    {
      get {
        return 0;
      }
    }

    ///<summary>
    /// x offset of symbol for help texts
    /// </summary>
    public virtual int SymbolOffsetX {
      get {
        return 0;
      }
    }

    ///<summary>
    /// y offset of symbol for help texts
    /// </summary>
    public virtual int SymbolOffsetY {
      get {
        return 0;
      }
    }

    ///<summary>
    /// offset of panel for help texts
    /// </summary>
    public virtual int PanelOffset
    {
      get {
        return 0;
      }
    }

    /// <summary>
    /// Builds ApplicationData\Company\Product, skipping a part when it is null or empty, and
    /// creates the folder on every read if it does not exist yet.
    /// </summary>
    public string UserSettingsLocation
    {
      get {
        // Get the user's root Application Data directory.
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        string companyName = GetCompanyName();
        string productName = GetProductName();

        // Combine the base Application Data directory with our
        // company name and app name, then ensure it exists. 
        string userSettingsDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        if(!string.IsNullOrEmpty(companyName)) {
          userSettingsDir = Path.Combine(userSettingsDir, companyName);
        }
        if(!string.IsNullOrEmpty(productName)) {
          userSettingsDir = Path.Combine(userSettingsDir, productName);
        }

        if(!Directory.Exists(userSettingsDir)) {
          Directory.CreateDirectory(userSettingsDir);
        }
        return userSettingsDir;
      }
    }

    private string GetCompanyName()
    {
      return Application.CompanyName;
    }

    private string GetProductName()
    {
      return Application.ProductName;
    }


    public bool HasMemoryStick
    {
      get { return false; }
    }

    public string DevMemoryStick
    {
      get { return string.Empty; }
    }

    public string MemoryStickMountPoint
    {
      get { return string.Empty; }
    }

    public string SharedFolder
    {
      get { return string.Empty; }
    }
    #endregion properties

    #region mount mass storage
    public void MountSharedFolder()
    {
    }

    public void ExportSharedFolder()
    {
    }

    public void ResetSharedFolder()
    {
    }

    /// <summary>
    /// Only EFileLocation.Local yields a path, the current directory as ".\". It returns null when
    /// that folder is missing or read-only, and also returns null for the other locations.
    /// </summary>
    public string GetImportExportPath(EFileLocation p_Location)
    {
      string path = null;

      switch(p_Location) {
      case EFileLocation.Local:
        path = @".\";
        break;

      case EFileLocation.SharedFolder:
        break;

      case EFileLocation.MemoryStick:
        break;
      }
      if(path != null) {
        var dirInfo = new DirectoryInfo(path);
        if(!dirInfo.Exists || (dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
          return null;
        }
      }

      return path;
    }

    #endregion mount mass storage

    #region device specific
    public bool CheckShutdown()
    {
      return true;
    }

    public void EnsureUniqueExecution()
    {
    }

    public bool IsOverlayToBePainted(bool p_CrosshairChanged, bool p_ButtonsChanged)
    {
      return true;
    }

    public virtual void PaintOverlay(Bitmap p_Image)
    {
    }

    public void OpenLiveWindow()
    {
    }

    public void SetRightClickEmulator(bool p_Enabled, Form p_Form)
    {
    }

    public void PaintLiveImage(Bitmap p_Image)
    {
    }

    public void TouchScreenCalibrate()
    {
    }

    public virtual void TouchScreenReset()
    {
    }

    public void MountMemoryStick()
    {
    }

    public void UnmountMemoryStick()
    {
    }

    public bool IsMemoryStickMounted()
    {
      return false;
    }

    public int GetSharedFolderUse()
    {
      return -2;
    }

    /// <summary>
    /// Percent of the current directory's drive in use. For example, 500 GB total with 125 GB free
    /// gives 100 - 25 = 75. Truncating the free share rounds the used share up, and -1 means the
    /// drive is not ready.
    /// </summary>
    public virtual int GetProjectFolderUse()
    {
      DriveInfo drive = GetDrive();
      if(drive.IsReady) {
        long totalSpace = drive.TotalSize;
        long freeSpace = drive.TotalFreeSpace;
        return (100 - (int)(100.0 * freeSpace / totalSpace));
      }

      return -1;
    }
    /// <summary>
    /// Uses the root of the process's current working directory, which can differ from BinDir.
    /// </summary>
    private DriveInfo GetDrive()
    {
      var currDir = new DirectoryInfo(Directory.GetCurrentDirectory());
      return new DriveInfo(currDir.Root.FullName);
    }

    /// <summary>
    /// Always reports no new version: the location is Local and the result is empty.
    /// </summary>
    public string GetNewVersion(bool p_IncludeMassStorage, out EFileLocation p_Location, string p_UpdatePath)
    {
      p_Location = EFileLocation.Local;
      return string.Empty;
    }

    public void ChangeVersion(string p_CurrVersion, string p_NewVersion, EFileLocation p_Location, string p_UpdatePath)
    {
    }

    public void CompleteSwUpdate(string p_PreviousVersion, string p_NewVersion)
    {
    }

    public void DeployPlatformSettings()
    {
    }

    public string VersionInfoFile
    {
      get {
        return string.Empty;
      }
    }

    public string GetPlatformVersion()
    {
      return Environment.OSVersion.Version.ToString();
    }

    /// <summary>
    /// Accepts any OS whose major version is 4 or higher.
    /// </summary>
    public bool CheckPlatformRequirement()
    {
      return Environment.OSVersion.Version.Major >= 4;
    }

    public virtual string GetNewPlatformVersion(EFileLocation p_Location, string p_UpdateDir, out string p_Version)
    {
      p_Version = null;
      return null;
    }

    public virtual bool UpdatePlatform(EFileLocation p_Location, string p_SourceFile)
    {
      return false;
    }

    public void UpdateFonts(EFileLocation p_FileLocation, string p_SourceDir, string p_FontExtension)
    {
    }

    /// <summary>
    /// Only local files are checked; every other location reports false.
    /// </summary>
    public bool FileExists(EFileLocation p_FileLocation, string p_FullFileName)
    {
      if(p_FileLocation == EFileLocation.Local) {
        return File.Exists(p_FullFileName);
      }
      return false;
    }

    //return value true? --> update ocurred
    public bool UpdateTextsFile(EFileLocation p_FileLocation, string p_FullFileName, string p_DestFileName)
    {
      // Stays false for non-local locations and when the copy throws; the copy overwrites an
      // existing destination.
      bool updated = false;

      if(p_FileLocation == EFileLocation.Local) {
        try {
          _Logger.Debug("Copy from " + p_FullFileName + " to " + p_DestFileName);
          File.Copy(p_FullFileName, p_DestFileName, true);
          updated = true;
        } catch {
          _Logger.Error(string.Format("Copying texts file {0} failed", p_FullFileName));
        }
      }
      return updated;
    }

    public string GetCurrentVersionInfo(string p_Application)
    {
      return string.Empty;
    }
    public string GetDesiredVersionInfo(string p_Application)
    {
      return string.Empty;
    }
    public string GetRollbackVersionInfo(string p_Application)
    {
      return string.Empty;
    }
    public void RepairVersionInfo()
    {
    }
    #region ini file funcs
    public void SetVersionInfo(string p_Application, string p_NewVersion, string p_RollbackVersion)
    {
    }
    public void SetVersionInfo(string p_Application, string p_CurrVersion)
    {
    }



    public void Rollback()
    {
    }
    #endregion

    public void SetDateTime(DateTime p_NewDateTime)
    {
    }

    public virtual DateTime GetDateTime()
    {
      return DateTime.Now;
    }

    public bool EnableUsbHostNet()
    {
      return true;
    }

    public bool IsUsbHostModeEnabled()
    {
      return true;
    }

    /// <summary>
    /// Scans the available networks, including ad hoc profiles, and returns the first exact,
    /// case-sensitive SSID match. When nothing matches, p_Network stays a default struct and the
    /// result is false.
    /// </summary>
    private bool GetNetwork(WlanClient.WlanInterface p_Interface, string p_Essid, out Wlan.WlanAvailableNetwork p_Network)
    {
      p_Network = new Wlan.WlanAvailableNetwork();
      var networks = p_Interface.GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags.IncludeAllAdhocProfiles);
      foreach(Wlan.WlanAvailableNetwork network in networks) {
        Wlan.Dot11Ssid ssid = network.dot11Ssid;
        // The SSID buffer has a fixed size, so only SSIDLength bytes are decoded as ASCII.
        string name = Encoding.ASCII.GetString(ssid.SSID, 0, (int)ssid.SSIDLength);
        _Logger.Debug(string.Format("... check network with SSID {0}.", name));

        if(name == p_Essid) {
          _Logger.Debug(string.Format("Network found with SSID {0}.", name));
          p_Network = network;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Called from the interface's notification event, so any failure to translate the code is
    /// logged instead of being thrown.
    /// </summary>
    private void WlanReasonNotificationHandler(Wlan.WlanNotificationData p_NotifyData, Wlan.WlanReasonCode p_ReasonCode)
    {
      try {
        _Logger.Error("Wlan error: " + GetWlanReasonCode(p_ReasonCode));
      } catch(Exception ex) {
        _Logger.Error("Error retrieving wlan error code!", ex);
      }
    }

    /// <summary>
    /// Asks native WLAN for text of up to the builder's 1024-character capacity; ThrowIfError turns
    /// a failing native result into an exception.
    /// </summary>
    private string GetWlanReasonCode(Wlan.WlanReasonCode p_Code)
    {
      var builder = new StringBuilder(1024);
      Wlan.ThrowIfError(Wlan.WlanReasonCodeToString(p_Code, builder.Capacity, builder, IntPtr.Zero));
      return builder.ToString();
    }

    /// <summary>
    /// Returns an empty array when the client is missing. Because of the cache, interfaces added
    /// after the first call are not listed.
    /// </summary>
    public string[] GetWlanInterfaces()
    {
      if(_WlanInterfaceNames == null) {
        var names = new List<string>();
        if(_WlanClient != null) {
          foreach(var item in _WlanClient.Interfaces) {
            names.Add(item.InterfaceName);
          }
        }
        _WlanInterfaceNames = names.ToArray();
      }
      return _WlanInterfaceNames;
    }

    /// <summary>
    /// The order matters: the connection snapshot must come before connecting, and the TCP snapshot
    /// after it, so DisableWlan can restore both. Any exception, including one caused by a missing
    /// interface, is logged and the method returns false.
    /// </summary>
    public virtual bool EnableWlan(string p_AdapterName, string p_Essid, int p_Channel, string p_SensorIp)
    {
      bool ready = false;
      var wlanInterface = GetWlanInterface(p_AdapterName);
      SaveWlanConnectionSettings(wlanInterface);

      _Logger.Debug(string.Format("Enable Wlan Essid={0} Channel={1}", p_Essid, p_Channel));
      try {
        if(ConnectWlan(wlanInterface, p_Essid)) {
          SaveWlanTcpSettings(wlanInterface);
          ready = FixWlanIp(p_SensorIp, _WlanInterface.InterfaceDescription);
        }
      } catch(Exception ex) {
        _Logger.Error("Error enabling Wlan", ex);
      }
      return ready;
    }

    /// <summary>
    /// When the interface is not connected, an empty attributes struct is stored and DisableWlan
    /// will not reconnect.
    /// </summary>
    private void SaveWlanConnectionSettings(WlanClient.WlanInterface p_WlanInterface)
    {
      if(_WlanClient != null && p_WlanInterface != null) {
        _WlanWasConnected = p_WlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected;
        _WlanPreviousConnection = _WlanWasConnected ? p_WlanInterface.CurrentConnection : new Wlan.WlanConnectionAttributes();
      }
    }

    /// <summary>
    /// Finds the WMI adapter by the interface description, not its name, and does not require it to
    /// be IP-enabled.
    /// </summary>
    private void SaveWlanTcpSettings(WlanClient.WlanInterface p_WlanInterface)
    {
      if(_WlanClient != null) {
        Logger.Warn("Save wlan tcp settings for adapter " + p_WlanInterface.InterfaceName);
        ManagementObject adapterConfiguration = GetNetworkAdapter(
            new[] { p_WlanInterface.InterfaceDescription }, false);
        _WlanPreviousTcpConfig = new TcpConfig(adapterConfiguration);
      }
    }

    /// <summary>
    /// Connects only if the ESSID is visible and connectable. It reuses a stored profile named
    /// after the ESSID or builds an open ad hoc one, writes that profile for all users with
    /// overwrite, then makes up to three netsh attempts, each followed by a wait of up to 2 s.
    /// </summary>
    private bool ConnectWlan(WlanClient.WlanInterface p_WlanInterface, string p_Essid)
    {
      _Logger.Warn("Connecting wlan " + p_Essid);
      Wlan.WlanAvailableNetwork network;
      bool ret = GetNetwork(p_WlanInterface, p_Essid, out network);

      if(ret) {
        if(network.networkConnectable) {
          string wlanProfile = GetWlanConfigurationProfile(p_Essid, p_WlanInterface);
          if(string.IsNullOrEmpty(wlanProfile)) {
            wlanProfile = CreateWlanConfigurationProfile(p_Essid);
          }

          // Subscribes only once, while no interface is active, so repeated connects do not stack
          // handlers.
          if(_WlanInterface == null) {
            _WlanInterface = p_WlanInterface;
            _WlanInterface.WlanReasonNotification += WlanReasonNotificationHandler;
          }

          _Logger.Warn("Setting wlan profile " + wlanProfile);
          _WlanInterface.SetProfile(Wlan.WlanProfileFlags.AllUser, wlanProfile, true);
          for(int i = 0; i < 3; i++) {
            _Logger.Warn("Wlan connect to " + p_Essid);
            ConnectWlan(p_Essid, p_WlanInterface.InterfaceName);
            if(WaitForWlanConnection(2000)) {
              return true;
            }            
          }
          return false;
        }
        _Logger.Warn("Unable to connect wlan: " + network.wlanNotConnectableReason);
      } else {
        _Logger.Warn("Network not found: " + p_Essid);
      }
      return false;
    }

    /// <summary>
    /// Runs netsh with the ESSID as both profile name and SSID, hidden and without a window, and
    /// waits at most 2000 ms for it to exit.
    /// </summary>
    private void ConnectWlan(string p_Ssid, string p_InterfaceName)
    {
      string cmd = string.Format("wlan connect name={0} ssid={0} interface={1}", QuoteNetshValue(p_Ssid), QuoteNetshValue(p_InterfaceName));
      _Logger.Info("Calling: netsh " + cmd);
      var psi = new ProcessStartInfo("netsh", cmd);
      psi.CreateNoWindow = true;
      psi.WindowStyle = ProcessWindowStyle.Hidden;
      var process = Process.Start(psi);
      process.WaitForExit(2000);
      Logger.Info("...completed. Exit Code: " + process.ExitCode);
    }

    /// <summary>
    /// Removes embedded double quotes and wraps the result in quotes, so My "Net" becomes "My Net"
    /// and null becomes an empty quoted string.
    /// </summary>
    private static string QuoteNetshValue(string p_Value)
    {
      return "\"" + (p_Value ?? string.Empty).Replace("\"", string.Empty) + "\"";
    }

    /// <summary>
    /// Polls every 200 ms, so 2000 ms allows up to 10 checks. The state is read before each sleep,
    /// so a success still costs one more 200 ms.
    /// </summary>
    private bool WaitForWlanConnection(int p_TimeoutMs)
    {
      bool connected = false;
      for(int i = 0; !connected && i < p_TimeoutMs; i += 200) {
        connected = _WlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected;
        Thread.Sleep(200);
      }
      _Logger.Warn(string.Format("Wait for wlan connection... connected:{0}", connected));
      return connected;
    }

    /// <summary>
    /// Returns the XML of the profile whose name equals the ESSID, or null when there is none.
    /// </summary>
    private static string GetWlanConfigurationProfile(string p_Essid, WlanClient.WlanInterface p_WlanIface)
    {
      string profileConfiguration = null;
      foreach(Wlan.WlanProfileInfo item in p_WlanIface.GetProfiles()) {
        string name = item.profileName;
        if(name == p_Essid) {
          profileConfiguration = p_WlanIface.GetProfileXml(item.profileName);
          break;
        }
      }

      return profileConfiguration;
    }

    /// <summary>
    /// Builds an open, unencrypted IBSS profile with manual connection. The name equals the SSID,
    /// so GetWlanConfigurationProfile finds it once it has been stored. The hex form is the
    /// uppercase ASCII bytes without dashes, so "AB" becomes "4142".
    /// </summary>
    private string CreateWlanConfigurationProfile(string p_Essid)
    {
      _Logger.Debug(string.Format("No wlan profile found, creating new for " + p_Essid));
      string ssid = p_Essid;
      byte[] ssidBytes = Encoding.ASCII.GetBytes(p_Essid);
      string hex = BitConverter.ToString(ssidBytes);
      hex = hex.Replace("-", string.Empty);

      string ret = string.Format(
          "<?xml version=\"1.0\"?>" +
            "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">" +
            "<name>{0}</name>" +
            "<SSIDConfig>" +
            "<SSID>" +
            "<hex>{1}</hex>" +
            "<name>{0}</name>" +
            "</SSID>" +
            "<nonBroadcast>false</nonBroadcast>" +
            "</SSIDConfig>" +
            "<connectionType>IBSS</connectionType>" +
            "<connectionMode>manual</connectionMode>" +
            "<autoSwitch>false</autoSwitch>" +
            "<MSM>" +
              "<security>" +
                "<authEncryption>" +
                  "<authentication>open</authentication>" +
                  "<encryption>none</encryption>" +
                  "<useOneX>false</useOneX>" +
                "</authEncryption>" +
              "</security>" +
            "</MSM>" +
          "</WLANProfile>", ssid, hex);

      return ret;
    }

    private Wlan.Dot11BssType GetBssType(string p_XmlWlanConfiguration)
    {
      if(p_XmlWlanConfiguration.Contains("IBSS")) {
        return Wlan.Dot11BssType.Independent;
      }
      return Wlan.Dot11BssType.Infrastructure;
    }

    /// <summary>
    /// Reconnects through the full ConnectWlan path using the SSID from the saved connection.
    /// </summary>
    private void ReconnectWlan()
    {
      string ssid = GetSsid(_WlanPreviousConnection);
      ConnectWlan(_WlanInterface, ssid);
    }

    /// <summary>
    /// Decodes the SSID from _WlanPreviousConnection's association attributes, using SSIDLength as
    /// in GetNetwork.
    /// </summary>
    private string GetSsid(Wlan.WlanConnectionAttributes p_ConnectionAttributes)
    {
      var encoding = new ASCIIEncoding();
      Wlan.Dot11Ssid dot11Ssid = _WlanPreviousConnection.wlanAssociationAttributes.dot11Ssid;
      return encoding.GetString(dot11Ssid.SSID, 0, (int)dot11Ssid.SSIDLength);
    }

    /// <summary>
    /// A null or empty name selects the first interface; otherwise the name must match exactly. It
    /// returns null when the client is missing or nothing matches.
    /// </summary>
    private WlanClient.WlanInterface GetWlanInterface(string p_Name)
    {
      if(_WlanClient == null) {
        return null;
      }
      if(string.IsNullOrEmpty(p_Name) && _WlanClient.Interfaces.Length > 0) {
        return _WlanClient.Interfaces[0];
      }
      foreach(WlanClient.WlanInterface iface in _WlanClient.Interfaces) {
        if(iface.InterfaceName == p_Name) {
          return iface;
        }
      }
      return null;
    }

    public bool DisableUsbNet()
    {
      return true;
    }

    /// <summary>
    /// Restores TCP settings, detaches the handler and disconnects. If a connection existed before
    /// EnableWlan, it reconnects to that SSID and restores TCP settings again. _WlanInterface is
    /// cleared even after an error; the result is false when nothing was enabled or an exception
    /// occurred.
    /// </summary>
    public bool DisableWlan()
    {
      bool ret = false;
      if(_WlanInterface != null) {
        try {
          if(_WlanPreviousTcpConfig != null) {
            _WlanPreviousTcpConfig.ResetConfig();
          }
          _WlanInterface.WlanReasonNotification -= WlanReasonNotificationHandler;
          _WlanInterface.Disconnect();
          if(_WlanWasConnected) {
            ReconnectWlan();
            if(_WlanPreviousTcpConfig != null) {
              _WlanPreviousTcpConfig.ResetConfig();
            }
          }
          ret = true;
        } catch(Exception ex) {
          _Logger.Error("Error disconnecting wlan", ex);          
        }
        _WlanInterface = null;
      }
      return ret;
    }

    /// <summary>
    /// Tries an IPv4 TCP connection to port 80 and waits up to 3 s. The socket is closed in every
    /// case, and true requires the connect to have completed successfully.
    /// </summary>
    public bool IsReachable(string p_Host)
    {
      var sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      try {
        IAsyncResult res = sock.BeginConnect(p_Host, 80, null, null);
        return (res.AsyncWaitHandle.WaitOne(3000, true) && sock.Connected);
      } finally {
        sock.Close();
      }
    }

    public void Shutdown(bool p_Restart)
    {
    }


    #endregion

    /// <summary>
    /// Maps DPI to a factor: below 120 gives 1.0, 120 to 239 gives 1.4, and 240 or more gives 1.8,
    /// so 144 DPI gives 1.4.
    /// </summary>
    public float GetDisplayScalingFactor()
    {
      int dpi = GetDpi();
      float factor = 1f;
      if(dpi >= 240) {
        factor = 1.8f;
      } else if(dpi >= 120) {
        factor = 1.4f;
      }
      return factor;
    }

    public Size GetScaledSize(Size p_Size)
    {
      return new Size(GetScaledDimension(p_Size.Width), GetScaledDimension(p_Size.Height));
    }

    public Point GetScaledLocation(Point p_Location)
    {
      return new Point(GetScaledDimension(p_Location.X), GetScaledDimension(p_Location.Y));
    }

    /// <summary>
    /// Truncates toward zero: 25 at 1.4 gives 35, while 11 at 1.4 gives 15.4, which becomes 15.
    /// </summary>
    public int GetScaledDimension(int p_Dimension)
    {
      float factor = GetDisplayScalingFactor();
      return (int)(p_Dimension * factor);
    }

    /// <summary>
    /// Falls back to 96 when the DC cannot be created, the query returns 0 or the call throws. The
    /// first result is cached, so later DPI changes are not seen.
    /// </summary>
    public static int GetDpi()
    {
      if(_dpi != -1) {
        return _dpi;
      }
      _dpi = 96;
      try {
        IntPtr desktopDc = CreateDC("DISPLAY", null, null, IntPtr.Zero);
        if(desktopDc != IntPtr.Zero) {
          _dpi = GetDeviceCaps(desktopDc, LOGPIXELSX);
          if(_dpi == 0) {
            _dpi = 96;
          }
          DeleteDC(desktopDc);
        }
      } catch(Exception) {
      }
      return _dpi;
    }

    /// <summary>
    /// Copies only the first p_DataLength bytes of the buffer before decoding.
    /// </summary>
    public Bitmap JpgDecode(byte[] p_Buffer, int p_DataLength)
    {
      Bitmap jpegImage;
      // not disposed: the bitmap reads from its stream for its whole life
      MemoryStream jpgStream = new MemoryStream();
      jpgStream.Write(p_Buffer, 0, p_DataLength);
      jpgStream.Seek(0, SeekOrigin.Begin);
      jpegImage = new Bitmap(jpgStream);
      return jpegImage;
    }
    /// <summary>
    /// Draws the source into a temporary Bitmap and saves that as JPEG with default encoder
    /// settings, then copies the stream into an exact-length array.
    /// </summary>
    public byte[] JpgEncode(Image p_Image)
    {
      byte[] jpegData;
      using(MemoryStream jpegStream = new MemoryStream()) {
        using(var tmpBmp = new Bitmap(p_Image)) {
          tmpBmp.Save(jpegStream, ImageFormat.Jpeg);
        }
        int length = (int)jpegStream.Length;
        jpegStream.Seek(0, SeekOrigin.Begin);
        jpegData = new byte[length];
        jpegStream.Read(jpegData, 0, length);
      }
      return jpegData;
    }

    /// <summary>
    /// Returns false when no RNDIS adapter exists. Otherwise it returns true if any IPv4 address is
    /// already in the sensor's subnet and the optional gateway check passes; in every other case it
    /// re-addresses the adapter through FixRndisIp.
    /// </summary>
    public bool CheckRndisIP(string p_SensorRndisIp, bool p_CheckDefaultGateway)
    {
      _Logger.Info("check rndis ip to match subnet of " + p_SensorRndisIp);
      ManagementObject adapterConfiguration = GetRndisAdapter();
      if(adapterConfiguration == null) {
        return false;
      }

      bool defaultGatewayOk = true;
      if(p_CheckDefaultGateway) {
        defaultGatewayOk = TcpConfig.CheckDefaultGateway(adapterConfiguration, p_SensorRndisIp);
      }

      if(defaultGatewayOk) {
        var ipAddresses = (string[])adapterConfiguration["IPAddress"];
        if(ipAddresses == null) {
          return false;
        }
        foreach(string ipAddress in ipAddresses) {
          if(TcpConfig.IsValidIp4(ipAddress) && TcpConfig.SubnetMatch(ipAddress, p_SensorRndisIp)) {
            _Logger.Info("...match");
            return true;
          }
        }
      }
      _Logger.Info("...no match... fix...");
      return FixRndisIp(p_SensorRndisIp, p_CheckDefaultGateway);
    }

    /// <summary>
    /// Starts at the address after the sensor's and uses a /24 mask, with the sensor as gateway
    /// when requested. It advances until SetRndisIp accepts an address, and an exception ends the
    /// loop with false.
    /// </summary>
    private bool FixRndisIp(string p_SensorRndisIp, bool p_FixDefaultGateway)
    {
      string fixIp = TcpConfig.GetNextIp(p_SensorRndisIp, p_SensorRndisIp);
      string gatewayIp = p_FixDefaultGateway ? p_SensorRndisIp : null;
      try {
        while(!SetRndisIp(fixIp, "255.255.255.0", gatewayIp)) {
          fixIp = TcpConfig.GetNextIp(fixIp, p_SensorRndisIp);
        }
        return true;
      } catch(Exception) {
        _Logger.Error(string.Format("Unable to fix the ip address for sensor {0}", p_SensorRndisIp));
      }
      return false;
    }

    /// <summary>
    /// Keeps the previous address if it already lies in the sensor's subnet, otherwise assigns the
    /// next one. It then runs up to four reachability waits of 8 s each, moving to the next address
    /// after each failure.
    /// </summary>
    private bool FixWlanIp(string p_SensorWlanIp, string p_AdapterName)
    {
      _Logger.Warn(string.Format("Fix wlan ip on adapter {0} to match sensor ip {1}", p_AdapterName, p_SensorWlanIp));

      ManagementObject wlanAdapter = GetNetworkAdapter(new[] { p_AdapterName }, false);
      bool connected = false;
      if(wlanAdapter != null) {
        string address;
        if(_WlanPreviousTcpConfig == null || !_WlanPreviousTcpConfig.IsInSubnet(p_SensorWlanIp, out address)) {
          address = SetNextIpAddress(p_SensorWlanIp, wlanAdapter, p_SensorWlanIp);
        }
        _Logger.Info(string.Format("Trying address {0}", address));
        for(int i = 0; !connected && i < 4; i++) {
          connected = WaitForReachable(p_SensorWlanIp, 8000);
          if(!connected) {
            address = SetNextIpAddress(address, wlanAdapter, p_SensorWlanIp);
          }
        }
        return connected;
      } else {
        // Clearing the snapshot stops DisableWlan from restoring settings for an adapter that was
        // not found.
        _WlanPreviousTcpConfig = null;
        return false;
      }
    }

    /// <summary>
    /// Always advances at least once from p_Address, then keeps advancing until TcpConfig.SetIp
    /// accepts the address with a /24 mask and no gateway.
    /// </summary>
    private string SetNextIpAddress(string p_Address, ManagementObject p_WlanAdapter, string p_WlanSensorIp)
    {
      string address = p_Address;
      do {
        address = TcpConfig.GetNextIp(address, p_WlanSensorIp);
      } while(!TcpConfig.SetIp(p_WlanAdapter, new[] { address }, new[] { "255.255.255.0" }, null));
      return address;
    }

    /// <summary>
    /// Each ping has a 4 s timeout and counts as 4000 ms whatever its real duration, so 8000 ms
    /// allows at most two pings. A text that is not an IP address makes IPAddress.Parse throw.
    /// </summary>
    private bool WaitForReachable(string p_IpAddress, int p_TimeoutMs)
    {
      _Logger.Warn(string.Format("Waiting for {0} to be reachable for {1}ms...", p_IpAddress, p_TimeoutMs));
      bool ret = false;
      IPAddress address = IPAddress.Parse(p_IpAddress);
      int elapsedMs = 0;
      using(Ping ping = new Ping()) {
        while(!ret && elapsedMs < p_TimeoutMs) {
          PingReply reply = ping.Send(address, 4000);
          _Logger.Info(string.Format("... ping result: {0}", reply != null? reply.Status.ToString(): ""));
          ret = reply != null && reply.Status == IPStatus.Success;
          elapsedMs += 4000;
        }
      }
      _Logger.Warn("...reached = " + ret);
      return ret;
    }

    /// <summary>
    /// Looks the adapter up again on each call; it returns true when none is found, which also ends
    /// FixRndisIp's loop.
    /// </summary>
    private bool SetRndisIp(string p_IpAddress, string p_SubnetMask, string p_DefaultGateway)
    {
      ManagementObject rndisAdapter = GetRndisAdapter();
      if(rndisAdapter != null) {
        return TcpConfig.SetIp(rndisAdapter, new[] { p_IpAddress }, new[] { p_SubnetMask }, new[] { p_DefaultGateway });
      }
      return true;
    }

    private ManagementObject GetRndisAdapter()
    {
      return GetNetworkAdapter(_RndisDriverAliases, true);
    }

    /// <summary>
    /// Returns the first WMI configuration whose caption starts with an allowed name, optionally
    /// requiring IP to be enabled. Errors are logged and the result is null.
    /// </summary>
    private ManagementObject GetNetworkAdapter(string[] p_AllowedAdapterNames, bool p_IpEnabledRequired)
    {
      _Logger.Debug("GetNetworkAdapter...");
      try {
        var manager = new ManagementClass("Win32_NetworkAdapterConfiguration");
        ManagementObjectCollection managementObjects = manager.GetInstances();
        foreach(ManagementObject um in managementObjects) {
          bool ipEnabled = (bool)um["ipEnabled"];
          string driverDescription = (string)um["Caption"];
          string caption = driverDescription;
          // Strips an 11-character bracketed index prefix such as "[00000007] " so captions can be
          // compared by driver name.
          if(driverDescription[0] == '[' && driverDescription.Length > 11) {
            caption = driverDescription.Substring(11);
          }
          _Logger.Debug("... check adapter: " + caption);
          foreach(string allowedName in p_AllowedAdapterNames) {
            if(p_IpEnabledRequired == false || ipEnabled) {
              if(caption.Length >= allowedName.Length && caption.Substring(0, allowedName.Length) == allowedName) {
                _Logger.Info("RNDIS adapter found: " + caption);
                return um;
              }
            }
          }
        }
      } catch(Exception ex) {
        _Logger.Error(string.Format("Exception getting network adapter (64bit={0})" , Is64Bit()), ex);
      }

      _Logger.Warn(string.Format("Network adapter not found (64bit={0})", Is64Bit()));
      return null;
    }

    /// <summary>
    /// Returns the WOW64 flag, which is true only for a 32-bit process on 64-bit Windows. On
    /// versions before 5.1, or when the call fails, it reports false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool Is64Bit()
    {
      bool retVal;
      if((Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor >= 1) || Environment.OSVersion.Version.Major >= 6) {
        using(Process p = Process.GetCurrentProcess()) {
          if(!WindowsInvoke.IsWow64Process(p.Handle, out retVal)) {
            retVal = false;
          }
        }
      } else {
        retVal = false;
      }
      return retVal;
    }
    
    #region LTP creator
    /// <summary>
    /// Stores the state name. For Launch it also stores the current UTC time in invariant format,
    /// which GetLaunchTime reads back.
    /// </summary>
    public void SetState(EStartState p_State)
    {
      CRegistryAccess.SetStringRegistryValue(REGVALUE_PB_CURRENT, p_State.ToString());
      if(p_State == EStartState.Launch) {
        string launchValue = DateTime.UtcNow.ToString(DateTimeFormatInfo.InvariantInfo);
        CRegistryAccess.SetStringRegistryValue(REGVALUE_PB_LAUNCH, launchValue);
      }
    }

    /// <summary>
    /// Defaults to Initialization when nothing is stored; stored text that is not a state name
    /// makes Enum.Parse throw.
    /// </summary>
    public EStartState GetState()
    {
      string value = CRegistryAccess.GetStringRegistryValue(REGVALUE_PB_CURRENT, EStartState.Initialization.ToString());
      return (EStartState)Enum.Parse(typeof(EStartState), value);
    }

    public void CreateSyncFile()
    {
    }

    public void DeleteSyncFile()
    {
    }

    public bool SyncFileExists()
    {
      return false;
    }

    public string StateDir
    {
      get { return string.Empty; }
    }
    public string StateFile
    {
      get { return string.Empty; }
    }
    #endregion

    public string BinDir
    {
      // Folder of the assembly running this code, independent of the current directory.
      get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
    }

    #region progress bar
    /// <summary>
    /// Falls back to the current UTC time when no launch was stored. The invariant text keeps whole
    /// seconds only, and the parsed value carries no UTC marker.
    /// </summary>
    public DateTime GetLaunchTime()
    {
      string times = DateTime.UtcNow.ToString(DateTimeFormatInfo.InvariantInfo);
      string line = CRegistryAccess.GetStringRegistryValue(REGVALUE_PB_LAUNCH, times);
      return DateTime.Parse(line, DateTimeFormatInfo.InvariantInfo);
    }

    /// <summary>
    /// The interval defaults to 0.0015 when it is missing or cannot be parsed. Fractions are split
    /// on whitespace, and any entry that cannot be parsed becomes 1.0. The method returns true only
    /// when the Percents value is empty.
    /// </summary>
    public bool ReadIncrements(out double p_TimerInterval, out List<double> p_CompletionFractions)
    {
      p_CompletionFractions = new List<double>();
      string timeParameter = CRegistryAccess.GetStringRegistryValue(REGVALUE_PB_MILISECOND_INCREMENT, "0.0015");
      double d;
      if(double.TryParse(timeParameter, NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out d)) {
        p_TimerInterval = d;
      } else {
        p_TimerInterval = 0.0015;
      }

      string progressParameter = CRegistryAccess.GetStringRegistryValue(REGVALUE_PB_PERCENTS, "");
      if(progressParameter != "") {
        string[] progressValues = progressParameter.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        foreach(string value in progressValues) {
          double factor;
          if(double.TryParse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out factor)) {
            p_CompletionFractions.Add(factor);
          } else {
            p_CompletionFractions.Add(1.0);
          }
        }
        return false;
      }
      return true;
    }
    /// <summary>
    /// Stores each time as a share of the total, so 300 of 1200 ms becomes "0.25", with entries
    /// separated by spaces. The interval is 1/ticks, so 400 ticks gives ".002500", which
    /// ReadIncrements parses back.
    /// </summary>
    public void StoreIncrements(int p_ActualTicks, double p_ElapsedMs, List<double> p_ActualTimes)
    {
      StringBuilder incs = new StringBuilder();
      for(int i = 0; i < p_ActualTimes.Count; i++) {
        incs.Append((p_ActualTimes[i] / p_ElapsedMs).ToString("0.####", NumberFormatInfo.InvariantInfo) + " ");
      }
      CRegistryAccess.SetStringRegistryValue(REGVALUE_PB_PERCENTS, incs.ToString());
      double incMs = 1.0 / p_ActualTicks;
      CRegistryAccess.SetStringRegistryValue(REGVALUE_PB_MILISECOND_INCREMENT, incMs.ToString("#.000000", NumberFormatInfo.InvariantInfo));
    }
    #endregion


    public void Stop()
    {
    }
  }
}
