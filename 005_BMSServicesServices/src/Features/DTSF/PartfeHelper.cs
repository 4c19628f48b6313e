using Common;
using System;
using System.Linq;

namespace BMSServices.Services.Features.DTSF
{
    /// <summary>
    /// Ids (routines, parameters, inputs), status mnemonics and input patterns of the cell-balancing
    /// test without a target voltage. The ids are those of the test's feature metadata.
    /// </summary>
    internal static class PartfeHelper
    {
        public const string Routine_BattBalNoTgtVolt = "Routine_BattBalNoTgtVolt", Routine_GetStsPollRslt_BalNoTgtVolt = "Routine_GetStsPollRslt_BalNoTgtVolt";
        public const string Routine_PassFail_BalNoTgtVolt = "Routine_PassFail_BalNoTgtVolt";
        public const string Routine_Parameter_ApproxVoltageLSB = "ApproxVoltageLSB", Routine_Parameter_ApproxVoltageMSB = "ApproxVoltageMSB", Routine_TestElementIndex = "TestElementIndex";
        /// <summary>The parameter that tells the module code of the pack.</summary>
        public const string ModuleCodeOfInterest = "ModuleCode";
        public const string OperatinStatusMnemonic_Running = "DT_STATUS_RUNNING", OperatinStatusMnemonic_Stopped = "DT_STATUS_STOPPED";
        public const string OperatinStatusMnemonic_xBadInputData = "DT_STATUS_BAD_INPUT_DATA", OperatinStatusMnemonic_xRoutineFailed = "DT_STATUS_ROUTINE_FAILED";

        public static class InputNames
        {
            public const string ApproximatedValue = "APPROXIMATEDVALUE", CellIndex = "CELLINDEX", Button_Start = "Button_Start", Button_Stop = "Button_Stop";
        }

        public static class ResultCodeMnemonic
        {
            public const string sOpResultPass = "DT_RESULT_PASS", sOpResultFail_Running = "DT_RESULT_FAIL_RUNNING", sOpResultFail_General = "DT_RESULT_FAIL";
        }

        public static class ValidationRegex
        {
            /// <summary>A voltage of at most 4 digits before and 4 after the decimal point.</summary>
            public const string TargetBatteryVoltageRegexBattBalNoTgtVolt = @"^\d{1,4}(\.\d{1,4})?$";
            /// <summary>A cell (test element) index of 1 to 3 digits.</summary>
            public const string FetTestElementRegexBattBalNoTgtVolt = @"^\d{1,3}$";
        }
    }

    /// <summary>
    /// Ids and status mnemonics of the cell-balancing test with a target voltage and the SOC tests.
    /// </summary>
    internal static class UtilityConstants
    {
        public const string DTSFInputId_ActualSOC = "ActualSOC", DTSFInputId_ManipulatedSOC = "ManipulatedSOC", DTSFInputId_SeqStart = "SeqStart", DTSFInputId_SeqStop = "SeqStop", DTSFInputId_TargetVoltage = "TARGETVOLTAGE";
        public const string OperatinStatusMnemonic_BatteryVoltageFaultPleaseInspect = "DT_STATUS_BATTERY_VOLTAGE_FAULT", OperatinStatusMnemonic_InProcess = "DT_STATUS_IN_PROCESS";
        public const string OperatinStatusMnemonic_Initializing = "DT_STATUS_INITIALIZING", OperatinStatusMnemonic_InvalidInput = "DT_STATUS_INVALID_INPUT", OperatinStatusMnemonic_NoFileCreated = "DT_STATUS_NO_FILE_CREATED";
        public const string OperatinStatusMnemonic_Processing = "DT_STATUS_PROCESSING", OperatinStatusMnemonic_TestFailed = "DT_STATUS_TEST_FAILED", OperatinStatusMnemonic_TestPassed = "DT_STATUS_TEST_PASSED", OperatinStatusMnemonic_Unknown = "DT_STATUS_UNKNOWN";
        public const string Parameter_CRStargetVolt = "CRStargetVolt", Parameter_SOC = "SOC", Parameter_manipulatedSOC = "manipulatedSOC", Parameter_targetVoltage = "targetVoltage", Parameter_targetVoltageHSorLS = "targetVoltageHSorLS";
        public const string Routine_Initialize = "Routine_Initialize", Routine_Result = "Routine_Result", Routine_Stop = "Routine_Stop";
        public const string inRecordingData = "inRecordingData", outRecordingComplete = "outRecordingComplete", outRecordingFail = "outRecordingFail";
    }

    /// <summary>Log texts of the isolation test.</summary>
    internal static class MessagePrefixes
    {
        public const string MPG_METHOD_ENTER = "Entering", MPG_METHOD_EXIT = "Exiting";
    }

    internal static class MessageSuffixes
    {
        public const string MSG_RET = "Returning";
    }

    internal static class HexConversion
    {
        /// <summary>The value's four bytes as hex text, in the given byte order (0x040E big-endian: "0000040E").</summary>
        public static string ConvertUint32ToHexBytesString(uint value, ByteOrder byteOrder)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian == (byteOrder == ByteOrder.BigEndian))
                Array.Reverse(bytes);
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }
    }
}

namespace Common
{
    /// <summary>Log texts of the BMS tests.</summary>
    internal static class Resource
    {
        public const string Entering = "Entering", Exiting = "Exiting", Exception = "Exception", xRoutineRun = "Routine run failed";
    }
}
