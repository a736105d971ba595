/*
 * Builds the device's main menu tree on each call and supplies the callbacks that its entries
 * invoke. GetMenu reads license state, the platform name, the sensor connection and user settings,
 * then nests CMenu, CMenuCommand and CMenuOptionGroup objects under an unnamed root: applications,
 * project manager, calculator, device, settings and, on the Archos5 platform, quit and shut down.
 * Commands carry delegates to the callbacks below, which mostly forward to the main controller or
 * open a popup through the dispatcher and wait on its result. The demo and theft-protection flags
 * are fields that GetMenu refreshes and callbacks read or update, and option groups write choices
 * back through settings change handlers.
 */
using System;

using CyleNor.Application.Common;
using CyleNor.Application.Viewfinder;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.Messaging;
using CyleNor.Core.Tools;
using CyleNor.GeoModel.Common;
using CyleNor.Gsi.CommandInterface;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Targeting.PointFinder;

namespace CyleNor.Application.MainController
{
  /// <summary>
  /// Containts all methods and relationships to build the menue.
  /// </summary>
  internal class CMenuController
  {
    #region private member

    //Dont change the value; else they not longer fit on the screen!
    const int _MaxLanguagesPerGroup = 8;
    /// <summary>
    /// Set at the start of every GetMenu call from the stored demo counts; true means no demo has
    /// been recorded yet. It decides whether the demo entry appears and how the application entries
    /// are enabled.
    /// </summary>
    private bool _IsDemoNeverStarted;
    /// <summary>
    /// Reference to the Common MainController
    /// </summary>
    private readonly CMainController _MainController;

    /// <summary>
    /// Taken from the connected sensor's security flag while the menu is built, then overwritten by
    /// the enable and disable callbacks with the outcome of the PIN calls. It is false whenever no
    /// sensor is connected at build time.
    /// </summary>
    private bool _IsTheftProtected;
    /// <summary>
    /// Becomes true on the first quit or shut-down request and is never reset here, so any later
    /// request takes the thread-pool path in ExitSkywalker.
    /// </summary>
    private bool _ShuttingDown;
    #endregion

    /// <summary>
    /// Keeps the main controller that every callback and the Sensor property delegate to; nothing
    /// else is initialised here.
    /// </summary>
    internal CMenuController(CMainController p_MainController)
    {
      _MainController = p_MainController;
    }

    /// <summary>
    /// Create dispatcher menu object
    /// </summary>
    /// <returns></returns>
    internal CMenu GetMenu(IWorkItemQueue p_WorkItemQueue)
    {
      // An empty DemoCounts list (Count 0) marks the demo as never started; one or more entries
      // means it has been started at least once.
      _IsDemoNeverStarted = CConfiguration.Instance.SystemSettings.DemoCounts.Count < 1;

      //Platform only
      bool archos = CConfiguration.Instance.Platform.Name == "Archos5";
      //States 
      bool isStationingRunning = _MainController.GetIsStationingRunning();
      // Shared gate for entries that would start another application or a long task: all three of
      // stationing, application lock and toolkit lock must be clear.
      bool isPossible = !isStationingRunning && !_MainController.IsCurrentMeasurementApplicationLocked && !_MainController.IsToolkitLocked;
      // A sensor counts as connected only when one exists and its state is anything other than
      // Disconnected; every sensor-dependent item below derives from this value.
      bool isConnected = ((this.Sensor != null) && (this.Sensor.SensorData.State != ESensorState.Disconnected));

      //starting here
      CMenu rootMenu = new CMenu(String.Empty, true);

      //The Applications  submenu
      CMenu applicationsMenu = new CMenu("menu.applications", true);

      // The demo entry is only considered when the license manager reports an equipment number
      // other than -1.
      if (CLicenseManager.Instance.EquipmentNumber != -1)
      {
          // not licensed, display 'license start' menu item
          if (_IsDemoNeverStarted && !CLicenseManager.Instance.AllLicensed)
          {
              // On Archos5 the demo entry is offered whenever the demo has never run and not
              // everything is licensed; on other platforms it also requires that IsLicensedDist is
              // false.
              if (archos || !CLicenseManager.Instance.IsLicensedDist)
              {
                  applicationsMenu.MenuItems.Add(
                      new CMenuCommand("menu.applications.demo", false, new SimpleCommandDelegate(this.StartDemo), p_WorkItemQueue, true));
              }
          }
      }

      // Runs before any of the IsLicensedApplication queries below, so every enable flag in this
      // method reads the license state as left by this call.
      CLicenseManager.Instance.SetDemoLicenses();

      // isTakemeasure is true only for a purchased toolkit license, while enableToolkit is true
      // for any license type other than eNotLicensed, which includes demo licenses.
      bool isTakemeasure = (CLicenseManager.Instance.IsLicensedApplication("TOOLKIT") == ELicenseType.ePurchased);
      bool enableToolkit = CLicenseManager.Instance.IsLicensedApplication("TOOLKIT") != ELicenseType.eNotLicensed;

      // The condition binds as (!_IsDemoNeverStarted && !enableToolkit). Example: demo already
      // started and toolkit unlicensed gives false; otherwise the item is enabled only when
      // isPossible holds, the toolkit is not already running and a sensor is connected.
      bool isTakemeasurePossible = !_IsDemoNeverStarted && !enableToolkit ? false : (isPossible && !_MainController.GetIsToolkitRunning()) ? isConnected : false;
      applicationsMenu.MenuItems.Add(
          new CMenuCommand("menu.applications.toolkit", isTakemeasure, new SimpleCommandDelegate(this.MenuActivateToolkit), isTakemeasurePossible));

      // measure option
      bool enableRoomScan = CLicenseManager.Instance.IsLicensedApplication("ROOMSCAN") != ELicenseType.eNotLicensed;
      // Same shape as the toolkit gate: disabled outright when the demo has started and the
      // room-scan license is missing; otherwise it needs isPossible, a connection, and a current
      // measurement application other than ROOMSCAN.
      bool isRoomScanPossible =
          !_IsDemoNeverStarted && !enableRoomScan ?
          false :
          (((_MainController.CurrentMeasurementApplication.ApplicationID != "ROOMSCAN") && isPossible) ? isConnected : false);
      // Purchased-only flag passed as the second constructor argument, distinct from the "any
      // license" test used for enabling.
      bool isRoomScan = (CLicenseManager.Instance.IsLicensedApplication("ROOMSCAN") == ELicenseType.ePurchased);
      applicationsMenu.MenuItems.Add(
              new CMenuCommand("menu.applications.room_scan", isRoomScan, new SimpleCommandDelegate(this.MenuActivateRoomscan), isRoomScanPossible));

      // projector option
      enableRoomScan = CLicenseManager.Instance.IsLicensedApplication("PROJECTOR") != ELicenseType.eNotLicensed;
      // The room-scan variables are reused for the projector entry; the rule is the same but keyed
      // on the PROJECTOR license and application ID.
      isRoomScanPossible =
          !_IsDemoNeverStarted && !enableRoomScan ?
          false :
          (((_MainController.CurrentMeasurementApplication.ApplicationID != "PROJECTOR") && isPossible) ? isConnected : false);
      isRoomScan = (CLicenseManager.Instance.IsLicensedApplication("PROJECTOR") == ELicenseType.ePurchased);
      applicationsMenu.MenuItems.Add(
              new CMenuCommand("menu.applications.projector", isRoomScan, new SimpleCommandDelegate(this.MenuActivateProjector), isRoomScanPossible));

      // The station submenu only exists when the toolkit has some license; each of its three
      // commands additionally asks the main controller whether that station action is currently
      // allowed.
      if (enableToolkit)
      {
          CMenu stationMenu = new CMenu("menu.applications.station", enableToolkit);
          stationMenu.MenuItems.Add(
              new CMenuCommand("menu.applications.station.secure", isTakemeasure,
                  new SimpleCommandDelegate(this.MenuSecureStation), p_WorkItemQueue,
                  ((enableToolkit) && (_MainController.GetEnableStationSecure()))));

          stationMenu.MenuItems.Add(
              new CMenuCommand("menu.applications.station.reloc", isTakemeasure,
                  new SimpleCommandDelegate(this.MenuRelocateStation), p_WorkItemQueue,
                  ((enableToolkit) && (this._MainController.GetEnableStationRelocate()))));
          stationMenu.MenuItems.Add(
              new CMenuCommand("menu.applications.station.check", isTakemeasure,
                  new SimpleCommandDelegate(this.MenuStationCheck), p_WorkItemQueue,
                  ((enableToolkit) && (this._MainController.GetEnableStationCheck()))));

          applicationsMenu.MenuItems.Add(stationMenu);
      }
      // Applications is the first root entry; root order is applications, project manager,
      // calculator, device, settings, then the Archos5-only exit entries.
      rootMenu.MenuItems.Add(applicationsMenu);

      rootMenu.MenuItems.Add(
        new CMenuCommand("menu.project_manager", false, new SimpleCommandDelegate(this.MenuActivateFileManager), isPossible));

      rootMenu.MenuItems.Add(
             new CMenuCommand("menu.calculator", false, new SimpleCommandDelegate(this.MenuCalculator), p_WorkItemQueue, true));
      // ---------------------------------------------------------------
      //  Device submenu
      // ---------------------------------------------------------------
      CMenu deviceMenu = new CMenu("menu.device", true);

      CMenu deviceSensorMenu = new CMenu("menu.device.3dd", true);
      // enableConnectUsb is true only while connected over WLAN and enableConnectWlan only while
      // connected over USB, so each connect item offers switching to the other transport.
      bool enableConnectUsb = isConnected && this.Sensor.SensorData.NetworkAccess == ENetworkAccess.Wlan;
      bool enableConnectWlan = isConnected && this.Sensor.SensorData.NetworkAccess == ENetworkAccess.Usb;
      // Enabled either to switch from USB to WLAN or when no sensor is connected at all; the USB
      // item below mirrors this.
      deviceSensorMenu.MenuItems.Add(new CMenuCommand("menu.device.3dd.connect_wlan", false,
        new SimpleCommandDelegate(this.MenuConnectSensorWlan), p_WorkItemQueue, enableConnectWlan || !isConnected));
      deviceSensorMenu.MenuItems.Add(new CMenuCommand("menu.device.3dd.connect_usb", false,
        new SimpleCommandDelegate(this.MenuConnectSensorUsb), p_WorkItemQueue, enableConnectUsb || !isConnected));
      deviceSensorMenu.MenuItems.Add(new CMenuCommand("menu.device.3dd.disconnect", false,
        new SimpleCommandDelegate(this.MenuDisconnectSensor), p_WorkItemQueue, isConnected));

      deviceMenu.MenuItems.Add(deviceSensorMenu);

      // The channel slider needs both the user's WLAN setting at Yes and a connected sensor.
      bool enableWlanChannel = (CConfiguration.Instance.UserSettings.Wlan == EWlan.Yes) && isConnected;
      CMenuCommand wlanChannelMenuCommand =
          new CMenuCommand("menu.device.wlanchannel", false,
            new SimpleCommandDelegate(this.MenuSetWlanChannel), p_WorkItemQueue, enableWlanChannel);
      deviceMenu.MenuItems.Add(wlanChannelMenuCommand);

      // The interface chooser appears only when the platform reports two or more WLAN interfaces;
      // with zero or one there is nothing to pick.
      string[] interfaces = CConfiguration.Instance.Platform.GetWlanInterfaces();
      if (interfaces.Length > 1)
      {
        CMenuOptionGroup wlanInterfaceOptionGroup = new CMenuOptionGroup("menu.device.wlaninterface", true);
        // fill possible 
        for (int i = 0; i < interfaces.Length; i++)
        {
          wlanInterfaceOptionGroup.Options.Add(new CMenuOption(interfaces[i], wlanInterfaceOptionGroup, true));
        }
        // GetWlanAdapterIndex falls back to 0 when the stored interface name is not in the list,
        // so the first interface is shown as active in that case.
        wlanInterfaceOptionGroup.ActiveOption = wlanInterfaceOptionGroup.Options[GetWlanAdapterIndex()];
        wlanInterfaceOptionGroup.MenuOptionChange += new MenuOptionChangeHandler(this.ChangedWlanInterface);

        deviceMenu.MenuItems.Add(wlanInterfaceOptionGroup);
      }

      if (archos)
      {
        // On Archos5 the PC connection is enabled unless the sensor is connected over WLAN; a
        // disconnected or USB-connected sensor leaves it enabled.
        deviceMenu.MenuItems.Add(new CMenuCommand("menu.device.connect_pc", false,
        new SimpleCommandDelegate(this.MenuConnectPc), p_WorkItemQueue, !enableConnectUsb));

        CMenu deviceDisplayMenu = new CMenu("menu.device.display", true);

        CMenuCommand deviceDisplayBrightness = new CMenuCommand("menu.device.display.brightness", false,
          new SimpleCommandDelegate(this.MenuSetDisplayBrightness), p_WorkItemQueue, true);
        deviceDisplayMenu.MenuItems.Add(deviceDisplayBrightness);

        CMenuCommand deviceDisplayCalibration = new CMenuCommand("menu.device.display.calibration", false,
          new SimpleCommandDelegate(this.MenuStartTouchScreenCalibration), p_WorkItemQueue, _MainController.GetEnableShutDown());
        deviceDisplayMenu.MenuItems.Add(deviceDisplayCalibration);

        deviceMenu.MenuItems.Add(deviceDisplayMenu);
      }

      // The group is always added, but only a connected sensor gets options and a change handler;
      // a disconnected sensor leaves it empty and disabled.
      CMenuOptionGroup tiltSensorMenu = new CMenuOptionGroup("menu.device.tilt_sensor", isConnected);
      if (isConnected)
      {
        // Option order is sensitive, on, off (indices 0, 1, 2); MenuTiltSensorOnOff converts the
        // chosen index straight to ETiltSensorMode.
        tiltSensorMenu.Options.Add(new CMenuOption("menu.device.tilt_sensor.sensitive", tiltSensorMenu, isConnected));
        tiltSensorMenu.Options.Add(new CMenuOption("menu.device.tilt_sensor.on", tiltSensorMenu, isConnected));
        tiltSensorMenu.Options.Add(new CMenuOption("menu.device.tilt_sensor.off", tiltSensorMenu, isConnected));
        // A disabled level mode selects off; otherwise the sensitivity picks sensitive (index 0)
        // or on (index 1).
        if (Sensor.SensorData.LevelMode == ELevelMode.Disabled)
        {
          tiltSensorMenu.ActiveOption = tiltSensorMenu.Options[2];
        }
        else
        {
          tiltSensorMenu.ActiveOption =
            (Sensor.SensorData.LevelSensitivity == ETiltSensorMode.Sensitive ? tiltSensorMenu.Options[0] : tiltSensorMenu.Options[1]);
        }
        tiltSensorMenu.MenuOptionChange += new MenuOptionChangeHandler(MenuTiltSensorOnOff);
      }
      // The queue is attached whether or not options were added.
      tiltSensorMenu.WorkItemQueue = p_WorkItemQueue;
      deviceMenu.MenuItems.Add(tiltSensorMenu);


      // Recomputed on every build, so the enable and disable items always reflect the sensor's
      // current security flag.
      _IsTheftProtected = isConnected && Sensor.SensorData.SecurityEnabled;
      // Both theft-protection items are mutually exclusive: enable is offered when not protected,
      // disable when protected.
      CMenu theftProtectionMenu = new CMenu("menu.device.theft_protection", isConnected);
      theftProtectionMenu.MenuItems.Add(new CMenuCommand("menu.device.theft_protection.enable", false,
        new SimpleCommandDelegate(this.MenuEnableTheftProtection), p_WorkItemQueue, !_IsTheftProtected));
      theftProtectionMenu.MenuItems.Add(new CMenuCommand("menu.device.theft_protection.disable", false,
        new SimpleCommandDelegate(this.MenuDisableTheftProtection), p_WorkItemQueue, _IsTheftProtected));
      deviceMenu.MenuItems.Add(theftProtectionMenu);

      // Sensor calibration needs a connected sensor and the general isPossible gate.
      deviceMenu.MenuItems.Add(
        new CMenuCommand("menu.device.calibration", false,
          new SimpleCommandDelegate(this.MenuCalibrateSensor), p_WorkItemQueue, (isConnected && isPossible))
        );

      // ---------------------------------------------------------------
      //  Software submenu
      // ---------------------------------------------------------------
      CMenu softwareMenu = new CMenu("menu.device.software", true);
      softwareMenu.MenuItems.Add(new CMenuCommand("menu.device.software.update", false,
        new SimpleCommandDelegate(this.MenuUpdateSoftware), p_WorkItemQueue, isPossible));



      softwareMenu.MenuItems.Add(new CMenuCommand("menu.device.software.version", false,
        new SimpleCommandDelegate(this.MenuShowSoftwareVersion), p_WorkItemQueue, true));

      // License entry and license reading both stay enabled regardless of connection or license
      // state.
      CMenu sslicense = new CMenu("menu.device.software.license", true);
      sslicense.MenuItems.Add(new CMenuCommand("menu.device.software.license.enter", false,
        new SimpleCommandDelegate(this.MenuEnterLicense), p_WorkItemQueue, true));
      sslicense.MenuItems.Add(new CMenuCommand("menu.device.software.license.read", false,
        new SimpleCommandDelegate(this.MenuReadLicense), p_WorkItemQueue, true));


      softwareMenu.MenuItems.Add(sslicense);

      deviceMenu.MenuItems.Add(softwareMenu);
      rootMenu.MenuItems.Add(deviceMenu);

      // ---------------------------------------------------------------
      //  Settings submenu
      // ---------------------------------------------------------------

      CMenu settingsMenu = new CMenu("menu.settings", true);

      // The snap-radius command always opens the slider; the chosen value is saved in
      // MenuSetSnapRadius.
      CMenuCommand snapRadiusCommand =
          new CMenuCommand("menu.settings.snap_radius", false,
            new SimpleCommandDelegate(this.MenuSetSnapRadius), p_WorkItemQueue, true);
      settingsMenu.MenuItems.Add(snapRadiusCommand);

      CMenuOptionGroup assistantMenu = new CMenuOptionGroup("menu.settings.assistant", true);
      assistantMenu.Options.Add(new CMenuOption("menu.settings.assistant.on", assistantMenu, true));
      assistantMenu.Options.Add(new CMenuOption("menu.settings.assistant.off", assistantMenu, true));
      // The stored enum value is used as the option index, so the option order (on, off) must
      // match the Assistant enum values; the same pattern holds for every settings group below.
      assistantMenu.ActiveOption =
        assistantMenu.Options[(int)(CConfiguration.Instance.UserSettings.Assistant)];
      assistantMenu.MenuOptionChange += new MenuOptionChangeHandler(CConfiguration.Instance.UserSettings.ChangedAssistant);
      settingsMenu.MenuItems.Add(assistantMenu);

      CMenu unitsMenu = new CMenu("menu.settings.units", true);

      // When the license is metric-only, the imperial slope option is added but disabled, and the
      // gon, feet, inch and yard options are left out entirely.
      bool enableImperialUnits = (!CLicenseManager.Instance.IsMetricOnly);

      CMenuOptionGroup unitSlopeMenu = new CMenuOptionGroup("menu.settings.units.slope", true);
      unitSlopeMenu.Options.Add(new CMenuOption("menu.settings.units.slope.percent", unitSlopeMenu, true));
      unitSlopeMenu.Options.Add(new CMenuOption("menu.settings.units.slope.1toN", unitSlopeMenu, true));
      unitSlopeMenu.Options.Add(new CMenuOption("menu.settings.units.slope.in_ft", unitSlopeMenu, enableImperialUnits));
      unitSlopeMenu.Options.Add(new CMenuOption("menu.settings.units.slope.grad", unitSlopeMenu, true));
      unitSlopeMenu.Options.Add(new CMenuOption("menu.settings.units.slope.grad_min_s", unitSlopeMenu, true));
      if (enableImperialUnits) unitSlopeMenu.Options.Add(new CMenuOption("menu.settings.units.slope.gon", unitSlopeMenu, true));
      // The active option is indexed by the raw UnitSlope value, which must therefore match the
      // position of the options added above.
      unitSlopeMenu.ActiveOption = unitSlopeMenu.Options[(int)(CConfiguration.Instance.UserSettings.UnitSlope)];
      unitSlopeMenu.MenuOptionChange += new MenuOptionChangeHandler(CConfiguration.Instance.UserSettings.ChangedUnitSlope);
      unitsMenu.MenuItems.Add(unitSlopeMenu);

      CMenuOptionGroup unitDistanceMenu = new CMenuOptionGroup("menu.settings.units.distance", true);
      unitDistanceMenu.Options.Add(new CMenuOption("menu.settings.units.distance.m", unitDistanceMenu, true));
      unitDistanceMenu.Options.Add(new CMenuOption("menu.settings.units.distance.cm", unitDistanceMenu, true));
      unitDistanceMenu.Options.Add(new CMenuOption("menu.settings.units.distance.mm", unitDistanceMenu, true));
      // Imperial distance units are appended after m, cm and mm, keeping metric indices 0 to 2
      // stable whatever the license.
      if (enableImperialUnits)
      {
          unitDistanceMenu.Options.Add(new CMenuOption("menu.settings.units.distance.ft", unitDistanceMenu, true));
          unitDistanceMenu.Options.Add(new CMenuOption("menu.settings.units.distance.in_1_32", unitDistanceMenu, true));
          unitDistanceMenu.Options.Add(new CMenuOption("menu.settings.units.distance.ft_1_16", unitDistanceMenu, true));
          unitDistanceMenu.Options.Add(new CMenuOption("menu.settings.units.distance.yd", unitDistanceMenu, true));
      }
      unitDistanceMenu.ActiveOption = unitDistanceMenu.Options[(int)(CConfiguration.Instance.UserSettings.UnitDistance)];
      unitDistanceMenu.MenuOptionChange += new MenuOptionChangeHandler(CConfiguration.Instance.UserSettings.ChangedUnitDistance);
      unitsMenu.MenuItems.Add(unitDistanceMenu);

      CMenuOptionGroup unitAngleMenu = new CMenuOptionGroup("menu.settings.units.angle", true);
      unitAngleMenu.Options.Add(new CMenuOption("menu.settings.units.angle.grad", unitAngleMenu, true));
      unitAngleMenu.Options.Add(new CMenuOption("menu.settings.units.angle.grad_min_s", unitAngleMenu, true));
      if (enableImperialUnits) unitAngleMenu.Options.Add(new CMenuOption("menu.settings.units.angle.gon", unitAngleMenu, true));
      unitAngleMenu.ActiveOption = unitAngleMenu.Options[(int)(CConfiguration.Instance.UserSettings.UnitAngle)];
      unitAngleMenu.MenuOptionChange += new MenuOptionChangeHandler(CConfiguration.Instance.UserSettings.ChangedUnitAngle);
      unitsMenu.MenuItems.Add(unitAngleMenu);

      CMenuOptionGroup decimalSeparatorMenu = new CMenuOptionGroup("menu.settings.units.decimal_separator", true);
      decimalSeparatorMenu.Options.Add(new CMenuOption("menu.settings.units.decimal_separator.point", decimalSeparatorMenu, true));
      decimalSeparatorMenu.Options.Add(new CMenuOption("menu.settings.units.decimal_separator.comma", decimalSeparatorMenu, true));
      decimalSeparatorMenu.ActiveOption = decimalSeparatorMenu.Options[(int)(CConfiguration.Instance.UserSettings.DecimalSeparator)];
      decimalSeparatorMenu.MenuOptionChange += new MenuOptionChangeHandler(CConfiguration.Instance.UserSettings.ChangedDecimalSeparator);
      unitsMenu.MenuItems.Add(decimalSeparatorMenu);

      CMenuOptionGroup horizonMenu = new CMenuOptionGroup("menu.settings.units.horizon", true);
      // Horizon labels carry the angles 0 and π/2 formatted by the localization units, so their
      // text follows the currently chosen angle unit.
      horizonMenu.Options.Add(new CMenuOption("menu.settings.units.horizon.0",
        new string[] { CLocalization.Instance.Units.GetFormattedValue(0.0, EResultValueType.eAngle) },
        horizonMenu, true));
      horizonMenu.Options.Add(new CMenuOption("menu.settings.units.horizon.90",
        new string[] { CLocalization.Instance.Units.GetFormattedValue(Math.PI / 2.0, EResultValueType.eAngle) },
        horizonMenu, true));
      horizonMenu.ActiveOption = horizonMenu.Options[(int)(CConfiguration.Instance.UserSettings.Horizon)];
      horizonMenu.MenuOptionChange += new MenuOptionChangeHandler(CConfiguration.Instance.UserSettings.ChangedHorizon);
      unitsMenu.MenuItems.Add(horizonMenu);
      settingsMenu.MenuItems.Add(unitsMenu);

      // Add welcome text settings
      CMenu welcomeTextMenu = new CMenu("menu.settings.welcome_text", true);
      // Each welcome-text command uses the label "%1" with its own argument, and the four
      // callbacks pass indices 0 to 3 to the main controller.
      string[] param1 = { "Text1" };
      string[] param2 = { "Text2" };
      string[] param3 = { "Text3" };
      string[] param4 = { "Text4" };
      welcomeTextMenu.MenuItems.Add(new CMenuCommand("%1", param1, false, new SimpleCommandDelegate(this.MenuSetWelcomeText1), p_WorkItemQueue, true));
      welcomeTextMenu.MenuItems.Add(new CMenuCommand("%1", param2, false, new SimpleCommandDelegate(this.MenuSetWelcomeText2), p_WorkItemQueue, true));
      welcomeTextMenu.MenuItems.Add(new CMenuCommand("%1", param3, false, new SimpleCommandDelegate(this.MenuSetWelcomeText3), p_WorkItemQueue, true));
      welcomeTextMenu.MenuItems.Add(new CMenuCommand("%1", param4, false, new SimpleCommandDelegate(this.MenuSetWelcomeText4), p_WorkItemQueue, true));
      settingsMenu.MenuItems.Add(welcomeTextMenu);

      CMenu dateTimeMenu = new CMenu("menu.settings.datetime", true);

      // Date and time commands are added on every platform except Windows, and always on Archos5;
      // the time-format group below is added everywhere.
      if (CConfiguration.Instance.Platform.Name != "Windows" || archos)
      {
        dateTimeMenu.MenuItems.Add(new CMenuCommand("menu.settings.datetime.date", false,
          new SimpleCommandDelegate(this.MenuSetDate), p_WorkItemQueue, true));
        dateTimeMenu.MenuItems.Add(new CMenuCommand("menu.settings.datetime.time", false,
          new SimpleCommandDelegate(this.MenuSetTime), p_WorkItemQueue, true));
      }

      CMenuOptionGroup timeFormatMenu = new CMenuOptionGroup("menu.settings.datetime.timeformat", true);
      timeFormatMenu.Options.Add(new CMenuOption("menu.settings.datetime.timeformat.24h", timeFormatMenu, true));
      timeFormatMenu.Options.Add(new CMenuOption("menu.settings.datetime.timeformat.12h", timeFormatMenu, true));
      timeFormatMenu.ActiveOption = timeFormatMenu.Options[(int)(CConfiguration.Instance.UserSettings.TimeFormat)];
      timeFormatMenu.MenuOptionChange += new MenuOptionChangeHandler(CConfiguration.Instance.UserSettings.ChangedTimeFormat);
      dateTimeMenu.MenuItems.Add(timeFormatMenu);

      settingsMenu.MenuItems.Add(dateTimeMenu);

      // Ceiling division into groups of eight. Example: 17 languages give (17 + 7) / 8 = 3 groups
      // covering 1–8, 9–16 and 17; 8 languages give exactly 1 group; 0 languages give 0 groups and
      // take the else branch with no subgroups.
      int numberOfLanguagesGroups = (CLocalization.Instance.Languages.Count + _MaxLanguagesPerGroup - 1) / _MaxLanguagesPerGroup;
      // IndexOf returns -1 when the configured language is not in the list, which both branches
      // below must tolerate.
      int activeLanguageGlobalIndex = CLocalization.Instance.Languages.IndexOf(CConfiguration.Instance.UserSettings.Language);

      CMenuOptionGroup languageMenu = new CMenuOptionGroup("menu.settings.language", true);
      // With at most eight languages the options go straight into the group; otherwise they are
      // split into numbered subgroups.
      if (numberOfLanguagesGroups == 1)
      {
        foreach (string languageIso in CLocalization.Instance.Languages)
        {
          languageMenu.Options.Add(new CMenuOption("language." + languageIso.ToLower(), languageMenu, true));
        }

        // Out-of-range indices, including -1 for an unknown language, fall back to the first
        // language.
        activeLanguageGlobalIndex = (activeLanguageGlobalIndex >= 0) &&
          (activeLanguageGlobalIndex < languageMenu.Options.Count) ? activeLanguageGlobalIndex : 0;
        languageMenu.ActiveOption = languageMenu.Options[activeLanguageGlobalIndex];
        languageMenu.MenuOptionChange += new MenuOptionChangeHandler(CConfiguration.Instance.UserSettings.ChangedLanguage);
        settingsMenu.MenuItems.Add(languageMenu);
      }
      else
      {
        for (int currentGroupIndex = 0; currentGroupIndex < numberOfLanguagesGroups; currentGroupIndex++)
        {
          CMenuOption activeOption = null;

          // The subgroup spans global indices from firstLanguage up to but not including
          // lastLanguage, which Math.Min caps at the language count so the last group can be
          // shorter.
          int firstLanguage = currentGroupIndex * _MaxLanguagesPerGroup;
          int lastLanguage = Math.Min((currentGroupIndex + 1) * _MaxLanguagesPerGroup, CLocalization.Instance.Languages.Count);
          // Arguments are shown 1-based and inclusive. Example: group index 1 with 17 languages
          // yields firstLanguage 8 and lastLanguage 16, displayed as "9" and "16".
          string[] arguments = { (firstLanguage + 1).ToString(), lastLanguage.ToString() };
          CMenuOptionSubgroup currentLanguageSubGroup = new CMenuOptionSubgroup(
            "menu.settings.language.group" + (currentGroupIndex + 1), arguments, true, languageMenu);

          for (int currentLanguageIndex = firstLanguage; currentLanguageIndex < lastLanguage; currentLanguageIndex++)
          {
            // Each option is created with both the top-level group and its subgroup, so a
            // selection is reported through the language group's change handler.
            CMenuOption subOption = new CMenuOption("language." +
              CLocalization.Instance.Languages[currentLanguageIndex].ToLower(), languageMenu, currentLanguageSubGroup, true);
            currentLanguageSubGroup.Options.Add(subOption);

            if (currentLanguageIndex == activeLanguageGlobalIndex)
            {
              activeOption = subOption;
            }
          }
          languageMenu.MenuOptionChange += new MenuOptionChangeHandler(CConfiguration.Instance.UserSettings.ChangedLanguage);
          languageMenu.Subgroups.Add(currentLanguageSubGroup);

          // Only the subgroup holding the configured language gets an active option; if the
          // language was not found, no subgroup has one.
          if (activeOption != null)
          {
            currentLanguageSubGroup.ActiveOption = activeOption;
          }
        }
        settingsMenu.MenuItems.Add(languageMenu);
      }

      CMenu importMenu = new CMenu("menu.settings.importexport", true);
      CMenuOptionGroup importFormatMenu = new CMenuOptionGroup("menu.settings.importexport.format", true);
      importFormatMenu.Options.Add(new CMenuOption("menu.settings.importexport.format.east_north_height", importFormatMenu, true));
      importFormatMenu.Options.Add(new CMenuOption("menu.settings.importexport.format.north_east_height", importFormatMenu, true));
      // Format and separator indices come straight from the stored enum values, in the order the
      // options are added.
      importFormatMenu.ActiveOption = importFormatMenu.Options[(int)(CConfiguration.Instance.UserSettings.ImpExpFormat)];
      importFormatMenu.MenuOptionChange += new MenuOptionChangeHandler(CConfiguration.Instance.UserSettings.ChangedImpExpFormat);
      importMenu.MenuItems.Add(importFormatMenu);

      CMenuOptionGroup importSeparatorMenu = new CMenuOptionGroup("menu.settings.importexport.list_separator", true);
      importSeparatorMenu.Options.Add(new CMenuOption("menu.settings.importexport.list_separator.semicolon", importSeparatorMenu, true));
      importSeparatorMenu.Options.Add(new CMenuOption("menu.settings.importexport.list_separator.comma", importSeparatorMenu, true));
      importSeparatorMenu.ActiveOption = importSeparatorMenu.Options[(int)(CConfiguration.Instance.UserSettings.ImpExpSeparator)];
      importSeparatorMenu.MenuOptionChange += new MenuOptionChangeHandler(CConfiguration.Instance.UserSettings.ChangedImpExpSeparator);
      importMenu.MenuItems.Add(importSeparatorMenu);

      // This command uses a shorter constructor without the work-item queue.
      CMenuCommand firstPointMenu =
        new CMenuCommand("menu.settings.importexport.coordinates", new SimpleCommandDelegate(MenuSetFirstPointCoordinates), true);
      importMenu.MenuItems.Add(firstPointMenu);
      settingsMenu.MenuItems.Add(importMenu);

      CMenu defaultMenu = new CMenu("menu.settings.reset_to_default", true);
      defaultMenu.MenuItems.Add(new CMenuCommand("menu.settings.reset_to_default.usersettings", false,
        new SimpleCommandDelegate(this.MenuResetUserSettings), true));
      // Formatting the USB share is only offered on Archos5, after the user-settings reset.
      if (archos)
      {
        defaultMenu.MenuItems.Add(new CMenuCommand("menu.settings.reset_to_default.formatusbshare", false,
          new SimpleCommandDelegate(this.MenuFormatUsbShare), true));
      }

      settingsMenu.MenuItems.Add(defaultMenu);
      rootMenu.MenuItems.Add(settingsMenu);

      // On Archos5 quit appears only when QuitEnabled is set, while shut down is always appended
      // as the last root entry.
      if (archos)
      {
        // close entrance
        if (CConfiguration.Instance.SystemSettings.QuitEnabled)
          rootMenu.MenuItems.Add(new CMenuCommand("menu.quit", false, new SimpleCommandDelegate(this.MenuCloseSkywalker), true));

        rootMenu.MenuItems.Add(new CMenuCommand("menu.shut_down", false, new SimpleCommandDelegate(this.MenuShutDown), true));
      }

      return rootMenu;
    }

    #region menu call backs

    /// <summary>
    /// Connect to 3DDIM via WLAN
    /// </summary>
    /// <param name="p_Sender"></param>
    public void MenuConnectSensorWlan(object p_Sender)
    {
      // Both connect callbacks differ only in the transport passed to the main controller.
      _MainController.ConnectSensor(ENetworkAccess.Wlan);
    }

    /// <summary>
    /// Connect to 3DDIM via USB
    /// </summary>
    /// <param name="p_Sender"></param>
    public void MenuConnectSensorUsb(object p_Sender)
    {
      _MainController.ConnectSensor(ENetworkAccess.Usb);
    }

    public void MenuConnectPc(object p_Sender)
    {
      _MainController.ConnectToPC(p_Sender);
    }

    public void MenuEnableTheftProtection(object p_Sender)
    {
      // Stores whatever EnablePin returns as the new protection state, so a failed enable leaves
      // the flag false.
      _IsTheftProtected = _MainController.EnablePin();
    }

    public void MenuDisableTheftProtection(object p_Sender)
    {
      // A successful DisablePin (true) clears the flag; a failed one keeps it set.
      _IsTheftProtected = !_MainController.DisablePin();
    }

    public void MenuDisconnectSensor(object p_Sender)
    {
      _MainController.DisconnectSensor(p_Sender);
    }

    /// <summary>
    /// Option-change handler; returning false when no sensor is connected lets the group know the
    /// change was not applied.
    /// </summary>
    private bool MenuTiltSensorOnOff(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
    {
      if ((this.Sensor == null) || (this.Sensor.SensorData.State == ESensorState.Disconnected))
      {
        return false;
      }
      // The new option index is converted directly: 0 sensitive, 1 on, 2 off must line up with
      // ETiltSensorMode.
      return _MainController.SetLevelMode((ETiltSensorMode)p_NewOptionIndex);
    }

    public void MenuCalibrateSensor(object p_Sender)
    {
      _MainController.StartCalibrateSensor();
    }

    private void MenuSecureStation(object p_Sender)
    {
        // The license is checked again when the command runs, since it may have changed since the
        // menu was built; without any license a demo-end advice is shown instead.
        if (CLicenseManager.Instance.IsLicensedApplication("TOOLKIT") != ELicenseType.eNotLicensed)
        {
            _MainController.StartSecureStation();
        }
        else
        {
            CPopupHelper.ShowAdviceAsync(_MainController.WorkItemQueue, this, CPopupId.Advice_DemoModeEnd);
        }
    }

    private void MenuRelocateStation(object p_Sender)
    {
        if (CLicenseManager.Instance.IsLicensedApplication("TOOLKIT") != ELicenseType.eNotLicensed)
        {

            _MainController.StartRelocateStation();
        }
        else
        {
            CPopupHelper.ShowAdviceAsync(_MainController.WorkItemQueue, this, CPopupId.Advice_DemoModeEnd);
        }
    }

    private void MenuStationCheck(object p_Sender)
    {
        if (CLicenseManager.Instance.IsLicensedApplication("TOOLKIT") != ELicenseType.eNotLicensed)
        {

            _MainController.StartStationCheck();
        }
        else
        {
            CPopupHelper.ShowAdviceAsync(_MainController.WorkItemQueue, this, CPopupId.Advice_DemoModeEnd);
        }
    }

    private void MenuActivateFileManager(object p_Sender)
    {
      // Switches to the project manager through the same call the toolkit uses, with false as the
      // second argument.
      _MainController.SetCurrentApplication("PROJECTMANAGER", false);
    }

    private void MenuActivateToolkit(object p_Sender)
    {
        // Records an application start in the statistics before switching, and only when some
        // toolkit license exists.
        if (CLicenseManager.Instance.IsLicensedApplication("TOOLKIT") != ELicenseType.eNotLicensed)
        {
            // Statistics: App start
            CConfiguration.Instance.Statistics.CounterAppStartAdd("TOOLKIT");
            // The second argument is true when the current application is not a measurement
            // application.
            _MainController.SetCurrentApplication("TOOLKIT",
              !_MainController.CurrentApplication.IsMeasurementApplication);
        }
        else
        {
            CPopupHelper.ShowAdviceAsync(_MainController.WorkItemQueue, this, CPopupId.Advice_DemoModeEnd);
        }
    }

    private void MenuActivateRoomscan(object p_Sender)
    {
        // Room scan and projector both start through StartMeasurementApplication with true, after
        // the same license re-check used by the station commands.
        if (CLicenseManager.Instance.IsLicensedApplication("ROOMSCAN") != ELicenseType.eNotLicensed)
        {
            _MainController.StartMeasurementApplication("ROOMSCAN", true);

        }
        else
        {
            CPopupHelper.ShowAdviceAsync(_MainController.WorkItemQueue, this, CPopupId.Advice_DemoModeEnd);
        }
    }

    private void MenuActivateProjector(object p_Sender)
    {
        if (CLicenseManager.Instance.IsLicensedApplication("PROJECTOR") != ELicenseType.eNotLicensed)
        {
            _MainController.StartMeasurementApplication("PROJECTOR", true);

        }
        else
        {
            CPopupHelper.ShowAdviceAsync(_MainController.WorkItemQueue, this, CPopupId.Advice_DemoModeEnd);
        }
    }

    private void MenuCalculator(object p_Sender)
    {
        // The calculator is opened with no argument.
        _MainController.InvokeCalculator(null);
    }

    public void MenuSetWelcomeText1(object p_Sender)
    {
      _MainController.SetWelcomeText(0);
    }

    public void MenuSetWelcomeText2(object p_Sender)
    {
      _MainController.SetWelcomeText(1);
    }

    public void MenuSetWelcomeText3(object p_Sender)
    {
      _MainController.SetWelcomeText(2);
    }

    public void MenuSetWelcomeText4(object p_Sender)
    {
      _MainController.SetWelcomeText(3);
    }

    /// <summary>
    /// Sends an entry popup with a validator, blocks on Synchronize until the user answers, and
    /// only proceeds when the result is valid.
    /// </summary>
    private void MenuEnterLicense(object p_Sender)
    {
      CLicenseValidator validator = new CLicenseValidator();
      CPopupData popupData = new CPopupData(this, CPopupId.Data_EnterLicense, String.Empty, validator);
      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(popupData);
      result.Synchronize();
      CMessageResultData resultData = (CMessageResultData)result.Result;

      if (resultData.IsValid)
      {
        string licenseStr = resultData.UserInput;
        // The success flash appears only when the license manager accepts the entered string; a
        // rejected string produces no message here.
        if (CLicenseManager.Instance.AddLicense(licenseStr))
        {
          CPopupHelper.ShowFlashSync(this, CPopupId.Flash_Success);
        }
      }
    }

    private void MenuReadLicense(object p_Sender)
    {
      _MainController.CheckNewLicenses(true, false);
    }

    private void MenuSetTime(object p_Sender)
    {
      _MainController.SetTime(this);
    }

    private void MenuSetDate(object p_Sender)
    {
      _MainController.SetDate(this);
    }

    private void MenuCloseSkywalker(object p_Sender)
    {
      ExitSkywalker(false);
    }

    private void MenuShutDown(object p_Sender) {
      ExitSkywalker(true);
    }

    /// <summary>
    /// The first request queues the exit on the main work-item queue and sets the shutdown flag;
    /// any further request logs a warning and queues the exit on the thread pool instead, passing
    /// the same power-off flag.
    /// </summary>
    private void ExitSkywalker(bool p_PowerOff)
    {
      if (!_ShuttingDown)
      {
        _ShuttingDown = true;
        _MainController.WorkItemQueue.QueueWorkItem("ExitSkywalker", _MainController.ExitSkywalker, p_PowerOff);
      }
      else
      {
        _MainController.Logger.Warn("Shut down on a thread pool thread");
        System.Threading.ThreadPool.QueueUserWorkItem(_MainController.ExitSkywalker, p_PowerOff);
      }
    }

    private void MenuSetFirstPointCoordinates(object p_Sender)
    {
      _MainController.SetFirstPointCoordinates();
    }

    private void MenuResetUserSettings(object p_Sender)
    {
      _MainController.ResetUserSettings();
    }

    private void MenuFormatUsbShare(object p_Sender)
    {
      _MainController.FormatUsbShare();
    }

    private void MenuSetSnapRadius(object p_Sender)
    {
      // The current snap radius enum is passed as the slider's initial index and the chosen index
      // is cast back to ESnapRadius, so slider positions must match the enum values; the setting
      // is saved immediately.
      CTaggedValueCollection valueCollection = _MainController.SliderValues.GetSnapCollection();
      int oldSnapRadius = (int)CConfiguration.Instance.UserSettings.SnapRadius;
      CPopupSlider popupSlider = new CPopupSlider(this, CPopupId.Slider_SnapRadius, oldSnapRadius, valueCollection);
      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(popupSlider);
      result.Synchronize();
      CMessageResultSlider resultData = (CMessageResultSlider)result.Result;

      if (resultData.IsValid)
      {
        CConfiguration.Instance.UserSettings.SnapRadius = (ESnapRadius)resultData.Value;
        CConfiguration.Instance.UserSettings.Save();
      }
    }

    private void MenuSetWlanChannel(object p_Sender)
    {
      // The slider is 0-based while channels start at 1. Example: current channel 6 opens the
      // slider at 5; choosing index 10 gives channel 11. Math.Max keeps the start index at 0 if
      // the channel is 0.
      CTaggedValueCollection valueCollection = _MainController.SliderValues.GetWlanChannels();
      int oldWlanChannel = _MainController.GetWlanChannel();
      CPopupSlider popupSlider = new CPopupSlider(this, CPopupId.Slider_WlanChannel, Math.Max(0,(oldWlanChannel - 1)), valueCollection);
      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(popupSlider);
      result.Synchronize();
      CMessageResultSlider resultData = (CMessageResultSlider)result.Result;

      if (resultData.IsValid)
      {
        int newWlanChannel = resultData.Value+1;
        // The controller is only asked to switch when the channel actually changes, but the
        // setting is stored and saved on every valid result.
        if (newWlanChannel != oldWlanChannel)
        {
          _MainController.SelectWlanChannel(newWlanChannel);
        }
        CConfiguration.Instance.SystemSettings.WlanChannel = newWlanChannel;
        CConfiguration.Instance.SystemSettings.Save();
      }
    }

    private void MenuSetDisplayBrightness(object p_Sender)
    {
      CTaggedValueCollection valueCollection = _MainController.SliderValues.GetDisplayBrighntesses();
      // Slider positions are brightness levels offset by 4. Example: platform brightness 7 opens
      // at 3, and picking 2 sets brightness 6; any stored value below 4 opens at 0.
      int oldBrightnessLevel = Math.Max(4, CConfiguration.Instance.Platform.DisplayBrightness) - 4;
      CPopupSlider popupSlider = new CPopupSlider(this, CPopupId.Slider_Brightness, oldBrightnessLevel, valueCollection);
      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(popupSlider);
      result.Synchronize();
      CMessageResultSlider resultData = (CMessageResultSlider)result.Result;

      if (resultData.IsValid)
      {
        CConfiguration.Instance.Platform.DisplayBrightness = resultData.Value + 4;
      }
    }

    private void MenuStartTouchScreenCalibration(object p_Sender)
    {
      CMessageResultConfirm result = CPopupHelper.ConfirmSync(this, CPopupId.Confirm_StartTouchScreenCalibration);
      if (result.Result == EResultConfirm.eYes)
      {
        // The check flag is saved to system settings before calibration starts.
        CConfiguration.Instance.SystemSettings.CheckTouchScreen = true;
        CConfiguration.Instance.SystemSettings.Save();
        CConfiguration.Instance.Platform.TouchScreenCalibrate();
      }
    }

    private void MenuUpdateSoftware(object p_Sender)
    {
      _MainController.UpdateSoftware(true, true);
    }

    private void MenuShowSoftwareVersion(object p_Sender)
    {
      _MainController.ShowSoftwareVersion();
    }

    /// <summary>
    /// After a yes confirmation the order is: record the demo, send a licensing-changed message and
    /// wait for it, show the demo advice and wait, then reapply demo licenses; a no answer changes
    /// nothing.
    /// </summary>
    private void StartDemo(object p_Sender)
    {
      CPopupConfirm popupConfirm = new CPopupConfirm(this, CPopupId.Confirm_DemoMode);
      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(popupConfirm);
      result.Synchronize();
      CMessageResultConfirm resultConfirm = (CMessageResultConfirm)result.Result;

      if (resultConfirm.Result == EResultConfirm.eYes)
      {
        CLicenseManager.Instance.AddDemo(null);

        // Send licensing changed message
        CMessageLicensingChanged msg =
          new CMessageLicensingChanged(this, CMessageLicensingChanged.EChangedReason.DemoStarted);
        CDispatcher.Instance.SendMessageAsync(msg).Synchronize();

        CPopupAdvice pmsg =
          new CPopupAdvice(this, String.Empty, CPopupId.Advice_DemoMode);
        CDispatcher.Instance.SendMessageAsync(pmsg).Synchronize();

        CLicenseManager.Instance.SetDemoLicenses();
      }
    }



    /// <summary>
    /// Returns the position of the stored interface name in the platform's current list, or 0 when
    /// it is absent or the list is empty.
    /// </summary>
    private int GetWlanAdapterIndex()
    {
      string[] interfaces = CConfiguration.Instance.Platform.GetWlanInterfaces();
      string currentWlanInterface = CConfiguration.Instance.SystemSettings.WlanInterface;
      for (int i = 0; i < interfaces.Length; i++)
      {
        if (interfaces[i] == currentWlanInterface)
        {
          return i;
        }
      }
      return 0;
    }

    /// <summary>
    /// Maps the chosen option index back to the interface name by reading the platform list again,
    /// so it depends on that list keeping the order it had when the menu was built; it always
    /// reports the change as accepted.
    /// </summary>
    private bool ChangedWlanInterface(object p_Sender, int p_NewOptionIndex, int p_OldOptionIndex)
    {
      string[] interfaces = CConfiguration.Instance.Platform.GetWlanInterfaces();
      string newWlanInterface = interfaces[p_NewOptionIndex];
      CConfiguration.Instance.SystemSettings.WlanInterface = newWlanInterface;
      return true;
    }
    #endregion

    #region Private properties

    /// <summary>
    /// Retrieve sensor object.
    /// </summary>
    private CSensorInterface Sensor
    {
      // Read from the main controller on each access; callers here test it for null before use.
      get { return _MainController.AccessibleSensor; }
    }
    #endregion
  }
}
