using System;
using System.Collections.Generic;
using System.Linq;
using BaseServices.Models;
using Common;
using RalviNex.Services;
using Xunit;

namespace RalviNex.Tests
{
    public class TelmerioTests
    {
        [Fact]
        public void DtcsAreReadFromTheControllerAndClearIsLockedWithoutOdxAccess()
        {
            using (var sim = new TelmerioSim(TelmerioSim.Feature("DTCs", "{\"Id\":\"DTCs\",\"StatusMask\":255,\"DTC\":[],\"DTCStatus\":[]}")))
            {
                var dtc = new OTISDTCService(sim.Data, sim.Metadata);
                Assert.Equal("110", Assert.Single(dtc.ReadDTCs()).SPN);   // the sim file's fault
                Assert.False(dtc.IsClearDTCLocked());
            }
        }

        [Fact]
        public void ADemoFaultsSnapshotIsItsFirstOccurrenceRecord()
        {
            using (var sim = new TelmerioSim(TelmerioSim.Feature("DTCs", "{\"Id\":\"DTCs\",\"StatusMask\":255,\"DTC\":[],\"DTCStatus\":[]}")))
            {
                // The snapshot window shows a record's values as the first occurrence only for record 1.
                Assert.Equal(1, new OTISDTCService(sim.Data, sim.Metadata).ReadDTCs().First().DataRecords.Single().RecordId);
            }
        }
    
        // The controller supports the MLS passwords BA_YOPE (Master, 1) and TECHNICIAN_PRIVILEGED (Adjustment, 3), numbered as the settings panel sets them,
        // and has none enabled; this enables its master password (the id of its enabled list is under a hidden name).
        static void EnableMasterPassword(TelmerioSim sim)
        {
            var enabled = new Common.Models.ParameterValue("PUIEJgveK", ValueDataType.Collection, null);
            enabled.Elements.Add(new Common.Models.ParameterValue("e1", ValueDataType.INT32, "1"));
            sim.Comm.Write("PUIEJgveK", new Common.Models.ParameterValue("PUIEJgveK", ValueDataType.Collection, enabled) { Elements = enabled.Elements });
        }

        [Fact]
        public void EnabledVehiclePasswordLocksServiceAccessUntilUnlocked()
        {
            using (var sim = new TelmerioSim(TelmerioSim.Feature("DTCs", "{\"Id\":\"DTCs\",\"StatusMask\":255,\"DTC\":[],\"DTCStatus\":[]}")))
            {
                EnableMasterPassword(sim);
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                var mls = new CyveVo.Services.OTISMLSService(sim.Data, sim.Metadata);
                Assert.Equal(new List<SecurityDomain> { SecurityDomain.BA_YOPE, SecurityDomain.TECHNICIAN_PRIVILEGED }, mls.GetSupportedPasswordList());
                Assert.Equal(SecurityDomain.Vehicle, Assert.Single(mls.GetEnablePasswordList()));
                Assert.Equal(SecurityDomain.Vehicle, Assert.Single(mls.GetLockedToolSecurityDomains()));
                Assert.True(new OTISDTCService(sim.Data, sim.Metadata).IsClearDTCLocked());
                Assert.False(sim.Data.AccessTo(SecurityDomain.TestData));
            }
        }
    
        [Fact]
        public void LiveDataIsReadAndAControlledWriteNeedsControlAccess()
        {
            var speed = TelmerioSim.Parameter("MAX_SPEED", "UINT8");
            using (var sim = new TelmerioSim(speed))
            {
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                Assert.Equal(90d, Convert.ToDouble(sim.Data.Read("MAX_SPEED", ReadWriteFlags.None, true).RawValue.Value));
                Assert.True(string.IsNullOrEmpty(sim.Data.Write("MAX_SPEED", 100, ReadWriteFlags.AccessControl)));
                Assert.Equal(100d, Convert.ToDouble(sim.Data.Read("MAX_SPEED", ReadWriteFlags.None, true).RawValue.Value));
            }
            using (var sim = new TelmerioSim(speed))
            {
                EnableMasterPassword(sim);
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                sim.Data.Read("MAX_SPEED", ReadWriteFlags.None, true);
                var blocked = sim.Data.WriteEx("MAX_SPEED", 100, ReadWriteFlags.AccessControl);
                Assert.Equal(Status.TIS_RULE_BLOCK, blocked.OperationStatus);
                Assert.Equal(127, blocked.ErrorCode);
            }
        }
    
        [Fact]
        public void ANonStandardParameterIsWrittenThroughItsStandardOne()
        {
            // Shown from MAX_SPEED (its read expression), written to MAX_SPEED (its write expression, which reads nothing first).
            using (var sim = new TelmerioSim(TelmerioSim.Parameter("MAX_SPEED", "UINT8"), TelmerioSim.Parameter("NonStdPrefixSPEED", "UINT8",
                ",\"ReadExp\":{\"Exp\":\"A\",\"ExpParameters\":{\"A\":\"MAX_SPEED\"}},\"WriteExp\":{\"Exp\":\"write by std: MAX_SPEED\",\"ExpParameters\":{}}")))
            {
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                Assert.True(string.IsNullOrEmpty(sim.Data.Write("NonStdPrefixSPEED", 80, ReadWriteFlags.None)));
                Assert.Equal("80", sim.Comm.Read("MAX_SPEED").Value.ToString());
            }
        }

        [Fact]
        public void AnFnPWriteOfANonStandardParameterWhoseStandardWriteFailsIsListedAsFailed()
        {
            // Written through MIN_SPEED, which the controller does not answer; the FnP screen writes its adjustments as one dictionary.
            using (var sim = new TelmerioSim(TelmerioSim.Parameter("MIN_SPEED", "UINT8"), TelmerioSim.Parameter("NonStdPrefixSPEED", "UINT8",
                ",\"WriteExp\":{\"Exp\":\"write by std: MIN_SPEED\",\"ExpParameters\":{}}")))
            {
                Assert.Equal(new[] { "NonStdPrefixSPEED" }, sim.Data.Write(new Dictionary<string, object> { ["NonStdPrefixSPEED"] = 80 }, ReadWriteFlags.None));
            }
        }

        // A row of the Rules table: the rule's JSON under its type, as GetRule reads it.
        static Action<System.Data.SQLite.SQLiteConnection> Rule(string id, string type, string access, string more) => TelmerioSim.Sql("INSERT INTO Rules (ID, Metadata, Name, Enabled) VALUES (@p0, @p1, @p0, 1)", id,
            Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = type, Rule = $"{{\"Id\":\"{id}\",\"Type\":\"{type}\",\"RuleAccessType\":\"{access}\"{more}}}" }));

        [Theory]
        [InlineData(1, true)]
        [InlineData(0, false)]
        public void WriteModeRuleBlocksWhileTheManualOverrideIsOn(int manualOverride, bool blocking)
        {
            // The rule's enabling parameter (here the unit's IDLE_SHUTDOWN flag) set, and the unit's manual override (268435456) as given.
            using (var sim = new TelmerioSim(TelmerioSim.Parameter("IDLE_SHUTDOWN", "UINT8", ",\"Rules\":[\"2068\"]"), Rule("2068", "ComplexRule", "Read", ",\"ParameterId\":\"IDLE_SHUTDOWN\"")))
            {
                foreach (var value in new[] { ("IDLE_SHUTDOWN", 1), ("268435456", manualOverride) })
                    sim.Comm.Write(value.Item1, new Common.Models.ParameterValue((byte[])null) { Id = value.Item1, Type = ValueDataType.UINT8, Value = value.Item2.ToString() });
                var result = new Rules.TELMERIOComplexRuleEvaluator(sim.Data).Evaluate(new EltaNia.Models.Rules.ComplexRule { Id = "2068", ParameterId = "IDLE_SHUTDOWN" }, ReadWriteFlags.None);
                Assert.Equal(blocking, result.IsBlocking);
                if (blocking) Assert.Equal((BlockingRuleType.Security, "2068"), (result.BlockingRuleType, result.BlockingRuleID));
                // As a READ rule of IDLE_SHUTDOWN it hides the parameter on the FnP screen only while it blocks.
                Assert.Equal(blocking, sim.Data.CheckReadRules("IDLE_SHUTDOWN").IsBlocking);
            }
        }

        [Fact]
        public void MultiLayerSecurityRuleBlocksWhenTheTelmerioModeReadHoldsNoList()
        {
            using (var sim = new TelmerioSim())
                Assert.True(new Rules.TELMERIOComplexRuleEvaluator(new MlsModeAnsweredPlain(sim)).Evaluate(new EltaNia.Models.Rules.ComplexRule { Id = "2076", ParameterId = "276862753" }, ReadWriteFlags.None).IsBlocking);
        }

        /// <summary>The TELMERIO data service of a unit that answers its TELMERIO MLS mode (276862753) with a plain 0, no element list.</summary>
        private sealed class MlsModeAnsweredPlain : TELMERIODataService
        {
            public MlsModeAnsweredPlain(TelmerioSim sim) : base(sim.Comm, sim.Metadata, UnitGroup.UnitGroupMetric, new EltaNia.Services.AcceleraSystemMetadataService(sim.Dir, sim.Metadata)) { }
            public override IParameter Read(string id, ReadWriteFlags flags, bool updateCache = true) => id != "276862753" ? base.Read(id, flags, updateCache)
                : new Parameter(null) { RawValue = new Common.Models.ParameterValue((byte[])null) { Id = id, Type = ValueDataType.UINT8, Value = "0" }, ReadStatus = new Common.Models.ReadWriteStatus { Status = Status.Success } };
        }

        [Fact]
        public void AServiceRuleAfterANonBlockingComplexOneStillBlocksTheWrite()
        {
            using (var sim = new TelmerioSim(TelmerioSim.Parameter("IDLE_SHUTDOWN", "UINT8", ",\"Rules\":[\"2068\",\"LOCKED\"]"),
                Rule("2068", "ComplexRule", "Service", ",\"ParameterId\":\"IDLE_SHUTDOWN\""), Rule("LOCKED", "SimpleRule", "Service", ",\"DependencyParameterId\":\"268435456\",\"Operator\":\"Equal\",\"OperandType\":\"FixedValue\",\"Operand\":\"0\"")))
            {
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                var result = sim.Data.CheckWriteRules("IDLE_SHUTDOWN");
                Assert.Equal((true, "LOCKED"), (result.IsBlocking, result.BlockingRuleID));
            }
        }

        [Fact]
        public void AServiceRuleWhoseEvaluationFailsBlocksTheWrite()
        {
            // The dependency names a TIS, which this unit's metadata (no supported TIS list) cannot check.
            using (var sim = new TelmerioSim(TelmerioSim.Parameter("IDLE_SHUTDOWN", "UINT8", ",\"Rules\":[\"LOCKED\"]"), TelmerioSim.Parameter("268435456", "UINT8", ",\"UsesTIS\":[{\"ID\":1}]"),
                Rule("LOCKED", "SimpleRule", "Service", ",\"DependencyParameterId\":\"268435456\",\"Operator\":\"Equal\",\"OperandType\":\"FixedValue\",\"Operand\":\"0\"")))
            {
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                var result = sim.Data.CheckWriteRules("IDLE_SHUTDOWN");
                Assert.Equal((true, "LOCKED"), (result.IsBlocking, result.BlockingRuleID));
            }
        }

        [Fact]
        public void AnFnPParameterLockedByARuleShowsItsDependencyValueInTheTooltip()
        {
            using (var sim = new TelmerioSim(TelmerioSim.Feature("FNP", "{\"Id\":\"FNP\",\"Parameters\":[\"IDLE_SHUTDOWN\"],\"Elements\":[{\"DID\":\"IDLE_SHUTDOWN\",\"Adjustable\":true}]}"),
                TelmerioSim.Parameter("IDLE_SHUTDOWN", "UINT8", ",\"Rules\":[\"LOCKED\"]"),
                Rule("LOCKED", "SimpleRule", "Service", ",\"DependencyParameterId\":\"268435456\",\"Operator\":\"Equal\",\"OperandType\":\"FixedValue\",\"Operand\":\"0\"")))
            {
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                var fnp = (TELMERIOFnPService)new RalviNex.Factory.TELMERIOFeatureServiceFactory(sim.Dir).Get("Flash n Program", sim.Data, sim.Metadata);
                var element = (EltaNia.Models.Feature.FnPElement)fnp.BuildTree().Single();
                Assert.EndsWith(": 0", element.ToolTip);
            }
        }

        [Theory]
        [InlineData("@0473.0461", true, Status.CALIBRATION_COMPATIBILITY_CHECK_FAILED_NOT_FLASH)]          // the unit's main software family differs
        [InlineData("@0185.0185", true, Status.CALIBRATION_COMPATIBILITY_CHECK_FAILED_NOT_FLASH)]          // that unread, its calibration part number differs
        [InlineData(null, true, Status.CALIBRATION_COMPATIBILITY_CHECK_NOT_IMPLEMENTED)]                    // neither read
        [InlineData("@0473.0461", false, Status.CALIBRATION_COMPATIBILITY_CHECK_NO_INFORMATION_AVAILABLE)] // the calibration names no validity area
        public void ACalibrationTheUnitsPartNumberDoesNotMatchIsRefused(string unitPartNumber, bool validityArea, Status code)
        {
            // The unit answers both (PN-1); only the one its metadata defines is read.
            using (var sim = new TelmerioSim(unitPartNumber == null ? new Action<System.Data.SQLite.SQLiteConnection>[0] : new[] { TelmerioSim.Parameter(unitPartNumber, "STRING") }))
            {
                var check = new Dictionary<string, string> { ["PartNumber"] = "PN-2" };
                if (validityArea) check["SWLevel.validityArea"] = "PN-2";
                var result = (EltaNia.Services.ECUCalibration.CalibrationCompatibilityCheckResultOM)sim.Data.CheckCalibrationCompatibility(check);
                Assert.Equal((int)code, result.ErrorCode);
                if (code == Status.CALIBRATION_COMPATIBILITY_CHECK_FAILED_NOT_FLASH) Assert.Equal("PN-1", result.CalibrationCompatibilityCheckFailedParameters["SWLevel.validityArea"]);   // the unit's own value is shown
            }
        }

        [Fact]
        public void AnFnPValueAboveALimitRuleShowsTheLimitInTheTooltip()
        {
            using (var sim = new TelmerioSim(TelmerioSim.Feature("FNP", "{\"Id\":\"FNP\",\"Parameters\":[\"MAX_SPEED\"],\"Elements\":[{\"DID\":\"MAX_SPEED\",\"Adjustable\":true}]}"),
                TelmerioSim.Parameter("MAX_SPEED", "UINT8", ",\"Rules\":[\"LO\",\"HI\"]"),
                Rule("LO", "LimitRule", "ALWAYS", ",\"LimitType\":\"Low\",\"OperandType\":\"Constant\",\"Operand\":\"10\""),
                Rule("HI", "LimitRule", "ALWAYS", ",\"LimitType\":\"High\",\"OperandType\":\"Constant\",\"Operand\":\"100\"")))
            {
                var fnp = (TELMERIOFnPService)new RalviNex.Factory.TELMERIOFeatureServiceFactory(sim.Dir).Get("Flash n Program", sim.Data, sim.Metadata);
                var element = (EltaNia.Models.Feature.FnPElement)fnp.BuildTree().Single();
                element.ECMValue = "110";
                Assert.EndsWith("100", element.ToolTip);
            }
        }
    }
}
