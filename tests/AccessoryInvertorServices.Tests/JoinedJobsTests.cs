using System.Linq;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using Xunit;

namespace AccessoryInvertorServices.Tests
{
    public partial class AccessoryInvertorTests
    {
        [Fact]
        public void SpecialFeatureOfTheContainerStartsItsRoutineOnTheInverter()
        {
            var system = Open(r => r[0] == 0x31 ? new byte[] { 0x71, r[1], r[2], r[3] } : null);
            var container = (IDTSFContainerService)system.GetFeatureService("SPECIALFEATURES");
            var fan = container.GetService(container.GetAvailableDTSFs().Single(f => f.Id == "SF_FAN").Id);
            var start = fan.ReadInitialState().Sections.OfType<DTSFFooterSection>().Single().Items.Single();

            Assert.True(fan.PerformAction(start).Success);
            Assert.True(((DTSFService)fan).IsTestRunning);
            Assert.Contains(requests, r => r.SequenceEqual(new byte[] { 0x31, 0x01, 0x02, 0x01 }));
        }
    }
}
