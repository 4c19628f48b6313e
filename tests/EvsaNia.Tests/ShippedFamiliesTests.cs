using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BaseServices.Services.Connection;
using Common.Models;
using CommServices.Services.Comms;
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Workorder;
using EltaNia.Services;
using EltaNia.Services.DTSF;
using EvsaNia.Common;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    using static DashboardJobsTests;

    // Demo mode from the shipped sim files and metadata alone: each family that CommFactory's simulator serves, as
    // ConnectionViewModel connects it, and the screens' reads on it.
    [Collection("App")]
    public class ShippedFamiliesTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-shipped-" + Guid.NewGuid().ToString("N"))).FullName;
        private IVehicleSystem _system;

        public void Dispose()
        {
            GlobalData.DemoMode = false;
            if (_system != null) DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(_system);
        }

        // DataplateDashboardViewModel's FetchParameters (the serial number its sim file holds) and FaultsDashBoardViewModel's ReadDTC
        // (ZENVAZA's factory serves the dataplate and calibration only: DashboardJobsTests reads its dataplate);
        // where the faults screen offers the freeze-frame button, FaultSnapshotViewModel reads each fault's first record (it hides the
        // button for a CCU2; the main window opens a GTIS5's faults tab only for GTIS5_LORNETIA, where it hides it too).
        [Theory]
        [InlineData("TELMERIO")]
        [InlineData("BMS")]
        [InlineData("MSCM")]
        [InlineData("CYLADOR")]
        [InlineData("ELFA3")]
        [InlineData("GEN45")]
        [InlineData("GTIS5", false)]
        [InlineData("CCU2", false)]
        public async Task EachDemoFamilyConnectsAndReadsItsDataplateAndFaults(string id, bool freezeFrames = true)
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), id);
            string serial = XDocument.Load(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles"), "Template_SimFile_" + id + "_J2534.xml").Single())
                .Descendants("P").First(p => (string)p.Attribute("ID") == "ECMSN").Attribute("V").Value;
            Assert.Equal(serial, Assert.Single(((DataplateService)system.SystemService.GetFeatureService("DATAPLATE")).ReadDataplate()).DisplayValue);
            List<DTCElement> read = ((DTCService)system.SystemService.GetFeatureService("FAULTS")).ReadDTCs();
            Assert.NotEmpty(read);
            if (freezeFrames) Assert.All(read, f => Assert.NotEmpty(f.DataRecords[0].DataItems));
        }

        // A VCCU and a CAN Y2 get no dataplate or faults tab (the main window enables Special Features, and Calibration for a
        // CAN Y2): SpecialFeaturesViewModel's list of the container the family's factory serves.
        [Theory]
        [InlineData("VCCU")]
        [InlineData("CANY2")]
        public async Task SpecialFeaturesFamilyConnectsAndListsItsFeaturesInDemoMode(string id)
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), id);
            Assert.NotEmpty(((EltaNia.Services.DTSF.IDTSFContainerService)system.SystemService.GetFeatureService("SPECIALFEATURES")).GetAvailableDTSFs());
        }

        // SpecialFeaturesViewModel's load for the products listed under their own ids (ELFA3 V3.1, and GTIS5 LORNETIA whose tab the main
        // window enables): the product's features, then each special feature its container lists opens with its sections.
        [Theory]
        [InlineData("3.1", "SF_Histograms")]
        [InlineData("GTIS5_LORNETIA", "3584")]
        public async Task ListedProductsListTheirFeaturesAndOpenEachSpecialFeature(string id, string feature)
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), id);
            Assert.Contains("SPECIALFEATURES", system.SystemService.GetSupportedFeatures().Select(f => f.Id));
            var container = (EltaNia.Services.DTSF.IDTSFContainerService)system.SystemService.GetFeatureService("SPECIALFEATURES");
            var listed = container.GetAvailableDTSFs().Select(f => f.Id).ToList();
            Assert.Contains(feature, listed);
            Assert.All(listed, f => Assert.NotEmpty(container.GetService(f).ReadInitialState().Sections));
        }

        // SpecialFeaturesViewModel's Start on an ELFA3 V3.1 in demo mode: the inverter datalogger's reset runs its routine.
        [Fact]
        public async Task Elfa3V31DataloggerResetRunsInDemoMode()
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), "3.1");
            var reset = ((EltaNia.Services.DTSF.IDTSFContainerService)system.SystemService.GetFeatureService("SPECIALFEATURES")).GetService("DT_Reset_Inverter_Datalogger");
            reset.ReadInitialState();
            Assert.True(reset.PerformAction(new DTSFInput { Action = "DT_INPUT_BTNSTART" }).Success);
        }

        // The GEN45 adaptive shift learning reset as its tab opens: the eAxle chosen by default and the footer's run button ready to reset.
        [Fact]
        public async Task Gen45ShiftLearningResetReadsItsInitialState()
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), "GEN45");
            var feature = ((EltaNia.Services.DTSF.IDTSFContainerService)system.SystemService.GetFeatureService("SPECIALFEATURES"))
                .GetService("SF_Transmission_Adaptive_Shift_Learning_Reset").ReadInitialState();
            var run = Assert.Single(((DTSFFooterSection)feature.Sections.Single(s => s.Type == DTSFFeatureSectionType.Footer)).Items);
            Assert.Equal("RunButton", run.Id);
            Assert.True(run.PerformActionCommand.CanExecute(null));
        }

        // The coolant's shipped range rule, read through GEN45's data service as the program joins it: a coolant value above its
        // high limit is refused by that rule.
        [Fact]
        public async Task ACoolantValueAboveTheShippedRangeIsFlaggedByItsRule()
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), "GEN45");
            var data = (ZenvivanUDSDataService)((DTCService)system.SystemService.GetFeatureService("FAULTS")).DataService;
            var result = data.ValidateParameterLimitRules("COOLANT_TEMP", "151");
            Assert.Equal((true, "COOLANT_TEMP_RANGE", "150"), (result.IsBlocking, result.BlockingRuleID, result.LimitingValue));
        }

        // AuditTrailViewModel's GetAuditTrailData on a TELMERIO: the records its sim file holds.
        [Fact]
        public async Task TelmerioAuditTrailListsItsRecordsInDemoMode()
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), "TELMERIO");
            var record = Assert.Single(((AuditTrailService)system.SystemService.GetFeatureService("AUDITTRAIL")).getAuditTrailItems());
            Assert.Equal(("USER1", "1000", "1"), (record.UserID, record.ECMKeyOnTimeRawValue, record.AuditTrailCodes.Single().Code));
        }

        // TestsViewModel and SpecialFeaturesViewModel on a TELMERIO: each test and feature the tab lists opens (ReadInitialState)
        // with its inputs and footer buttons, each grid holding the rows its sim file answers and each dropdown option its text.
        [Theory]
        [InlineData("DIAGNOSTICSTESTS", 7)]
        [InlineData("SPECIALFEATURES", 8)]
        public async Task EachTelmerioTestAndFeatureOpensWithItsItemsInDemoMode(string tab, int listed)
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), "TELMERIO");
            var container = (IDTSFContainerService)system.SystemService.GetFeatureService(tab);
            Assert.Equal(listed, container.GetAvailableDTSFs().Count);
            foreach (var listedFeature in container.GetAvailableDTSFs())
            {
                var sections = container.GetService(listedFeature.Id).ReadInitialState().Sections ?? new List<DTSFFeatureSection>();
                var items = sections.OfType<DTSFInputSection>().SelectMany(s => s.Inputs).Concat(sections.OfType<DTSFFooterSection>().SelectMany(s => s.Items)).ToList();
                Assert.True(items.Count > 0 && items.All(i => i != null && (!(i is DTSFGRidInput grid) || grid.Items.Count > 0)
                    && (!(i is DTSFDropdownInput dropdown) || dropdown.Options.All(o => !string.IsNullOrEmpty(o.Text)))), listedFeature.Id);
            }
        }

        // The tests screen on a TELMERIO's heater test: with a generator switched ON, the footer button (its command, given the
        // button, as the screen binds it) starts the test, and the status log shows it active.
        [Fact]
        public async Task TelmerioHeaterTestStartsAndShowsItsActiveStatusInDemoMode()
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), "TELMERIO");
            var feature = ((IDTSFContainerService)system.SystemService.GetFeatureService("DIAGNOSTICSTESTS")).GetService("DT_HeaterControlTest").ReadInitialState();
            var generator = (DTSFDropdownInput)feature.Sections.OfType<DTSFInputSection>().Single().Inputs.First();
            generator.SelectedOption = generator.Options.Single(o => o.Index == 1);
            var start = feature.Sections.OfType<DTSFFooterSection>().Single().Items.Single();
            Assert.True(start.PerformActionCommand.CanExecute(start));
            start.PerformActionCommand.Execute(start);
            var status = feature.Sections.OfType<DTSFStatusSection>().Single();
            for (int i = 0; i < 50 && !status.StatusItems.Any(s => s.Status == "DT_STATUS_ACTIVE"); i++) Thread.Sleep(100);
            Assert.Contains(status.StatusItems, s => s.Status == "DT_STATUS_ACTIVE");
        }

        // WorkOrderDashboardViewModel on each family whose main window offers the work-order tab in demo mode: Initialize's list and
        // image arguments, then CreateWorkOrder with the properties the create dialog starts from. The image is stamped with the
        // registered tool's id; an unregistered tool has none, so the capture reports its failure and the work order lists no image.
        [Theory]
        [InlineData("TELMERIO")]
        [InlineData("BMS")]
        [InlineData("GEN45")]
        public async Task WorkOrderImageCaptureInDemoModeStopsAtTheUnregisteredTool(string id)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);   // the user's application data
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), id);
            var orders = (WorkorderService)system.SystemService.GetFeatureService("WORKORDER");
            orders.GetWorkOrders(system, true);
            var arguments = new ImageInputArguments { CanWrite = system.Controller.CommType == CommType.Simulator, ImageVersion = "1.0.0", SystemTag = system.Controller.CommType.ToString(), ToolInstance = "0A01" };
            WorkOrder order = orders.BuildNewWorkOrderProperties();
            WorkOrderImage image = orders.BuildNewImageProperties(order);
            Assert.ThrowsAny<Exception>(() => orders.CreateNewWorkOrder(order, image, arguments, CancellationToken.None, out _));
            Assert.Empty(orders.GetImages(orders.GetWorkOrders(system, false).Single(o => o.WOID == order.WOID)));
        }
    }
}
