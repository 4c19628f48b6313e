using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using EltaNia.Models.Workorder;
using EltaNia.Services;
using MetadataServices.Metadata;
using MetadataServices.Models;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // The work-order and live-data screens one step below their view models (WPF): the calls that
    // WorkOrderDashboardViewModel and DMLGridViewModel make, with their
    // ids, casts and arguments, on a GEN4.5 controller behind the adapter stand-in.
    [Collection("App")]
    public class WorkOrderAndLiveDataScreenTests
    {
        internal static async Task<IVehicleSystem> ConnectGen45()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evsania-wo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);   // the user's application data
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            // Each data identifier read gives one byte, 7.
            Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Ecu = (id, r) =>
                r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], 7 } : null;
            IVehicleSystem system = connection.GetAllSupportedSystems(CommType.CAN).Single(s => s.Controller.SystemType == "GEN45");
            var result = await connection.ConnectSystemAsync(system, false);
            Assert.True(result.IsSuccess, "" + result.ErrorCode);
            return system;
        }

        [Fact]
        public async Task WorkOrderIsCreatedImagesCapturedAndDeletedAsTheDashboardDoes()
        {
            IVehicleSystem system = await ConnectGen45();
            try
            {
                // A registered tool's id and instance (the registration stand-in refuses, so none are given here).
                AppConfiguration tool = BaseServices.AppSettingsHandler.Instance.CurrentSettings.AppConfiguration;
                ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>().ToolInstance = tool.ToolInstance = new byte[] { 0x0A, 0x01 };
                tool.ToolID = new byte[] { 0, 7 };
                // GetWorkOrderService and Initialize with a connected system.
                var orders = system.SystemService.GetFeatureService("WORKORDER") as WorkorderService;
                orders.IsSimImage = false;
                orders.GetWorkOrders(system, true);
                var arguments = new ImageInputArguments
                {
                    CanWrite = system.Controller.CommType == (EvsaNia.Common.GlobalData.DemoMode ? CommType.Simulator : CommType.Actual), ImageVersion = "1.0.0", SystemTag = system.Controller.CommType.ToString(),
                    ToolInstance = BitConverter.ToString(ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>().ToolInstance).Replace("-", "")
                };
                // Execute_CreateWorkOrderDialog, then CreateWorkOrder once the technician has filled the form.
                WorkOrder order = orders.BuildNewWorkOrderProperties();
                order.ToolVersion = "1.0.0";
                foreach (var field in typeof(WorkOrder).GetProperties().Where(f => f.PropertyType == typeof(string) && f.GetValue(order) == null))
                    field.SetValue(order, "-");
                WorkOrderImage image = orders.BuildNewImageProperties(order);
                image.IName = image.IFileName = "Image_" + Guid.NewGuid().ToString("N");   // the name the technician gives (temporary files are named by it)
                // WorkorderProgressDialogContext closes itself once the reported progress reaches PrepareForWOCreation's total.
                double total = orders.PrepareForWOCreation(), reported = 0;
                orders.ImageCreationStatus += (s, e) => reported = e.Progress;
                Assert.True(orders.CreateNewWorkOrder(order, image, arguments, CancellationToken.None, out _));
                Assert.Equal(100, (int)Math.Round(reported / total * 100d));
                // The image keeps the value of a DID parameter as its read types it (UNSIGNED here).
                Assert.Contains("ID=\"F190_A\" T=\"UNSIGNED\" V=\"7\"", File.ReadAllText(orders.GetImageFilePath(image.IName)));

                // Refresh, then the SelectedWorkOrder setter's GetImages.
                orders.InitializeRecords(system, false);
                WorkOrder listed = orders.GetWorkOrders(system, false).Single(o => o.WOID == order.WOID);
                Assert.Equal(image.IName, orders.GetImages(listed).Single().IName);

                // AddImageCommand from the work-order mode window (the work order it passes), under the
                // name the image dialog asks for, then CreateImage; DeleteSCMImageCommand.
                WorkOrderImage capture = orders.BuildNewImageProperties(listed);
                capture.IName = capture.IFileName = "Capture" + Guid.NewGuid().ToString("N");
                capture.IType = WorkOrderImageType.TELMERIOSoftware;
                orders.CreateNewImage(listed, capture, arguments, CancellationToken.None);
                Assert.Equal(new[] { image.IName, capture.IName }, orders.GetImages(listed).Select(i => i.IName));
                Assert.False(orders.IsLastImage(capture));
                orders.DeleteImages(new List<WorkOrderImage> { capture }, false);
                Assert.Equal(image.IName, orders.GetImages(listed).Single().IName);

                // ActiveInactiveToggleCommand: ActivateWorkOrder, then Refresh.
                orders.ActivateWorkOrder(order.WOID);
                orders.InitializeRecords(system, false);
                Assert.Equal(WorkOrderDBConstants.ActiveWorkOrderStatus, orders.GetWorkOrders(system, false).Single(o => o.WOID == order.WOID).WOStatus);

                // The delete prompt names the work order when its last image goes; DeleteWorkOrderCommand.
                Assert.True(orders.IsLastImage(image));
                orders.DeleteWorkOrders(new List<WorkOrder> { listed });
                Assert.DoesNotContain(orders.GetWorkOrders(system, false), o => o.WOID == order.WOID);
            }
            finally
            {
                DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(system);
                foreach (var tool in new[] { BaseServices.AppSettingsHandler.Instance.CurrentSettings.AppConfiguration, ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>() })
                    (tool.ToolID, tool.ToolInstance) = (new byte[0], null);
            }
        }

        [Fact]
        public async Task LiveDataGroupIsStoredAndDeleted()
        {
            IVehicleSystem system = await ConnectGen45();
            try
            {
                // DMLGridViewModel: DmlService of the connected system, the parameters RefreshDMLParameters reads.
                var dml = system.SystemService.GetFeatureService(EltaNia.Models.Constants.Features.DML) as IDMLService;
                IParameter parameter = dml.GetAvailableParameters().Single(p => p.ID == "COOLANT_TEMP");

                // Execute_SaveGroupCommand, keyed by the controller's system type as RefreshData reads it back.
                string variant = system.Controller.SystemType.ToString();
                var group = new CustomLiveDataGroup { Description_Mnemonic = "Cooling", SystemVariant = variant };
                group.PID.Add(parameter.ID);
                DiagnosticAPIs.Instance.UserMetadataService.AddCustomLiveDataGroup(group);
                Assert.Equal(new[] { parameter.ID }, DiagnosticAPIs.Instance.UserMetadataService.GetAllLiveDataGroups(variant).Single(g => g.Description_Mnemonic == "Cooling").PID);

                // Execute_DeleteGroup.
                DiagnosticAPIs.Instance.UserMetadataService.DeleteCustomLiveDataGroup("Cooling", variant);
                Assert.DoesNotContain(DiagnosticAPIs.Instance.UserMetadataService.GetAllLiveDataGroups(variant), g => g.Description_Mnemonic == "Cooling");
            }
            finally
            {
                DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(system);
            }
        }
    }
}
