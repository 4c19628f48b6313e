using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using EltaNia.Services;
using GTIS5Services.Services.ECUFlashing.ECUFlashServices;
using Xunit;

namespace GTIS5Services.Tests
{
    public class FlashTests
    {
        // The ODX-F file's extension, the write session's direction and the flash system types
        // the reader provider accepts are hidden strings: their placeholders are the keys' numbers.
        private const string Odx = @"<ODX MODEL-VERSION=""2.0.1""><FLASH ID=""F""><SHORT-NAME>F</SHORT-NAME>
<ECU-MEMS><ECU-MEM ID=""M""><SHORT-NAME>M</SHORT-NAME><MEM>
<SESSIONS><SESSION ID=""S""><SHORT-NAME>APP</SHORT-NAME>
<EXPECTED-IDENTS><EXPECTED-IDENT ID=""E""><SHORT-NAME>Product_ID</SHORT-NAME><IDENT-VALUES><IDENT-VALUE TYPE=""A_ASCIISTRING"">GTIS5</IDENT-VALUE></IDENT-VALUES></EXPECTED-IDENT></EXPECTED-IDENTS>
<DATABLOCK-REFS><DATABLOCK-REF ID-REF=""B""/></DATABLOCK-REFS></SESSION></SESSIONS>
<DATABLOCKS><DATABLOCK ID=""B"" TYPE=""CODE""><SHORT-NAME>B</SHORT-NAME><FLASHDATA-REF ID-REF=""D""/></DATABLOCK></DATABLOCKS>
<FLASHDATAS><FLASHDATA ID=""D""><SHORT-NAME>D</SHORT-NAME><DATAFILE LATEBOUND-DATAFILE=""false"">app.H3h</DATAFILE></FLASHDATA></FLASHDATAS>
</MEM></ECU-MEM></ECU-MEMS>
<ECU-MEM-CONNECTORS><ECU-MEM-CONNECTOR ID=""C""><SHORT-NAME>C</SHORT-NAME><SESSION-DESCS><SESSION-DESC DIRECTION=""4318""><SHORT-NAME>W</SHORT-NAME><SESSION-SNREF SHORT-NAME=""APP""/></SESSION-DESC></SESSION-DESCS></ECU-MEM-CONNECTOR></ECU-MEM-CONNECTORS>
</FLASH></ODX>";

        private sealed class Gtis5Vehicle : IVehicleSystem
        {
            public string Id => "GTIS5_LORNETIA";
            public string Title => Id;
            public string Description => Id;
            public string ProductType => Id;
            public Controller Controller { get; } = new Controller { SystemType = "17292", SystemId = "GTIS5_LORNETIA" };
            public ISystemService SystemService => null;
            public bool IsSystemPrimary => true;
            public int ConnectionPriority => 0;
            public bool IsActive() => true;
            public List<IVehicleSystem> Children { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> Parents { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> SubSystems { get; } = new List<IVehicleSystem>();
            public bool IsHidden => false;
            public bool IsSystemRecoverySupported => false;
            public string SystemRecoverableOn => "";
            public object Clone() => this;
        }

        [Fact]
        public void FlashReadsItsOdxPackageIntoTheStateChainWithInstall()
        {
            using (var sim = new SimGtis5())
            {
                File.WriteAllText(Path.Combine(sim.Dir, "app.H3h"), ":04100000DEADBEEFB4\n:00000001FF\n");
                File.WriteAllText(Path.Combine(sim.Dir, "pkg.6972"), Odx);
                var flash = new GTIS5FlashService(new ECUFlashServiceContext(new Gtis5Vehicle(), sim.Comm, sim.Dir, null), UnitGroup.UnitGroupMetric);
                var files = new List<string> { Path.Combine(sim.Dir, "pkg.6972"), Path.Combine(sim.Dir, "app.H3h") };
                var preparation = flash.PrepareForFlashing(new ECUFlashConnectionConfig { FilesInFlashPackage = files });
                Assert.True(preparation.Result.Success);
                Assert.Equal(6, preparation.FlashingSteps.Count);
                Assert.Contains("Install", preparation.FlashingSteps[3].Description);
            }
        }

        [Fact]
        public void ReflashWithoutAPreparedPackageIsRefused()
        {
            using (var sim = new SimGtis5())
            {
                var flash = new GTIS5FlashService(new ECUFlashServiceContext(new Gtis5Vehicle(), sim.Comm, sim.Dir, null), UnitGroup.UnitGroupMetric);
                bool completed = false;
                flash.OnReflashCompleted += (s, e) => completed = true;
                var result = (ECUFlashStateActionData)flash.Reflash(null).Result;
                Assert.Equal(FlashServiceErrorCodes.InvalidFlashPackage, result.Status);
                Assert.True(completed);
            }
        }
    }
}
