using System.Collections.Generic;
using System.IO;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.UpdateService;
using Xunit;

namespace UpdateManager.Tests
{
    // The self-update saves the service's settings, which SchedulerTests change while they run, so it runs in that class's collection.
    [Collection("Test collection for UpdateManager.Tests.SchedulerTests")]
    public class UpdateTests
    {
        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void UpdateAppliesByVersionListRangeAndWildcard()
        {
            var update = new Update();
            Assert.True(update.TargetProductUpdateApplies("", "1.2.3"));
            Assert.True(update.TargetProductUpdateApplies("1.0.0-2.0.0", "1.5.0"));
            Assert.True(update.TargetProductUpdateApplies("3.x-4.0,1.2.x", "1.2.7"));
            Assert.False(update.TargetProductUpdateApplies("1.0.0-1.4.0,1.3.x", "1.5.0"));
            Assert.Equal("", update.isinstalled("/no/such/product.exe"));
            Assert.False(update.DependantVersionUpdateApplies("1.x", "/no/such/product.exe"));
            // xunit.core's product version (2.9.3+<commit>) has no space to cut a suffix at.
            Assert.True(update.DependantVersionUpdateApplies("2.x", typeof(FactAttribute).Assembly.Location));
        }

        [Fact]
        public void UpdateForALongerVersionDoesNotApplyToTheVersionItContains()
        {
            var update = new Update();
            Assert.False(update.TargetProductUpdateApplies("2.0.0-2.5.0,11.2.3.4", "1.2.3.4"));
            string product = typeof(FactAttribute).Assembly.Location;
            Assert.False(update.DependantVersionUpdateApplies("1" + update.isinstalled(product), product));
        }

        [Fact]
        public void InstallsFileUpdateAndExecutableUpdate()
        {
            string dir = NewDir();
            File.WriteAllText(dir + "rules.dat", "new rules");
            var installer = new UpdateInstaller();
            var installed = new List<Update>();
            installer.UpdateInstalled += (s, e) => installed.Add(e.Update);

            var fileUpdate = new FileUpdate { LocalDirectory = dir, PrimaryFile = new FileInformation { FileName = "rules.dat" }, DestinationFileName = dir + "target/rules.dat" };
            Assert.Equal(UpdateResult.Success, installer.InstallUpdate(fileUpdate, out _));
            Assert.Equal("new rules", File.ReadAllText(dir + "target/rules.dat"));

            File.WriteAllText(dir + "setup.sh", "#!/bin/sh\necho \"$1\" > \"$(dirname \"$0\")/installed.txt\"\nexit 3\n");
            System.Diagnostics.Process.Start("chmod", "+x " + dir + "setup.sh").WaitForExit();
            var exeUpdate = new ExecutableUpdate { LocalDirectory = dir, PrimaryFile = new FileInformation { FileName = "setup.sh" }, InstallArguments = "/quiet" };
            Assert.Equal(UpdateResult.ILSTAHInstallerError, installer.InstallUpdate(exeUpdate, out int returnCode));
            Assert.Equal(3, returnCode);
            Assert.Equal("/quiet", File.ReadAllText(dir + "installed.txt").Trim());
            Assert.Equal(new Update[] { fileUpdate, exeUpdate }, installed);
        }

        [Fact]
        public void InstallReportsMissingSourceAndUnsupportedUpdates()
        {
            string dir = NewDir();
            var installer = new UpdateInstaller();
            var missing = new FileUpdate { LocalDirectory = dir, PrimaryFile = new FileInformation { FileName = "absent.dat" }, DestinationFileName = dir + "x.dat" };
            Assert.Equal(UpdateResult.DestinationFileNotFound, installer.InstallUpdate(missing, out _));
            var noDestination = new FileUpdate { LocalDirectory = dir, PrimaryFile = new FileInformation { FileName = "absent.dat" } };
            Assert.Equal(UpdateResult.DestinationFileNotSpecified, installer.InstallUpdate(noDestination, out _));
            Assert.Equal(UpdateResult.UnspecifiedError, installer.InstallUpdate(new Update(), out _));
        }

        [Fact]
        public void SelfUpdateStartsItsInstallerWithItsArgumentsAndReportsItInstalling()
        {
            string dir = NewDir();
            File.WriteAllText(dir + "umsetup.sh", "#!/bin/sh\necho \"$1\" > \"$(dirname \"$0\")/self.txt\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + dir + "umsetup.sh").WaitForExit();
            var installer = new UpdateInstaller();
            var installing = new System.Threading.ManualResetEventSlim();
            installer.SelfUpdateInstalling += (s, e) => installing.Set();
            Assert.True(installer.StartSelfUpdate(new ExecutableUpdate { LocalDirectory = dir, PrimaryFile = new FileInformation { FileName = "umsetup.sh" }, InstallArguments = "/self" }, -1));
            Assert.True(installing.Wait(30000) && System.Threading.SpinWait.SpinUntil(() => File.Exists(dir + "self.txt") && File.ReadAllText(dir + "self.txt").Trim() == "/self", 30000));
        }
    }
}
