using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Runtime.Remoting;
using Torlalor.UpdateManager;
using Torlalor.UpdateManager.UpdateService;
using Torlalor.UpdateManager.UpdateServiceHost;
using Xunit;

namespace UpdateManager.Tests
{
    public class ServiceTests
    {
        private static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                Array.ConvertAll(args, a => a.GetType()), null).Invoke(target, args);

        private static object Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        [Fact]
        public void ServiceHostsUpdateServiceInOwnDomainAnswersCommandsAndStops()
        {
            var host = new UpdateServiceHostApp();
            var ex = Assert.Throws<TargetInvocationException>(() => Call(host, "OnCustomCommand", (int)ServiceCommands.CheckNow));
            Assert.IsType<InvalidOperationException>(ex.InnerException);

            Call(host, "OnStart", (object)new string[0]);
            var domain = (AppDomain)Field(host, "actualAppDomain");
            object service = Field(host, "actualUpdateService");
            Assert.NotSame(AppDomain.CurrentDomain, domain);
            Assert.True(RemotingServices.IsTransparentProxy(service));
            Assert.True(domain.ShadowCopyFiles);

            string log = Path.Combine(Torlalor.UpdateManager.UpdateManagerConstants.LogFolder, "UpdateService.log");
            File.Delete(log);
            Call(host, "OnCustomCommand", (int)ServiceCommands.SelfUpdateInstalling);
            Assert.Contains("UTILITIES_33 " + (int)ServiceCommands.SelfUpdateInstalling, File.ReadAllText(log));
            Call(host, "OnStop");
            Assert.Null(Field(host, "actualUpdateService"));
            Assert.Throws<AppDomainUnloadedException>(() => domain.FriendlyName);
        }

        [Fact]
        public void ServiceRunsUnderMonoServiceAndStopsOnTerm()
        {
            string bin = Path.GetDirectoryName(typeof(UpdateServiceHostApp).Assembly.Location);
            string lockFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The host's cache folder is named after the service, which is the name RemotingProvider looks the service up by.
            string shadowCache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torlalor/UpdateManager", UpdateManagerConstants.ServiceName);
            string kept = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + UpdateManagerConstants.HmiCheckCustomFiledAppendPath;
            Directory.CreateDirectory(Path.GetDirectoryName(kept));
            File.WriteAllText(kept, "");
            Process.Start(new ProcessStartInfo("mono-service", $"-l:{lockFile} -d:{bin} Torlalor.UpdateManager.exe") { UseShellExecute = false }).WaitForExit();
            for (int i = 0; i < 100 && !(File.Exists(lockFile) && Directory.Exists(shadowCache)); i++)
                Thread.Sleep(100);
            int pid = int.Parse(File.ReadAllText(lockFile).Trim());
            Assert.True(Directory.Exists(shadowCache), "the hosted domain shadow-copies UpdateManager.dll");
            // OnStart goes on in the hosted domain after the copy; once it returns, mono-service catches TERM (bit 15 of SigCgt).
            for (int i = 0; i < 50 && (Convert.ToUInt64(Array.Find(File.ReadAllLines("/proc/" + pid + "/status"), l => l.StartsWith("SigCgt:")).Substring(7).Trim(), 16) & 0x4000) == 0; i++)
                Thread.Sleep(100);

            Process.Start("kill", "-TERM " + pid).WaitForExit();
            for (int i = 0; i < 100 && Directory.Exists("/proc/" + pid); i++)
                Thread.Sleep(100);
            Assert.False(Directory.Exists("/proc/" + pid), "the service exits");
            Assert.False(Directory.Exists(shadowCache), "stopping unloads the domain and removes its cache");
            Assert.True(File.Exists(kept), "the push round's file under Torlalor/UpdateManager stays");
        }
    }
}
