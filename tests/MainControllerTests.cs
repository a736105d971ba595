using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using CyleNor.Application.MainController;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Persistence;
using CyleNor.Sensor.HardwareInterface;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The main controller (009) without a screen or a sensor: its menu as the view shows it, the settings
    /// menu writing the user setting, the licence entry going to the licence manager (whose stand-in key engine
    /// refuses every key), and the demo offered once a sensor is known, as coded. A fake user answers the popups.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class MainControllerTests : IDisposable
    {
        private const int _EquipmentNumber = 2345678;

        private readonly List<CDispatcherMessage> _Messages = new List<CDispatcherMessage>();
        private readonly Queue<string> _DataAnswers = new Queue<string>();
        private readonly string _Folder;
        private readonly string _CurrentDirectory;
        private readonly EUnitDistance _UnitDistance;
        private readonly CMainController _Controller;

        public MainControllerTests()
        {
            // a temporary folder stands for the program's folder: ./popups and the ./projects root
            _Folder = Path.Combine(Path.GetTempPath(), "cylenor_main_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_Folder, "popups"));
            foreach (string popupFile in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "popups")))
            {
                File.Copy(popupFile, Path.Combine(_Folder, "popups", Path.GetFileName(popupFile)));
            }
            _CurrentDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(_Folder);

            CExceptionManager.Create();
            CConfiguration.Create();
            CConfiguration.Instance.SystemSettings.GsiEnabled = false;
            CConfiguration.Instance.SystemSettings.Licenses.Clear();
            CConfiguration.Instance.SystemSettings.DemoCounts.Clear();
            _UnitDistance = CConfiguration.Instance.UserSettings.UnitDistance;
            CIconImageFactory.Create();
            CLicenseManager.Create();
            CLocalization.Create();
            CDispatcher.Create();
            CDispatcher.Instance.MessageSend += Answer;

            _Controller = new CMainController();
        }

        public void Dispose()
        {
            _Controller.TryExitInstance(null);
            CConfiguration.Instance.UserSettings.ChangeUnitDistance(_UnitDistance);
            CConfiguration.Instance.SystemSettings.Licenses.Clear();
            CConfiguration.Instance.SystemSettings.DemoCounts.Clear();
            CConfiguration.Instance.SystemSettings.Save();
            CDispatcher.Delete();
            CLocalization.Delete();
            CLicenseManager.Delete();
            CIconImageFactory.Delete();
            CConfiguration.Delete();
            CExceptionManager.Delete();
            Directory.SetCurrentDirectory(_CurrentDirectory);
            Directory.Delete(_Folder, true);
        }

        /// <summary>The user: yes to every confirm, the queued input to data popups, ok to the rest.</summary>
        private void Answer(CDispatcherMessage p_Message, SyncObject<CMessageResult> p_Result)
        {
            lock (_Messages)
            {
                _Messages.Add(p_Message);
            }
            CMessageResult result = null;
            if (p_Message is CPopupConfirm)
            {
                result = new CMessageResultConfirm(EResultConfirm.eYes);
            }
            else if (p_Message is CPopupData)
            {
                string input = _DataAnswers.Count > 0 ? _DataAnswers.Dequeue() : null;
                result = new CMessageResultData(input, input != null);
            }
            p_Result.SignalCompletion(result);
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
        public void AnEnteredKeyIsStoredButRefusedSoTheToolkitStaysUnlicensed()
        {
            // without a sensor no demo is offered, and the unlicensed toolkit has no station menu
            Assert.Null(Item<CMenuCommand>(Applications(), "menu.applications.demo"));
            Assert.Null(Item<CMenu>(Applications(), "menu.applications.station"));

            CMenu software = Item<CMenu>(Item<CMenu>(_Controller.GetMenu(), "menu.device"), "menu.device.software");
            CMenuCommand enter = Item<CMenuCommand>(Item<CMenu>(software, "menu.device.software.license"), "menu.device.software.license.enter");
            _DataAnswers.Enqueue("12345-00000-00000-00000");
            enter.Callback(null);

            Assert.Contains("12345-00000-00000-00000", CLicenseManager.Instance.GetLicenses());
            Assert.Equal(ELicenseType.eNotLicensed, CLicenseManager.Instance.IsLicensedApplication("TOOLKIT"));
            Assert.Equal(ELicenseType.eNotLicensed, CLicenseManager.Instance.IsLicensedApplication("ROOMSCAN"));
            Assert.Null(Item<CMenu>(Applications(), "menu.applications.station"));
        }

        [Fact]
        public void OnceASensorIsKnownTheDemoIsOfferedOnceAndUnlocksTheToolkit()
        {
            CLicenseManager.Instance.OnSensorDataChanged(new CSensorData(_EquipmentNumber, 10.0).GetTransparentProxy());

            CMenuCommand demo = Item<CMenuCommand>(Applications(), "menu.applications.demo");
            Assert.NotNull(demo);
            demo.Callback(null);

            Assert.Single(_Messages.OfType<CPopupConfirm>(), c => c.ConfirmId == CPopupId.Confirm_DemoMode);
            Assert.Contains(_Messages.OfType<CMessageLicensingChanged>(), m => m.LicensesChangedReason == CMessageLicensingChanged.EChangedReason.DemoStarted);
            Assert.Equal(ELicenseType.eDemoLicense, CLicenseManager.Instance.IsLicensedApplication("TOOLKIT"));

            // the demo is offered only while it never ran; the toolkit's station menu is there now
            Assert.Null(Item<CMenuCommand>(Applications(), "menu.applications.demo"));
            Assert.NotNull(Item<CMenu>(Applications(), "menu.applications.station"));
        }

        /// <summary>The connected sensor's data: equipment number, state Ready, operating hours.</summary>
        private class CSensorData : RealProxy
        {
            private readonly int _Equipment;
            private readonly double _Hours;

            public CSensorData(int p_Equipment, double p_Hours) : base(typeof(ISensorData))
            {
                _Equipment = p_Equipment;
                _Hours = p_Hours;
            }

            public new ISensorData GetTransparentProxy()
            {
                return (ISensorData)base.GetTransparentProxy();
            }

            public override IMessage Invoke(IMessage p_Message)
            {
                IMethodCallMessage call = (IMethodCallMessage)p_Message;
                Type type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object value = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                switch (call.MethodName)
                {
                    case "get_EquipmentNumber": value = _Equipment; break;
                    case "get_State": value = ESensorState.Ready; break;
                    case "get_OperatingHours": value = _Hours; break;
                }
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
