using System.Linq;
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
    public class LicenseTests : CTestEnvironment
    {
        private static readonly string[] _LicensedApplications = { "TOOLKIT", "ROOMSCAN", "PROJECTOR" };

        public LicenseTests() : base(ETestSetup.Configuration | ETestSetup.LicenseManager | ETestSetup.FakeUser)
        {
        }

        /// <summary>The data of the connected sensor: ready, with its equipment number and operating hours.</summary>
        private static ISensorData SensorData(int p_EquipmentNumber, double p_OperatingHours)
        {
            return new CFakeSensor { EquipmentNumber = p_EquipmentNumber, OperatingHours = p_OperatingHours }.Sensor.SensorData;
        }

        [Fact]
        public void TheDemoRunsFortyOperatingHoursFromItsStart()
        {
            CLicenseManager manager = CLicenseManager.Instance;
            const int equipmentNumber = 7654321;
            manager.OnSensorDataChanged(SensorData(equipmentNumber, 100.0));
            Assert.Equal(equipmentNumber, manager.EquipmentNumber);
            Assert.False(manager.IsDemoActive());

            manager.AddDemo(null);
            foreach (string application in _LicensedApplications)
            {
                Assert.Equal(ELicenseType.eDemoLicense, manager.IsLicensedApplication(application));
                Assert.False(manager.IsPurchasedApplication(application));
            }

            manager.OnSensorDataChanged(SensorData(equipmentNumber, 139.5));
            manager.SetDemoLicenses();
            Assert.True(manager.IsDemoActive());
            Assert.Equal(ELicenseType.eDemoLicense, manager.IsLicensedApplication("TOOLKIT"));

            // as coded: still running with exactly 40 hours used
            manager.OnSensorDataChanged(SensorData(equipmentNumber, 140.0));
            Assert.True(manager.IsDemoActive());

            manager.OnSensorDataChanged(SensorData(equipmentNumber, 140.5));
            manager.SetDemoLicenses();
            Assert.False(manager.IsDemoActive());
            Assert.Contains(User.Received().OfType<CMessageLicensingChanged>(), m => m.LicensesChangedReason == CMessageLicensingChanged.EChangedReason.DemoEnded);
            foreach (string application in _LicensedApplications)
            {
                Assert.Equal(ELicenseType.eNotLicensed, manager.IsLicensedApplication(application));
            }
        }
    }
}
