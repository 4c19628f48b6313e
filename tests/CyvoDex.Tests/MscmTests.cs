using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CyvoDex.Services;
using CyvoDex.Services.Comms;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using CyvoDex.Services.Features;
using EltaNia.Services;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using MetadataServices.Services;
using SimServices.Services.Comms;
using Xunit;

namespace CyvoDex.Tests
{
    /// <summary>An MSCM on the simulator, joined as the program joins it: its sim file, its system metadata, MSCMSystemService.</summary>
    public sealed class MscmSystem : IDisposable
    {
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mscm" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly MSCMSystemService System;
        public readonly MSCMDataService Data;

        public MscmSystem(params Action<SQLiteConnection>[] metadataSql)
        {
            // Demo mode's path: the shipped packed sim file in the working directory, as the installer places it.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_MSCM_Simulator.xml"), Path.Combine(Dir, "Template_SimFile_MSCM_Simulator.xml"));
            var metadata = new MetadataService(Dir, "MSCM", "MSCM");
            metadata.SystemMetadata.GetAllParameterIds();
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(Dir, "MSCM_Metadata.db")))
            {
                db.Open();
                foreach (var sql in metadataSql)
                    sql(db);
            }
            var comm = new UDSSimCommService(Dir, new List<ICommsConfiguration>());
            comm.SetMetadataService(metadata);
            var controller = new Controller { SystemType = "MSCM", SystemCategory = "MSCM", SystemId = "MSCM", CommType = CommType.Simulator };
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            System = new MSCMSystemService(comm, Dir, UnitGroup.UnitGroupMetric);
            Assert.True(System.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            Data = new MSCMDataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric);
            Data.Initialize();
        }

        private static Action<SQLiteConnection> Sql(string sql, params object[] values) => db =>
        {
            using (var command = new SQLiteCommand(sql, db))
            {
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        };

        public static Action<SQLiteConnection> Feature(string id, string json) => Sql("INSERT OR REPLACE INTO Features VALUES (@p0, @p1)", id, json);

        public static Action<SQLiteConnection> Parameter(string id, string type, string more = "") =>
            Sql("INSERT OR REPLACE INTO Parameters VALUES (@p0, @p1, 0, 0, NULL)", id, $"{{\"Id\":\"{id}\",\"NameMnemonic\":\"{id}\",\"DataType\":\"{type}\"{more}}}");

        public void Dispose() => Directory.Delete(Dir, true);
    }

    public class MscmTests
    {
        [Fact]
        public void FactoryRejectsAFeatureTheMscmDoesNotServe()
        {
            using (var mscm = new MscmSystem())
                Assert.Throws<ArgumentException>(() => mscm.System.GetFeatureService("WORKORDER"));
        }

        [Fact]
        public void DataplateKeepsOnlyTheParametersThatRead()
        {
            using (var mscm = new MscmSystem())
            {
                var plate = ((DataplateService)mscm.System.GetFeatureService("DATAPLATE")).ReadDataplate();
                Assert.Equal(("ECMSN", "SN-0001"), (plate.Single().ID, plate.Single().DisplayValue));
            }
        }

        [Fact]
        public void FaultsTakeSpnFmiFromTheEcuAndTheFirstOccurrenceFromFreezeFrameOne()
        {
            using (var mscm = new MscmSystem())
            {
                var faults = ((MSCMDTCService)mscm.System.GetFeatureService("FAULTS")).ReadDTCs();
                Assert.Equal(("P1A2B", "110", "0", "2024-01-01"), (faults[0].Id, faults[0].SPN, faults[0].FMI, faults[0].First_Occurrence));
                Assert.Equal(("1044", "7", "1"), (faults[1].Id, faults[1].SPN, faults[1].FMI));
            }
        }

        [Fact]
        public void SpeedCalibrationIsCompatibleOnlyWithTheCalibrationsOfTheControllersPartNumber()
        {
            using (var mscm = new MscmSystem())
            {
                int Check(Dictionary<string, string> p) => mscm.Data.CheckCalibrationCompatibility(p).ErrorCode;
                Assert.Equal((int)Status.Success, Check(new Dictionary<string, string> { { "SpeedDataPartNumber", "DRMSCMSoftWareVersion" } }));
                Assert.Equal((int)ErrorCodes.CalibratonIncompatible, Check(new Dictionary<string, string> { { "SpeedDataPartNumber", "RR5MSCMSoftWareVersion" } }));
                Assert.Equal((int)ErrorCodes.CalibrationNotFound, Check(new Dictionary<string, string>()));
            }
        }

        [Fact]
        public void HardwarePartNumberShorterThanItsFieldIsRefused()
        {
            using (var mscm = new MscmSystem())
            {
                mscm.Data.Read("HardwarePartNumber", ReadWriteFlags.None);
                Assert.Equal(BlockingRuleType.InvalidInput, mscm.Data.CanWrite("HardwarePartNumber", "HW-1").BlockingRuleType);
                Assert.False(mscm.Data.CanWrite("HardwarePartNumber", "HW-0000002").IsBlocking);
            }
        }

        [Fact]
        public void ScmOverrideGridHasARowPerOverrideAndTheSendButtonIsBound()
        {
            const string id = "SelreBex.Services.Features.DTSF.SolmezaSCMOverride";
            using (var mscm = new MscmSystem())
            {
                var scm = ((IDTSFContainerService)mscm.System.GetFeatureService("DIAGNOSTICSTESTS")).GetService(id);
                Console.SetIn(new StringReader("\n")); // the screen shows one notice (OK)
                var inputs = scm.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs;
                scm.Shutdown();
                Assert.Equal(36, inputs.OfType<DTSFGRidInput>().Single().Items.Count);
                // A refreshed reading (as the monitor brings it) shows in its row; a monitor pass still running after Shutdown
                // may bring the unit's reading back in between, so the refresh is given again until the row shows it.
                Assert.True(inputs.OfType<DTSFGRidInput>().Single().Items[0].TryGetAttachedPropertyValue("OverrideParameter", out CyvoDex.Services.Features.DTSF.ModifiedOverrideValue row));
                Assert.Equal("5", row.DisplayValue);
                Assert.True(System.Threading.SpinWait.SpinUntil(() => { ((Parameter)row.ParameterValue1).DisplayValue = "9"; return row.DisplayValue == "9"; }, 5000));
                Assert.NotNull(inputs.OfType<DTSFArrayInput>().Single().Elements.Single().PerformActionCommand);
            }
        }

        [Fact]
        public void FnpElementsTakeTheVinPatternAndTheirAdjustabilityFromMetadata()
        {
            using (var mscm = new MscmSystem())
            {
                // The tree shows the unit's VIN, visible and not adjustable, with the VIN's value pattern.
                var tree = ((MSCMFnPService)mscm.System.GetFeatureService("FNP")).BuildTree().Cast<EltaNia.Models.Feature.FnPElement>().ToDictionary(e => e.Parameter.ID);
                Assert.Equal((@"\w+$", false, true, "1ABC"), (tree["VIN"].ValueValidationRegex, tree["VIN"].Adjustable, tree["VIN"].IsVisible, tree["VIN"].Parameter.DisplayValue));
                // Demo mode (CommType Sim) offers no adjustment, whatever the metadata says (MAX_SPEED's says adjustable).
                Assert.Equal((@"^-?[0-9]*\.?[0-9]*$", false), (tree["MAX_SPEED"].ValueValidationRegex, tree["MAX_SPEED"].Adjustable));
            }
        }

        [Fact]
        public void FnpShowsAnMscmSpecificParameterWorkedOutFromItsReadExpression()
        {
            // No shipped product has an MSCM-specific (NSS_) value: this one and an FnP listing it are the test's own.
            using (var mscm = new MscmSystem(MscmSystem.Feature("FNP", "{\"Id\":\"FNP\",\"Parameters\":[\"NSS_LIMIT\"],\"Elements\":[{\"DID\":\"NSS_LIMIT\",\"Adjustable\":true}]}"),
                MscmSystem.Parameter("NSS_LIMIT", "DOUBLE", ",\"ReadExp\":{\"Exp\":\"42\",\"ExpParameters\":{}}")))
            {
                var limit = ((MSCMFnPService)mscm.System.GetFeatureService("FNP")).BuildTree().Cast<EltaNia.Models.Feature.FnPElement>().Single();
                Assert.Equal(("NSS_LIMIT", "42"), (limit.Parameter.ID, limit.Parameter.DisplayValue));
            }
        }

        [Fact]
        public void FnpOfAnMscmOnTheAutonomousPlatformHidesItsDemAddress()
        {
            // No shipped MSCM lists its platform type or DEM address in its FnP: the FnP and the two parameters are the test's own
            // (the platform type on the sim's PartNumber, which no shipped MSCM row names), in the system's own metadata file.
            using (var mscm = new MscmSystem(MscmSystem.Feature("FNP", "{\"Id\":\"FNP\",\"Elements\":[{\"DID\":\"PartNumber\",\"DisplayValue\":true},{\"DID\":\"DEMAddress\",\"DisplayValue\":true}],\"Parameters\":[\"PartNumber\",\"DEMAddress\"]}"),
                MscmSystem.Parameter("PartNumber", "STRING", ",\"NameMnemonic\":\"PlatformType\",\"BitLength\":160"), MscmSystem.Parameter("DEMAddress", "UINT8", ",\"BitLength\":8")))
            {
                string autonomous = mscm.System.CommService.MetadataService.TranslationMetadata.Get("AutonomousPlatform", MetadataServices.Metadata.TargetMetadataType.UI);
                mscm.System.CommService.Write(new Dictionary<string, Common.Models.ParameterValue> { { "PartNumber", new Common.Models.ParameterValue { Id = "PartNumber", Type = ValueDataType.STRING, Value = autonomous } } });
                Assert.Equal("PartNumber", Assert.Single(((MSCMFnPService)mscm.System.GetFeatureService("FNP")).BuildTree()).Parameter.ID);
            }
        }
    }

    /// <summary>The adapter stand-in and the console the screens' notices read are one for the process: these tests run alone.</summary>
    [CollectionDefinition("Adapter", DisableParallelization = true)]
    public class AdapterCollection { }

    /// <summary>The MSCM comm service on the adapter stand-in, as the program opens it for a live module.</summary>
    [Collection("Adapter")] // the adapter stand-in is one for the process
    public class MscmCommTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mscmcomm" + Guid.NewGuid().ToString("N"))).FullName;
        private MSCMCommService comm;

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Ecu = null;
        }

        [Fact]
        public void AFieldReadAgainIsTakenFromTheReplyKeptForItsDid()
        {
            new MetadataService(dir, "MSCM", "MSCM").SystemMetadata.GetAllParameterIds();
            Open();
            Assert.Equal(7L, Convert.ToInt64(comm.Read("S4910-01", false).Value));
            Assert.Equal(7L, Convert.ToInt64(comm.Read("S4910-01", true)?.Value));   // a field named apart from its DID, from the reply kept
        }

        [Fact]
        public void LiveFaultSpnAndFmiAreTakenFromTheThreeDtcBytes()
        {
            new MetadataService(dir, "MSCM", "MSCM").SystemMetadata.GetAllParameterIds();
            Open();
            var dtc = comm.ReadDTCs(0xFF).Single();
            // SPN 0x1A1A | (0x20 << 11) and FMI 3 from the third byte.
            Assert.Equal((0x11A1Au, (byte)3), (dtc.SPN, dtc.FMI));
        }

        [Fact]
        public void LiveFaultCountIsTakenFromItsExtendedDataRecord()
        {
            new MetadataService(dir, "MSCM", "MSCM").SystemMetadata.GetAllParameterIds();
            Open();
            var ecu = RP1210ExplorerWrapper.Instance.Ecu;
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x19 && r[1] == 0x06 ? new byte[] { 0x59, 0x06, 0x1A, 0x1A, 0x23, 0x09, 0x01, 5 } : ecu(id, r);
            Assert.Equal(5, comm.ReadDTCExtendedDataRecordByDTCNumber(comm.ReadDTCs(0xFF).Single()).DTCCount);
        }

        [Fact]
        public void AnEnumOverrideRefusedByItsLimitsIsSentAtTheModuleValue()
        {
            var write = SendScmOverride(8, (status, row) =>
            {
                status.SelectedOption = status.Options[1]; // On
                row.Items.SelectedOption = row.Items.Options.Single(o => o.Index == 9); // above Max: refused
            });
            // Status On with the module's value 7.
            Assert.Equal(new byte[] { 0x2E, 0x49, 0x10, 7, 1 }, write);
        }

        [Fact]
        public void AnOverrideTurnedOffAfterItsValueChangedIsSentWithStatusOff()
        {
            var write = SendScmOverride(9, (status, row) =>
            {
                status.SelectedOption = status.Options[1]; // On
                row.Items.SelectedOption = row.Items.Options.Single(o => o.Index == 9);
                status.SelectedOption = status.Options[2]; // Off
            });
            // The new value with status Off.
            Assert.Equal(new byte[] { 0x2E, 0x49, 0x10, 9, 2 }, write);
        }

        [Fact]
        public void AnOverrideTheModuleRefusesIsReportedFailed()
        {
            var shown = new StringWriter();
            var console = Console.Out;
            Console.SetOut(shown);   // the screens' notices
            try { SendScmOverride(9, (status, row) => status.SelectedOption = status.Options[1], refused: true); }
            finally { Console.SetOut(console); }
            Assert.Contains("RSC_MessageBox3072", shown.ToString());   // the failure notice (untranslated here), not the success one
            Assert.DoesNotContain("SendToSCMSuccessful", shown.ToString());
        }

        [Fact]
        public void OverridesThatCannotBeSentAreReportedFailed()
        {
            // Two rows on one DID, both turned On: no write can be built for them.
            var shown = new StringWriter();
            var console = Console.Out;
            Console.SetOut(shown);
            try { Assert.Null(SendScmOverride(9, (status, row) => status.SelectedOption = status.Options[1], secondRowOnTheDid: true)); }
            finally { Console.SetOut(console); }
            Assert.Contains("RSC_MessageBox3072", shown.ToString());
            Assert.DoesNotContain("SendToSCMSuccessful", shown.ToString());
        }

        [Fact]
        public void AnEnumOverrideWhoseModuleValueHasNoNameIsSentAtTheModuleValue()
        {
            // The module's 7 is none of the row's enumerations (6, 9): the row is shown, and status On sends 7.
            Assert.Equal(new byte[] { 0x2E, 0x49, 0x10, 7, 1 }, SendScmOverride(9, (status, row) => status.SelectedOption = status.Options[1], low: 6));
        }

        [Fact]
        public void ATwelveBitOverrideIsSentWhole()
        {
            // 300 (0x12C) on a 12-bit parameter takes two value bytes.
            Assert.Equal(new byte[] { 0x2E, 0x49, 0x10, 0x01, 0x2C, 1 }, SendScmOverride(400, (status, row) =>
            {
                status.SelectedOption = status.Options[1];
                row.Items.SelectedOption = row.Items.Options.Single(o => o.Index == 300);
            }, low: 300, bits: 12));
        }

        /// <summary>The SCM override screen on the live module: one enum row (module value 7), edited, then sent; gives the write sent, or null when none.</summary>
        /// <param name="secondRowOnTheDid">A second row on the same DID, its status turned On.</param>
        private byte[] SendScmOverride(int max, Action<DTSFDropdownInput, CyvoDex.Services.Features.DTSF.ModifiedOverrideValue> edit, bool refused = false, int low = 7, bool secondRowOnTheDid = false, int bits = 8)
        {
            const string id = "SelreBex.Services.Features.DTSF.SolmezaSCMOverride";
            new MetadataService(dir, "MSCM", "MSCM").SystemMetadata.GetAllParameterIds();
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(dir, "MSCM_Metadata.db")))
            {
                db.Open();
                foreach (var rowId in secondRowOnTheDid ? new[] { "S4910-01.1.1", "S4910-02.1.1" } : new[] { "S4910-01.1.1" })
                    MscmSystem.Parameter(rowId, "ENUM", ",\"DID\":\"4910\",\"BitLength\":" + bits + ",\"ScalarMultiplier\":1,\"Max\":" + max + ",\"Enumerations\":[{\"Key\":" + low + ",\"Mnemonic\":\"LOW\"},{\"Key\":9,\"Mnemonic\":\"HIGH\"}]")(db);
            }
            Open();
            var writes = new System.Collections.Concurrent.ConcurrentQueue<byte[]>();
            var ecu = RP1210ExplorerWrapper.Instance.Ecu;
            RP1210ExplorerWrapper.Instance.Ecu = (i, r) => { if (r[0] == 0x2E) writes.Enqueue(r); return refused && r[0] == 0x2E ? new byte[] { 0x7F, 0x2E, 0x31 } : ecu(i, r); };
            var system = new MSCMSystemService(comm, dir, UnitGroup.UnitGroupMetric);
            system.OpenService(new Controller(), new Dictionary<string, ICommService>());
            var scm = ((IDTSFContainerService)system.GetFeatureService("DIAGNOSTICSTESTS")).GetService(id);
            Console.SetIn(new StringReader("\n\n\n\n\n\n")); // the notices (OK)
            var inputs = scm.ReadInitialState().Sections.OfType<DTSFInputSection>().Single().Inputs;
            var item = inputs.OfType<DTSFGRidInput>().Single().Items.Single(e => e.TryGetAttachedPropertyValue("OverrideParameter", out CyvoDex.Services.Features.DTSF.ModifiedOverrideValue v) && v.ParameterValue1.ID == "S4910-01.1.1");
            item.TryGetAttachedPropertyValue("OverrideStatus", out DTSFDropdownInput status);
            item.TryGetAttachedPropertyValue("OverrideParameter", out CyvoDex.Services.Features.DTSF.ModifiedOverrideValue row);
            edit(status, row);
            if (secondRowOnTheDid)
            {
                inputs.OfType<DTSFGRidInput>().Single().Items.Single(e => e.TryGetAttachedPropertyValue("OverrideParameter", out CyvoDex.Services.Features.DTSF.ModifiedOverrideValue v) && v.ParameterValue1.ID == "S4910-02.1.1")
                    .TryGetAttachedPropertyValue("OverrideStatus", out DTSFDropdownInput secondStatus);
                secondStatus.SelectedOption = secondStatus.Options[1];
            }
            inputs.OfType<DTSFArrayInput>().Single().Elements.Single().PerformActionCommand.Execute(null);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => row.Text == null, 10000));
            scm.Shutdown();
            return writes.SingleOrDefault();
        }

        private void Open()
        {
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], 7 } : r[0] == 0x19 ? new byte[] { 0x59, 0x02, 0xFF, 0x1A, 0x1A, 0x23, 0x09 } : new[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0 };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new MSCMCommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            Assert.True(comm.OpenConnection(new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "MSCM", SystemId = "MSCM", SystemType = "MSCM" }).Result.IsSuccess);
        }
    }
}
