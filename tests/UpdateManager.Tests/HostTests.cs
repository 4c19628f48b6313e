using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Torlalor.UpdateManager.UpdateMangerHost;
using Xunit;

namespace UpdateManager.Tests
{
    public class HostTests
    {
        [Fact]
        public void ShadowCopyManagerStartsUpdateManagerAndCleansItsCache()
        {
            string baseDir = Path.GetDirectoryName(typeof(ShadowCopyManager).Assembly.Location);
            // The UI program's name is a hidden string; its placeholder is the key 1342.
            string program = Path.Combine(baseDir, "1342");
            string marker = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(program, "#!/bin/sh\necho \"$1\" > " + marker + "\n");
            Process.Start("chmod", "+x " + program).WaitForExit();

            var manager = new ShadowCopyManager();
            manager.Initialize();
            var domain = (AppDomain)typeof(ShadowCopyManager).GetField("shadowDomain", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(manager);
            Assert.Equal(baseDir, domain.SetupInformation.ApplicationBase.TrimEnd('/'));

            manager.ExecuteAssembly(new[] { "/checknow" });
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                Thread.Sleep(100);
            Assert.Equal("/checknow", File.ReadAllText(marker).Trim());

            string cache = domain.SetupInformation.CachePath;
            Directory.CreateDirectory(cache);
            manager.UnInitialize();
            Assert.False(Directory.Exists(cache));
        }

        [Fact]
        public void ShadowCopyManagerFallbackForwardsTheMatchingArgument()
        {
            string baseDir = Path.GetDirectoryName(typeof(ShadowCopyManager).Assembly.Location);
            string program = Path.Combine(baseDir, "1342");
            string marker = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(program, "#!/bin/sh\necho \"$1\" > " + marker + "\n");
            Process.Start("chmod", "+x " + program).WaitForExit();
            var manager = new ShadowCopyManager();
            manager.Initialize();

            // The argument ending in the hidden suffix (placeholder key 2686) is the one to forward.
            manager.ExecuteAssembly(new[] { "/checknow", "package.2686" });
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                Thread.Sleep(100);
            manager.UnInitialize();
            Assert.Equal("package.2686", File.ReadAllText(marker).Trim());
        }
    }
}
