using System;
using System.IO;
using Applications.Core;
using BaseServices.Models;
using Common;
using MetadataServices.Metadata;
using Xunit;

namespace EvsaNia.Tests
{
    // The program's own start where the tests' set-up did a step by hand.
    [Collection("App")]
    public class RoundNineWiringTests
    {
        // App's start on a new profile, whose folder does not exist yet: the application metadata that DiagnosticAPIs.Initialize
        // opens in the working folder (an earlier start in this run keeps the API's own, so it is opened here as Initialize does).
        [Fact]
        public void AStartOnANewProfileOpensTheApplicationMetadataInItsWorkingFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evsania-new-" + Guid.NewGuid().ToString("N"), "Metadata");
            StartupServices.Initialize(Path.GetDirectoryName(dir), dir, ReleaseEnvironment.Production);
            string workingDir = ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>().WorkingDir;
            Assert.Contains("MSCM", new ApplicationMetadataService(workingDir).GetSupportedProductCategories());
        }
    }
}
