using System;
using System.Collections.Generic;
using System.IO;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.HardwareInterface;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The licence manager with the stand-in key engine: every key is refused, the demo runs as coded
    /// (40 operating hours from the hour it was started on that sensor).
    /// </summary>
    [Collection("CyleNor singletons")]
    public class LicenseTests : IDisposable
    {
        private static readonly string[] _LicensedApplications = { "TOOLKIT", "ROOMSCAN", "PROJECTOR" };

        private readonly List<CMessageLicensingChanged.EChangedReason> _Reasons = new List<CMessageLicensingChanged.EChangedReason>();

        public LicenseTests()
        {
            CExceptionManager.Create();
            CDispatcher.Create();
            CDispatcher.Instance.MessageSend += (p_Message, p_Result) =>
            {
                var changed = p_Message as CMessageLicensingChanged;
                if (changed != null)
                {
                    _Reasons.Add(changed.LicensesChangedReason);
                }
                p_Result.SignalCompletion(null);
            };
            CConfiguration.Create();
            CConfiguration.Instance.SystemSettings.Licenses.Clear();
            CConfiguration.Instance.SystemSettings.DemoCounts.Clear();
            CLicenseManager.Create();
        }

        public void Dispose()
        {
            CLicenseManager.Delete();
            CConfiguration.Instance.SystemSettings.Licenses.Clear();
            CConfiguration.Instance.SystemSettings.DemoCounts.Clear();
            CConfiguration.Instance.SystemSettings.Save();
            CConfiguration.Delete();
            CDispatcher.Delete();
            CExceptionManager.Delete();
        }

        [Fact]
        public void AKeyIsRefusedAndTheLicensedApplicationsStayUnlicensed()
        {
            CLicenseManager manager = CLicenseManager.Instance;
            manager.OnSensorDataChanged(new CSensorDataFake(1234567, ESensorState.Ready, 10.0));

            manager.AddLicense("ABCD-EFGH-1234-5678");

            string folder = Path.Combine(Path.GetTempPath(), "cylenor-licences-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllLines(Path.Combine(folder, "toolkit.key"), new[] { "CyleNor licence", "KEY: 0000-1111-2222-3333" });
                int fileCount;
                manager.LoadLicenses(folder, out fileCount, null);
                Assert.Equal(1, fileCount);
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            Assert.Contains("0000-1111-2222-3333", manager.GetLicenses());
            foreach (string application in _LicensedApplications)
            {
                Assert.Equal(ELicenseType.eNotLicensed, manager.IsLicensedApplication(application));
                Assert.False(manager.IsPurchasedApplication(application));
            }
            Assert.Equal(ELicenseType.ePermanent, manager.IsLicensedApplication("DISTO"));
            Assert.False(manager.AllLicensed);
            Assert.False(manager.IsMetricOnly);
        }

        [Fact]
        public void TheDemoRunsFortyOperatingHoursFromItsStart()
        {
            CLicenseManager manager = CLicenseManager.Instance;
            const int equipmentNumber = 7654321;
            manager.OnSensorDataChanged(new CSensorDataFake(equipmentNumber, ESensorState.Ready, 100.0));
            Assert.Equal(equipmentNumber, manager.EquipmentNumber);
            Assert.False(manager.IsDemoActive());

            manager.AddDemo(null);
            foreach (string application in _LicensedApplications)
            {
                Assert.Equal(ELicenseType.eDemoLicense, manager.IsLicensedApplication(application));
                Assert.False(manager.IsPurchasedApplication(application));
            }

            manager.OnSensorDataChanged(new CSensorDataFake(equipmentNumber, ESensorState.Ready, 139.5));
            manager.SetDemoLicenses();
            Assert.True(manager.IsDemoActive());
            Assert.Equal(ELicenseType.eDemoLicense, manager.IsLicensedApplication("TOOLKIT"));

            // as coded: still running with exactly 40 hours used
            manager.OnSensorDataChanged(new CSensorDataFake(equipmentNumber, ESensorState.Ready, 140.0));
            Assert.True(manager.IsDemoActive());

            manager.OnSensorDataChanged(new CSensorDataFake(equipmentNumber, ESensorState.Ready, 140.5));
            manager.SetDemoLicenses();
            Assert.False(manager.IsDemoActive());
            Assert.Contains(CMessageLicensingChanged.EChangedReason.DemoEnded, _Reasons);
            foreach (string application in _LicensedApplications)
            {
                Assert.Equal(ELicenseType.eNotLicensed, manager.IsLicensedApplication(application));
            }
        }

        /// <summary>
        /// Sensor data as the connected sensor reports it: equipment number, state and operating hours.
        /// </summary>
        private class CSensorDataFake : ISensorData
        {
            private readonly int _EquipmentNumber;
            private readonly ESensorState _State;
            private readonly double _OperatingHours;

            public CSensorDataFake(int p_EquipmentNumber, ESensorState p_State, double p_OperatingHours)
            {
                _EquipmentNumber = p_EquipmentNumber;
                _State = p_State;
                _OperatingHours = p_OperatingHours;
            }

            public event SensorDataChangedHandler SensorDataChanged { add { } remove { } }
            public ESensorState State { get { return _State; } }
            public int EquipmentNumber { get { return _EquipmentNumber; } }
            public double OperatingHours { get { return _OperatingHours; } }
            public bool SecurityEnabled { get { return false; } }
            public EImageZoom ImageZoom { get { return EImageZoom.Normal; } }
            public EImageBrightness ImageBrightness { get { return EImageBrightness.Normal; } }
            public EImageMode ImageMode { get { return EImageMode.LiveImageDisabled; } }
            public ELaserMode LaserMode { get { return ELaserMode.Off; } }
            public ELevelMode LevelMode { get { return ELevelMode.Enabled; } }
            public ETiltSensorMode LevelSensitivity { get { return ETiltSensorMode.Sensitive; } }
            public EInclinationPlaneState InclinationPlaneState { get { return default(EInclinationPlaneState); } }
            public EPositionFace Face { get { return EPositionFace.One; } }
            public ENetworkAccess NetworkAccess { get { return ENetworkAccess.Usb; } }
            public CSensorBatteryState BatteryState { get { return new CSensorBatteryState(); } }
            public CSensorDirection SensorDirection { get { return null; } }
            public int SerialNumber { get { return _EquipmentNumber; } }
            public IAxisData AxisData(EPositionAxis p_Axis) { return null; }
            public void Reset() { }
            public void SetErrors(ushort p_ErrorBits) { }
            public ushort GetErrors() { return 0; }
            public void Set(ESystemError p_Error) { }
            public void Clear(ESystemError p_Error) { }
            public bool IsSet(ESystemError p_Error) { return false; }
            public void SetWarnings(ushort p_WarningBits) { }
            public ushort GetWarnings() { return 0; }
            public void Set(ESystemWarning p_Warning) { }
            public void Clear(ESystemWarning p_Warning) { }
            public bool IsSet(ESystemWarning p_Warning) { return false; }
        }
    }
}
