using System;
using System.Diagnostics;
using System.IO;
using CyleNor.Core.Platform;
using Xunit;

namespace CyleNor.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void UnderMonoTheFactoryGivesTheLinuxPlatformWithItsFoldersUnderTheUsersConfiguration()
        {
            IPlatform platform = CPlatformFactory.CreatePlatform(false);

            Assert.Equal("CPlatformLinux", platform.GetType().Name);
            Assert.Equal("Linux", platform.Name);
            Assert.True(platform.IsMono);
            // user settings and start-up state live below ~/.config and are created on demand
            string config = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            Assert.StartsWith(config, platform.UserSettingsLocation);
            Assert.True(Directory.Exists(platform.UserSettingsLocation));
            Assert.Equal(Path.Combine(platform.UserSettingsLocation, "state"), platform.StateDir);
            Assert.True(Directory.Exists(platform.StateDir));
            // local import/export is the current folder; no shared folder and no memory stick on a PC
            Assert.Equal(Directory.GetCurrentDirectory(), platform.GetImportExportPath(EFileLocation.Local));
            Assert.Null(platform.GetImportExportPath(EFileLocation.SharedFolder));
            Assert.Null(platform.GetImportExportPath(EFileLocation.MemoryStick));
            Assert.Equal(-2, platform.GetSharedFolderUse());
            Assert.InRange(platform.GetProjectFolderUse(), 0, 100);
            Assert.InRange(platform.BatteryLevel, 0, 100);
        }

        [Fact]
        public void UniqueExecutionIgnoresAStalePidAndAPidOfAnotherProgram()
        {
            IPlatform platform = CPlatformFactory.CreatePlatform(false);
            string pidFile = Path.Combine(platform.StateDir, "instance.pid");
            string ownPid = Process.GetCurrentProcess().Id.ToString();

            using (Process other = Process.Start(new ProcessStartInfo("sleep", "10") { UseShellExecute = false }))
            {
                File.WriteAllText(pidFile, other.Id.ToString());
                platform.EnsureUniqueExecution();
                Assert.Equal(ownPid, File.ReadAllText(pidFile));
                other.Kill();
            }

            platform.Stop();
            Assert.False(File.Exists(pidFile));
        }

        [Fact]
        public void AnUpdateNeedsANewerVersionUnlessTheCurrentOneIsARevision()
        {
            Assert.True(CVersionComparer.IsUpdateAllowed(new Version(2, 1, 0, 0), new Version(2, 2, 0, 0)));
            Assert.False(CVersionComparer.IsUpdateAllowed(new Version(2, 1, 0, 0), new Version(2, 1, 0, 0)));
            Assert.False(CVersionComparer.IsUpdateAllowed(new Version(2, 1, 0, 3), new Version(2, 0, 9, 0)));
            // a revision build may be replaced by the same version
            Assert.True(CVersionComparer.IsUpdateAllowed(new Version(2, 1, 0, 3), new Version(2, 1, 0, 3)));
        }
    }
}
