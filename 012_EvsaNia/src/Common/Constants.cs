/*
 * Holds only compile-time string constants shared across the application: dynamic tab type names,
 * two separate groups of tab and parameter identifiers, a relative manual path, bus labels, user
 * preference keys, and folder and file names. Because they are const, their values are copied into
 * every assembly that uses them at compile time, so changing a value means rebuilding those
 * assemblies as well. Comparisons see the string value, not the member name, and several members
 * share the same value.
 */
namespace EvsaNia.Common
{
    /// <summary>
    /// Holds no instance state. It isn't static, so it can still be instantiated, although no
    /// member needs an instance.
    /// </summary>
    public class Constants
    {
        #region  DynamicTabType Constant

        /// <summary>
        /// Name Value Type of DynamicTab
        /// </summary>
        public const string NameValueType = "NameValue";

        /// <summary>
        /// NameValueUnit Type of DynamicTab
        /// </summary>
        public const string NameValueUnitType = "NameValueUnit";

        /// <summary>
        /// Name Status Type of DynamicTab
        /// </summary>
        public const string NameStatusType = "NameStatus";

        /// <summary>
        /// NameRow Type of DynamicTab
        /// </summary>
        public const string NameRowType = "NameRow";

        /// <summary>
        /// Header Type of DynamicTab
        /// </summary>
        public const string NameHeader = "Header";

        /// <summary>
        /// NameValueStatus Type of DynamicTab
        /// </summary>
        public const string NameValueStatusType = "NameValueStatus";

        /// <summary>
        /// CustomUpDown Type of DynamicTab
        /// </summary>
        public const string CustomUpDownType = "CustomUpDown";
        /// <summary>
        /// Custom Label Button Type of DynamicTab To view NVH
        /// </summary>
        public const string NameButtonLabelType = "NameButtonStatus";

        /// <summary>
        /// Name Value Button
        /// </summary>
        public const string NameValueButtonToggleType = "NameValueButtonToggle";
        /// <summary>
        /// DynamicTab Name Value Text Button
        /// </summary>
        public const string NameValueTextButtonToggleType = "NameValueTextButtonToggle";

        /// <summary>
        /// DynamicTab Name Version Type
        /// </summary>
        public const string NameVersionType = "NameVersion";

        /// <summary>
        /// DynamicTab Name Control Button Type
        /// </summary>
        public const string NameValueButtonType = "NameValueButton";

        #endregion
        #region NorledorTabRID Constant
        /// <summary>
        /// Tab identifiers for the Norledor dynamic tabs.
        /// </summary>
        public const string NorledorCommissionTabId = "COMMISSIONING";
        /// <summary>
        /// Tab identifiers in this group are uppercase with no spaces, so "bmspack1" equals none of
        /// them under an ordinal, case-sensitive comparison.
        /// </summary>
        public const string NorledorBMSSystemTabId = "BMSSYSTEM";
        public const string NorledorBMSPACK1TabId = "BMSPACK1";
        public const string NorledorBMSPACK2TabId = "BMSPACK2";
        public const string NorledorDCDCConverterTabId = "DCDCCONVERTER";
        public const string NorledorDCFCTabId = "DCFC";
        public const string NorledorEM2TabId = "EM2";
        public const string NorledorONBoardChargerTabId = "ONBOARDCHARGER";
        public const string NorledorAccessortInvertersTabId = "ACCESSORTINVERTERS";
        #endregion

        #region NorledorParameterRID Constant
        /// <summary>
        /// Unlike most identifiers here, these first four parameter values contain spaces, such as
        /// "ACTIVE FAULTS". Trimming or removing spaces from an incoming key would stop it
        /// matching.
        /// </summary>
        public const string NorledorCommissionActiveFault = "ACTIVE FAULTS";
        public const string NorledorCommissionStatusFault = "STATUS VALUES";
        public const string NorledorCommissionStatusIndicator = "STATUS INDICATORS";
        public const string NorledorCommissionControlInput = "CONTROL INPUT";
        public const string NorledorDCDCShinryDCDCommand = "SHINRYDCDCCOMMAND";
        public const string NorledorDCDCShinryDCD2Command = "SHINRYDCDC2COMMAND";
        public const string NorledorDCDCShinryDCDCFeedback = "SHINRYDCDCFEEDBACK";
        public const string NorledorDCDCShinryDCDC2Feedback = "SHINRYDCDC2FEEDBACK";
        /// <summary>
        /// The value, not the member name, is what gets compared: this member holds INLETSTATUS, so
        /// a key built from the member name would not match.
        /// </summary>
        public const string NorledorDCFCIntelStatus = "INLETSTATUS";
        public const string NorledorDCFCRequest = "REQUESTS";
        public const string NorledorDCFCChargeFromVehical = "CHARGEFROMVEHICLE";
        public const string NorledorDCFCControlPilotStatus = "CONTROLPILOTSTATUS";
        public const string NorledorDCFCV2GCore = "V2GCORE";
        public const string NorledorDCFCV2GMaxCurrentLimit = "V2GEVMAXIMUMCURRENTLIMIT";
        public const string NorledorDCFCV2GTargetCurrent = "V2GEVTARGETCURRENT";
        public const string NorledorDCFCChargeToVehicle = "CHARGETOVEHICLE";
        public const string NorledorDCFCintelStatus2 = "INLETSTATUS2";
        public const string NorledorDCFCV2GSteam = "V2GSTATEM";
        public const string NorledorDCFCOutputStatus = "OUTPUTSTATUS";
        /// <summary>
        /// This value and the system software version below are both SOFTWAREVERSION, and the pack
        /// and system errors are both ERRORS. A switch can't list both members as separate cases,
        /// because duplicate case labels don't compile, and a dictionary keyed on these values
        /// would throw on the second Add.
        /// </summary>
        public const string NorledorBMSPACKSoftwareVersion = "SOFTWAREVERSION";
        public const string NorledorBMSPACKWarning = "WARNINGS";
        public const string NorledorBMSPACKErrors = "ERRORS";
        public const string NorledorBMSSystemSoftwareVersion = "SOFTWAREVERSION";
        public const string NorledorBMSSystemSOHParameter = "SOHPARAMETERS";
        public const string NorledorBMSSystemErrors = "ERRORS";
        public const string NorledorEM2Faults = "EM2FAULTS";
        public const string NorledorOnBoardChargerFaultFlag = "FAULTFLAG";
        public const string NorledorOnBoardChargerStatusFlag = "STATUSFLAG";
        public const string NorledorAccessoryAirCompressorFaultHVLP = "AIRCOMPRESSORFAULTSHVLP";
        public const string NorledorAccessoryACCompressorFaultHVLP = "ACCOMPRESSORFAULTSHVLP";
        public const string NorledorAccessoryPowerStrreingFaultHLVP = "POWERSTEERINGFAULTSHVLP";
        #endregion

        #region Norledor Diagnostics Guide
        /// <summary>
        /// Relative path in a verbatim string, so each backslash is kept as one character. It has
        /// no drive or root, so it resolves against whatever base it is combined with, or against
        /// the current directory if used as it is.
        /// </summary>
        public const string NorledorDianosticsGuide = @"ObvaNiaLtd\TorlalorServiceDiagnostics\Manuals\BES CM0904 EV104B - Errors And Actions.pdf";
        #endregion

        #region Ethernet Protocol Can Bus Flag
        /// <summary>
        /// Display-style labels that contain spaces, parentheses and an ampersand. Matching needs
        /// the exact text, including the absence of a space before each opening parenthesis.
        /// </summary>
        public const string SCMCAN1 = "SCM(CAN 1)";
        public const string PowerElectronicsAndBatteryCAN2 = "Power Electronics & Battery(CAN 2)";
        public const string AccessoriesCAN3 = "Accessories(CAN 3)";
        #endregion

        #region Galrotec Constant

        #region Galrotec Dynamic Constant
        /// <summary>
        /// Parameter identifiers for the Galrotec dynamic tabs.
        /// </summary>
        public const string GalrotecSSA = "SSA";
        /// <summary>
        /// SSA, SSB and VFDSPEED each appear again further down as temperature-monitor values, and
        /// SSA and SSB also appear as tab identifiers, so these members are interchangeable
        /// wherever only the value is compared.
        /// </summary>
        public const string GalrotecSSB = "SSB";
        public const string GalrotecVFDSpeed = "VFDSPEED";
        public const string GalrotecFCCFault = "FCCFAULT";
        public const string GalrotecFCCAlarm = "FCCALARM";
        /// <summary>
        /// Fault and alarm identifiers follow one pattern: SS, the side letter, an index from 1 to
        /// 3, then FAULT or ALARM. For example, side B with index 2 and an alarm gives SSB2ALARM.
        /// </summary>
        public const string GalrotecSSA1Fault = "SSA1FAULT";
        public const string GalrotecSSA1Alarm = "SSA1ALARM";
        public const string GalrotecSSB1Fault = "SSB1FAULT";
        public const string GalrotecSSB1Alarm = "SSB1ALARM";
        public const string GalrotecSSA2Fault = "SSA2FAULT";
        public const string GalrotecSSA2Alarm = "SSA2ALARM";
        public const string GalrotecSSB2Fault = "SSB2FAULT";
        public const string GalrotecSSB2Alarm = "SSB2ALARM";
        public const string GalrotecSSA3Fault = "SSA3FAULT";
        public const string GalrotecSSA3Alarm = "SSA3ALARM";
        public const string GalrotecSSB3Fault = "SSB3FAULT";
        public const string GalrotecSSB3Alarm = "SSB3ALARM";
        /// <summary>
        /// The values end in ASTR and BSTR; only these exact strings match.
        /// </summary>
        public const string GalrotecSTFCCReadyToConnectAStart = "STFCCREADYTOCONNECTASTR";
        public const string GalrotecSTFCCTeadyToConnectBStar = "STFCCREADYTOCONNECTBSTR";
        public const string GalrotecPreConditioningState = "PRECONDITIONINGSTATE";
        public const string GalrotecKeepWarmState = "KEEPWARMSTATE";
        public const string GalrotecSTFCCOK = "STFCCOK";
        public const string GalrotecStandByState = "STANDBYSTATE";
        public const string GalrotecTemperatureGraph = "TEMPERATUREGRAPH";
        public const string GalrotecFCCSection1 = "FCCDATA1";
        public const string GalrotecFCCSection2 = "FCCDATA2";

        /// <summary>
        /// FCPM identifiers combine a side and an index: SSA goes with A1 to A3, and SSB goes with
        /// B1 to B3. The status variants below append STATUS, so SSAFCPMA1 becomes SSAFCPMA1STATUS.
        /// </summary>
        public const string GalrotecSSAFCPMA1 = "SSAFCPMA1";
        public const string GalrotecSSBFCPMB1 = "SSBFCPMB1";
        public const string GalrotecSSAFCPMA2 = "SSAFCPMA2";
        public const string GalrotecSSBFCPMB2 = "SSBFCPMB2";
        public const string GalrotecSSAFCPMA3 = "SSAFCPMA3";
        public const string GalrotecSSBFCPMB3 = "SSBFCPMB3";

        public const string GalrotecSSAFCPMA1STATUS = "SSAFCPMA1STATUS";
        public const string GalrotecSSBFCPMB1STATUS = "SSBFCPMB1STATUS";
        public const string GalrotecSSAFCPMA2STATUS = "SSAFCPMA2STATUS";
        public const string GalrotecSSBFCPMB2STATUS = "SSBFCPMB2STATUS";
        public const string GalrotecSSAFCPMA3STATUS = "SSAFCPMA3STATUS";
        public const string GalrotecSSBFCPMB3STATUS = "SSBFCPMB3STATUS";
        /// <summary>
        /// Both graph values contain FCPMA, including the SSB one, so the side can't be read back
        /// from the letter that follows FCPM.
        /// </summary>
        public const string GalrotecSSAFCPMAGRAPH = "SSAFCPMAGRAPH";
        public const string GalrotecSSBFCPMAGRAPH = "SSBFCPMAGRAPH";
        /// <summary>
        /// FCC is a prefix of many other values here, such as FCCFAULT and FCCINFO, so a StartsWith
        /// or Contains test on it matches those values too. Only an equality test isolates it.
        /// </summary>
        public const string GalrotecFCC = "FCC";
        public const string GalrotecFCCInfo = "FCCINFO";
        public const string GalrotecFCCAB = "FCCAB";
        public const string GalrotecFCCSSA = "FCCSSA";
        public const string GalrotecFCCSSB = "FCCSSB";
        public const string GalrotecFccSafety = "FCCSAFETY";
        public const string GalrotecFccStatus = "FCCSTATUS";
        public const string GalrotecDigitalOutput = "FCCDIGITALOUTPUT";
        
        public const string GalrotecDigitalInput = "FCCDIGITALINPUT";
        /// <summary>
        /// The B-side values here start with FCMPB while the A-side values start with FCPMA, so
        /// changing the side letter in one value does not produce the other's key. For example,
        /// FCPMA1 with A changed to B is FCPMB1, which no member holds.
        /// </summary>
        public const string GalrotecFCMPB3 = "FCMPB3";
        public const string GalrotecFCMPB2 = "FCMPB2";
        public const string GalrotecFCMPB1 = "FCMPB1";
        public const string GalrotecFCPMA1 = "FCPMA1";
        public const string GalrotecFCPMA2 = "FCPMA2";
        public const string GalrotecFCPMA3 = "FCPMA3";
        public const string GalrotecFCCManualOutputControl = "FCCMANUALOUTPUTCONTROL";
        public const string GalrotecFCCStatusSafetyControl = "FCCSTATUSSAFETYCONTROL";
        public const string GalrotecFanPwmSpeedPowerControl = "FANPWMSPEEDPOWERCONTROL";
        /// <summary>
        /// The three temperature monitor members after this one carry no value of their own: each
        /// equals the value of an earlier member.
        /// </summary>
        public const string GalrotecTemperatureMonitorTab = "TEMPERATUREMONITOR";
        public const string GalrotecTemperatureMonitorSSA = "SSA";
        public const string GalrotecTemperatureMonitorVFDControl = "VFDSPEED";
        public const string GalrotecTemperatureMonitorSSB = "SSB";
        #endregion

        #region  Galrotec Dynamic Tab Constant
        /// <summary>
        /// Tab identifiers for Galrotec; SSA and SSB repeat parameter key values, so tab and
        /// parameter keys must not share one lookup.
        /// </summary>
        public const string GalrotecFCCStartUpTab = "FCCSTARTUP";
        /// <summary>
        /// ERROR is also a prefix of the ERRORS parameter value, so prefix matching across groups
        /// would confuse the two.
        /// </summary>
        public const string GalrotecServiceTab = "SERVICE";
        public const string GalrotecErrorTab = "ERROR";
        public const string GalrotecSSAGraphTab = "SSAGRAPH";
        public const string GalrotecSSBGraphTab = "SSBGRAPH";
        public const string GalrotecOCBTab = "OCB";
        public const string GalrotecFCCConfigurationTab = "FCCCONFIGURATION";
        public const string GalrotecSSATab = "SSA";
        public const string GalrotecSSBTab = "SSB";
        public const string GalrotecFCCSYSTEM = "FCCSYSTEM";
        public const string GalrotecFCPMDiagnostics = "FCPMDIAGNOSTICS";
        public const string GalrotecSystemDiagnostics = "SYSTEMDIAGNOSTICS";
        public const string GalrotecFCVM = "FCVM";
        public const string GalrotecDataLogging = "DATALOGGING";
        #endregion

        #region  OBC Status Crine
        /// <summary>
        /// Enable flags for sides A and B, for string and for battery. The member names spell out
        /// their values exactly, so either can be used to find the other.
        /// </summary>
        public const string GalrotecSSAOCBSTATUSSTRINGENABLE = "SSAOCBSTATUSSTRINGENABLE";
        public const string GalrotecSSBOCBSTATUSSTRINGENABLE = "SSBOCBSTATUSSTRINGENABLE";
        public const string GalrotecSSAOCBSTATUSBATTARYENABLE = "SSAOCBSTATUSBATTARYENABLE";
        public const string GalrotecSSBOCBSTATUSBATTARYENABLE = "SSBOCBSTATUSBATTARYENABLE";
        #endregion

        #region FCVM Constant

        #region FCVM constants to write
        /// <summary>
        /// Sixteen FCVM identifiers: a finger-status write and a cell-voltage value for each of A1
        /// to A3 and B1 to B3, plus four combined responses, listed out of positional order. The
        /// per-position values contain CELLVOTAGE while the combined responses contain CELLVOLTAGE,
        /// so building one from the other by substring replacement won't match.
        /// </summary>
        public const string GalrotecEFCVMFINGERSTATUSWRITEA3 = "EFCVMFINGERSTATUSWRITEA3";
        public const string GalrotecEFCVMFINGERSTATUSWRITEB3 = "EFCVMFINGERSTATUSWRITEB3";
        public const string GalrotecEFCVMCELLVOTAGEVALUESA3 = "EFCVMCELLVOTAGEVALUESA3";
        public const string GalrotecEFCVMFINGERSTATUSWRITEA1 = "EFCVMFINGERSTATUSWRITEA1";
        /// <summary>
        /// Each combined response covers one whole side, A1A2A3 or B1B2B3, in a single value.
        /// </summary>
        public const string GalrotecEFCVMFINGERSTATUSRESPONSEA1A2A3 = "EFCVMFINGERSTATUSRESPONSEA1A2A3";
        public const string GalrotecEFCVMCELLVOTAGEVALUESB3 = "EFCVMCELLVOTAGEVALUESB3";
        public const string GalrotecEFCVMCELLVOLTAGESRESPONSEB1B2B3 = "EFCVMCELLVOLTAGESRESPONSEB1B2B3";
        public const string GalrotecEFCVMCELLVOLTAGESRESPONSEA1A2A3 = "EFCVMCELLVOLTAGESRESPONSEA1A2A3";
        public const string GalrotecEFCVMFINGERSTATUSWRITEB2 = "EFCVMFINGERSTATUSWRITEB2";
        public const string GalrotecEFCVMFINGERSTATUSWRITEB1 = "EFCVMFINGERSTATUSWRITEB1";
        public const string GalrotecEFCVMCELLVOTAGEVALUESB1 = "EFCVMCELLVOTAGEVALUESB1";
        public const string GalrotecEFCVMFINGERSTATUSRESPONSEB1B2B3 = "EFCVMFINGERSTATUSRESPONSEB1B2B3";
        public const string GalrotecEFCVMFINGERSTATUSWRITEA2 = "EFCVMFINGERSTATUSWRITEA2";
        public const string GalrotecEFCVMCELLVOTAGEVALUESA1 = "EFCVMCELLVOTAGEVALUESA1";
        public const string GalrotecEFCVMCELLVOTAGEVALUESB2 = "EFCVMCELLVOTAGEVALUESB2";
        public const string GalrotecEFCVMCELLVOTAGEVALUESA2 = "EFCVMCELLVOTAGEVALUESA2";
        #endregion

        #endregion
        #endregion

        #region User Preferences Keys and Default Values

        /// <summary>
        /// Values differ from member names; for example, CollectLogsBrowsePathKey holds
        /// LogCollectorPreferedPath. The value is the key text, so changing it gives a different
        /// key, while renaming the member does not.
        /// </summary>
        public const string WorkOrderModeKey = "WorkOrderMode";
        public const string CollectLogsBrowsePathKey = "LogCollectorPreferedPath";
        public const string EULAPreferenceKey = "EULAcceptance";
        public const string LanguagePreferenceKey = "LanguageSetting";
        public const string UnitsPreferenceKey = "UnitsSystem";
        public const string AdapterSelectionPreferenceKey = "SelectedAdapter";

        /// <summary>
        /// A default value, not a key. It is a single string that contains a comma and a space.
        /// </summary>
        public const string DefaultAdapter = "INLINE7, USB";

        #endregion

        #region File/Directory
        /// <summary>
        /// Relative paths and bare names. Verbatim strings keep each backslash literal, and
        /// ImportExportDir gets the same result with an escaped double backslash.
        /// </summary>
        public const string ReleaseNotesPath = @"Torlalor Inc\TorlalorServiceDiagnostics\Content\ReleaseNotes";
        public const string ReleaseNotesFile = @"TorlalorServiceReleaseNotes.htm";
        public const string EvsaNia = "EvsaNia";
        /// <summary>
        /// GlobalData builds its folder paths from the same segment text written as literals, not
        /// from these members, so changing these folder names here does not move those paths.
        /// </summary>
        public const string ImportExportDir = "TorlalorDiagnosticsData\\LiveDataGroups";
        public const string LiveDataEngg = "LiveDataRecordingsEngineering";
        public const string LiveData = "LiveDataRecordings";
        public const string Metadata = "Metadata";
        public const string WorkDirectory = "Data";
        public const string TorlalorServiceDiagnostics = "TorlalorServiceDiagnostics";
        public const string AutomationId = "AutomationId";
        public const string ActivityLog = "ActivityLog";
        /// <summary>
        /// File name only; a folder has to be combined with it to reach the file.
        /// </summary>
        public const string ADTLogCollectorFile = "ADT_Collector.bat";
        #endregion
    }
}
