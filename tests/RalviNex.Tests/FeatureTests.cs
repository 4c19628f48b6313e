using System;
using System.Linq;
using BaseServices.Services;
using EltaNia.Services;
using EltaNia.Services.DTSF;
using RalviNex.Factory;
using RalviNex.Services;
using RalviNex.Services.Features;
using RalviNex.Services.Features.DTSF;
using Xunit;

namespace RalviNex.Tests
{
    public class FeatureTests
    {
        [Fact]
        public void AFeatureIdIsMatchedExactly()
        {
            using (var sim = new TelmerioSim())
                Assert.Throws<Common.Exceptions.DiagnosticException>(() => new TELMERIOFeatureServiceFactory(sim.Dir).Get("dataplate", sim.Data, sim.Metadata));
        }

        [Fact]
        public void TestsScreenListsATestWithoutTis()
        {
            using (var sim = new TelmerioSim())
            {
                var tests = (OTISDTSFContainerService)new TELMERIOFeatureServiceFactory(sim.Dir).Get("DIAGNOSTICSTESTS", sim.Data, sim.Metadata);
                Assert.Contains("DT_CoolingFansControlTest", tests.GetAvailableDTSFs().Select(t => t.Id));
            }
        }

        [Fact]
        public void TheCompressorOverrideIsServedByItsName()
        {
            using (var sim = new TelmerioSim())
                Assert.IsType<BatteryRefrigerantCompressorOverrideTestService>(new OTISDTSFContainerService("DIAGNOSTICSTESTS", sim.Data, sim.Metadata).GetService("BatteryRefrigerantCompressorOverride"));
        }

        [Fact]
        public void RealTimeClockIsWrittenAsSecondsSince1985()
        {
            using (var sim = new TelmerioSim())
            {
                // As the RTC screen reaches it: the system's special features, then the clock by its SF id.
                var system = new TELMERIOSystemService(sim.Comm, sim.Dir, sim.Dir, BaseServices.Models.UnitGroup.UnitGroupMetric);
                var rtc = (RealTimeClockService)((IDTSFContainerService)system.GetFeatureService("SPECIALFEATURES")).GetService("SF_RealTimeClock");
                Assert.False(rtc.IsRTCEnable());
                Assert.Equal(new DateTime(1985, 1, 1), rtc.GetRTCValue());
                Assert.True(rtc.WriteRTC(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
                Assert.Equal(1104451200d, Convert.ToDouble(sim.Data.Read("RTCValueDID", BaseServices.Models.ReadWriteFlags.None, false).RawValue.Value));
                Assert.True(rtc.IsRTCEnable());
            }
        }
    
        [Fact]
        public void FeaturesAndParametersAreEditedAndWritten()
        {
            using (var sim = new TelmerioSim(TelmerioSim.Feature("FNP", "{\"Id\":\"FNP\",\"Parameters\":[\"IDLE_SHUTDOWN\",\"MAX_SPEED\"],\"Elements\":[{\"DID\":\"IDLE_SHUTDOWN\",\"Feature\":true,\"Adjustable\":true,\"ChildElements\":[{\"DID\":\"MAX_SPEED\",\"Adjustable\":true}]}]}"),
                TelmerioSim.Parameter("IDLE_SHUTDOWN", "UINT8", ",\"Max\":1"), TelmerioSim.Parameter("MAX_SPEED", "UINT8", ",\"Max\":120")))
            {
                var factory = new TELMERIOFeatureServiceFactory(sim.Dir);
                var fnp = (TELMERIOFnPService)factory.Get("Flash n Program", sim.Data, sim.Metadata);
                var speed = (EltaNia.Models.Feature.FnPElement)fnp.BuildTree().Single().ChildElements.Single();
                Assert.Equal("90", speed.Parameter.DisplayValue);
                speed.ECMValue = "80";
                Assert.Empty(fnp.WriteAdjustments(false).Result.FailedParameters);
                Assert.Equal("80", sim.Comm.Read("MAX_SPEED").Value.ToString());
            }
        }
    
        [Fact]
        public void WorkOrderTakesTheUnitIdentityAndTransferNeedsMainBoardAccess()
        {
            using (var sim = new TelmerioSim())
            {
                var orders = (TELMERIOWorkorderService)new TELMERIOFeatureServiceFactory(sim.Dir).Get("Work Order", sim.Data, sim.Metadata);
                var order = orders.BuildNewWorkOrderProperties();
                Assert.Equal(("TELMERIO", "TM-0001", "ReadyToTransfer"), (order.ProductId, order.ECMSN, order.WOStatus));
                Assert.StartsWith("TELMERIO", order.WOName);
                Assert.False(orders.IsTransferLocked());
            }
        }

        [Fact]
        public void AuditTrailIsReadThroughItsReadService()
        {
            using (var sim = new TelmerioSim())
            {
                Assert.Equal("Record", Assert.Single(new TELMERIOAuditTrailService(sim.Data, sim.Metadata).Read().RawValue.Elements).Id);
            }
        }
    
        [Fact]
        public void AuditTrailListsTheNewestKeyOnTimeFirst()
        {
            using (var sim = new TelmerioSim())
            {
                var records = new Common.Models.ParameterValue("AUDIT_TRAIL", Common.ValueDataType.Collection, null);
                foreach (var time in new[] { "900", "1000", "85" })
                {
                    var record = new Common.Models.ParameterValue("Record", Common.ValueDataType.GROUP, null);
                    record.Elements.Add(new Common.Models.ParameterValue("AuditTrailEventTime", Common.ValueDataType.UINT32, time));
                    records.Elements.Add(record);
                }
                var trail = new RecordedAuditTrail(sim, new BaseServices.Models.Parameter(null) { RawValue = new Common.Models.ParameterValue("AUDIT_TRAIL", Common.ValueDataType.Collection, records) });
                var items = trail.getAuditTrailItems();
                Assert.Equal(new[] { "1000", "900", "85" }, items.Select(i => i.ECMKeyOnTimeRawValue));
                Assert.Equal(new[] { "1", "2", "3" }, items.Select(i => i.RecordNumber));
            }
        }

        /// <summary>The TELMERIO audit trail over a read the unit answered with the given records.</summary>
        private sealed class RecordedAuditTrail : TELMERIOAuditTrailService
        {
            private readonly BaseServices.Models.IParameter _read;
            public RecordedAuditTrail(TelmerioSim sim, BaseServices.Models.IParameter read) : base(sim.Data, sim.Metadata) { _read = read; }
            public override BaseServices.Models.IParameter Read() => _read;
        }

        [Fact]
        public void HealthMonitorWatchesTheTelmerioController()
        {
            using (var sim = new TelmerioSim(TelmerioSim.Sql("UPDATE Parameters SET Metadata = json_set(Metadata, '$.DID', @p0) WHERE ID = @p0", "COOLANT_TEMP")))
            {
                var monitor = (ControllerHealthMonitorService)new TELMERIOFeatureServiceFactory(sim.Dir).Get("ControllerHealthMonitor", sim.Data, sim.Metadata);
                var coolant = Assert.Single(monitor.InitParameters());
                monitor.StartMonitoring();
                Assert.True(System.Threading.SpinWait.SpinUntil(() => coolant.CurrentMessage.Text == "Coolant 90", 5000));
                Assert.Equal(Applications.Core.MessageType.Info, coolant.CurrentMessage.Type);
                sim.Comm.Write("COOLANT_TEMP", new Common.Models.ParameterValue((byte[])null) { Id = "COOLANT_TEMP", Type = Common.ValueDataType.UINT8, Value = "120" });
                Assert.True(System.Threading.SpinWait.SpinUntil(() => coolant.CurrentMessage.Text == "Coolant hot: 120", 5000));
                Assert.Equal(Applications.Core.MessageType.Alert, coolant.CurrentMessage.Type);
                monitor.StopMonitoring();
            }
        }
    
        [Fact]
        public void SystemServiceOpensTheControllerAndListsItsFeatures()
        {
            using (var sim = new TelmerioSim())
            {
                var system = new TELMERIOSystemService(sim.Comm, sim.Dir, sim.Dir, BaseServices.Models.UnitGroup.UnitGroupMetric);
                system.OpenService(sim.Comm.Controller, null);
                Assert.Equal(new[] { "LIVEDATA", "DTCs", "SNR", "DIAGNOSTICSTESTS", "SPECIALFEATURES", "CONTROLLERHEALTHMONITOR" }, system.GetSupportedFeatures().Select(f => f.Id));
            }
        }
    }
}
