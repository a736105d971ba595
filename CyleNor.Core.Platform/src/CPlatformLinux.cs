/*
 * Supplies the Linux implementation of the platform interface. Most UI, update and version members
 * are empty or return fixed values. The working parts read power values from sysfs files, keep
 * start-up state in small files in a state folder inside the user settings folder, mount the
 * memory stick through /bin/mount, and check network interfaces against a sensor's subnet. Virtual
 * members let a device subclass supply the memory stick device, mount point and shared folder;
 * these are empty here, which turns the stick and shared-folder features off. OS commands go
 * through ExecSync, which throws a platform exception on a non-zero exit code, and the pid file
 * written by EnsureUniqueExecution is deleted by Stop only in the instance that wrote it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Platform.Windows;

namespace CyleNor.Core.Platform
{
    /// <summary>
    /// Platform "personality" of a Linux machine running the program under Mono.
    /// Base of the Linux devices (CPlatformArchos5): runs the OS commands, reads the
    /// sysfs value files and mounts the memory stick for them.
    /// </summary>
    internal class CPlatformLinux : IPlatform
    {
        #region Constants
        /// <summary>
        /// File names inside StateDir, which is created below the user settings folder on first
        /// use.
        /// </summary>
        private const string _StateDirName = "state";
        private const string _StateFileName = "startstate";
        private const string _LaunchFileName = "launch";
        private const string _IncrementsFileName = "increments";
        private const string _SyncFileName = "sync";
        private const string _ShutdownFileName = "shutdown";
        private const string _PidFileName = "instance.pid";
        private const string _ShutdownCommand = "shutdown";
        private const string _PowerOnCommand = "powerOn";
        private const string _SysClassNet = "/sys/class/net";
        private const string _ProcMounts = "/proc/mounts";
        /// <summary>
        /// Four digits, then three dash-separated groups of two, two and four digits; since every
        /// field has a fixed width, a later stamp compares greater character by character, which
        /// SearchPlatformFile relies on.
        /// </summary>
        private const string _PlatformVersionPattern = @"\d{4}-\d{2}-\d{2}-\d{4}";
        #endregion

        #region Locals
        /// <summary>
        /// One logger shared by all instances, named after the Platform member of EPackages.
        /// </summary>
        protected static readonly log4net.ILog _Logger = log4net.LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.Platform));

        /// <summary>
        /// Folder of the executing assembly; InstallRoot is its parent.
        /// </summary>
        protected readonly string _BinDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Maps each platform value to the sysfs file holding it; it is filled by InitValueFiles
        /// from the constructor, so an override of InitValueFiles decides which values exist.
        /// </summary>
        protected Dictionary<EPlatformValue, string> _ValueFiles;

        /// <summary>
        /// Shared by all instances: -1 means not yet queried, and GetDpi replaces it once with the
        /// measured value or 96.
        /// </summary>
        private static int _Dpi = -1;
        /// <summary>
        /// Set only after EnsureUniqueExecution has written the pid file, so Stop deletes the file
        /// only in the instance that wrote it.
        /// </summary>
        private bool _OwnsPidFile = false;
        #endregion

        #region Construction
        public CPlatformLinux()
        {
            // A virtual call from the constructor: a subclass override runs before the subclass's
            // own constructor body, so it must not rely on fields that constructor sets.
            InitValueFiles();
        }
        #endregion

        #region Properties
        public log4net.ILog Logger { get { return _Logger; } }

        public virtual string Name { get { return "Linux"; } }

        public bool IsMono { get { return true; } }

        public virtual bool CheckLicansesAtStartup { get { return true; } }

        public virtual bool ProjectsCanBeChangedFromOutside { get { return true; } }

        public virtual bool EdgeDetectionEnabled { get { return true; } }

        public virtual int DisplayBrightness
        {
            // Brightness is not supported here: reads give 0 and writes are ignored.
            get { return 0; }
            set { }
        }

        public virtual bool PowerManagementByApplication { get { return false; } }

        /// <summary>Battery charge; a machine without battery is on mains and counts as full.</summary>
        public virtual int BatteryLevel
        {
            // The capacity file is read only when it is mapped and exists; its trimmed text is
            // parsed as an integer, so a file holding 87 gives 87.
            get { return HasValueFile(EPlatformValue.BatteryCapacity) ? GetInt(GetValue(EPlatformValue.BatteryCapacity)) : 100; }
        }

        /// <summary>Powered by AC adapter; a machine without power supply information is on mains.</summary>
        public virtual bool PowerLine
        {
            // Mains is assumed when the AC file is missing; otherwise only the value 1 counts as
            // on line, so 0 means running on battery.
            get { return !HasValueFile(EPlatformValue.PowerAc) || GetInt(GetValue(EPlatformValue.PowerAc)) == 1; }
        }

        public int LabelOffsetX { get { return 0; } }

        public int SymbolOffsetX { get { return 0; } }

        public int SymbolOffsetY { get { return 0; } }

        public int PanelOffset { get { return 0; } }

        /// <summary>Folder of the user settings below the user's configuration folder (~/.config)</summary>
        public string UserSettingsLocation
        {
            get
            {
                // Builds ApplicationData/CompanyName/ProductName, leaving out either part when it
                // is empty, and creates the folder on every read so callers can write into it at
                // once.
                string lUserSettingsDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (!string.IsNullOrEmpty(Application.CompanyName))
                {
                    lUserSettingsDir = Path.Combine(lUserSettingsDir, Application.CompanyName);
                }
                if (!string.IsNullOrEmpty(Application.ProductName))
                {
                    lUserSettingsDir = Path.Combine(lUserSettingsDir, Application.ProductName);
                }

                Directory.CreateDirectory(lUserSettingsDir);
                return lUserSettingsDir;
            }
        }

        public virtual bool HasMemoryStick
        {
            // Needs both a configured device path and an existing device node; with the empty
            // default here it is always false.
            get { return !string.IsNullOrEmpty(DevMemoryStick) && File.Exists(DevMemoryStick); }
        }

        public virtual string DevMemoryStick { get { return string.Empty; } }

        public virtual string MemoryStickMountPoint { get { return string.Empty; } }

        public virtual string SharedFolder { get { return string.Empty; } }

        public bool IsMultiTouchReady { get { return false; } }

        public virtual bool HasLiveWindow { get { return false; } }

        public string VersionInfoFile { get { return string.Empty; } }

        public string StateDir
        {
            get
            {
                // Each read also creates the folder, so every state file helper below can write
                // without checking it first.
                string lStateDir = Path.Combine(UserSettingsLocation, _StateDirName);
                Directory.CreateDirectory(lStateDir);
                return lStateDir;
            }
        }

        public string StateFile { get { return Path.Combine(StateDir, _StateFileName); } }

        public string BinDir { get { return _BinDir; } }

        /// <summary>Folder the program is installed in (above the bin folder)</summary>
        protected string InstallRoot { get { return Path.GetDirectoryName(_BinDir); } }
        #endregion

        #region Platform UI
        public virtual bool IsOverlayToBePainted(bool p_CrosshairChanged, bool p_ButtonsChanged)
        {
            // Always asks for the overlay to be repainted, whatever changed.
            return true;
        }

        public void SetRightClickEmulator(bool p_Enabled, Form p_Form)
        {
        }

        public virtual void OpenLiveWindow()
        {
        }

        public virtual void PaintLiveImage(Bitmap p_Image)
        {
        }

        public virtual void PaintOverlay(Bitmap p_Image)
        {
        }

        public virtual void TouchScreenCalibrate()
        {
        }

        public virtual void TouchScreenReset()
        {
        }

        public float GetDisplayScalingFactor()
        {
            // Maps the display DPI to three fixed factors: 240 and up gives 1.8, 120 to 239 gives
            // 1.4, anything lower 1.0; for example, 144 dpi gives 1.4.
            int lDpi = GetDpi();
            float lFactor = 1f;
            if (lDpi >= 240)
            {
                lFactor = 1.8f;
            }
            else if (lDpi >= 120)
            {
                lFactor = 1.4f;
            }
            return lFactor;
        }

        public int GetScaledDimension(int p_Dimension)
        {
            // The product is truncated toward zero: 25 at factor 1.4 gives 35, and 33 at 1.4 gives
            // 46.2, so 46.
            return (int)(p_Dimension * GetDisplayScalingFactor());
        }

        public Size GetScaledSize(Size p_Size)
        {
            return new Size(GetScaledDimension(p_Size.Width), GetScaledDimension(p_Size.Height));
        }

        public Point GetScaledLocation(Point p_Location)
        {
            return new Point(GetScaledDimension(p_Location.X), GetScaledDimension(p_Location.Y));
        }

        private static int GetDpi()
        {
            // Only the first call measures; later calls reuse the cached value.
            if (_Dpi == -1)
            {
                // Set to 96 before the query, so a failed query or a non-positive DpiX leaves 96
                // cached and the query is not retried.
                _Dpi = 96;
                try
                {
                    // A graphics context for the zero window handle gives the screen resolution;
                    // only DpiX is used, for both axes.
                    using (Graphics lGraphics = Graphics.FromHwnd(IntPtr.Zero))
                    {
                        if (lGraphics.DpiX > 0)
                        {
                            _Dpi = (int)lGraphics.DpiX;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Warn("failed to query display resolution", ex);
                }
            }
            return _Dpi;
        }

        public Bitmap JpgDecode(byte[] p_Buffer, int p_DataLength)
        {
            Bitmap lJpegImage;
            // not disposed: the bitmap reads from its stream for its whole life
            MemoryStream lJpgStream = new MemoryStream();
            // Copies only the first p_DataLength bytes, so the buffer may be larger than the data;
            // the stream is then rewound so the bitmap reads from its start.
            lJpgStream.Write(p_Buffer, 0, p_DataLength);
            lJpgStream.Seek(0, SeekOrigin.Begin);
            lJpegImage = new Bitmap(lJpgStream);
            return lJpegImage;
        }

        public byte[] JpgEncode(Image p_Image)
        {
            using (MemoryStream lJpegStream = new MemoryStream())
            {
                // Saves a Bitmap copy of the image with the default JPEG encoder settings, unlike
                // CImageConverter, which fixes quality 80; the copy is disposed before the
                // stream's bytes are taken.
                using (Bitmap lTmpBmp = new Bitmap(p_Image))
                {
                    lTmpBmp.Save(lJpegStream, ImageFormat.Jpeg);
                }
                return lJpegStream.ToArray();
            }
        }
        #endregion

        #region Device specific
        public bool CheckShutdown()
        {
            // Always reports that shutdown may proceed.
            return true;
        }

        /// <summary>
        /// Writes the pid of this process into the state folder. If another process of this
        /// program is still running under the pid found there, the start is aborted.
        /// </summary>
        public void EnsureUniqueExecution()
        {
            string lPidFile = Path.Combine(StateDir, _PidFileName);
            Process lCurrent = Process.GetCurrentProcess();
            int lPid;

            // The pid file counts as a possible conflict only when it parses as an integer other
            // than this process's own id; a missing file or unreadable content falls through to
            // overwriting it.
            if (File.Exists(lPidFile) && int.TryParse(File.ReadAllText(lPidFile).Trim(), out lPid) && lPid != lCurrent.Id)
            {
                Process lOther = null;
                try
                {
                    // GetProcessById throws ArgumentException when no process has the id; that
                    // case leaves lOther null and the start proceeds.
                    lOther = Process.GetProcessById(lPid);
                }
                catch (ArgumentException)
                {
                    // no process with that id: left over from a previous run
                }

                // The name comparison keeps a reused pid, now held by an unrelated program such as
                // a shell, from blocking the start.
                if (lOther != null && !lOther.HasExited && lOther.ProcessName == lCurrent.ProcessName)
                {
                    _Logger.Warn(String.Format("{0} is already running (pid={1}), start aborted", lCurrent.ProcessName, lPid));
                    // Thrown before the pid file is written, so _OwnsPidFile stays false and this
                    // instance's Stop leaves the running instance's file alone.
                    throw new CExceptionPlatform(ID.IdeUnknownError, lCurrent.ProcessName, string.Empty, 0, 0);
                }
            }

            File.WriteAllText(lPidFile, lCurrent.Id.ToString(CultureInfo.InvariantCulture));
            _OwnsPidFile = true;
        }

        /// <summary>Writes the command for the shutdown process: powerOn (restart) or shutdown</summary>
        public virtual void Shutdown(bool p_Restart)
        {
            // A restart writes the power-on word, otherwise the shutdown word; both go to the same
            // file.
            WriteShutdownCommand(p_Restart ? _PowerOnCommand : _ShutdownCommand);
        }

        /// <summary>Registers that the device powers down (e.g. after a calibration tool)</summary>
        protected void RegisterShutdown()
        {
            // Writes the same word as Shutdown(false), but calls the writer directly, so a
            // subclass override of Shutdown does not change it.
            WriteShutdownCommand(_ShutdownCommand);
        }

        private void WriteShutdownCommand(string p_Command)
        {
            _Logger.Info("Shutdown command: " + p_Command);
            // Failures to write are logged and swallowed, so a shutdown request never throws from
            // here.
            try
            {
                File.WriteAllText(Path.Combine(StateDir, _ShutdownFileName), p_Command);
            }
            catch (Exception ex)
            {
                _Logger.Error("failed to write shutdown command", ex);
            }
        }

        public virtual void Stop()
        {
            // Deletes only the pid file this instance wrote; a second call, or a call without
            // EnsureUniqueExecution, does nothing.
            if (_OwnsPidFile)
            {
                File.Delete(Path.Combine(StateDir, _PidFileName));
                _OwnsPidFile = false;
            }
        }
        #endregion

        #region Platform Filesystem
        public virtual void ExportSharedFolder()
        {
        }

        public virtual void MountSharedFolder()
        {
        }

        public virtual void ResetSharedFolder()
        {
        }

        public int GetSharedFolderUse()
        {
            // -2 marks that no shared folder is configured, distinct from the -1 that GetFolderUse
            // returns when the use is unknown.
            return string.IsNullOrEmpty(SharedFolder) ? -2 : GetFolderUse(SharedFolder);
        }

        public int GetProjectFolderUse()
        {
            // Measured for the process's current folder, which GetImportExportPath also uses as
            // the local location.
            return GetFolderUse(Directory.GetCurrentDirectory());
        }

        /// <summary>Used space in percent of the file system holding the folder; -1 if unknown</summary>
        private int GetFolderUse(string p_Folder)
        {
            try
            {
                string lPath = Path.GetFullPath(p_Folder);
                DriveInfo lDrive = null;
                // Picks the drive whose root is the longest prefix of the full path, so a folder
                // below a separately mounted /home maps to /home rather than to /.
                foreach (DriveInfo lInfo in DriveInfo.GetDrives())
                {
                    // Trailing slashes are trimmed, so "/" becomes the empty string and every
                    // absolute path matches it through the "/" prefix test, with length 0 so any
                    // longer root wins.
                    string lRoot = lInfo.RootDirectory.FullName.TrimEnd('/');
                    // The slash after the root keeps /mnt/usb2 from matching a root of /mnt/usb.
                    if ((lPath == lRoot || lPath.StartsWith(lRoot + "/"))
                        && (lDrive == null || lRoot.Length > lDrive.RootDirectory.FullName.TrimEnd('/').Length))
                    {
                        lDrive = lInfo;
                    }
                }

                if (lDrive != null && lDrive.IsReady && lDrive.TotalSize > 0)
                {
                    // Truncating the free share rounds the used share up: 100 GB total with 37.5
                    // GB free gives 100 - 37 = 63.
                    return 100 - (int)(100.0 * lDrive.TotalFreeSpace / lDrive.TotalSize);
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn("failed to query the use of " + p_Folder, ex);
            }
            return -1;
        }

        /// <summary>
        /// Root of import/export: the current folder (Local), the shared folder or the
        /// memory stick's mount point. Null if there is none or the current folder is not writable.
        /// </summary>
        public string GetImportExportPath(EFileLocation p_Location)
        {
            string lPath = null;

            switch (p_Location)
            {
                case EFileLocation.Local:
                    lPath = Directory.GetCurrentDirectory();
                    DirectoryInfo lDirInfo = new DirectoryInfo(lPath);
                    // The local folder is rejected when it is missing or carries the read-only
                    // attribute; only the attribute is checked, not the actual permission to
                    // write.
                    if (!lDirInfo.Exists || (lDirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        lPath = null;
                    }
                    break;

                case EFileLocation.SharedFolder:
                    lPath = SharedFolder;
                    break;

                case EFileLocation.MemoryStick:
                    lPath = MemoryStickMountPoint;
                    break;
            }

            // Empty strings from the default properties become null, so callers test only for
            // null.
            return string.IsNullOrEmpty(lPath) ? null : lPath;
        }

        public void MountMemoryStick()
        {
            // Skipped when no device is configured or the mount point already appears in
            // /proc/mounts, so repeated calls mount at most once.
            if (!string.IsNullOrEmpty(DevMemoryStick) && !IsMemoryStickMounted())
            {
                CheckMountPoint(MemoryStickMountPoint);
                // If mount exits with a non-zero code, ExecSync throws a platform exception to the
                // caller.
                ExecSync("/bin/mount", DevMemoryStick + " " + MemoryStickMountPoint);
            }
        }

        public void UnmountMemoryStick()
        {
            if (IsMemoryStickMounted())
            {
                // A second call finds no entry and does nothing; a failing umount throws from
                // ExecSync.
                ExecSync("/bin/umount", MemoryStickMountPoint);
            }
        }

        public bool IsMemoryStickMounted()
        {
            if (string.IsNullOrEmpty(MemoryStickMountPoint) || !File.Exists(_ProcMounts))
            {
                return false;
            }

            foreach (string lLine in File.ReadAllLines(_ProcMounts))
            {
                // Each /proc/mounts line lists the device, mount point, type and options separated
                // by spaces, so field 1 is the mount point, compared exactly with the configured
                // one.
                string[] lFields = lLine.Split(' ');
                if (lFields.Length > 1 && lFields[1] == MemoryStickMountPoint)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Creates the mount point if it does not exist</summary>
        protected virtual void CheckMountPoint(string p_MountPoint)
        {
            if (!Directory.Exists(p_MountPoint))
            {
                Directory.CreateDirectory(p_MountPoint);
            }
        }

        public virtual bool FileExists(EFileLocation p_FileLocation, string p_FullFileName)
        {
            // The location is ignored here; only the file name is checked.
            return File.Exists(p_FullFileName);
        }

        public virtual bool UpdateTextsFile(EFileLocation p_FileLocation, string p_FullFileName, string p_DestFileName)
        {
            bool lRet = false;
            try
            {
                _Logger.Debug("Copy from " + p_FullFileName + " to " + p_DestFileName);
                // Overwrites an existing destination; any failure, such as a missing source, is
                // logged and reported as false rather than thrown.
                File.Copy(p_FullFileName, p_DestFileName, true);
                lRet = true;
            }
            catch (Exception ex)
            {
                _Logger.Error(String.Format("Copying texts file {0} failed", p_FullFileName), ex);
            }
            return lRet;
        }
        #endregion

        #region Software and Platform Update
        public string GetNewVersion(bool p_IncludeMassStorage, out EFileLocation p_Location, string p_UpdatePath)
        {
            // Reports no new version: an empty string, with Local as the location.
            p_Location = EFileLocation.Local;
            return string.Empty;
        }

        public void ChangeVersion(string p_CurrVersion, string p_NewVersion, EFileLocation p_Location, string p_UpdatePath)
        {
        }

        public void CompleteSwUpdate(string p_PreviousVersion, string p_NewVersion)
        {
        }

        public virtual void DeployPlatformSettings()
        {
        }

        /// <summary>Version of the running kernel</summary>
        public virtual string GetPlatformVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }

        public string GetCurrentVersionInfo(string p_Application)
        {
            return string.Empty;
        }

        public virtual void UpdateFonts(EFileLocation p_FileLocation, string p_SourceDir, string p_FontExtension)
        {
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

        public void SetVersionInfo(string p_Application, string p_NewVersion, string p_RollbackVersion)
        {
        }

        public void SetVersionInfo(string p_Application, string p_CurrVersion)
        {
        }

        public void Rollback()
        {
        }

        public virtual bool CheckPlatformRequirement()
        {
            return true;
        }

        public virtual string GetNewPlatformVersion(EFileLocation p_Location, string p_UpdateDir, out string p_Version)
        {
            p_Version = null;
            // Null for both the file and the version means no platform update was found.
            return null;
        }

        public virtual bool UpdatePlatform(EFileLocation p_Location, string p_SourceFile)
        {
            return false;
        }

        /// <summary>
        /// Searches the folder for the platform file with the newest version in its name
        /// (yyyy-MM-dd-HHmm).
        /// </summary>
        /// <returns>full file name, string.Empty if none was found</returns>
        protected string SearchPlatformFile(string p_Dir, out string p_Version)
        {
            string lFile = string.Empty;
            p_Version = null;

            // A missing folder gives string.Empty with a null version.
            if (Directory.Exists(p_Dir))
            {
                foreach (string lCandidate in Directory.GetFiles(p_Dir))
                {
                    // Only the first stamp in each file name counts; names without a stamp are
                    // skipped.
                    Match lMatch = Regex.Match(Path.GetFileName(lCandidate), _PlatformVersionPattern);
                    // Replaces the best so far only with a strictly greater stamp, so with equal
                    // stamps the file listed first is kept.
                    if (lMatch.Success && (p_Version == null || string.CompareOrdinal(lMatch.Value, p_Version) > 0))
                    {
                        p_Version = lMatch.Value;
                        lFile = lCandidate;
                    }
                }
            }

            return lFile;
        }
        #endregion

        #region Date/Time
        /// <summary>Sets the system clock (needs the right to do so)</summary>
        public virtual void SetDateTime(DateTime p_DateTime)
        {
            // Runs date -s with the time quoted as yyyy-MM-dd HH:mm:ss in invariant culture; a
            // non-zero exit, for example for lack of permission, throws from ExecSync.
            ExecSync("date", "-s \"" + p_DateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\"");
        }

        public virtual DateTime GetDateTime()
        {
            // Local time from the system clock, with no device-specific source.
            return DateTime.Now;
        }
        #endregion

        #region Communication
        public virtual bool EnableUsbHostNet()
        {
            return true;
        }

        public virtual bool IsUsbHostModeEnabled()
        {
            return true;
        }

        /// <summary>Network interfaces with wireless extensions</summary>
        public string[] GetWlanInterfaces()
        {
            List<string> lNames = new List<string>();
            if (Directory.Exists(_SysClassNet))
            {
                foreach (string lInterface in Directory.GetDirectories(_SysClassNet))
                {
                    // An interface counts as wireless when its sysfs folder has a "wireless"
                    // subfolder; sorting gives callers a stable order, such as wlan0 before wlan1.
                    if (Directory.Exists(Path.Combine(lInterface, "wireless")))
                    {
                        lNames.Add(Path.GetFileName(lInterface));
                    }
                }
            }
            lNames.Sort();
            return lNames.ToArray();
        }

        /// <summary>
        /// The WLAN is joined by the system's network manager (changing it needs root);
        /// here it is ready when an interface has an address in the sensor's subnet.
        /// </summary>
        public virtual bool EnableWlan(string p_AdapterName, string p_Essid, int p_Channel, string p_SensorIp)
        {
            _Logger.Debug(String.Format("Enable Wlan Essid={0} Channel={1}", p_Essid, p_Channel));
            // Adapter, Essid and channel are only logged, not applied; the result only shows
            // whether some interface already has an address in the sensor's subnet, with no
            // gateway check.
            return HasAddressInSubnet(p_SensorIp, false);
        }

        public virtual bool DisableUsbNet()
        {
            return true;
        }

        public virtual bool DisableWlan()
        {
            return true;
        }

        /// <summary>
        /// True if an interface has an address in the sensor's subnet (and the sensor as gateway
        /// if asked). Fixing the address needs root: not done here.
        /// </summary>
        public bool CheckRndisIP(string p_SensorRndisIp, bool p_CheckDefaultGateway)
        {
            _Logger.Info("check rndis ip to match subnet of " + p_SensorRndisIp);
            // No address is changed; on false the caller has to act itself.
            bool lMatch = HasAddressInSubnet(p_SensorRndisIp, p_CheckDefaultGateway);
            if (!lMatch)
            {
                _Logger.Warn(String.Format("no interface in the subnet of {0}", p_SensorRndisIp));
            }
            return lMatch;
        }

        private bool HasAddressInSubnet(string p_SensorIp, bool p_SensorIsGateway)
        {
            try
            {
                foreach (NetworkInterface lInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    IPInterfaceProperties lProperties = lInterface.GetIPProperties();
                    // Without a gateway check, lGatewayOk starts true; with one, the interface
                    // qualifies only if one of its gateways equals the sensor address as text.
                    bool lGatewayOk = !p_SensorIsGateway;
                    foreach (GatewayIPAddressInformation lGateway in lProperties.GatewayAddresses)
                    {
                        lGatewayOk |= lGateway.Address.ToString() == p_SensorIp;
                    }

                    List<string> lAddresses = new List<string>();
                    foreach (UnicastIPAddressInformation lAddress in lProperties.UnicastAddresses)
                    {
                        // Only IPv4 addresses are passed on to the subnet comparison.
                        if (lAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            lAddresses.Add(lAddress.Address.ToString());
                        }
                    }

                    string lMatch;
                    // Each interface is tested with all of its IPv4 addresses at once; the first
                    // interface for which both the gateway test and TcpConfig.IsInSameSubnet hold
                    // ends the search with true.
                    if (lGatewayOk && TcpConfig.IsInSameSubnet(p_SensorIp, lAddresses.ToArray(), out lMatch))
                    {
                        _Logger.Info(String.Format("...match {0} on {1}", lMatch, lInterface.Name));
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while listing the interfaces is logged and reported as no match.
                _Logger.Error("failed to query the network interfaces", ex);
            }
            return false;
        }

        public bool IsReachable(string p_Host)
        {
            // Probes TCP port 80 only, over IPv4.
            Socket lSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                IAsyncResult lResult = lSocket.BeginConnect(p_Host, 80, null, null);
                // Waits at most 3000 ms; a timeout or a refused connection gives false, and the
                // finally block closes the socket in every case.
                return lResult.AsyncWaitHandle.WaitOne(3000, true) && lSocket.Connected;
            }
            finally
            {
                lSocket.Close();
            }
        }
        #endregion

        #region Start-up state
        public void SetState(EStartState p_State)
        {
            // The state is stored as its enum name, which GetState parses back with Enum.Parse.
            File.WriteAllText(StateFile, p_State.ToString());
            if (p_State == EStartState.Launch)
            {
                // Only the Launch state also records the current UTC time, in invariant format,
                // for GetLaunchTime.
                File.WriteAllText(Path.Combine(StateDir, _LaunchFileName), DateTime.UtcNow.ToString(DateTimeFormatInfo.InvariantInfo));
            }
        }

        public EStartState GetState()
        {
            // Without a state file the state is Initialization; a file holding a name that
            // EStartState lacks makes Enum.Parse throw.
            EStartState lState = EStartState.Initialization;
            if (File.Exists(StateFile))
            {
                lState = (EStartState)Enum.Parse(typeof(EStartState), File.ReadAllText(StateFile).Trim());
            }
            return lState;
        }

        public DateTime GetLaunchTime()
        {
            string lLaunchFile = Path.Combine(StateDir, _LaunchFileName);
            if (File.Exists(lLaunchFile))
            {
                // Parsed with the same invariant format it was written with; without the file the
                // current UTC time is returned, so the launch appears to be now.
                return DateTime.Parse(File.ReadAllText(lLaunchFile).Trim(), DateTimeFormatInfo.InvariantInfo);
            }
            return DateTime.UtcNow;
        }

        public void CreateSyncFile()
        {
            // Creates or empties the marker file; only its existence matters.
            File.WriteAllText(Path.Combine(StateDir, _SyncFileName), string.Empty);
        }

        public void DeleteSyncFile()
        {
            // File.Delete does not throw for a missing file, and StateDir ensures the folder
            // exists, so deleting twice is harmless.
            File.Delete(Path.Combine(StateDir, _SyncFileName));
        }

        public bool SyncFileExists()
        {
            return File.Exists(Path.Combine(StateDir, _SyncFileName));
        }

        /// <summary>Reads the stored timer increment (1st line) and completion fractions (2nd line)</summary>
        /// <returns>true if no completion fractions are stored yet</returns>
        public bool ReadIncrements(out double p_TimerInterval, out List<double> p_CompletionFractions)
        {
            // Defaults returned when nothing usable is stored: an interval of 0.0015 and no
            // fractions.
            p_TimerInterval = 0.0015;
            p_CompletionFractions = new List<double>();

            string lIncrementsFile = Path.Combine(StateDir, _IncrementsFileName);
            if (!File.Exists(lIncrementsFile))
            {
                return true;
            }

            string[] lLines = File.ReadAllLines(lIncrementsFile);
            double lValue;
            // An unparsable first line keeps the default interval but does not stop the fractions
            // from being read.
            if (lLines.Length > 0 && double.TryParse(lLines[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out lValue))
            {
                p_TimerInterval = lValue;
            }
            // A missing or blank second line counts as no fractions stored, so true is returned.
            if (lLines.Length < 2 || lLines[1].Trim() == string.Empty)
            {
                return true;
            }
            // Null separators split on any white space; each token that fails to parse becomes
            // 1.0, so "0.25 x 0.75" yields 0.25, 1.0 and 0.75.
            foreach (string lFraction in lLines[1].Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                p_CompletionFractions.Add(double.TryParse(lFraction, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out lValue) ? lValue : 1.0);
            }
            return false;
        }

        public void StoreIncrements(int p_ActualTicks, double p_ElapsedMs, List<double> p_ActualTimes)
        {
            List<string> lFractions = new List<string>();
            foreach (double lTime in p_ActualTimes)
            {
                // Each time becomes its share of the elapsed total, with up to four decimals: 125
                // of 500 ms is written as "0.25".
                lFractions.Add((lTime / p_ElapsedMs).ToString("0.####", NumberFormatInfo.InvariantInfo));
            }
            // The stored increment is the reciprocal of the tick count, so 400 ticks store 0.0025,
            // formatted by "#.000000" as ".002500" without a leading zero, which ReadIncrements
            // still parses.
            double lIncMs = 1.0 / p_ActualTicks;
            File.WriteAllLines(Path.Combine(StateDir, _IncrementsFileName),
                new string[] { lIncMs.ToString("#.000000", NumberFormatInfo.InvariantInfo), string.Join(" ", lFractions.ToArray()) });
        }
        #endregion

        #region Value files and OS commands
        /// <summary>Value files of the power supply in sysfs</summary>
        protected virtual void InitValueFiles()
        {
            // Maps the AC online flag and the first battery's capacity; a subclass override
            // replaces this dictionary with its own device's files.
            _ValueFiles = new Dictionary<EPlatformValue, string>();
            _ValueFiles.Add(EPlatformValue.PowerAc, "/sys/class/power_supply/AC/online");
            _ValueFiles.Add(EPlatformValue.BatteryCapacity, "/sys/class/power_supply/BAT0/capacity");
        }

        private bool HasValueFile(EPlatformValue p_Value)
        {
            // A value is available only when it is mapped and its file exists; the properties
            // above use this to fall back to mains defaults.
            return _ValueFiles.ContainsKey(p_Value) && File.Exists(_ValueFiles[p_Value]);
        }

        protected string GetValue(EPlatformValue p_Value)
        {
            // Callers here check HasValueFile first; an unmapped value would make the dictionary
            // lookup throw KeyNotFoundException.
            return File.ReadAllText(_ValueFiles[p_Value]).Trim();
        }

        protected void SetValue(EPlatformValue p_Value, int p_NewValue)
        {
            // Writes the number as invariant text, replacing the file's content.
            File.WriteAllText(_ValueFiles[p_Value], p_NewValue.ToString(CultureInfo.InvariantCulture));
        }

        protected static int GetInt(string p_Value)
        {
            // Invariant parse of the trimmed text; anything but a plain integer, such as "87%",
            // throws FormatException.
            return int.Parse(p_Value.Trim(), CultureInfo.InvariantCulture);
        }

        protected void ExecSync(string p_Exe, string p_Args)
        {
            string lOutput;
            // The command's output is discarded, but the exit code check still applies.
            ExecSync(p_Exe, p_Args, out lOutput);
        }

        /// <summary>Runs the command and waits for it</summary>
        /// <exception cref="CExceptionPlatform">the command exited with an exit code other than 0</exception>
        protected void ExecSync(string p_Exe, string p_Args, out string p_Output)
        {
            _Logger.Debug(String.Format("exec {0} {1}", p_Exe, p_Args));

            using (Process lProcess = Process.Start(CreateStartInfo(p_Exe, p_Args, true)))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so a process that fills the error pipe cannot stall while this thread waits on
                // the output pipe.
                Task<string> lError = lProcess.StandardError.ReadToEndAsync();
                p_Output = lProcess.StandardOutput.ReadToEnd();
                lProcess.WaitForExit();

                if (lProcess.ExitCode != 0)
                {
                    // lError.Result waits for the error read to finish, so the exception carries
                    // the command, its arguments, the pid, the exit code and standard output
                    // followed by standard error.
                    throw new CExceptionPlatform(ID.IdeOSCommandFailed, p_Exe, p_Args, lProcess.Id, lProcess.ExitCode, p_Output + lError.Result);
                }
            }
        }

        /// <summary>Starts the command without waiting for it</summary>
        protected void ExecAsync(string p_Exe, string p_Args)
        {
            _Logger.Debug(String.Format("exec async {0} {1}", p_Exe, p_Args));
            // The started process is neither waited for nor disposed, and its output is not
            // redirected.
            Process.Start(CreateStartInfo(p_Exe, p_Args, false));
        }

        private static ProcessStartInfo CreateStartInfo(string p_Exe, string p_Args, bool p_Redirect)
        {
            ProcessStartInfo lStartInfo = new ProcessStartInfo(p_Exe, p_Args);
            // Shell execution is off, which output redirection requires, and the command gets no
            // window.
            lStartInfo.UseShellExecute = false;
            lStartInfo.CreateNoWindow = true;
            lStartInfo.RedirectStandardOutput = p_Redirect;
            lStartInfo.RedirectStandardError = p_Redirect;
            return lStartInfo;
        }
        #endregion
    }
}
