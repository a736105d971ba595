using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using CyleNor.Application.Common;
using CyleNor.Application.Disto;
using CyleNor.Application.MainController;
using CyleNor.Application.ProjectManager;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// The main controller (CyleNor.Application.MainController) without a screen or a sensor: its menu as the view
    /// shows it, the settings menu writing the user setting, the licences entered or read from licence files going to
    /// the licence manager (whose stand-in key engine refuses every key), the demo offered once a sensor is known, as
    /// coded, and the reference height and the station check among its special controllers. A fake user answers the
    /// popups.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class MainControllerTests : CTestEnvironment
    {
        private const int _EquipmentNumber = 2345678;

        private readonly CMainController _Controller;

        // a temporary folder stands for the program's folder: ./popups and the ./projects root
        public MainControllerTests() : base(ETestSetup.Configuration | ETestSetup.IconImageFactory | ETestSetup.LicenseManager
            | ETestSetup.Localization | ETestSetup.FakeUser | ETestSetup.InTempFolder)
        {
            CConfiguration.Instance.SystemSettings.GsiEnabled = false;
            _Controller = new CMainController();
        }

        public override void Dispose()
        {
            _Controller.TryExitInstance(null);
            base.Dispose();
        }

        private static T Item<T>(CMenu p_Menu, string p_Text) where T : CMenuItem
        {
            return p_Menu.MenuItems.OfType<T>().SingleOrDefault(i => i.Text == p_Text);
        }

        private CMenu Applications()
        {
            return Item<CMenu>(_Controller.GetMenu(), "menu.applications");
        }

        [Fact]
        public void TheUnitsMenuSetsTheDistanceUnitOfTheUserSettings()
        {
            CMenu units = Item<CMenu>(Item<CMenu>(_Controller.GetMenu(), "menu.settings"), "menu.settings.units");
            CMenuOptionGroup distance = Item<CMenuOptionGroup>(units, "menu.settings.units.distance");
            Assert.Equal("menu.settings.units.distance.mm", distance.Options[2].Text);
            CConfiguration.Instance.UserSettings.ChangeUnitDistance(EUnitDistance.Meter);

            distance.ActiveOption = distance.Options[2];

            Assert.Equal(EUnitDistance.Millimeter, CConfiguration.Instance.UserSettings.UnitDistance);
            Assert.Same(distance.Options[2], distance.ActiveOption);
        }

        [Fact]
        public void EnteredKeysAndKeysOfLicenceFilesAreStoredButRefusedSoTheToolkitStaysUnlicensed()
        {
            // without a sensor no demo is offered, and the unlicensed toolkit has no station menu
            Assert.Null(Item<CMenuCommand>(Applications(), "menu.applications.demo"));
            Assert.Null(Item<CMenu>(Applications(), "menu.applications.station"));

            CMenu software = Item<CMenu>(Item<CMenu>(_Controller.GetMenu(), "menu.device"), "menu.device.software");
            CMenu license = Item<CMenu>(software, "menu.device.software.license");
            User.DataAnswers.Enqueue("12345-00000-00000-00000");
            Item<CMenuCommand>(license, "menu.device.software.license.enter").Callback(null);
            // a licence file in the licence folder below the program's folder
            string folder = Directory.CreateDirectory(CConfiguration.Instance.UserSettings.LicensePath).FullName;
            File.WriteAllLines(Path.Combine(folder, "toolkit.key"), new[] { "CyleNor licence", "KEY: 0000-1111-2222-3333" });
            Item<CMenuCommand>(license, "menu.device.software.license.read").Callback(null);

            Assert.Contains("12345-00000-00000-00000", CLicenseManager.Instance.GetLicenses());
            Assert.Contains("0000-1111-2222-3333", CLicenseManager.Instance.GetLicenses());
            Assert.Equal(ELicenseType.eNotLicensed, CLicenseManager.Instance.IsLicensedApplication("TOOLKIT"));
            Assert.Equal(ELicenseType.eNotLicensed, CLicenseManager.Instance.IsLicensedApplication("ROOMSCAN"));
            Assert.Null(Item<CMenu>(Applications(), "menu.applications.station"));
        }

        [Fact]
        public void OnceASensorIsKnownTheDemoIsOfferedOnceAndUnlocksTheToolkit()
        {
            CLicenseManager.Instance.OnSensorDataChanged(new CFakeSensor { EquipmentNumber = _EquipmentNumber, OperatingHours = 10.0 }.Sensor.SensorData);

            CMenuCommand demo = Item<CMenuCommand>(Applications(), "menu.applications.demo");
            Assert.NotNull(demo);
            demo.Callback(null);

            Assert.Single(User.Received().OfType<CPopupConfirm>(), c => c.ConfirmId == CPopupId.Confirm_DemoMode);
            Assert.Contains(User.Received().OfType<CMessageLicensingChanged>(), m => m.LicensesChangedReason == CMessageLicensingChanged.EChangedReason.DemoStarted);
            Assert.Equal(ELicenseType.eDemoLicense, CLicenseManager.Instance.IsLicensedApplication("TOOLKIT"));

            // the demo is offered only while it never ran; the toolkit's station menu is there now
            Assert.Null(Item<CMenuCommand>(Applications(), "menu.applications.demo"));
            Assert.NotNull(Item<CMenu>(Applications(), "menu.applications.station"));
        }

        [Fact]
        public void TheReferenceHeightTakesTheNextMeasurementAndAChangeOfApplicationEndsTheWait()
        {
            // the temporary measurement file, the sensor 1.5 m above the origin
            _Controller.Startup();
            Drain(_Controller.WorkItemQueue);
            CMeasurementFile file = _Controller.MeasurementFile;
            file.CurrentSensorLocation = new CSensorLocation(new CModelPoint(0.0, 0.0, 1.5), 0.0);
            CReferenceHeightController height = _Controller.ReferenceHeightController;

            // the user gives the height of the point to be measured: the reference height waits for its measurement,
            // until the user opens the project manager (the view factory gives the controllers to the main controller)
            User.DataAnswers.Enqueue("0");
            height.PopupReferenceHeightData(null);
            Assert.True(height.IsWaitingForMeasurement);
            _Controller.AddApplicationController("DISTO", new CDistoController());
            _Controller.AddApplicationController("PROJECTMANAGER", new CProjectManagerController());
            _Controller.SetCurrentApplication("PROJECTMANAGER", true);
            Assert.False(height.IsWaitingForMeasurement);

            // 0.25 m, measured 0.5 m below the sensor and confirmed: the sensor stands 0.75 m high
            User.DataAnswers.Enqueue("0.25");
            height.PopupReferenceHeightData(null);
            User.ConfirmAnswers[CPopupId.Confirm_ReferenceHeight] = EResultConfirm.eContinue;
            Assert.True(height.ProcessDistMeasurement(file, Shot(0.0, 2.0, -0.5), null));
            Assert.Equal(0.75, file.CurrentSensorLocation.Location.H, 6);
            Assert.False(height.IsWaitingForMeasurement);
        }

        [Fact]
        public void TheStationCheckTurnsTheSensorToTheSecurePointTheUserPicksAndSwitchesTheLaserOffAtItsEnd()
        {
            // the demo unlocks the toolkit's station menu; the fake sensor is the main controller's (until the end)
            CFakeSensor device = new CFakeSensor { EquipmentNumber = _EquipmentNumber, OperatingHours = 10.0 };
            CLicenseManager.Instance.OnSensorDataChanged(device.Sensor.SensorData);
            Item<CMenuCommand>(Applications(), "menu.applications.demo").Callback(null);
            _Controller.Startup();
            Drain(_Controller.WorkItemQueue);
            FieldInfo sensor = typeof(CMainController).GetField("_Sensor", BindingFlags.Instance | BindingFlags.NonPublic);
            sensor.SetValue(_Controller, device.Sensor);

            // the measurement file: the sensor 1.5 m above the origin, a secure point 5 m away at its height
            CMeasurementFile file = _Controller.MeasurementFile;
            file.CurrentSensorLocation = new CSensorLocation(new CModelPoint(0.0, 0.0, 1.5), 0.0);
            using (Bitmap snapshot = new Bitmap(8, 6))
            {
                file.AddMeasurement(new CSecurePoint(new CModelPoint(3.0, 4.0, 1.5), null, snapshot, snapshot, EMeasurementKind.Manual, 0.0));
            }
            string id = file.GetFirstMeasurement<CSecurePoint>().Id;

            // the user picks the secure point in the selector while it is open (its OK button calls LocateSP)
            CPopupSecurePointSelector selector = null;
            CDispatcher.Instance.MessageSend += (p_Message, p_Result) =>
            {
                if (p_Message is CPopupSecurePointSelector)
                {
                    selector = (CPopupSecurePointSelector)p_Message;
                    selector.LocateSP(id);
                }
            };
            CMenuCommand check = Item<CMenuCommand>(Item<CMenu>(Applications(), "menu.applications.station"), "menu.applications.station.check");
            Assert.True(check.Enabled);
            check.WorkItemQueue.QueueWorkItem("Menu Command", check.Callback.Invoke, null);
            Drain(_Controller.WorkItemQueue);
            sensor.SetValue(_Controller, null);

            Assert.Contains(selector.SecurePointFolder.Items.OfType<CItemSecurePoint>(), i => i.SecurePointId == id);
            Assert.Equal(Math.Atan2(3.0, 4.0), device.Direction.Hz, 6);
            Assert.Equal(Math.PI / 2, device.Direction.V, 6);
            Assert.Equal(new[] { "SetLaserMode Off", "SetLaserMode Point", "SetLaserMode Off" }, device.Calls(3));
        }

        [Fact]
        public void ARelocationRefusedForTooFewSecurePointsCanBeStartedAgain()
        {
            // the demo unlocks the toolkit's station menu; the fake sensor is the main controller's (until the end)
            CFakeSensor device = new CFakeSensor { EquipmentNumber = _EquipmentNumber, OperatingHours = 10.0 };
            CLicenseManager.Instance.OnSensorDataChanged(device.Sensor.SensorData);
            Item<CMenuCommand>(Applications(), "menu.applications.demo").Callback(null);
            _Controller.Startup();
            Drain(_Controller.WorkItemQueue);
            FieldInfo sensor = typeof(CMainController).GetField("_Sensor", BindingFlags.Instance | BindingFlags.NonPublic);
            sensor.SetValue(_Controller, device.Sensor);

            // no secure point in the project: each start is refused with the advice, and the menu offers it again
            for (int i = 1; i <= 2; i++)
            {
                CMenuCommand reloc = Item<CMenuCommand>(Item<CMenu>(Applications(), "menu.applications.station"), "menu.applications.station.reloc");
                Assert.True(reloc.Enabled);
                reloc.WorkItemQueue.QueueWorkItem("Menu Command", reloc.Callback.Invoke, null);
                Drain(_Controller.WorkItemQueue);
                Assert.Equal(i, User.Seen<CPopupAdvice>(a => a.AdviceId == CPopupId.Advice_NoSecurePoints));
            }
            sensor.SetValue(_Controller, null);
        }

        [Fact]
        public void TheLevellingProgressClosedByTheUserIsShownAgainForTheNextLevelling()
        {
            // a sensor that is neither levelling nor calibrating once the warning is off
            _Controller.Startup();
            Drain(_Controller.WorkItemQueue);
            CSensorInterface device = new CSensorInterface("CyleNor.Sensor.SystemInterface");
            FieldInfo sensor = typeof(CMainController).GetField("_Sensor", BindingFlags.Instance | BindingFlags.NonPublic);
            sensor.SetValue(_Controller, device);

            // levelling on, off and on again (bit 2: LevelSensorInitializing); the fake user closes each progress at once
            MethodInfo onMessage = typeof(CCompensatorController).GetMethod("OnSystemMessage", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (bool set in new[] { true, false, true })
            {
                onMessage.Invoke(_Controller.Compensator, new object[] { device, new CSensorEventSystemMessage(ESystemMessage.Warning, 2, set, ESensorState.Initializing) });
            }
            sensor.SetValue(_Controller, null);

            Assert.Equal(2, User.Seen<CPopupProgress>(p => p.Sender == _Controller.Compensator));
        }
    }
}
