using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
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
    public class FnPAuditTests : IDisposable
    {
        private IVehicleSystem _system;

        public void Dispose()
        {
            GlobalData.DemoMode = false;
            if (_system != null) DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(_system);
        }

        private async Task<FnPService> ConnectDemoMscm()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-fnp-" + Guid.NewGuid().ToString("N"))).FullName;
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            GlobalData.DemoMode = true;
            _system = connection.GetAllSupportedSystems(CommType.Simulator).Single(s => s.Id == "MSCM");
            _system.Controller.OverrideSimulatorFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_ZENVAZA_Simulator.xml");
            _system.Controller.CommType = CommType.Simulator;
            Assert.True((await connection.ConnectSystemAsync(_system, false, CancellationToken.None)).IsSuccess);
            return (FnPService)_system.SystemService.GetFeatureService("FNP");
        }

        private void Seed(string table, string id, string json) =>
            _system.SystemService.CommService.MetadataService.SystemMetadata.ExecuteQuery("INSERT OR REPLACE INTO " + table + " VALUES (@id, @json" + (table == "Features" ? ")" : ", 0, 0, NULL)"),
                new SQLiteParameter("@id", id), new SQLiteParameter("@json", json));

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
