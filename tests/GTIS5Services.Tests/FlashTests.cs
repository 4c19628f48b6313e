using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.DialogService;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Models;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using EltaNia.Services;
using GTIS5Services.Services.Comms;
using GTIS5Services.Services.ECUFlashing.ECUFlashServices;
using GTIS5Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachines;
using GTIS5Services.Services.Features;
using Xunit;

// AdapterTests and the flash tests share the adapter stand-in: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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

        /// <summary>The flash service's own install step, as PrepareForFlashing builds it and Reflash hands it the package.</summary>
        private sealed class Flash : GTIS5FlashService
        {
            public Flash(IECUFlashServiceContext context) : base(context, UnitGroup.UnitGroupMetric) { }
            public ECUFlashBaseState Install() { LoadFlashFile(null); return (ECUFlashBaseState)_ecuFlashStates[3]; }
            public List<ECUFlashBaseState> States() { LoadFlashFile(null); return _ecuFlashStates.Cast<ECUFlashBaseState>().ToList(); }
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
        public void AFlashPreparedAgainHoldsOnlyTheNewChain()
        {
            using (var sim = new SimGtis5())
            {
                File.WriteAllText(Path.Combine(sim.Dir, "app.H3h"), ":04100000DEADBEEFB4\n:00000001FF\n");
                File.WriteAllText(Path.Combine(sim.Dir, "pkg.6972"), Odx);
                var flash = new GTIS5FlashService(new ECUFlashServiceContext(new Gtis5Vehicle(), sim.Comm, sim.Dir, null), UnitGroup.UnitGroupMetric);
                var config = new ECUFlashConnectionConfig { FilesInFlashPackage = new List<string> { Path.Combine(sim.Dir, "pkg.6972"), Path.Combine(sim.Dir, "app.H3h") } };
                Assert.True(flash.PrepareForFlashing(config).Result.Success);
                var preparation = flash.PrepareForFlashing(config);
                Assert.True(preparation.Result.Success);
                Assert.Equal(6, preparation.FlashingSteps.Count);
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

        /// <summary>A unit running its application is unlocked and switched into its bootloader, whose security is then unlocked (27 61 the last request).</summary>
        [Fact]
        public void SecureLogonTakesAUnitFromItsApplicationIntoTheBootloader()
        {
            var requests = new List<byte[]>();
            using (var sim = new SimGtis5())
            {
                // The application reports a session status above 0xFFFF, the bootloader (after the programming session request, 10 02) 0x40; seeds are zero (unlocked).
                var comm = AdapterTests.Open(r => r[0] == 0x22 ? (requests.Any(q => q[0] == 0x10 && q[1] == 0x02) ? new byte[] { 0x62, 0xF1, 0x86, 0x40, 0, 0, 0 } : new byte[] { 0x62, 0xF1, 0x86, 1, 0, 0, 1 })
                    : r[0] == 0x27 ? new byte[] { 0x67, r[1], 0, 0, 0, 0 } : new byte[] { (byte)(r[0] + 0x40), r[1], 0, 0x32, 0x01, 0xF4 }, requests, sim.Dir);
                var result = (ECUFlashStateActionData)new ECUFlashSecureLogonState(new GTIS5DataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric), ProgressType.FromZeroTo0).ExecuteAction().Result;
                comm.CloseConnection();
                Assert.Equal(FlashServiceErrorCodes.NOERROR, result.Status);
                Assert.Equal(new byte[] { 0x27, 0x61 }, requests.Last());
            }
        }

        /// <summary>A download session of two data blocks, each in its own file, writes both blocks before the install step succeeds.</summary>
        [Fact]
        public void InstallWritesEveryDataBlockOfTheSession()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gtis5r8" + Guid.NewGuid().ToString("N"))).FullName;
            var requests = new List<byte[]>();
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) =>
            {
                requests.Add(r);
                return r[0] == 0x34 ? new byte[] { 0x74, 0x20, 0x00, 0x06 } : new byte[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0 };
            };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var comm = new GTIS5CommService(AppDomain.CurrentDomain.BaseDirectory, new List<ICommsConfiguration>
            {
                new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }),
            });
            try
            {
                Assert.True(comm.OpenConnection(new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN",
                    PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "GTIS5", SystemId = "GTIS5_LORNETIA" }, false).Result.IsSuccess);
                File.WriteAllText(Path.Combine(dir, "a.H3h"), ":020000040000FA\n:04100000DEADBEEFB4\n:00000001FF\n");
                File.WriteAllText(Path.Combine(dir, "b.H3h"), ":020000040000FA\n:0420000001020304D2\n:00000001FF\n");
                File.WriteAllText(Path.Combine(dir, "pkg.6972"), @"<ODX MODEL-VERSION=""2.0.1""><FLASH ID=""F""><SHORT-NAME>F</SHORT-NAME><ECU-MEMS><ECU-MEM ID=""M""><SHORT-NAME>M</SHORT-NAME><MEM>
<SESSIONS><SESSION ID=""S""><SHORT-NAME>APP</SHORT-NAME><EXPECTED-IDENTS><EXPECTED-IDENT ID=""E""><SHORT-NAME>Product_ID</SHORT-NAME><IDENT-VALUES><IDENT-VALUE TYPE=""A_ASCIISTRING"">GTIS5</IDENT-VALUE></IDENT-VALUES></EXPECTED-IDENT></EXPECTED-IDENTS>
<DATABLOCK-REFS><DATABLOCK-REF ID-REF=""B1""/><DATABLOCK-REF ID-REF=""B2""/></DATABLOCK-REFS></SESSION></SESSIONS>
<DATABLOCKS><DATABLOCK ID=""B1"" TYPE=""CODE""><SHORT-NAME>B1</SHORT-NAME><FLASHDATA-REF ID-REF=""D1""/></DATABLOCK><DATABLOCK ID=""B2"" TYPE=""DATA""><SHORT-NAME>B2</SHORT-NAME><FLASHDATA-REF ID-REF=""D2""/></DATABLOCK></DATABLOCKS>
<FLASHDATAS><FLASHDATA ID=""D1""><SHORT-NAME>D1</SHORT-NAME><DATAFILE LATEBOUND-DATAFILE=""false"">a.H3h</DATAFILE></FLASHDATA><FLASHDATA ID=""D2""><SHORT-NAME>D2</SHORT-NAME><DATAFILE LATEBOUND-DATAFILE=""false"">b.H3h</DATAFILE></FLASHDATA></FLASHDATAS>
</MEM></ECU-MEM></ECU-MEMS><ECU-MEM-CONNECTORS><ECU-MEM-CONNECTOR ID=""C""><SHORT-NAME>C</SHORT-NAME><SESSION-DESCS><SESSION-DESC DIRECTION=""4318""><SHORT-NAME>W</SHORT-NAME><SESSION-SNREF SHORT-NAME=""APP""/></SESSION-DESC></SESSION-DESCS></ECU-MEM-CONNECTOR></ECU-MEM-CONNECTORS></FLASH></ODX>");
                var flash = new Flash(new ECUFlashServiceContext(new Gtis5Vehicle(), comm, dir, null));
                var files = new List<string> { Path.Combine(dir, "pkg.6972"), Path.Combine(dir, "a.H3h"), Path.Combine(dir, "b.H3h") };
                Assert.True(flash.PrepareForFlashing(new ECUFlashConnectionConfig { FilesInFlashPackage = files }).Result.Success);
                var result = (ECUFlashStateActionData)flash.Install().ExecuteAction(new ECUFlashStateActionData()).Result;
                Assert.Equal(FlashServiceErrorCodes.NOERROR, result.Status);
                Assert.Equal(new[] { new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, new byte[] { 1, 2, 3, 4 } }, requests.Where(r => r[0] == 0x36).Select(r => r.Skip(2).ToArray()));
            }
            finally
            {
                comm.CloseConnection();
                RP1210ExplorerWrapper.Instance.Ecu = null;
            }
        }

        /// <summary>
        /// A unit on the adapter stand-in that answers every request of a reflash, except those starting with
        /// <paramref name="refused"/> (7F, conditions not correct); the flash service prepared with a one-block package.
        /// </summary>
        private static Flash Prepared(SimGtis5 sim, byte[] refused, List<IFlashingProgressEventArgs> failures, out GTIS5CommService comm)
        {
            var requests = new List<byte[]>();
            // The session status reads the application (above 0xFFFF) until the programming session (10 02) takes the unit into its bootloader (0x40).
            comm = AdapterTests.Open(r => r.Take(refused.Length).SequenceEqual(refused) ? new byte[] { 0x7F, r[0], 0x22 }
                : r[0] == 0x22 ? (requests.Any(q => q[0] == 0x10 && q[1] == 0x02) ? new byte[] { 0x62, 0xF1, 0x86, 0x40, 0, 0, 0 } : new byte[] { 0x62, 0xF1, 0x86, 1, 0, 0, 1 })
                : r[0] == 0x27 ? new byte[] { 0x67, r[1], 0, 0, 0, 0 } : r[0] == 0x34 ? new byte[] { 0x74, 0x20, 0x00, 0x06 }
                : new byte[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0, 0, 0x32, 0x01, 0xF4 }, requests, sim.Dir);
            File.WriteAllText(Path.Combine(sim.Dir, "app.H3h"), ":020000040000FA\n:04100000DEADBEEFB4\n:00000001FF\n");
            File.WriteAllText(Path.Combine(sim.Dir, "pkg.6972"), Odx);
            // The product as the connection service lists it from the shipped application metadata, with the identification the finish step reads.
            var vehicle = new ConnectionService(VCIDriverType.RP1210C, new ConnectionServiceResources
            {
                ApplicationMetadataService = new MetadataServices.Metadata.ApplicationMetadataService(sim.Dir), TranslationMetadataService = new MetadataServices.Metadata.TranslationMetadataService(sim.Dir)
            }).GetAllSupportedSystems(CommType.CAN).Single(s => s.Id == "GTIS5_LORNETIA");
            // The flash file reader is picked by a hidden system-type string (its key 17292), which the listed category is not; the test gives its placeholder.
            vehicle.Controller.SystemType = new Gtis5Vehicle().Controller.SystemType;
            var flash = new Flash(new ECUFlashServiceContext(vehicle, comm, sim.Dir, null));
            flash.ProgressChanged += (s, e) => { if (e.StepStatus == FlashingStateStatus.Failed) failures.Add(e); };
            Assert.True(flash.PrepareForFlashing(new ECUFlashConnectionConfig { FilesInFlashPackage = new List<string> { Path.Combine(sim.Dir, "pkg.6972"), Path.Combine(sim.Dir, "app.H3h") } }).Result.Success);
            return flash;
        }

        /// <summary>Each step of the chain, refused by the unit where it fails, reports Failed with its code and hands on to the finish step.</summary>
        [Theory]
        [InlineData(1, new byte[] { 0x27 }, FlashServiceErrorCodes.ERROR_ENABLING_SECURITY_ACCESS)]
        [InlineData(1, new byte[] { 0x10, 0x02 }, FlashServiceErrorCodes.ERROR_GOTO_BOOT_STATE)]
        [InlineData(2, new byte[] { 0x31, 0x01, 0xFF, 0x00 }, FlashServiceErrorCodes.EraseMemoryFailed)]
        [InlineData(3, new byte[] { 0x34 }, FlashServiceErrorCodes.FLASH_DATA_TRANSFER_FAILED)]
        [InlineData(4, new byte[] { 0x31, 0x01, 0xFF, 0x01 }, FlashServiceErrorCodes.ProgrammingDependenciesNotMet)]
        [InlineData(4, new byte[] { 0x11 }, FlashServiceErrorCodes.ECUResetNotSucceeded)]
        public void ARefusedStepFailsWithItsCodeIntoTheFinishStep(int step, byte[] refused, FlashServiceErrorCodes code)
        {
            var failures = new List<IFlashingProgressEventArgs>();
            using (var sim = new SimGtis5())
            {
                var states = Prepared(sim, refused, failures, out GTIS5CommService comm).States();
                try
                {
                    var result = (ECUFlashStateActionData)states[step].ExecuteAction(new ECUFlashStateActionData()).Result;
                    Assert.Equal(code, result.Status);
                    Assert.Same(states.Last(), states[step].NextState);
                    Assert.Equal((states[step].Description, code), (failures.Single().StateDescription, failures.Single().Data.Error));
                }
                finally { comm.CloseConnection(); }
            }
        }

        /// <summary>A transfer given a progress callback reports each packet sent, up to the whole image.</summary>
        [Fact]
        public void ATransferReportsItsProgress()
        {
            var progress = new List<ITransferSegmentsResultDataOM>();
            using (var sim = new SimGtis5())
            {
                var package = (GTIS5FlashPackageData)Prepared(sim, new byte[] { 0x99 }, new List<IFlashingProgressEventArgs>(), out GTIS5CommService comm).Install().FlashPackageData;
                try
                {
                    Assert.True(new GTIS5DataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric).TransferSegments(package, 2000, progress.Add).Result);
                    Assert.Equal((4d, 4d), (progress.Last().TotalDataSizeToTransfer, progress.Last().TransfferedSoFar));
                }
                finally { comm.CloseConnection(); }
            }
        }

        /// <summary>A unit that refuses the extended session fails the reflash in its first step; the finish step closes without a key cycle and hands that code to the screen.</summary>
        [Fact]
        public void AReflashRefusedAtInitializationReturnsThatStepsCode()
        {
            var failures = new List<IFlashingProgressEventArgs>();
            using (var sim = new SimGtis5())
            {
                var flash = Prepared(sim, new byte[] { 0x10, 0x03 }, failures, out GTIS5CommService comm);
                var result = (ECUFlashStateActionData)flash.Reflash(null).Result;
                Assert.Equal(FlashServiceErrorCodes.PreProgrammingConditionsNotMet, result.Status);
                Assert.Equal(flash.States()[0].Description, failures.Single().StateDescription);
                Assert.False(comm.IsConnected);
            }
        }

        /// <summary>After the steps succeeded, a key cycle that cannot resume the link (the adapter is lost) fails the finish step with its own code.</summary>
        [Fact]
        public void AKeyCycleThatCannotResumeTheLinkFailsTheFinishStep()
        {
            var failures = new List<IFlashingProgressEventArgs>();
            using (var sim = new SimGtis5())
            {
                var finish = Prepared(sim, new byte[] { 0x99 }, failures, out GTIS5CommService comm).States().Last();
                KeyCycleService.Instance.Initialize(new CommsGatewayRegistry());   // as the connection service does at start
                comm.CommServiceConnectionStatusChanged += (s, status) => { if (status == ECUConnectionStatus.BroadcastMode) RP1210ExplorerWrapper.Instance.Teardown(); };
                TextReader oldIn = Console.In;
                Console.SetIn(new StringReader("ok\nok\nok\n"));   // the technician confirms the key cycle
                try
                {
                    var result = (ECUFlashStateActionData)finish.ExecuteAction(new ECUFlashStateActionData()).Result;
                    Assert.Equal(FlashServiceErrorCodes.ErrorKeyOffTimeout, result.Status);
                    Assert.Equal((finish.Description, FlashServiceErrorCodes.ErrorKeyOffTimeout), (failures.Single().StateDescription, failures.Single().Data.Error));
                }
                finally
                {
                    Console.SetIn(oldIn);
                    RP1210ExplorerWrapper.Instance.Initialize(null);   // the adapter back for the next test
                }
            }
        }
    }
}
