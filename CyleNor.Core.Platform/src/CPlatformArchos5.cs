/*
 * Adapts the Linux platform layer to the Archos 5 device by driving its hardware through shell
 * scripts in _BinDir, sysfs value files, the archos helper client and a native overlay library.
 * The constructor prepares and mounts the shared USB folder, makes the helper reread its config,
 * then opens the native live-image overlay; the static _HasLiveWindow flag it sets decides whether
 * later paint calls and Stop touch the overlay. Operations that read from the memory stick mount
 * it first and unmount it in a finally block. Platform versions are timestamp strings compared as
 * text after being cut to the length of _MinPlatformVersion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.Text.RegularExpressions;
using log4net;
using CyleNor.Core.Messaging;
using CyleNor.Core.ExceptionManagement;


namespace CyleNor.Core.Platform
{
    class CPlatformArchos5 : CPlatformLinux
    {
        #region Constants
        /// <summary>
        /// Each member's name is the option text passed to "mount -o remount,&lt;option&gt;" by
        /// ChangeMountOption.
        /// </summary>
        private enum EMountOption
        {
            ro,
            rw
        }

        private const int _PollInterval = 50;               // poll interval before checking ifcarrier appeared
        private const int _NetworkTimeout = 1000;           // wait max 1s for USBNET host mode     
        /// <summary>
        /// Only its length of 15 characters and its text order matter: ComparePlatformVersion cuts
        /// both sides to this length before comparing.
        /// </summary>
        private const string _MinPlatformVersion = "2011-11-23-0000";   // minimal PlatformVersion on e500mc
        private const string _ArchosHelperClient = "/usr/bin/archos-helper-client";
        private const string _ArchosHelperGetBattery = "--get-battery-percent";
        private const string _ArchosHelperRereadConfig = "--reread-config";
        private const string _ArchosHelperConfigFile = ".archos-helper.rc";
#endregion

        #region Locals
        /// <summary>
        /// Last battery value read successfully; _ReadBattery returns it unchanged when the helper
        /// is missing or the query fails, so it starts at 0.
        /// </summary>
        private int _BatteryLevel = 0;

        /// <summary>
        /// Static, so it reflects the most recent overlay open attempt made by any instance; it is
        /// true only after LgsOverlayOpen returned 0.
        /// </summary>
        private static bool _HasLiveWindow;
        /// <summary>
        /// Set by OpenLiveWindow; while true, IsOverlayToBePainted reports that the overlay must be
        /// repainted.
        /// </summary>
        private static bool _LiveWindowIsToBeCleared = false;
        #endregion

        #region Construction
        /// <summary>
        /// Shared folder setup runs before the overlay is opened, and a failure there is logged and
        /// followed by a full restore instead of being thrown, so construction still goes on to
        /// open the live window.
        /// </summary>
        public CPlatformArchos5()
#endregion
        {
            // mount/umount/export sequence of our shared folder
            try
            {
                // Runs the "restorefromimage" script step only when usbshare.img is absent from
                // InstallRoot.
                RestoreSharedFolderFromIfNotExists();
                _Logger.Debug("Mount shared folder...");
                MountSharedFolder();
            }
            catch(Exception ex)
            {
                _Logger.Error(String.Format("cannot create or mount shared folder {0}", SharedFolder), ex);
                // Runs stop, delete, restore and mount in that order; RestoreSharedFolder logs its
                // own failure and returns false, so nothing is thrown from here.
                RestoreSharedFolder();
            }

            // Errors are logged inside _RereadArchosHelperConfig and not thrown.
            _RereadArchosHelperConfig();

            // Reset before the attempt so that an exception from the interop call leaves the live
            // window disabled.
            _HasLiveWindow = false;
            try
            {
#region Live window configuration
                const int fb_overlay_left = 93;
                const int fb_overlay_top = 0;
                const int fb_overlay_width = 640;
                const int fb_overlay_height = 480;

                // configuration values from archos
                const int window_x = 111;                  // documentation wrong, startposition has to be defined in Framebuffer
                // With fb_overlay_top = 0 this gives y = 50; the width below works out to 640 - 36
                // = 604.
                const int window_y = fb_overlay_top + 50;   // also due to wrong documentation window needs to be inside virtual display
                const int window_width = 640 - 36;          // width of logical window - jumps on > 600
                const int window_height = 380;              // height of logical window

                _Logger.Info(String.Format("open live window frame buffer. live image left={0} top={1}",
                                           fb_overlay_left, fb_overlay_top));
#endregion

                // The first four values place the visible window on screen (111, 50, 604 x 380);
                // the next four set the overlay buffer at 93/0 with a 640 x 480 capacity, in the
                // 32-bit NRGB8888 format that the paint methods write.
                int Ret =
                    CLgsOverlayInterop.LgsOverlayOpen(
                        window_x, window_y, window_width, window_height,  // a screen position where the overlay will be displayed
                        fb_overlay_left, fb_overlay_top, fb_overlay_width, fb_overlay_height,  // overlay size and capacity
                        //top left corner 93/0                      640/480
                        CLgsOverlayInterop.LgsPixelFormat.LGS_PXFMT_NRGB8888);

                // Any nonzero return code is treated as failure and only logged; the platform then
                // runs without a live window.
                if (Ret == 0)
                {
                    _HasLiveWindow = true;
                }
                else
                {
                    _Logger.Warn(String.Format("Failed to open the live window frame buffer (Return code = {0})", Ret));
                    _HasLiveWindow = false;
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn("Failed to open the live window frame buffer", ex);
            }
        }

        #region Properties

        #region Platform Identification Properties
        public override string Name { get { return "Archos5"; } }
        #endregion

        #region Platform Consumables Properties

        public override bool HasMemoryStick { get { return CheckMemoryStickPresence(); } }

        #endregion

        #region Platform Configuration Properties
        public override bool CheckLicansesAtStartup { get { return false; } }
        #endregion

        #region Platform Capabilities Properties
        public override bool EdgeDetectionEnabled { get { return false; } }
        #endregion

        #region Platform UI Properties

        public override bool HasLiveWindow { get { return _HasLiveWindow; } }

        public override int DisplayBrightness
        {
            get
            {
                int lValue = 0;

                try
                {
                    // The raw sysfs value is scaled from 0..180 down to 0..10 with integer
                    // division, e.g. raw 90 gives 900 / 180 = 5 and raw 100 gives 1000 / 180 = 5;
                    // a read or parse failure is logged and returns 0.
                    int lRawValue = GetInt(GetValue(EPlatformValue.DisplayBrightnessRead));

                    //The 'brightness' is a number between 0 and 180.
                    //So we have to translate it accordingly.
                    lValue = lRawValue * 10 / 180;
                }
                catch (Exception ex)
                {
                    _Logger.Warn("failed to query display brightness line", ex);
                }

                return lValue;
            }
            set
            {
                //Translate the input value (which is a number between 0 and 10) to a real brightness value.
                int lValue = value * 180 / 10;

                // The setter scales 0..10 up to 0..180, e.g. 7 becomes 126, and 126 reads back as
                // 1260 / 180 = 7; any exception from SetValue is not caught here.
                SetValue(EPlatformValue.DisplayBrightnessWrite, lValue);
            }
        }
        #endregion

        #region Platform Behavior Properties
        public override bool ProjectsCanBeChangedFromOutside { get { return false; } }

        public override bool PowerManagementByApplication { get { return true; } }
        #endregion

        #region Platform Hardware Values Polling Properties
        /// <summary>
        /// Queries the helper on every access rather than reading a cached value.
        /// </summary>
        public override int BatteryLevel { get { return _ReadBattery(); } }

        public override bool PowerLine
        {
            get
            {
                bool lValue = false;

                try
                {
                    // True when either the AC or the USB supply reports online (value 1); because
                    // || short-circuits, the USB file is read only when AC is not 1, and any
                    // failure yields false.
                    lValue = GetInt(GetValue(EPlatformValue.PowerAc)) == 1
                        || GetInt(GetValue(EPlatformValue.PowerUsb)) == 1;
                }
                catch (Exception ex)
                {
                    _Logger.Warn("failed to query power line", ex);
                }

                return lValue;
            }
        }
        #endregion

        #region Platform Filesystem Properties
        public override string DevMemoryStick { get { return "/dev/sdb1"; } }

        public override string MemoryStickMountPoint { get { return "/media/stick"; } }

        public override string SharedFolder { get { return "/usbshare"; } }

        #endregion
#endregion

        #region Platform UI
        /// <summary>
        /// Also returns true when no live window exists, so that case always repaints, and while
        /// the clear flag set by OpenLiveWindow is on.
        /// </summary>
        public override bool IsOverlayToBePainted(bool p_CrosshairChanged, bool p_ButtonsChanged)
        {
            _Logger.Debug(String.Format("IsOverlayToBePainted {0} {1}", p_CrosshairChanged, p_ButtonsChanged));

            return p_CrosshairChanged || p_ButtonsChanged || !_HasLiveWindow || _LiveWindowIsToBeCleared;
        }

        public override void OpenLiveWindow()
        {
            // Without an overlay there is nothing to clear, so the flag is left untouched.
            if (_HasLiveWindow)
            {
                _LiveWindowIsToBeCleared = true;
            }
        }

        public override void PaintLiveImage(Bitmap p_Image)
        {
            // Does nothing when the overlay failed to open.
            if (_HasLiveWindow)
            {
                try
                {
                    Rectangle lRectangle = new Rectangle(0, 0, p_Image.Width, p_Image.Height);
                    // Locks the pixels as 32bpp ARGB to match the NRGB8888 format the overlay was
                    // opened with; the native write reads straight from Scan0, so it must happen
                    // while the bits are locked.
                    BitmapData lData = p_Image.LockBits(lRectangle, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                    CLgsOverlayInterop.LgsOverlayWrite(lData.Scan0);

                    p_Image.UnlockBits(lData);
                }
                catch (Exception ex)
                {
                    _Logger.Error(String.Format("Paint Live Image Failed. Image Width={0}, Height={1}", p_Image.Width, p_Image.Height), ex);
                }
            }
        }

        /// <summary>
        /// Same locking sequence as PaintLiveImage, but the pixels go to the second overlay layer
        /// through LgsOverlay2Write.
        /// </summary>
        public override void PaintOverlay(Bitmap p_Image)
        {
            if (_HasLiveWindow)
            {
                try
                {
                    Rectangle lRectangle = new Rectangle(0, 0, p_Image.Width, p_Image.Height);
                    BitmapData lData = p_Image.LockBits(lRectangle, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                    //Paint the overlay
                    CLgsOverlayInterop.LgsOverlay2Write(lData.Scan0);

                    p_Image.UnlockBits(lData);
                }
                catch (Exception ex)
                {
                    _Logger.Error(String.Format("Paint Overlay Failed. Image Width={0}, Height={1}, PixelFormat={2}", p_Image.Width, p_Image.Height, p_Image.PixelFormat), ex);
                }
            }
        }

        /// <summary>
        /// Implementation for the platform transparency
        /// </summary>
        /// <remarks> coding is in native-x-lib &amp; C# overlay - Mono specification</remarks>
        /// <param name="p_Form">the parent form</param>
        /// <param name="p_Transparency">the difference to opaque (0 = opaque, 1 = visible )</param>
        public void SetFormTransparency(Form p_Form, double p_Transparency)
        {
            // p_Transparency scales the full unsigned 32-bit range, so 0 gives 0 and 1 gives
            // uint.MaxValue.
            UInt32 TransencyForTitleMenu = (UInt32)(uint.MaxValue * p_Transparency);
            IntPtr WindowProperty = new IntPtr((int)TransencyForTitleMenu);
            SetWindowProperty(WindowProperty);
        }

        private void SetWindowProperty(IntPtr p_Value)
        {
            Assembly winformsAssembly = Assembly.LoadFrom("System.Windows.Forms");
            Type xlib = winformsAssembly.GetType("XLib", false);
            object display = xlib.InvokeMember("XOpenDisplay", BindingFlags.InvokeMethod, null, xlib, new object[] { "0" });
            xlib.InvokeMember("XChangeProperty", BindingFlags.InvokeMethod, null, xlib, new object[] { display });
        }
        #endregion

        #region Platform Filesystem

        /// <summary>
        /// The share is stopped first so that "mount" always starts from an unmounted state.
        /// </summary>
        public override void MountSharedFolder()
        {
            string dir = Path.Combine(_BinDir, "a5usb_offset.sh");
            ExecSync(dir, "stop");  // ensure shared folder unmounted
            ExecSync(dir, "mount");
        }

        protected override void CheckMountPoint(string p_MountPoint)
        {
            // Only missing mount points trigger the remount; the root filesystem is switched to
            // read-write just long enough to create the directory and then back to read-only.
            if (!Directory.Exists(p_MountPoint))
            {
                // mount all partitions read-write while creating mount points in the root filesystem
                ChangeMountOption(EMountOption.rw, "/");
                Directory.CreateDirectory(p_MountPoint);
                // remount all partitions read-only
                ChangeMountOption(EMountOption.ro, "/");
            }
        }

        /// <summary>
        /// Produces arguments such as "-o remount,rw /" and runs /bin/mount synchronously.
        /// </summary>
        private void ChangeMountOption(EMountOption p_Option, string p_MountPoint)
        {
            string op = (p_Option == EMountOption.ro) ? "ro" : "rw";
            string args = string.Format("-o remount,{0} {1}", op, p_MountPoint);
            ExecSync("/bin/mount", args);
        }
        #endregion

        #region Hardware Calibration Commands
        public override void TouchScreenCalibrate()
        {
            RegisterShutdown();                     // state needs to change to power down

            string exefile = Path.Combine(_BinDir, "calibratetouchscreen.sh");
            string arg = string.Empty;

            // ExecAsync does not wait for the script, so the method returns while the calibration
            // is still running; the shutdown is registered before it starts.
            ExecAsync(exefile, arg);
        }

        public override void TouchScreenReset()
        {
            RegisterShutdown();                     // state needs to change to power down

            _Logger.Warn("Resetting touch screen calibration");

            string exefile = Path.Combine(_BinDir, "resettouchscreencalibration.sh");
            string arg = string.Empty;

            // Runs asynchronously like TouchScreenCalibrate, after RegisterShutdown.
            ExecAsync(exefile, arg);
        }
        #endregion

        #region Filesystem Commands
        /// <summary>
        /// Runs the same stop step that MountSharedFolder and Shutdown use before their own work.
        /// </summary>
        private void StopSharedFolder()
        {
            string dir = Path.Combine(_BinDir, "a5usb_offset.sh");
            ExecSync(dir, "stop");  // ensure shared folder unmounted
        }

        private void DeleteSharedFolder()
        {
            string dir = Path.Combine(_BinDir, "a5usb_offset.sh");
            ExecSync(dir, "delete");
        }

        /// <summary>
        /// The check is on usbshare.img under InstallRoot, not on the shared folder itself.
        /// </summary>
        private void RestoreSharedFolderFromIfNotExists()
        {
            string lBackupImage = Path.Combine(InstallRoot, "usbshare.img");
            // restore shared folder if not exists
            if (!File.Exists(lBackupImage))
            {
                string dir = Path.Combine(_BinDir, "a5usb_offset.sh");
                ExecSync(dir, "restorefromimage");
            }
        }

        /// <summary>
        /// Returns true only if all four script steps finished without throwing; the first failing
        /// step ends the sequence and is logged.
        /// </summary>
        private bool RestoreSharedFolder()
        {
            bool ret = false;

            try
            {
                StopSharedFolder();
                DeleteSharedFolder();
                RestoreSharedFolderFromIfNotExists();
                MountSharedFolder();
                ret = true;
            }
            catch(Exception ex)
            {
                _Logger.Error(String.Format("cannot re-create shared folder {0}", SharedFolder), ex);
            }

            return ret;
        }

        /// <summary>
        /// Exceptions from the export script are passed on to the caller.
        /// </summary>
        public override void ExportSharedFolder()
        {
            string exportscript = Path.Combine(_BinDir, "a5usb_offset.sh");
            ExecSync(exportscript, "export");
        }

        public override void ResetSharedFolder()
        {
            if(!RestoreSharedFolder())
            {
                // Unlike the constructor, a failed restore here is reported to the caller as
                // platform error 11305.
                throw new CExceptionPlatform(11305, String.Empty, String.Empty, 0, 0);
            }
        }
        #endregion

        #region Communication Commands
        private void SetUsbHostMode()
        {
            string exe = Path.Combine(_BinDir, "usbhostmode.sh");
            string args = string.Empty;
            ExecSync(exe, args);
        }
        #endregion

        #region Date/Time
        public override void SetDateTime(DateTime p_DateTime)
        {
            String script = Path.Combine(_BinDir, "setdatetime.sh");
            // The date is passed as one double-quoted argument in "yyyy-MM-dd HH:mm" form, so
            // seconds are dropped and p_DateTime is used without any time zone conversion.
            String arg = '"' + p_DateTime.ToString("yyyy-MM-dd HH:mm") + '"';

            ExecSync(script, arg);
        }

        public override DateTime GetDateTime()
        {
            _Logger.Debug(String.Format("get date time {0}", DateTime.UtcNow));
            // Returns the current UTC time, not local time.
            return DateTime.UtcNow;
        }
        #endregion

        #region Communication
        public override bool EnableUsbHostNet()                       // returns success or fault
        {
            bool ret = false;
            // When the carrier link is already up, host mode is not switched again and the result
            // is true at once.
            if (!IsRndisUp())                                                               // if carrier link does not exist ...
            {
                _Logger.Debug("no carrier found - enabling USB host mode ...");

                try
                {
                    SetUsbHostMode();

                    // withdraw until some carriers appear
                    int time = 0;
                    bool lCarrier = IsRndisUp();
                    // Polls every 50 ms until the carrier appears or 1000 ms have passed, so there
                    // are at most 20 sleeps and 21 checks after switching host mode.
                    while (!lCarrier && time < _NetworkTimeout)
                    {
                        _Logger.Debug("... waiting for carrier ...");
                        Thread.Sleep(_PollInterval);
                        time += _PollInterval;
                        lCarrier = IsRndisUp();
                    }

                    if (lCarrier)
                    {
                        _Logger.Debug(" ... carrier found!");
                    }
                    else
                    {
                        _Logger.Debug("... *no* carrier found!");
                        // This timeout is caught by the handler below, so the caller only sees a
                        // false result.
                        throw new ExceptionManagement.ExceptionTimeout("CyleNor.Core.Platform", 11302);
                    }
                    ret = lCarrier;
                }
                catch (Exception ex)
                {
                    _Logger.Error("failed to enable USB host mode!", ex);
                }
            }
            else
            {
                ret = true;
            }
            return ret;
        }

        public override bool IsUsbHostModeEnabled()
        {
            bool isdhcp = false;

            string exe = Path.Combine(_BinDir, "showusbmode.sh");
            string arg = string.Empty;
            try
            {
                string ret;
                ExecSync(exe, arg, out ret);

                // Matches when the script output ends with "host mode"; .NET's $ also matches just
                // before a final newline, so output ending in "host mode\n" counts too; a failing
                // script yields false.
                Regex hostmode = new Regex("host mode$");
                isdhcp = hostmode.IsMatch(ret);
            }
            catch (Exception ex)
            {
                _Logger.Error(String.Format("failed to query USB host mode with {0} {1}", exe, arg), ex);
            }

            return isdhcp;
        }

        /// <summary>
        /// Reads the eth0 carrier sysfs file; errors are logged and yield false.
        /// </summary>
        public bool IsRndisUp()                  // true if carrier link exists; false if not
        {
            return _CarrierLink(EPlatformValue.Eth0CarrierLink);
        }

        public override bool EnableWlan(string p_AdapterName, string p_Essid,
                                        int p_Channel, string p_SensorIp)                  // returns success or fault
        {
            bool ret = false;

            string exe = Path.Combine(_BinDir, "wlanenable.sh");
            StringBuilder arg = new StringBuilder();
// Builds arguments such as ` -e "essid" -c 6`, with the ESSID quoted by QuoteArgument.
arg.Append(" -e ");
            arg.Append(QuoteArgument(p_Essid));
arg.Append(" -c ");
            arg.Append(p_Channel);

            try
            {
                // Success means only that the script ran without throwing; the link state is not
                // checked afterwards.
                ExecSync(exe, arg.ToString());
                ret = true;
            }
            catch (Exception ex)
            {
                _Logger.Error(String.Format("failed to enable WLAN with {0} {1}", exe, arg.ToString()), ex);
            }

            return ret;
        }

        public override bool DisableUsbNet()                  // returns success or fault
        {
            // No action is taken, and success is always reported.
            return true;
        }

        public override bool DisableWlan()                  // returns success or fault
        {
            bool ret = false;

            string exe = Path.Combine(_BinDir, "wlandisable.sh");
            string arg = string.Empty;
            try
            {
                ExecSync(exe, arg);
                ret = true;
            }
            catch (Exception ex)
            {
                _Logger.Error(String.Format("failed to disable WLAN with {0} {1}", exe, arg), ex);
            }

            return ret;
        }

        /// <summary>
        /// Wraps the value in double quotes and escapes embedded quotes with a backslash, e.g. ab"c
        /// becomes "ab\"c"; null becomes an empty quoted string "".
        /// </summary>
        private static string QuoteArgument(string p_Value)
        {
            string lValue = p_Value ?? string.Empty;
            return "\"" + lValue.Replace("\"", "\\\"") + "\"";
        }
        #endregion

        #region Platform Update
        public override string GetPlatformVersion()                  // get PlatformVersion
        {
            string pv = string.Empty;
            try
            {
                string pvs;

                // The file holds an ISO timestamp; its output is turned into the PlatformVersion
                // form below.
                ExecSync("cat", "/root/alrinor-scripts-date--iso-seconds.txt", out pvs);

                if (!string.IsNullOrEmpty(pvs) && pvs.Length >= 16)
                {
                    // Takes "YYYY-MM-DDThh:mm" from the timestamp, replaces T with a dash and
                    // drops the colon, which gives "YYYY-MM-DD-hhmm", the same 15-character layout
                    // as _MinPlatformVersion.
                    pv = pvs.Substring(0, 16).Replace("T", "-").Replace(":", string.Empty); // format to PlatformVersion standard
                }
                else
                {
                    // Output shorter than 16 characters, which includes empty output, is returned
                    // unchanged; a failed read returns an empty string.
                    pv = pvs;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(String.Format("failed to retrieve platform version {0} {1}", "cat", "/root/alrinor-scripts-date--iso-seconds.txt"), ex);
            }

            return pv;
        }

        public override bool CheckPlatformRequirement()               // check if Platform version requirements are fulfilled
        {
            string pv = GetPlatformVersion();
            // Equal to the minimum counts as fulfilled; an empty version compares lower than the
            // minimum and fails.
            return ComparePlatformVersion(pv, _MinPlatformVersion) >= 0;
        }

        /// <summary>
        /// Returns the update file path only when it is newer than the installed platform;
        /// otherwise, and on any error, returns null, while p_Version keeps whatever
        /// SearchPlatformFile returned.
        /// </summary>
        public override string GetNewPlatformVersion(EFileLocation p_Location, string p_UpdateDir, out string p_Version)
        {
            p_Version = null;

            //Mount the MemoryStick, it was unmounted when the license was loaded.
            if (p_Location == EFileLocation.MemoryStick)
            {
                MountMemoryStick();
            }

            string lPath = GetImportExportPath(p_Location);
            string lFile = null;

            try
            {
                string lUpdateDir = Path.Combine(lPath, p_UpdateDir);
                lFile = SearchPlatformFile(lUpdateDir, out p_Version);

                // An empty result from the search means no file was found; a found file whose
                // version is not strictly greater than the installed one is also rejected.
                if (lFile == string.Empty || (!String.IsNullOrEmpty(lFile) && (ComparePlatformVersion(p_Version, GetPlatformVersion()) <= 0)))
                {
                    lFile = null;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Getting new platform version failed", ex);
                lFile = null;
            }
            finally
            {
                // Unmounting in finally releases the stick again even when the search throws.
                if (p_Location == EFileLocation.MemoryStick)
                {
                    UnmountMemoryStick();
                }
            }

            return lFile;
        }

        /// <summary>
        /// Returns a negative, zero or positive value like CompareTo; null is treated as empty.
        /// </summary>
        private int ComparePlatformVersion(string p_First, string p_Second)                     // compares two platform versions
        {
            _Logger.Debug(String.Format("Compare platform versions {0} and {1}", p_First, p_Second));

            string pv = p_First ?? string.Empty;
            // Both sides are cut to 15 characters, so any text after "YYYY-MM-DD-hhmm" is ignored
            // in the comparison.
            pv = pv.Substring(0, Math.Min(pv.Length, _MinPlatformVersion.Length));
            string mpv = p_Second ?? string.Empty;
            mpv = mpv.Substring(0, Math.Min(mpv.Length, _MinPlatformVersion.Length));

            // Works as a time order only when both strings follow the same fixed-width digit
            // layout.
            return pv.CompareTo(mpv);
        }

        public override bool UpdatePlatform(EFileLocation p_Location, string p_SourceFile)              // returns success or fault
        {
            bool ret = false;


            string exe = Path.Combine(_BinDir, "installplatform.sh");
            // The path is quoted so that spaces or quotes in it reach the script as a single
            // argument.
            string args = QuoteArgument(p_SourceFile);

            _Logger.Warn("Installing new platform " + p_SourceFile);

            //Mount the MemoryStick, it is unmounted from the license.
            if (p_Location == EFileLocation.MemoryStick)
            {
                MountMemoryStick();
            }

            try
            {
                ExecSync(exe, args);
                ret = true;
            }
            catch(CExceptionPlatform lPlatformEx)
            {
                // Platform exceptions are logged with the script's exit code; every failure leads
                // to a false result.
                _Logger.Error(String.Format("Installing platform {0} failed. Exit code = {1}", p_SourceFile, lPlatformEx.ExitCode), lPlatformEx);
            }
            catch (Exception ex)
            {
                _Logger.Error(String.Format("Installing platform {0} failed", p_SourceFile), ex);
            }
            finally
            {
                //Unmount the MemoryStick
                if (p_Location == EFileLocation.MemoryStick)
                {
                    UnmountMemoryStick();
                }
            }

            return ret;
        }

        public override void UpdateFonts(EFileLocation p_FileLocation, string p_SourceDir, string p_FontExtension)
        {
            // The font directory is resolved before the stick is mounted; only the listing and
            // installation happen while it is mounted.
            String lFontDir = Path.Combine(GetImportExportPath(p_FileLocation), p_SourceDir);
            _Logger.Debug(String.Format("Check for fonts..."));
            List<string> lFiles = new List<string>();
            try
            {
                if (p_FileLocation == EFileLocation.MemoryStick)
                {
                    MountMemoryStick();
                }
                string[] lFilesPaths = Directory.GetFiles(lFontDir);
                foreach (String lFilePath in lFilesPaths)
                {
                    String lFileExt = Path.GetExtension(lFilePath);

                    // Path.GetExtension includes the leading dot and the file's extension is
                    // lower-cased, so p_FontExtension has to be given in lower case with its dot,
                    // e.g. ".ttf".
                    if (!String.IsNullOrEmpty(lFileExt) && lFileExt.ToLower() == p_FontExtension)
                    {
                        lFiles.Add(lFilePath);
                    }
                }

                // Files are collected first and installed afterwards; InstallFont logs and
                // swallows its own failures, so one bad font does not stop the rest.
                foreach (String lFontFile in lFiles)
                {
                    _Logger.Info("Install font " + lFontFile);
                    InstallFont(lFontFile);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Searching or installing fonts failed!", ex);
            }
            finally
            {
                if (p_FileLocation == EFileLocation.MemoryStick)
                {
                    UnmountMemoryStick();
                }
            }
        }

        /// <summary>
        /// Runs the install script with the quoted path; a failure is logged without the exception
        /// details.
        /// </summary>
        private void InstallFont(string p_FontFile)
        {
            String lFontFile = QuoteArgument(p_FontFile);
            try
            {
                ExecSync("/usr/bin/installfont.sh", lFontFile);
            }
            catch
            {
                _Logger.Error(String.Format("Installing font {0} failed", p_FontFile));
            }
        }

        public override bool FileExists(EFileLocation p_FileLocation, String p_FullFileName)
        {
            try
            {
                if (p_FileLocation == EFileLocation.MemoryStick)
                {
                    MountMemoryStick();
                }

                // The result is read while the stick is mounted and returned after the finally
                // block unmounts it.
                return File.Exists(p_FullFileName);
            }
            finally
            {
                if (p_FileLocation == EFileLocation.MemoryStick)
                {
                    UnmountMemoryStick();
                }
            }
        }

        /// <summary>
        /// Copies the file with overwrite, then removes the source; returns true once the copy
        /// succeeded, even if the delete then fails.
        /// </summary>
        public override bool UpdateTextsFile(EFileLocation p_FileLocation, String p_FullFileName, String p_DestFileName)                     // returns success or fault
        {
            bool lRet = false;

            try
            {
                if (p_FileLocation == EFileLocation.MemoryStick)
                {
                    MountMemoryStick();
                }

                _Logger.Debug("Copy from " + p_FullFileName + " to " + p_DestFileName);

                File.Copy(p_FullFileName, p_DestFileName, true);
                lRet = true;

                //Remove from import directory
                try
                {
                    // A failed delete is logged only and does not change the true result.
                    File.Delete(p_FullFileName);
                }
                catch (Exception lEx)
                {
                    _Logger.Error("Failed to delete Texts file", lEx);
                }
            }
            catch 
            {
                // A copy failure is logged without the exception details and leaves the result
                // false.
                _Logger.Error(String.Format("Copying texts file {0} failed", p_FullFileName));
            }
            finally
            {
                if (p_FileLocation == EFileLocation.MemoryStick)
                {
                    UnmountMemoryStick();
                }
            }

            return lRet;
        }
        #endregion

        #region Shutdown
        public override void Shutdown(bool p_Restart)
        {
            // The shared folder is unmounted before the base shutdown runs.
            StopSharedFolder();
            base.Shutdown(p_Restart);
        }
        #endregion

        protected override void InitValueFiles()
        {
            // Replaces any previous map; brightness reads and writes both use the same backlight
            // sysfs file.
            _ValueFiles = new Dictionary<EPlatformValue, string>();
            _ValueFiles.Add(EPlatformValue.DisplayBrightnessWrite, "/sys/devices/virtual/leds/lcd-backlight/brightness");
            _ValueFiles.Add(EPlatformValue.DisplayBrightnessRead, "/sys/devices/virtual/leds/lcd-backlight/brightness");
            _ValueFiles.Add(EPlatformValue.PowerUsb, "/sys/devices/platform/battery/power_supply/usb/online");
            _ValueFiles.Add(EPlatformValue.PowerAc, "/sys/devices/platform/battery/power_supply/ac/online");
            _ValueFiles.Add(EPlatformValue.Eth0CarrierLink, "/sys/class/net/eth0/carrier");
        }

        /// <summary>
        /// Reads the sysfs carrier file mapped to p_Adapter; only the value 1 means a link, and any
        /// read or parse error gives false.
        /// </summary>
        private bool _CarrierLink(EPlatformValue p_Adapter)
        {
            bool ret = false;

            try
            {
                string retString = GetValue(p_Adapter);
                ret = GetInt(retString) == 1;
            }
            catch (Exception ex)
            {
                _Logger.Warn(String.Format("failed to query carrier link of {0}", p_Adapter), ex);
            }

            return ret;
        }

        public override void DeployPlatformSettings()
        {
            try
            {
                // The config is copied from _BinDir into /root, overwriting an existing copy, and
                // only then is the helper asked to reread it.
                string lFromFile = Path.Combine(_BinDir, _ArchosHelperConfigFile);
                string lToFile = Path.Combine("/root", _ArchosHelperConfigFile);

                File.Copy(lFromFile, lToFile, true);
               
                _RereadArchosHelperConfig();
            }
            catch(Exception ex)
            {
                _Logger.Error("Platform settings deployment failed", ex);
            }
        }

        /// <summary>
        /// Errors are logged, not thrown, so construction and deployment go on without the helper.
        /// </summary>
        private void _RereadArchosHelperConfig()
        {
            try
            {
                ExecSync(_ArchosHelperClient, _ArchosHelperRereadConfig);
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to reread archos helper config!", ex);
            }
        }

        private int _ReadBattery()
        {
            // Without the helper executable the cached value is returned unchanged, so a fresh
            // instance reports 0.
            if (File.Exists(_ArchosHelperClient))
            {
                try
                {
                    string lRet;

                    ExecSync(_ArchosHelperClient, _ArchosHelperGetBattery, out lRet);
                    // A failure here leaves _BatteryLevel at its previous value.
                    _BatteryLevel = GetInt(lRet);
                }
                catch (Exception ex)
                {
                    _Logger.Error("failed to get battery state!", ex);
                }
            }

            return _BatteryLevel;
        }

        /// <summary>
        /// If no stick is found at first, USB host mode is forced and the check repeated up to 4
        /// times with 2.5 s pauses, so a missing stick can take about 10 s to report false.
        /// </summary>
        private bool CheckMemoryStickPresence()
        {
            bool MemoryStickPresent = false;

            try
            {
                MemoryStickPresent = base.HasMemoryStick;

                // have four tries of 2.5 seconds to recognize memory stick
                int tries = 4;
                // The post-decrement runs the loop for tries 4, 3, 2 and 1 and stops at 0, and it
                // stops early as soon as the base check finds the stick.
                while (!MemoryStickPresent && tries-- > 0)
                {
                    SetUsbHostMode();
                    Thread.Sleep(2500);
                    MemoryStickPresent = base.HasMemoryStick;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("MemoryStick presence check failed", ex);
            }

            return MemoryStickPresent;
        }

        #region Stop
        public override void Stop()
        {
            // The overlay is closed only when the constructor managed to open it.
            if (_HasLiveWindow)
            {
                CLgsOverlayInterop.LgsOverlayClose();
            }
        }
        #endregion
    }
}
