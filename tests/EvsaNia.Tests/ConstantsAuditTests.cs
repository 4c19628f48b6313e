using System;
using System.IO;
using Common;
using Common.Models;
using EltaNia.Services;
using EvsaNia.Models;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    [Collection("App")]
    public class ConstantsAuditTests
    {
        // WorkOrderDashboardViewModel.Execute_ExportTemplate one step below its view model: a stored
        // template exported to the chosen folder through the offline work-order service.
        [Fact]
        public void StoredTemplateIsExportedAsTheWorkOrderDashboardDoes()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evsania-const-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "src"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);   // the user's application data
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            var orders = (WorkorderService)DiagnosticAPIs.Instance.ConnectionService.GetOfflineFeatureService("WORKORDER");

            // A template as the work-order service stores it: one zipped entry named after the template.
            string name = "T" + Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(dir, "src", name), "<Template CanWrite=\"true\"><Features><Feature ID=\"F1\" /></Features></Template>");
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.Password = "TEMPLATE_PASSWORD";
                zip.AddFile(Path.Combine(dir, "src", name), "");
                zip.Save(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files\\" + name);
            }

            string file = dir + "\\" + name + ".adt";   // the chosen folder and the template's name, as the dashboard joins them
            Assert.True(orders.ExportTemplate(file, new WorkOrderTemplate { TName = name, TDate = DateTime.Now }, "1"));
            Assert.True(File.Exists(file));
        }
    }
}
