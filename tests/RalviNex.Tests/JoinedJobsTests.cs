using System.Linq;
using System.Threading;
using BaseServices.Models;
using Common;
using Common.Models;
using EltaNia.Models.Workorder;
using EltaNia.Services;
using RalviNex.Services;
using Xunit;

namespace RalviNex.Tests
{
    public class JoinedJobsTests
    {
        [Fact]
        public void TemplateOfAnImageIsTransferredBackToTheController()
        {
            using (var sim = new TelmerioSim(TelmerioSim.Feature("FNP", "{\"Id\":\"FNP\",\"Parameters\":[\"MAX_SPEED\"],\"Elements\":[{\"DID\":\"MAX_SPEED\",\"Feature\":true,\"Adjustable\":true}]}"),
                TelmerioSim.Parameter("MAX_SPEED", "UINT8", ",\"Max\":120,\"IncludeInTemplate\":true")))
            {
                var system = new TELMERIOSystemService(sim.Comm, sim.Dir, sim.Dir, UnitGroup.UnitGroupMetric);
                system.OpenService(sim.Comm.Controller, null);
                var orders = (WorkorderService)system.GetFeatureService("WORKORDER");
                // As the work-order screen captures an image: the technician fills in the work order and names the image.
                var order = orders.BuildNewWorkOrderProperties();
                foreach (var field in typeof(WorkOrder).GetProperties().Where(f => f.PropertyType == typeof(string) && f.GetValue(order) == null))
                    field.SetValue(order, "-");
                var image = orders.BuildNewImageProperties(order);
                image.IName = image.IFileName = "Image_" + System.Guid.NewGuid().ToString("N");
                System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ralvi-appdata")).FullName);
                BaseServices.AppSettingsHandler.Instance.SetAppConfiguration(new AppConfiguration { ToolID = new byte[] { 0, 7 } });
                Assert.True(orders.CreateNewWorkOrder(order, image, new ImageInputArguments { ImageVersion = "1.0.0", SystemTag = "Simulator", ToolInstance = "01" }, CancellationToken.None, out _));
                var template = orders.BuildNewTemplateProperties(image);
                template.TName = "Template_" + System.Guid.NewGuid().ToString("N");
                Assert.True(orders.CreateTemplate(template, image, "1"));
                Assert.Null(sim.Comm.Write("MAX_SPEED", new ParameterValue((byte[])null) { Id = "MAX_SPEED", Type = ValueDataType.UINT8, Value = "80" }));   // changed since
                Assert.Equal("80", sim.Comm.Read("MAX_SPEED", false).Value.ToString());

                Assert.Equal(ErrorCodes.SUCCESS, orders.TransferTemplateToSCM(template, out var failed));
                Assert.Empty(failed);
                Assert.Equal("90", sim.Comm.Read("MAX_SPEED", false).Value.ToString());
            }
        }
    }
}
