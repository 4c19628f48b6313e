using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BaseServices.Services.Connection;
using Common;
using Common.Models;
using EltaNia.Services;
using EvsaNia.Common;
using MetadataServices.Metadata;
using MetadataServices.Models;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // The FnP tab's read (FNPDashBoardViewModel.RefreshParameters) one step below its view model, on the demo MSCM.
    [Collection("App")]
    public class FnPTabTests : IDisposable
    {
        private IVehicleSystem _system;

        public void Dispose()
        {
            GlobalData.DemoMode = false;
            if (_system != null) DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(_system);
        }

        private async Task<FnPService> ConnectDemoMscm()
        {
            _system = await DashboardJobsTests.ConnectInDemoMode(DashboardJobsTests.StartInDemoMode(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-fnp-" + Guid.NewGuid().ToString("N"))).FullName), "MSCM");
            return (FnPService)_system.SystemService.GetFeatureService("FNP");
        }

        private void Seed(string table, string id, string json) => DashboardJobsTests.Seed(_system, table, id, json);

        // BuildTree hands what it read to the family's filter: an MSCM on the autonomous platform hides its DEM address.
        [Fact]
        public async Task TheFamilyFilterHidesTheOtherPlatformsParameters()
        {
            FnPService fnp = await ConnectDemoMscm();
            Seed("Features", "FNP", "{\"Id\":\"FNP\",\"Elements\":[{\"DID\":\"ECMSN\",\"DisplayValue\":true},{\"DID\":\"DEMAddress\",\"DisplayValue\":true}],\"Parameters\":[\"ECMSN\",\"DEMAddress\"]}");
            Seed("Parameters", "ECMSN", "{\"Id\":\"ECMSN\",\"NameMnemonic\":\"PlatformType\",\"DataType\":\"STRING\",\"BitLength\":160}");
            Seed("Parameters", "DEMAddress", "{\"Id\":\"DEMAddress\",\"NameMnemonic\":\"DEMAddress\",\"DataType\":\"UINT8\",\"BitLength\":8}");
            string autonomous = _system.SystemService.CommService.MetadataService.TranslationMetadata.Get("AutonomousPlatform", TargetMetadataType.UI);
            _system.SystemService.CommService.Write(new Dictionary<string, ParameterValue> { { "ECMSN", new ParameterValue { Id = "ECMSN", Type = ValueDataType.STRING, Value = autonomous } } });
            Assert.Equal("ECMSN", Assert.Single(fnp.BuildTree()).Parameter.ID);
        }
    }
}
