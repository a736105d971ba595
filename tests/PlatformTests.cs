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
