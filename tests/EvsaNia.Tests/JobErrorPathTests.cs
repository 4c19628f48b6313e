using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services.Connection;
using Common;
using Common.Exceptions;
using Common.Models;
using EltaNia.Models.Reports;
using EltaNia.Models.Workorder;
using EltaNia.Services;
using PdfSharp.Fonts;
using PdfSharp.Pdf.IO;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // What the live-data, work-order and report jobs get when the unit refuses or a file is not what the job expects, one step
    // below their view models (DMLGridViewModel/DataMonitorLoggingViewModel, WorkOrderDashboardViewModel, the failed-parameter
    // dialogs with ReportGenerator), on a GEN4.5 controller behind the adapter stand-in or the offline work-order service.
    [Collection("App")]
    public class JobErrorPathTests
    {
        // The unit answers sessions and tester present, and refuses every parameter read (7F 22 31).
        private static void RefuseReads() => Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Ecu = (id, r) =>
            r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 1, 0xF4 } : new byte[] { 0x7F, r[0], 0x31 };

        // Play (or Record) on the live-data screen, then the unit starts refusing the monitored parameter's reads (7F 22 31):
        // the parameter the monitor keeps reading turns failed with no value, which DMLParameterViewModel.Value shows empty and
        // the recording writes as a read error (the last value read is not kept).
        [Fact]
        public async Task LiveDataParameterTheUnitStopsAnsweringIsMonitoredAsFailed()
        {
            IVehicleSystem system = await WorkOrderAndLiveDataScreenTests.ConnectGen45();
            try
            {
                // The coolant temperature, a whole-DID parameter (GEN4.5 serves a DID's fields, ids with '_', from its cached response).
                var dml = (IDMLService)system.SystemService.GetFeatureService(EltaNia.Models.Constants.Features.DML);
                IParameter parameter = dml.GetAvailableParameters().Single(p => p.ID == "COOLANT_TEMP");
                var reads = new SemaphoreSlim(0);
                ((IDMLMonitorService)dml.MonitoringService).ReadParametersCompleted += (s, e) => reads.Release();
                dml.StartMonitoring(0, new List<string> { parameter.ID });
                Assert.True(await reads.WaitAsync(5000));
                RefuseReads();
                while (reads.Wait(0)) { }   // reads done before the refusal; of the next two, the second starts after it
                Assert.True(await reads.WaitAsync(5000) && await reads.WaitAsync(5000));
                dml.StopMonitoring();
                Assert.Equal((Status.Failed, (string)null), (parameter.ReadStatus.Status, parameter.DisplayValue));
            }
            finally
            {
                DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(system);
            }
        }

        // Execute_CreateWorkOrderDialog on the connected system, under a registered tool's id, with the form filled in.
        private static WorkOrder NewWorkOrder(IVehicleSystem system, WorkorderService orders, out WorkOrderImage image)
        {
            BaseServices.AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.ToolID = new byte[] { 0, 7 };
            orders.IsSimImage = false;
            orders.GetWorkOrders(system, true);
            WorkOrder order = orders.BuildNewWorkOrderProperties();
            foreach (var field in typeof(WorkOrder).GetProperties().Where(f => f.PropertyType == typeof(string) && f.GetValue(order) == null))
                field.SetValue(order, "-");
            image = orders.BuildNewImageProperties(order);
            image.IName = image.IFileName = "Image_" + Guid.NewGuid().ToString("N");
            return order;
        }

        // A capture whose parameter the unit refuses still makes the work order, and lists the parameter as failed; OK in
        // CreateImageFailedParamDialogContext saves those rows as a PDF report through the report service, as ReportGenerator
        // completes the dialog's request (header and chosen path) before asking for the writer.
        [Fact]
        public async Task CaptureOfARefusedParameterListsItInTheFailedParameterReport()
        {
            IVehicleSystem system = await WorkOrderAndLiveDataScreenTests.ConnectGen45();
            try
            {
                RefuseReads();
                var orders = (WorkorderService)system.SystemService.GetFeatureService("WORKORDER");
                WorkOrder order = NewWorkOrder(system, orders, out WorkOrderImage image);
                Assert.True(orders.CreateNewWorkOrder(order, image, new ImageInputArguments { ImageVersion = "1.0.0", SystemTag = "CAN" }, CancellationToken.None, out CreateImageFailedData failed));

                var rows = new DataTable();
                rows.Columns.Add("PARAMETER");
                foreach (string id in failed.FailedToReadParams) rows.Rows.Add(id);
                var request = new ReportGenerationRequest(string.Empty, new List<ReportTableSection> { new ReportTableSection(rows, "Failed parameters") }, ReportType.CsvExport, null, "CreateImageFailedParamDialogContext", string.Empty);
                (request.Data, request.OutputPath) = (new ReportsHeaderData { Title = "Image creation" }, Path.Combine(ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>().WorkingDir, "failed.pdf"));
                if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new DashboardJobsTests.MachineFonts();
                DiagnosticAPIs.Instance.ReportService.GetReportGeneratorService(request).Generate(request);
                var pdf = PdfReader.Open(request.OutputPath, PdfDocumentOpenMode.Import);
                Assert.Contains("F190_A", Encoding.ASCII.GetString(pdf.Pages[0].Contents.CreateSingleContent().Stream.UnfilteredValue));
            }
            finally
            {
                DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(system);
            }
        }

        // Execute_ImportImage and Execute_ImportTemplate with no system connected (the offline work-order service): a file that
        // is neither is found to hold nothing of an existing name (no overwrite prompt), then refused with the code the import
        // dialog shows.
        [Theory]
        [InlineData(true, 151093762)]
        [InlineData(false, 151097602)]
        public void ImportOfAFileThatIsNoImageOrTemplateIsRefusedWithItsCode(bool image, int code)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-import-" + Guid.NewGuid().ToString("N"))).FullName, file = Path.Combine(dir, "notes.adi");
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            File.WriteAllText(file, "notes");
            var orders = (WorkorderService)DiagnosticAPIs.Instance.ConnectionService.GetOfflineFeatureService("WORKORDER");
            Assert.False(image ? orders.IsExistingImage(file).Item2 : orders.IsExistingTemplate(file).Item2);
            Assert.Equal(code, Assert.Throws<DiagnosticException>(() => image ? orders.ImportImage("notes", file) : orders.ImportTemplate(file)).ErrorCode);
        }
    }
}
