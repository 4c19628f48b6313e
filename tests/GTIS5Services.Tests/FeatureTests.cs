using System.Linq;
using BaseServices.Models;
using Common;
using Common.Exceptions;
using Common.Models;
using EltaNia.Services;
using EltaNia.Services.DTSF;
using GTIS5Services.Services;
using Xunit;

namespace GTIS5Services.Tests
{
    public class FeatureTests
    {
        private const string Faults = "{\"Id\":\"DTCs\",\"StatusMask\":255,\"DTC\":["
            + "{\"Id\":\"P0117\",\"Code\":6699,\"DescMnemonic\":\"COOLANT_HIGH\",\"SPN\":110,\"FMI\":0,\"LampColor\":\"Red\"}],"
            + "\"DTCStatus\":[{\"Index\":9,\"Mnemonic\":\"ACTIVE\"}]}";

        [Fact]
        public void SystemServesEachFeatureByItsId()
        {
            using (var sim = new SimGtis5())
            {
                Assert.IsType<IBCRDTCService>(sim.System.GetFeatureService("FAULTS"));
                Assert.IsType<LORNETIAAuditTrailService>(sim.System.GetFeatureService("AUDITTRAIL"));
                Assert.IsType<DataplateService>(sim.System.GetFeatureService("DATAPLATE"));
                Assert.IsAssignableFrom<WorkorderService>(sim.System.GetFeatureService("WORKORDER"));
                Assert.IsAssignableFrom<DTSFContainerService>(sim.System.GetFeatureService("SPECIALFEATURES"));
                Assert.Same(sim.System.GetFeatureService("FAULTS"), sim.System.GetFeatureService("FAULTS"));
                Assert.Throws<DiagnosticException>(() => sim.System.GetFeatureService("faults"));
                Assert.Throws<DiagnosticException>(() => new GTIS5Services.Factory.GTIS5FeatureServiceFactory(sim.Dir).Get("", null, sim.Metadata));
            }
        }

        [Fact]
        public void FaultsOfTheSimulatorAreMatchedByCodeAndUnknownCodesKept()
        {
            using (var sim = new SimGtis5(SimGtis5.Feature("DTCs", Faults)))
            {
                var faults = ((DTCService)sim.System.GetFeatureService("FAULTS")).ReadDTCs();
                Assert.Equal(2, faults.Count);
                Assert.Equal(("P0117", "110", "0"), (faults[0].Id, faults[0].SPN, faults[0].FMI));
                Assert.NotNull(faults[0].Status);
                Assert.Equal(("111", "2", null), (faults[1].SPN, faults[1].FMI, faults[1].Status));
            }
        }

        [Fact]
        public void AuditTrailWithoutItsMetadataFails()
        {
            using (var sim = new SimGtis5())
                Assert.Throws<DiagnosticException>(() => ((AuditTrailService)sim.System.GetFeatureService("AUDITTRAIL")).getAuditTrailItems());
        }

        [Fact]
        public void AuditTrailToolIdTakesTheSuffixOfItsToolNumber()
        {
            using (var sim = new SimGtis5(SimGtis5.Feature("AUDITTRAIL", "{\"Id\":\"AUDITTRAIL\",\"ReadService\":\"AUDIT\"}"), SimGtis5.Parameter("AUDIT", "Collection")))
            {
                // The read service's reply as decoded: records of composites, the tool number (_1) before the tool version (_2).
                var records = new ParameterValue("AUDIT", ValueDataType.Collection, null);
                foreach (var tool in new[] { 3, 1 })
                    records.Elements.Add(new ParameterValue("REC", ValueDataType.ARRAYOFCOMPOSITES, null)
                    { Elements = { new ParameterValue("TOOL_1", ValueDataType.UINT8, tool), new ParameterValue("TOOL_2", ValueDataType.UINT32, 305419896u) } });
                Assert.Null(sim.Comm.Write("AUDIT", new ParameterValue("AUDIT", ValueDataType.Collection, records)));
                var items = ((AuditTrailService)sim.System.GetFeatureService("AUDITTRAIL")).getAuditTrailItems();
                Assert.Equal(new[] { "12345678E510", "12345678CEC0" }, items.Select(i => i.ToolID));
            }
        }

        [Fact]
        public void WorkOrderIsBuiltFromTheControllerIdentity()
        {
            using (var sim = new SimGtis5(SimGtis5.Parameter("3782", "STRING"), SimGtis5.Parameter("1574", "STRING")))
            {
                var order = ((WorkorderService)sim.System.GetFeatureService("WORKORDER")).BuildNewWorkOrderProperties();
                Assert.Equal(("SN-0005", "P-42"), (order.ECMSN, order.ProductId));
                Assert.False(string.IsNullOrEmpty(order.WOID));
            }
        }

        [Fact]
        public void WorkOrderOfAControllerWhoseProductIdDoesNotReadLeavesItUnset()
        {
            using (var sim = new SimGtis5(SimGtis5.Parameter("3782", "STRING")))   // 1574 is not in the metadata
            {
                var order = ((WorkorderService)sim.System.GetFeatureService("WORKORDER")).BuildNewWorkOrderProperties();
                Assert.Equal(("SN-0005", ""), (order.ECMSN, order.ProductId));   // the work order's blank, not another value
            }
        }

        [Fact]
        public void AVinThatCannotBeReadIsLeftOutOfAListRead()
        {
            using (var sim = new SimGtis5(SimGtis5.Parameter("ECMSN", "STRING")))   // no VehicleIdentificationNumber in the metadata
            {
                var data = new GTIS5Services.Services.Features.GTIS5DataService(sim.Comm, sim.Metadata, BaseServices.Models.UnitGroup.UnitGroupMetric);
                data.Initialize();
                var read = data.Read(new System.Collections.Generic.List<string> { "VehicleIdentificationNumber", "ECMSN" }, BaseServices.Models.ReadWriteFlags.None);
                Assert.Equal(new[] { "ECMSN" }, read.Select(p => p.ID));
            }
        }

        [Fact]
        public void SpecialFeaturesRouteTheMonitorAndSectionTests()
        {
            using (var sim = new SimGtis5())
            {
                var container = (IDTSFContainerService)sim.System.GetFeatureService("SPECIALFEATURES");
                // The two ids are hidden strings: their placeholders are the keys' numbers.
                Assert.Equal("DtsfMonitorFeatureService", container.GetService("3584").GetType().Name);
                Assert.Equal("DtsfSectionFeatureService", container.GetService("3624").GetType().Name);
            }
        }

        [Fact]
        public void MonitorSpecialFeatureRunAgainStillRefreshesItsLogSection()
        {
            using (var sim = new SimGtis5(SimGtis5.Parameter("COOLANT_TEMP", "UINT8"), SimGtis5.Feature("3584", "{\"Id\":\"3584\",\"SectionInfo\":["
                + "{\"Type\":\"Logs\",\"Logs\":[\"COOLANT_TEMP\"]},{\"Type\":\"Footer\",\"Items\":[{\"Id\":\"DT_INPUT_BTNSTARTSTOP\",\"Action\":\"DT_INPUT_BTNSTART\"}]}]}")))
            {
                sim.System.OpenService(new CommServices.Services.Comms.Controller { SystemType = "GTIS5", SystemId = "GTIS5_LORNETIA", CommType = CommServices.Services.Comms.CommType.J2534 }, new System.Collections.Generic.Dictionary<string, CommServices.Services.Comms.ICommService>());
                var monitor = ((IDTSFContainerService)sim.System.GetFeatureService("SPECIALFEATURES")).GetService("3584");
                var feature = monitor.ReadInitialState();
                var button = feature.Sections.OfType<EltaNia.Models.Feature.DTSF.DTSFFooterSection>().Single().Items.Single();
                // First run started and stopped, then started again.
                monitor.PerformAction(button); monitor.PerformAction(button); monitor.PerformAction(button);
                // The tab left and selected again (DiagnosticTestViewModel.OnIsSelectedChanged).
                monitor.Shutdown(); monitor.Startup();
                sim.Comm.Write("COOLANT_TEMP", new ParameterValue("COOLANT_TEMP", ValueDataType.UINT8, 97));
                var logged = feature.Sections.OfType<EltaNia.Models.Feature.DTSF.DTSFMonitorSection>().Single().Monitors.Single();
                Assert.True(System.Threading.SpinWait.SpinUntil(() => logged.DisplayValue == "97", 5000), logged.DisplayValue);
            }
        }
    }
}
