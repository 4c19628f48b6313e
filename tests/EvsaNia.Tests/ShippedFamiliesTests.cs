using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BaseServices.Services.Connection;
using EltaNia.Services;
using EvsaNia.Common;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    using static DashboardJobsTests;

    // Demo mode from the shipped sim files and metadata alone: each family that CommFactory's simulator serves, as
    // ConnectionViewModel connects it, and the screens' reads on it.
    [Collection("App")]
    public class ShippedFamiliesTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "evsania-shipped-" + Guid.NewGuid().ToString("N"))).FullName;
        private IVehicleSystem _system;

        public void Dispose()
        {
            GlobalData.DemoMode = false;
            if (_system != null) DiagnosticAPIs.Instance.ConnectionService.DisconnectSystem(_system);
        }

        // DataplateDashboardViewModel's FetchParameters (the serial number its sim file holds) and, where the family's
        // feature factory serves faults (ZENVAZA's serves the dataplate and calibration only), FaultsDashBoardViewModel's ReadDTC.
        [Theory]
        [InlineData("TELMERIO", true)]
        [InlineData("BMS", true)]
        [InlineData("MSCM", true)]
        [InlineData("CYLADOR", true)]
        [InlineData("ELFA3", true)]
        [InlineData("GEN45", true)]
        [InlineData("GTIS5", true)]
        [InlineData("CCU2", true)]
        public async Task EachDemoFamilyConnectsAndReadsItsDataplateAndFaults(string id, bool faults)
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), id);
            string serial = XDocument.Load(Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles"), "Template_SimFile_" + id + "_J2534.xml").Single())
                .Descendants("P").First(p => (string)p.Attribute("ID") == "ECMSN").Attribute("V").Value;
            Assert.Equal(serial, Assert.Single(((DataplateService)system.SystemService.GetFeatureService("DATAPLATE")).ReadDataplate()).DisplayValue);
            if (faults) Assert.NotEmpty(((DTCService)system.SystemService.GetFeatureService("FAULTS")).ReadDTCs());
        }

        // A VCCU and a CAN Y2 get no dataplate or faults tab (the main window enables Special Features, and Calibration for a
        // CAN Y2): SpecialFeaturesViewModel's list of the container the family's factory serves.
        [Theory]
        [InlineData("VCCU")]
        [InlineData("CANY2")]
        public async Task SpecialFeaturesFamilyConnectsAndListsItsFeaturesInDemoMode(string id)
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), id);
            Assert.NotEmpty(((EltaNia.Services.DTSF.IDTSFContainerService)system.SystemService.GetFeatureService("SPECIALFEATURES")).GetAvailableDTSFs());
        }

        // AuditTrailViewModel's GetAuditTrailData on a TELMERIO: the records its sim file holds.
        [Fact]
        public async Task TelmerioAuditTrailListsItsRecordsInDemoMode()
        {
            IVehicleSystem system = _system = await ConnectInDemoMode(StartInDemoMode(_dir), "TELMERIO");
            var record = Assert.Single(((AuditTrailService)system.SystemService.GetFeatureService("AUDITTRAIL")).getAuditTrailItems());
            Assert.Equal(("USER1", "1000", "1"), (record.UserID, record.ECMKeyOnTimeRawValue, record.AuditTrailCodes.Single().Code));
        }
    }
}
