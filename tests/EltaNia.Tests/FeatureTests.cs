using System.Linq;
using BaseServices.Models;
using EltaNia.Services;
using Xunit;

namespace EltaNia.Tests
{
    public class FeatureTests
    {
            [Fact]
        public void FaultsAreReadWithFreezeFramesAndExtendedDataAndCleared()
        {
            using (var sim = new SimSystem())
            {
                var fault = new DTCService(sim.Data, sim.Metadata).ReadDTCs().Single();
                Assert.Equal(("P1A2B", "110", "0", "3"), (fault.Id, fault.SPN, fault.FMI, fault.Count));
                var frame = fault.DataRecords.Single();
                Assert.Equal((1, "COOLANT_TEMP", "140"), (frame.RecordId, frame.DataItems.Single().ID, frame.DataItems.Single().DisplayValue));
                Assert.True(sim.Data.ClearDTCs());
            }
        }
        // The sim's fault reports its amber lamp as lit: the fault shows the lamp's colour.
        [Fact]
        public void LitLampGivesTheFaultItsColour()
        {
            using (var sim = new SimSystem())
            {
                var fault = new EltaNia.Models.Feature.DTCElement();
                new DTCService(sim.Data, sim.Metadata).UpdateDTCExtendedDataRecordByDTCNumber(fault, sim.Comm.ReadDTCs(0xFF).Single());
                Assert.Equal("Amber", fault.LampColor);
            }
        }
            [Fact]
        public void FeaturesAndParametersAreEditedWrittenAndReRead()
        {
            using (var sim = new SimSystem())
            {
                var fnp = new FnPService(sim.Data, sim.Metadata);
                var statuses = new System.Collections.Generic.List<Common.ECUConnectionStatus>();
                sim.Comm.CommServiceConnectionStatusChanged += (s, e) => statuses.Add(e);
                var speed = (EltaNia.Models.Feature.FnPElement)fnp.BuildTree().Single();
                Assert.Equal(("MAX_SPEED", "90", true), (speed.Parameter.ID, speed.Parameter.DisplayValue, speed.IsVisible));
                speed.ECMValue = "80";
                var result = fnp.WriteAdjustments(false).Result;
                Assert.Empty(result.FailedParameters);
                Assert.Contains(Common.ECUConnectionStatus.Suspended, statuses);   // the key cycle after the write suspends the connection for the key-off
                Assert.Equal("80", sim.Comm.Read("MAX_SPEED").Value.ToString());
                Assert.Equal("80", fnp.BuildTree().Single().Parameter.DisplayValue);
            }
        }
    }
}
