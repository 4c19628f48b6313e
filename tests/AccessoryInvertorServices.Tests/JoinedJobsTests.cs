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
            var system = Open(r => r[0] == 0x31 ? new byte[] { 0x71, r[1], r[2], r[3] } : null,
                Sql("INSERT OR REPLACE INTO Features VALUES (@p0, @p1)", "SPECIALFEATURES", "{\"Id\":\"SPECIALFEATURES\",\"SupportedDTSFs\":[{\"Id\":\"SF_FAN\",\"Mnemonic\":\"FAN\"}]}"),
                Sql("INSERT OR REPLACE INTO Features VALUES (@p0, @p1)", "SF_FAN", "{\"Id\":\"SF_FAN\",\"Mnemonic\":\"FAN\",\"OperationParameterId\":\"0201\",\"SectionInfo\":[{\"Type\":\"Footer\",\"Items\":[{\"Id\":\"DT_INPUT_BTNSTARTSTOP\",\"Action\":\"DT_INPUT_BTNSTART\"}]}]}"),
                Sql("INSERT INTO Routines (ID, Metadata) VALUES (@p0, @p1)", "RID_0201", "{\"Id\":\"RID_0201\",\"InputArgs\":[{\"Id\":\"SID\",\"BytePosition\":0,\"BitLength\":8,\"CodedValue\":49,\"Type\":\"CodedValue\"},"
                    + "{\"Id\":\"START\",\"BytePosition\":1,\"BitLength\":8,\"CodedValue\":1,\"Type\":\"CodedValue\"},{\"Id\":\"RID\",\"BytePosition\":2,\"BitLength\":16,\"CodedValue\":513,\"Type\":\"CodedValue\"}],\"OutputArgs\":[]}"));
            var container = (IDTSFContainerService)system.GetFeatureService("SPECIALFEATURES");
            var fan = container.GetService(container.GetAvailableDTSFs().Single().Id);
            var start = fan.ReadInitialState().Sections.OfType<DTSFFooterSection>().Single().Items.Single();

            Assert.True(fan.PerformAction(start).Success);
            Assert.True(((DTSFService)fan).IsTestRunning);
            Assert.Contains(requests, r => r.SequenceEqual(new byte[] { 0x31, 0x01, 0x02, 0x01 }));
        }
    }
}
