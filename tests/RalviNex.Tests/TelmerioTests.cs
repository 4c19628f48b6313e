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
                Assert.Equal(8, dtc.ReadDTCs().Count);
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
    
        // The controller's supported and enabled MLS passwords (ids under hidden names), numbered as the settings panel sets them: BA_YOPE (Master, 1), TECHNICIAN_PRIVILEGED (Adjustment, 3).
        static object[] Passwords(params int[] enabled) => new object[] {
            TelmerioSim.Parameter("j8ZZEJSJy", "Collection"), TelmerioSim.Parameter("PUIEJgveK", "Collection"), "<P ID=\"j8ZZEJSJy\" T=\"Collection\"><Elements><P ID=\"s1\" T=\"INT32\" V=\"1\" /><P ID=\"s2\" T=\"INT32\" V=\"3\" /></Elements></P>" +
            "<P ID=\"PUIEJgveK\" T=\"Collection\"><Elements>" + string.Concat(enabled.Select(e => $"<P ID=\"e{e}\" T=\"INT32\" V=\"{e}\" />")) + "</Elements></P>" };

        [Fact]
        public void EnabledVehiclePasswordLocksServiceAccessUntilUnlocked()
        {
            using (var sim = new TelmerioSim(Passwords(1).Append(TelmerioSim.Feature("DTCs", "{\"Id\":\"DTCs\",\"StatusMask\":255,\"DTC\":[],\"DTCStatus\":[]}")).ToArray()))
            {
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                var mls = new CyveVo.Services.OTISMLSService(sim.Data, sim.Metadata);
                Assert.Equal(new List<SecurityDomain> { SecurityDomain.BA_YOPE, SecurityDomain.TECHNICIAN_PRIVILEGED }, mls.GetSupportedPasswordList());
                Assert.Equal(SecurityDomain.Vehicle, Assert.Single(mls.GetEnablePasswordList()));
                Assert.Equal(SecurityDomain.Vehicle, Assert.Single(mls.GetLockedToolSecurityDomains()));
                Assert.True(new OTISDTCService(sim.Data, sim.Metadata).IsClearDTCLocked());
                Assert.False(sim.Data.AccessTo(SecurityDomain.TestData));
                // The connection dialog opens such a unit read-only on the master-lock code.
                var system = new TELMERIOSystemService(sim.Comm, sim.Dir, sim.Dir, UnitGroup.UnitGroupMetric);
                Assert.Equal(16855298, system.OpenService(sim.Comm.Controller, null).ClientSpecificErrorCode);
            }
        }
    
        [Fact]
        public void LiveDataIsReadAndAControlledWriteNeedsControlAccess()
        {
            object[] speed = { TelmerioSim.Parameter("MAX_SPEED", "UINT8"), "<P ID=\"MAX_SPEED\" T=\"UINT8\" V=\"90\" />" };
            using (var sim = new TelmerioSim(Passwords().Concat(speed).ToArray()))
            {
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                Assert.Equal(90d, Convert.ToDouble(sim.Data.Read("MAX_SPEED", ReadWriteFlags.None, true).RawValue.Value));
                Assert.True(string.IsNullOrEmpty(sim.Data.Write("MAX_SPEED", 100, ReadWriteFlags.AccessControl)));
                Assert.Equal(100d, Convert.ToDouble(sim.Data.Read("MAX_SPEED", ReadWriteFlags.None, true).RawValue.Value));
            }
            using (var sim = new TelmerioSim(Passwords(1).Concat(speed).ToArray()))
            {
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
            object[] setup = { TelmerioSim.Parameter("MAX_SPEED", "UINT8"), "<P ID=\"MAX_SPEED\" T=\"UINT8\" V=\"90\" />", TelmerioSim.Parameter("NonStdPrefixSPEED", "UINT8",
                ",\"ReadExp\":{\"Exp\":\"A\",\"ExpParameters\":{\"A\":\"MAX_SPEED\"}},\"WriteExp\":{\"Exp\":\"write by std: MAX_SPEED\",\"ExpParameters\":{}}") };
            using (var sim = new TelmerioSim(Passwords().Concat(setup).ToArray()))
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
        static object Rule(string id, string type, string access, string more) => TelmerioSim.Sql("INSERT INTO Rules (ID, Metadata, Name, Enabled) VALUES (@p0, @p1, @p0, 1)", id,
            Newtonsoft.Json.JsonConvert.SerializeObject(new { Type = type, Rule = $"{{\"Id\":\"{id}\",\"Type\":\"{type}\",\"RuleAccessType\":\"{access}\"{more}}}" }));

        [Theory]
        [InlineData(1, true)]
        [InlineData(0, false)]
        public void WriteModeRuleBlocksWhileTheManualOverrideIsOn(int manualOverride, bool blocking)
        {
            using (var sim = new TelmerioSim(TelmerioSim.Parameter("268435456", "UINT8"), TelmerioSim.Parameter("MIN_MAX", "UINT8", ",\"Rules\":[\"2068\"]"),
                Rule("2068", "ComplexRule", "Read", ",\"ParameterId\":\"MIN_MAX\""),
                $"<P ID=\"268435456\" T=\"UINT8\" V=\"{manualOverride}\" />", "<P ID=\"MIN_MAX\" T=\"UINT8\" V=\"1\" />"))
            {
                var result = new Rules.TELMERIOComplexRuleEvaluator(sim.Data).Evaluate(new EltaNia.Models.Rules.ComplexRule { Id = "2068", ParameterId = "MIN_MAX" }, ReadWriteFlags.None);
                Assert.Equal(blocking, result.IsBlocking);
                if (blocking) Assert.Equal((BlockingRuleType.Security, "2068"), (result.BlockingRuleType, result.BlockingRuleID));
                // As a READ rule of MIN_MAX it hides the parameter on the FnP screen only while it blocks.
                Assert.Equal(blocking, sim.Data.CheckReadRules("MIN_MAX").IsBlocking);
            }
        }

        [Fact]
        public void AServiceRuleAfterANonBlockingComplexOneStillBlocksTheWrite()
        {
            using (var sim = new TelmerioSim(Passwords().Concat(new[] { TelmerioSim.Parameter("268435456", "UINT8"), TelmerioSim.Parameter("MIN_MAX", "UINT8", ",\"Rules\":[\"2068\",\"LOCKED\"]"),
                Rule("2068", "ComplexRule", "Service", ",\"ParameterId\":\"MIN_MAX\""), Rule("LOCKED", "SimpleRule", "Service", ",\"DependencyParameterId\":\"268435456\",\"Operator\":\"Equal\",\"OperandType\":\"FixedValue\",\"Operand\":\"0\""),
                "<P ID=\"268435456\" T=\"UINT8\" V=\"0\" />", "<P ID=\"MIN_MAX\" T=\"UINT8\" V=\"1\" />" }).ToArray()))
            {
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                var result = sim.Data.CheckWriteRules("MIN_MAX");
                Assert.Equal((true, "LOCKED"), (result.IsBlocking, result.BlockingRuleID));
            }
        }

        [Fact]
        public void AnFnPParameterLockedByARuleShowsItsDependencyValueInTheTooltip()
        {
            using (var sim = new TelmerioSim(Passwords().Concat(new[] { TelmerioSim.Feature("FNP", "{\"Id\":\"FNP\",\"Parameters\":[\"MIN_MAX\"],\"Elements\":[{\"DID\":\"MIN_MAX\",\"Adjustable\":true}]}"),
                TelmerioSim.Parameter("268435456", "UINT8"), TelmerioSim.Parameter("MIN_MAX", "UINT8", ",\"Rules\":[\"LOCKED\"]"),
                Rule("LOCKED", "SimpleRule", "Service", ",\"DependencyParameterId\":\"268435456\",\"Operator\":\"Equal\",\"OperandType\":\"FixedValue\",\"Operand\":\"0\""),
                "<P ID=\"268435456\" T=\"UINT8\" V=\"0\" />", "<P ID=\"MIN_MAX\" T=\"UINT8\" V=\"1\" />" }).ToArray()))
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
            using (var sim = new TelmerioSim(unitPartNumber == null ? new object[0] : new object[] { TelmerioSim.Parameter(unitPartNumber, "STRING"), $"<P ID=\"{unitPartNumber}\" T=\"STRING\" V=\"PN-1\" />" }))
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
                TelmerioSim.Parameter("MAX_SPEED", "UINT8", ",\"Rules\":[\"LO\",\"HI\"]"), "<P ID=\"MAX_SPEED\" T=\"UINT8\" V=\"90\" />",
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
