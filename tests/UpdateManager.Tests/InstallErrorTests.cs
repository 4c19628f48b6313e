using System.IO;
using System.Threading;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.UpdateService;
using Xunit;

namespace UpdateManager.Tests
{
    // The self-update saves the service's settings, which SchedulerTests change while they run, so it runs in that class's collection.
    [Collection("Test collection for UpdateManager.Tests.SchedulerTests")]
    public class InstallErrorTests
    {
        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void InstallReportsAnInstallerThatCannotStart()
        {
            var update = new ExecutableUpdate { LocalDirectory = NewDir(), PrimaryFile = new FileInformation { FileName = "setup.exe" }, InstallArguments = "/quiet" };

            Assert.Equal(UpdateResult.InstallerLaunchFailed, new UpdateInstaller().InstallUpdate(update, out _));
        }

        [Fact]
        public void SelfUpdateRefusesAnUpdateThatIsNoInstaller()
        {
            var update = new FileUpdate { LocalDirectory = NewDir(), PrimaryFile = new FileInformation { FileName = "umsetup.exe" } };

            Assert.False(new UpdateInstaller().StartSelfUpdate(update, -1));
            Assert.Equal(UpdateResult.NotInstallerError, update.UpdateResult);
        }

        [Fact]
        public void SelfUpdateWhoseInstallerCannotStartReportsFailure()
        {
            var installer = new UpdateInstaller();
            var failed = new ManualResetEventSlim();
            installer.SelfUpdateFailed += (s, e) => failed.Set();

            Assert.True(installer.StartSelfUpdate(new ExecutableUpdate { LocalDirectory = NewDir(), PrimaryFile = new FileInformation { FileName = "umsetup.exe" } }, -1));
            Assert.True(failed.Wait(30000), "the service restarts its schedulers on this event");
        }

        [Fact]
        public void MalformedTargetRangeDoesNotApplyButLaterEntriesStillDo()
        {
            var update = new Update();
            Assert.False(update.TargetProductUpdateApplies("1.0-2.y", "1.5.0"));
            Assert.True(update.TargetProductUpdateApplies("1.0-2.y,1.5.x", "1.5.0"));
        }
    }
}
