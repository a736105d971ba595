/*
 * Tests how user and system settings are written to and read back from XML files in a temporary
 * folder. CUserSettings.LoadSettings creates a factory file when none exists, and it falls back to
 * factory values when the file is unreadable. The test then checks that changes made in memory
 * come back after Save and a fresh load. The menu-change handlers store the chosen option and send
 * a CMessageLocalizationChanged to the user only when the value actually changes. CSystemSettings
 * must keep its ports and dictionaries through a save and reload.
 */
using System.Collections.Generic;
using System.IO;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;
using Xunit;

namespace CyleNor.Tests
{
    [Collection("CyleNor singletons")]
    public class ConfigurationTests : CTestEnvironment
    {
        /// <summary>
        /// The names under which the settings files appear in Folder, used to check that a file
        /// exists and to overwrite it with broken XML.
        /// </summary>
        private const string _UserSettingsFile = "CyleNor.Core.Configuration.UserSettings.xml";
        private const string _SystemSettingsFile = "CyleNor.Core.Configuration.SystemSettings.xml";

        // the settings are kept in the temporary folder
        public ConfigurationTests() : base(ETestSetup.FakeUser | ETestSetup.TempFolder)
        {
        }

        [Fact]
        public void AChangedUserSettingSurvivesSaveAndLoad()
        {
            // Folder is the temporary folder prepared by the base class, so it starts without a
            // settings file.
            CUserSettings settings = CUserSettings.LoadSettings(Folder);
            // no file yet: factory settings are made and written
            Assert.True(File.Exists(Path.Combine(Folder, _UserSettingsFile)));
            Assert.Equal(EUnitDistance.Meter, settings.UnitDistance);

            settings.UnitDistance = EUnitDistance.FeetIn;
            settings.DecimalSeparator = EDecimalSeparator.Comma;
            settings.FreeText[2] = "Site 7";
            settings.FirstPointEast = 1234.5;
            // Save takes no folder, so it writes back to the folder the settings were loaded from.
            settings.Save();

            CUserSettings loaded = CUserSettings.LoadSettings(Folder);
            // NotSame shows the second load builds a new object, so the asserted values come from
            // the file.
            Assert.NotSame(settings, loaded);
            Assert.Equal(EUnitDistance.FeetIn, loaded.UnitDistance);
            Assert.Equal(EDecimalSeparator.Comma, loaded.DecimalSeparator);
            // FreeText has four slots, and the slots that were never set return as empty strings.
            Assert.Equal(new[] { "", "", "Site 7", "" }, loaded.FreeText);
            Assert.Equal(1234.5, loaded.FirstPointEast);
        }

        [Fact]
        public void FactorySettingsAreWrittenAndACorruptFileFallsBackToThem()
        {
            CUserSettings.GenerateFactorySettings(Folder);
            // Generating the file first means this load reads factory values from disk rather than
            // creating them.
            CUserSettings factory = CUserSettings.LoadSettings(Folder);
            Assert.Equal("en", factory.Language);
            Assert.Equal(EUnitAngle.BACON, factory.UnitAngle);
            Assert.Equal(EUnitSlope.PERCENT, factory.UnitSlope);
            Assert.Equal(ETimeFormat.Format24hh, factory.TimeFormat);
            Assert.Equal(EAssistant.On, factory.Assistant);
            Assert.Equal(4, factory.FreeText.Length);
            // no last projector grid yet
            Assert.True(factory.ProjectorGridDy < 0);

            factory.UnitSlope = EUnitSlope.GRADIAN;
            // ToFactoryDefault resets the in-memory object, undoing the GRADIAN change.
            factory.ToFactoryDefault();
            Assert.Equal(EUnitSlope.PERCENT, factory.UnitSlope);

            // A truncated document with an unclosed element, which cannot be parsed.
            File.WriteAllText(Path.Combine(Folder, _UserSettingsFile), "<CUserSettings><UnitDistance>");
            CUserSettings repaired = CUserSettings.LoadSettings(Folder);
            Assert.Equal(EUnitDistance.Meter, repaired.UnitDistance);
            // A second load checks that the folder still yields factory values after the fallback.
            Assert.Equal(EUnitDistance.Meter, CUserSettings.LoadSettings(Folder).UnitDistance);
        }

        [Fact]
        public void AMenuChangeStoresTheOptionIndexAndAnnouncesOnlyARealChange()
        {
            CUserSettings settings = CUserSettings.LoadSettings(Folder);
            // The language index refers to this list, so option 1 selects "de".
            settings.SetLanguages(new List<string> { "en", "de", "fr" });
            // Option index 1 maps to EUnitAngle.DMS, and true reports that the value changed.
            Assert.True(settings.ChangedUnitAngle(null, 1, 0));
            Assert.Equal(EUnitAngle.DMS, settings.UnitAngle);
            Assert.True(settings.ChangedLanguage(null, 1, 0));
            Assert.Equal("de", settings.Language);
            // User.Received() collects what was sent to the user: one message per real change
            // gives two.
            Assert.Equal(2, User.Received().Count);
            Assert.All(User.Received(), m => Assert.IsType<CMessageLocalizationChanged>(m));

            // the same value again (the setup panel re-selects the stored values) announces nothing
            settings.ChangedUnitAngle(null, 1, 1);
            settings.ChangedLanguage(null, 1, 1);
            Assert.Equal(2, User.Received().Count);

            // No Save is called here, so reloading DMS and "de" shows the change handlers stored
            // the values themselves.
            CUserSettings loaded = CUserSettings.LoadSettings(Folder);
            Assert.Equal(EUnitAngle.DMS, loaded.UnitAngle);
            Assert.Equal("de", loaded.Language);
        }

        [Fact]
        public void SystemSettingsKeepTheirDictionariesAndSensorPortsThroughTheFile()
        {
            CSystemSettings.GenerateFactorySettings(Folder);
            Assert.True(File.Exists(Path.Combine(Folder, _SystemSettingsFile)));

            CSystemSettings settings = CSystemSettings.LoadSettings(Folder);
            // The factory command and event ports are adjacent, 22222 and 22223.
            Assert.Equal(22222, settings.TcpCmdPort);
            Assert.Equal(22223, settings.TcpEvtPort);
            Assert.Equal(5, settings.RemoteControlKeyMapping["Dist"]);
            Assert.True(settings.ExportTypes["dxf"]);

            settings.IPAddrEther = "127.0.0.1";
            // DemoCounts maps a name to a double, and the value 2.5 checks that fractions survive
            // the file.
            settings.DemoCounts.Add("TOOLKIT", 2.5);
            settings.Save();

            CSystemSettings loaded = CSystemSettings.LoadSettings(Folder);
            Assert.Equal("127.0.0.1", loaded.IPAddrEther);
            Assert.Equal(2.5, loaded.DemoCounts["TOOLKIT"]);
            // The key mapping keeps all five entries through the round trip, not just the "Dist"
            // entry checked earlier.
            Assert.Equal(5, loaded.RemoteControlKeyMapping.Count);
        }
    }
}
