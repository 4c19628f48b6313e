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
        [Fact]
        public void SystemKeepsOneServicePerFeatureIdAndRefusesOtherIds()
        {
            using (var sim = new SimGtis5())
            {
                Assert.Same(sim.System.GetFeatureService("FAULTS"), sim.System.GetFeatureService("FAULTS"));
                Assert.Throws<DiagnosticException>(() => sim.System.GetFeatureService("faults"));
                Assert.Throws<DiagnosticException>(() => new GTIS5Services.Factory.GTIS5FeatureServiceFactory(sim.Dir).Get("", null, sim.Metadata));
            }
        }

        [Fact]
        public void FaultsOfTheSimulatorAreMatchedToTheShippedFaultsByCode()
        {
            using (var sim = new SimGtis5())
            {
                var fault = Assert.Single(((DTCService)sim.System.GetFeatureService("FAULTS")).ReadDTCs());
                Assert.Equal(("P1A2B", "110", "0"), (fault.Id, fault.SPN, fault.FMI));
                Assert.NotNull(fault.Status);
            }
        }

        [Fact]
        public void AuditTrailToolIdTakesTheSuffixOfItsToolNumber()
        {
            using (var sim = new SimGtis5())
            {
                // The read service's reply as decoded: records of composites, the tool number (_1) before the tool version (_2).
                var records = new ParameterValue("AUDIT_TRAIL", ValueDataType.Collection, null);
                foreach (var tool in new[] { 3, 1 })
                    records.Elements.Add(new ParameterValue("REC", ValueDataType.ARRAYOFCOMPOSITES, null)
                    { Elements = { new ParameterValue("TOOL_1", ValueDataType.UINT8, tool), new ParameterValue("TOOL_2", ValueDataType.UINT32, 305419896u) } });
                Assert.Null(sim.Comm.Write("AUDIT_TRAIL", new ParameterValue("AUDIT_TRAIL", ValueDataType.Collection, records)));
                var items = ((AuditTrailService)sim.System.GetFeatureService("AUDITTRAIL")).getAuditTrailItems();
                Assert.Equal(new[] { "12345678E510", "12345678CEC0" }, items.Select(i => i.ToolID));
            }
        }

        [Fact]
        public void WorkOrderIsBuiltFromTheControllerIdentity()
        {
            using (var sim = new SimGtis5())
            {
                var order = ((WorkorderService)sim.System.GetFeatureService("WORKORDER")).BuildNewWorkOrderProperties();
                Assert.Equal(("SN-0001", "GTIS5"), (order.ECMSN, order.ProductId));
                Assert.False(string.IsNullOrEmpty(order.WOID));
            }
        }

        [Fact]
        public void AVinThatCannotBeReadIsLeftOutOfAListRead()
        {
            using (var sim = new SimGtis5())   // no VehicleIdentificationNumber in the metadata
            {
                var data = new GTIS5Services.Services.Features.GTIS5DataService(sim.Comm, sim.Metadata, BaseServices.Models.UnitGroup.UnitGroupMetric);
                data.Initialize();
                var read = data.Read(new System.Collections.Generic.List<string> { "VehicleIdentificationNumber", "ECMSN" }, BaseServices.Models.ReadWriteFlags.None);
                Assert.Equal(new[] { "ECMSN" }, read.Select(p => p.ID));
            }
        }

        [Fact]
        public void SpecialFeaturesListBothMonitorsAndRouteTheSectionMonitorToItsService()
        {
            using (var sim = new SimGtis5())
            {
                var container = (IDTSFContainerService)sim.System.GetFeatureService("SPECIALFEATURES");
                // The two ids are hidden strings: their placeholders are the keys' numbers. The monitor's jobs are tested below.
                Assert.Equal(new[] { "3584", "3624" }, container.GetAvailableDTSFs().Select(d => d.Id));
                Assert.Equal("DtsfSectionFeatureService", container.GetService("3624").GetType().Name);
            }
        }

        [Fact]
        public void MonitorSpecialFeatureRunAgainStillRefreshesItsLogSection()
        {
            using (var sim = new SimGtis5())
            {
                sim.System.OpenService(sim.Controller, new System.Collections.Generic.Dictionary<string, CommServices.Services.Comms.ICommService>());
                var monitor = ((IDTSFContainerService)sim.System.GetFeatureService("SPECIALFEATURES")).GetService("3584");
                var feature = monitor.ReadInitialState();
                var button = feature.Sections.OfType<EltaNia.Models.Feature.DTSF.DTSFFooterSection>().Single().Items.Single();
                // First run started and stopped, then started again.
                monitor.PerformAction(button); monitor.PerformAction(button); monitor.PerformAction(button);
                // The tab left and selected again (DiagnosticTestViewModel.OnIsSelectedChanged).
                monitor.Shutdown(); monitor.Startup();
                sim.Comm.Write("COOLANT_TEMP", new ParameterValue("COOLANT_TEMP", ValueDataType.UINT8, 97));
                var logged = feature.Sections.OfType<EltaNia.Models.Feature.DTSF.DTSFMonitorSection>().Single(s => s.Type == EltaNia.Models.Feature.DTSF.DTSFFeatureSectionType.Logs).Monitors.Single();
                Assert.True(System.Threading.SpinWait.SpinUntil(() => logged.DisplayValue == "97", 5000), logged.DisplayValue);
            }
        }
    }
}
