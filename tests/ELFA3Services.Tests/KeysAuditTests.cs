using System.IO;
using ELFA3Services.Factory;
using ELFA3_V3_1Services.Services.Features;
using Xunit;

namespace ELFA3Services.Tests
{
    public class KeysAuditTests
    {
        /// <summary>The special features and tests screens ask a V3.1 system by these ids.</summary>
        [Fact]
        public void SpecialFeaturesAndTestsScreensGetTheV31DtsfContainer()
        {
            var factory = new ELFA3_V3_1FeatureServiceFactory(Path.GetTempPath());
            Assert.IsType<ELFA3_V3_1DTSFContainerService>(factory.Get("SPECIALFEATURES", null, null));
            Assert.IsType<ELFA3_V3_1DTSFContainerService>(factory.Get("DIAGNOSTICSTESTS", null, null));
        }
    }
}
