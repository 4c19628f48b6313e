/*
 * Gathers string and integer constants used across the feature: a tooltip sentence and a
 * translation key, the operand prefix and operator strings of MLS expressions, grid column names
 * of mux fault data, and identifiers grouped as DTs and SFs. All members are compile-time
 * constants except the tooltip sentence. That one is a static readonly field, so it is read at run
 * time rather than copied into the code that uses it.
 */
using Applications.Core;
using BaseServices.Services;

namespace RalviNex.Models
{
    /// <summary>
    /// Holds no state and cannot be instantiated; the nested classes group identifiers by kind, so
    /// callers write TELMERIOConstants.DTs.HeaterControlTest and similar.
    /// </summary>
    internal static class TELMERIOConstants
    {
        /// <summary>
        /// The tooltip sentence itself, shown beside the connected image, rather than a key to be
        /// translated like FnPTooltipTextReadFailedParam.
        /// </summary>
        public static readonly string FnPTooltipTextConnectedToImage = "This connected image indicates that the ECU can support both standard Fast over Internet Transfer (FnP) and the Torlalor encrypted FnP, or eFnP.";

        /// <summary> Constant for EC level7 Profile Value
        /// </summary>
        public const int MultiLayerSecurityOEMLocked = 23;

        /// <summary> Constant for Master level Profile Value
        /// </summary>
        public const int MultiLayerSecurityMasterLocked = 16855298;

        /// <summary>Prefix of the parameter operands of an MLS expression; FnP shows the expression with these operators.</summary>
        public const string MLS_Mnemonic = "MLS_";
        /// <summary>
        /// Each operator has a space on both sides, so operands joined with them read as MLS_A +
        /// MLS_B without extra spacing.
        /// </summary>
        public const string FnPOperatorPlus = " + ", FnPOperatorMinus = " - ", FnPOperatorMultiply = " * ", FnPOperatorDivide = " / ";
        /// <summary>Translation key of the tooltip of a parameter whose read failed ({0}: its name).</summary>
        public const string FnPTooltipTextReadFailedParam = "FnPTooltipTextReadFailedParam";
        /// <summary>Grid columns of the mux fault data; the battery device logs parameter.</summary>
        public const string EcmRealTime = nameof(EltaNia.Models.Feature.DTSF.GridItem.EcmRealTime), MuxComponentOrDataParam = nameof(EltaNia.Models.Feature.DTSF.GridItem.MuxComponentOrDataParam), Input_Id = "inputId";
        /// <summary>
        /// The nameof columns above follow the GridItem property names and stop compiling if those
        /// are renamed, while inputId and this value are fixed literals.
        /// </summary>
        public const string PT_BATT_DEV_LOGS = "PT_BATT_DEV_LOGS";
       

        /// <summary>
        /// Display patterns and folder names; the key-on and minute patterns give hours six places,
        /// so totals far beyond 24 hours fit.
        /// </summary>
        internal static class CommanConstants
        {
            /// <summary> Key On Time display format
            /// </summary>
            public const string KeyOnTimeDisplayFormat = "HHHHHH:MM:SS";

            /// <summary> ECM Real time Display Format
            /// </summary>
            public const string EcmRealTimeDisplayFormat = "DD-MMM-YYYY HH:MM:SS";

            /// <summary> Unit Min display format
            /// </summary>
            public const string UnitMinDisplayFormat = "HHHHHH:MM";

            /// <summary> Torlalor Service Diagnostics Folder Name
            /// </summary>
            public const string FolderTorlalorServiceDiagnostics = "TorlalorServiceDiagnostics";

            /// <summary> Torlalor Diagnostic Data Folder Name
            /// </summary>
            public const string FolderTorlalorDiagnosticsData = "TorlalorDiagnosticsData";
        }
        /// <summary>
        /// Test identifiers, each prefixed DT_; the string value, not the member name, is the
        /// identifier, and several values omit the Test suffix.
        /// </summary>
        internal static class DTs
        {
            /// <summary> J1939 Data Link Control Test
            /// </summary>
            public const string J1939DataLinkControlTest = "DT_J1939DataLinkControlTest";

            /// <summary> Heater Control Test
            /// </summary>
            public const string HeaterControlTest = "DT_HeaterControlTest";

            /// <summary> Coolant Heater Reset Test
            /// </summary>
            public const string CoolantHeaterResetTest = "DT_CoolantHeaterReset";

            /// <summary> Battery Refrigerant Compressor Override Test
            /// </summary>
            public const string BatteryRefrigerantCompressorOverrideTest = "DT_BatteryRefrigerantCompressorOverride";

            /// <summary> Thermal Management Test
            /// </summary>
            public const string ThermalManagementTest = "DT_ThermalManagementTest";

            /// <summary>   Gets the cooling fans control test. </summary>
            public const string CoolingFansControlTest = "DT_CoolingFansControlTest";

            /// <summary>   Gets the setup dynamometer test. </summary>
            public const string SetupForDynamometerTest = "DT_SetupForDynamometer";
        }
        /// <summary>
        /// Identifiers prefixed SF_; as with DTs, changing a value changes the identifier, while
        /// renaming a member does not.
        /// </summary>
        internal static class SFs
        {
            /// <summary>
            /// SAE J1939 Powertrain Control 
            /// </summary>
            public const string SaeJ1939PowerTrainControl = "SF_SAEJ1939PowertrainControl";

            /// <summary>
            /// Battery Packs Energy Throughput
            /// </summary>
            public const string BatteryPacksEnergyThroughput = "SF_BatteryPacksEnergyThroughput";

            /// <summary>
            /// Battery Pack Logs
            /// </summary>
            public const string BatteryPackLogs = "SF_BatteryPackLogs";

            /// <summary>
            /// Sae J1939 Mux Fault Data
            /// </summary>
            public const string SaeJ1939MuxFaultData = "SF_SAEJ1939MuxFaultData";

            /// <summary>
            /// RealTime Clock
            /// </summary>
            public const string RealTimeClock = "SF_RealTimeClock";

            /// <summary>
            /// Charge Session History
            /// </summary>
            public const string ChargeSessionHistory = "SF_ChargeSessionHistory";

            /// <summary>
            /// SCM Data Extraction
            /// </summary>
            public const string SCMDataExtraction = "SF_SCMDataExtraction";

            /// <summary>
            /// Battery Pack Isolation Reset
            /// </summary>
            public const string BatteryPackIsolationReset = "SF_BatteryPackIsolationReset";
        }
    }
}
