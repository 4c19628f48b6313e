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
            string marker = WriteEchoProgram();

            var manager = new ShadowCopyManager();
            manager.Initialize();
            var domain = (AppDomain)typeof(ShadowCopyManager).GetField("shadowDomain", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(manager);
            Assert.Equal(baseDir, domain.SetupInformation.ApplicationBase.TrimEnd('/'));

            manager.ExecuteAssembly(new[] { "/checknow" });
            Assert.Equal("/checknow", ReadWhenWritten(marker));

            string cache = domain.SetupInformation.CachePath;
            Directory.CreateDirectory(cache);
            manager.UnInitialize();
            Assert.False(Directory.Exists(cache));
        }

        [Fact]
        public void ShadowCopyManagerFallbackForwardsTheMatchingArgument()
        {
            string marker = WriteEchoProgram();
            var manager = new ShadowCopyManager();
            manager.Initialize();

            // The argument ending in the hidden suffix (placeholder key 2686) is the one to forward.
            manager.ExecuteAssembly(new[] { "/checknow", "package.2686" });
            string forwarded = ReadWhenWritten(marker);
            manager.UnInitialize();
            Assert.Equal("package.2686", forwarded);
        }

        /// <summary>The UI program's name is a hidden string (its placeholder is the key 1342): a script under that name writes its first argument to the returned file.</summary>
        private static string WriteEchoProgram()
        {
            string program = Path.Combine(Path.GetDirectoryName(typeof(ShadowCopyManager).Assembly.Location), "1342");
            string marker = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(program, "#!/bin/sh\necho \"$1\" > " + marker + "\n");
            Process.Start("chmod", "+x " + program).WaitForExit();
            return marker;
        }

        private static string ReadWhenWritten(string marker)
        {
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                Thread.Sleep(100);
            return File.ReadAllText(marker).Trim();
        }
    }
}
