using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services.Connection;
using MetadataServices.Models;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using EltaNia.Models.Workorder;
using EltaNia.Services;
using EvsaNia.Common;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // The work-order screen's image and template jobs one step below WorkOrderDashboardViewModel (WPF), in demo mode: the
    // calls its handlers make, with the arguments Initialize builds for the connected controller.
    [Collection("App")]
    public class WorkOrderImageAndTemplateTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-wo-" + Guid.NewGuid().ToString("N"))).FullName;
        private IVehicleSystem _system;

        public void Dispose()
        {
            if (_system != null) DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(_system);
            GlobalData.DemoMode = false;
        }

        // Demo mode on a registered tool, the controller connected; GetWorkOrderService and Initialize.
        private async Task<WorkorderService> Connect(string folder, string id = "TELMERIO")
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);   // the user's application data
            _system = await DashboardJobsTests.ConnectInDemoMode(DashboardJobsTests.StartInDemoMode(folder), id);
            BaseServices.AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.ToolID = new byte[] { 0, 7 };
            var orders = (WorkorderService)_system.SystemService.GetFeatureService("WORKORDER");
            orders.IsSimImage = false;
            orders.GetWorkOrders(_system, true);
            return orders;
        }

        // Execute_CreateWorkOrderDialog then CreateWorkOrder, with the image arguments Initialize builds.
        private WorkOrderImage NewWorkOrder(WorkorderService orders, out WorkOrder order)
        {
            WorkOrder form = order = orders.BuildNewWorkOrderProperties();
            foreach (var field in typeof(WorkOrder).GetProperties().Where(f => f.PropertyType == typeof(string) && f.GetValue(form) == null))
                field.SetValue(form, "-");
            WorkOrderImage image = orders.BuildNewImageProperties(order);
            image.IName = image.IFileName = "Image_" + Guid.NewGuid().ToString("N");
            Assert.True(orders.CreateNewWorkOrder(order, image, Arguments(), CancellationToken.None, out _));
            return image;
        }

        private ImageInputArguments Arguments() => new ImageInputArguments
        {
            CanWrite = _system.Controller.CommType == (GlobalData.DemoMode ? CommType.Simulator : CommType.Actual),
            ImageVersion = "1.0.0",
            SystemTag = _system.Controller.CommType.ToString(),
            ToolInstance = "0A01"
        };

        // ActiveInactiveToggleCommand on the older work order, then Refresh: it stays active, and AddImageCommand's capture
        // (allowed on an active work order only) is listed under it.
        [Fact]
        public async Task WorkOrderActivatedInDemoModeStaysActiveAndTakesAnImage()
        {
            WorkorderService orders = await Connect(_dir);
            NewWorkOrder(orders, out WorkOrder first);
            NewWorkOrder(orders, out _);
            orders.ActivateWorkOrder(first.WOID);
            orders.InitializeRecords(_system, false);
            WorkOrder listed = orders.GetWorkOrders(_system, false).Single(o => o.WOID == first.WOID);
            Assert.Equal(WorkOrderDBConstants.ActiveWorkOrderStatus, listed.WOStatus);

            WorkOrderImage capture = orders.BuildNewImageProperties(listed);
            capture.IName = capture.IFileName = "Capture_" + Guid.NewGuid().ToString("N");
            orders.CreateNewImage(listed, capture, Arguments(), CancellationToken.None);
            Assert.Contains(capture.IName, orders.GetImages(listed).Select(i => i.IName));
        }

        // ExportBatchImagesCommand writes each selected image to the folder Save As named for it; Execute_ImportImage in a
        // fresh working folder lists it under its work order, and it connects as ConnectToImageCommand connects an image
        // (a simulated controller over the stored file) with the captured values.
        [Fact]
        public async Task ImagesExportedInABatchAreImportedElsewhereListedAndConnected()
        {
            WorkorderService orders = await Connect(_dir);
            _system.SystemService.CommService.Write("MAX_SPEED", new ParameterValue((byte[])null) { Id = "MAX_SPEED", Type = ValueDataType.UINT8, Value = "80" });
            WorkOrderImage image = NewWorkOrder(orders, out WorkOrder order);
            WorkOrderImage second = NewWorkOrder(orders, out _);
            var destinations = new Dictionary<string, string> { [image.IName] = _dir, [second.IName] = _dir };   // Save As
            foreach (WorkOrderImage selected in new[] { image, second })   // the program's paths are Windows paths
                Assert.True(orders.ExportImage(destinations[selected.IName] + "\\" + selected.IName + ".adi", selected, "1.0.0"));
            Assert.True(File.Exists(_dir + "\\" + second.IName + ".adi"));
            DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(_system);
            _system = null;

            string fresh = Directory.CreateDirectory(Path.Combine(_dir, "fresh")).FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", fresh);
            DashboardJobsTests.StartInDemoMode(fresh);
            var connection = DiagnosticAPIs.Instance.ConnectionService;
            var offline = (WorkorderService)connection.GetOfflineFeatureService("WORKORDER");
            Assert.True(offline.ImportImage(image.IName, _dir + "\\" + image.IName + ".adi"));
            WorkOrderImage imported = offline.GetImages(offline.GetWorkOrders(null, false).Single(o => o.WOID == order.WOID)).Single();
            Assert.Equal((image.IName, "SIM"), (imported.IName, imported.SystemTypeName));
            _system = connection.GetAllSupportedSystems(CommType.Image).Single(s => s.Id == imported.ProductId);   // the system the screen picks for the image
            _system.Controller.OverrideSimulatorFile = offline.GetImageFilePath(imported.IName);
            _system.Controller.CommType = CommType.Simulated;   // as ConnectionViewModel.Connect sets it
            Assert.True((await connection.ConnectSystemAsync(_system, false)).IsSuccess);
            Assert.Equal("80", _system.SystemService.CommService.Read("MAX_SPEED").Value.ToString());
        }

        // ConvertToTemplateCommand's CreateTemplate, ExportTemplateCommand, then Execute_ImportTemplate of the exported file
        // (over the template of that name) give the same parameters, which SendToSCM writes back to the controller.
        [Fact]
        public async Task TemplateExportedAndImportedKeepsItsParametersAndIsSentToTheController()
        {
            WorkorderService orders = await Connect(_dir);
            WorkOrderImage image = NewWorkOrder(orders, out _);
            WorkOrderTemplate template = orders.BuildNewTemplateProperties(image);
            template.TName = "Template_" + Guid.NewGuid().ToString("N");
            Assert.True(orders.CreateTemplate(template, image, "1.0.0"));
            Dictionary<string, object> saved = orders.TemplateServices.ReadTemplate(template);
            Assert.Equal("90", saved["MAX_SPEED"].ToString());
            Assert.True(orders.ExportTemplate(_dir + "\\" + template.TName + ".adt", template, "1.0.0"));
            string picked = Path.Combine(_dir, template.TName + ".adt");   // as the open-file dialog of this machine names it
            File.Copy(_dir + "\\" + template.TName + ".adt", picked);
            Assert.True(orders.ImportTemplate(picked));
            template = orders.GetTemplates().Single(t => t.TName == template.TName);
            Assert.Equal(saved, orders.TemplateServices.ReadTemplate(template));

            var unit = _system.SystemService.CommService;
            unit.Write("MAX_SPEED", new ParameterValue((byte[])null) { Id = "MAX_SPEED", Type = ValueDataType.UINT8, Value = "80" });   // changed since
            Assert.Equal(global::Common.ErrorCodes.SUCCESS, orders.TransferTemplateToSCM(template, out var failed));
            Assert.Empty(failed);
            Assert.Equal("90", unit.Read("MAX_SPEED").Value.ToString());
        }

        // The GEN45 work-order service reads the unit's serial number (ECMSN) and product id (ProductId) into a new work
        // order and its image.
        [Fact]
        public async Task Gen45WorkOrderTakesTheUnitsSerialNumberAndProductId()
        {
            WorkorderService orders = await Connect(_dir, "GEN45");
            WorkOrderImage image = NewWorkOrder(orders, out WorkOrder order);
            Assert.Equal(("SN-0001", "GEN45"), (order.ECMSN, image.ProductId));
        }
    }
}
