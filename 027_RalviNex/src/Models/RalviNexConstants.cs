// Names this part reads: log texts, argument type names,
// parameter, routine and translation ids (each its own name, unless another part names the key) and small helpers of the part.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace RalviNex
{
    /// <summary>Constants of this part; DiagnosticAPIs registers the CAN repeater gateway under Connection.CanGatewayId.Default.</summary>
    public static class Constants
    {
        public static class Connection
        {
            public static class CanGatewayId
            {
                public const string Default = "CANRepeater";
            }
        }

        internal const string BOOLEAN_TYPE_NAME = "BOOLEAN_TYPE_NAME";
        internal const string CALMETADATA_ECUCRASHOPTIONALPARAMETER = "CALMETADATA_ECUCRASHOPTIONALPARAMETER";
        internal const string CANCELLATIONTOKEN = "CANCELLATIONTOKEN";
        internal const string COMPATIBILITYCHECKPARAMETER_OPTIONALPARAMETERIDENTIFIER = "COMPATIBILITYCHECKPARAMETER_OPTIONALPARAMETERIDENTIFIER";
        internal const string EnteringMethod = "EnteringMethod";
        internal const string ExceptionThrownWithMsg = "ExceptionThrownWithMsg";
        internal const string ExitingMethod = "ExitingMethod";
        internal const string KEYEND_CYCLETIME = "KEYEND_CYCLETIME";
        internal const string KEYSTART_CYCLETIME = "KEYSTART_CYCLETIME";
        internal const string METHOD_END = "METHOD_END";
        internal const string METHOD_START = "METHOD_START";
        internal const string NonStdPrefix = "NonStdPrefix";
        internal const string PARAMETER_TYPE_NAME = "PARAMETER_TYPE_NAME";
        internal const string PRIMARY_EXCEPTION_MSG = "PRIMARY_EXCEPTION_MSG";
        internal const string READWRITEFLAGS = "READWRITEFLAGS";
        internal const string ROUTINE_MAX_FRAMERATE = "ROUTINE_MAX_FRAMERATE";
        internal const string STRING_TYPE_NAME = "STRING_TYPE_NAME";
        internal const string SecurityInfoKey = "MLSList";
        internal const string TYPE_BOOL = "TYPE_BOOL";
        internal const string TYPE_DICTIONARY_STRING_T = "TYPE_DICTIONARY_STRING_T";
        internal const string TYPE_STRING = "TYPE_STRING";
        internal const string XML_DETAIL_LONG = "XML_DETAIL_LONG";
        internal const string XML_DETAIL_MEDIUM = "XML_DETAIL_MEDIUM";
        internal const string XML_DETAIL_SHORT = "XML_DETAIL_SHORT";
    }

    internal static class TELMERIOSystem
    {
        internal static class WorkOrder
        {
            internal const string DateFormat = "yyyyMMdd_HHmmss";
        }
    }

    internal enum SnrType { MSnR, OSnR }

    internal enum PersistenceType : short { NON_VOLATILE, VOLATILE }

    /// <summary>Connection outcomes of the system service: a required enabled password is the master-lock code the connection dialog opens read-only.</summary>
    internal enum DiagAppErrorCodes { SUCCESS, SECURITY_ACCESS_DENIED, ENABLE_PASSWORD_REQD = RalviNex.Models.TELMERIOConstants.MultiLayerSecurityMasterLocked }

    internal enum CommandNames { DisableCommunication, SetCANRepeater }

    internal static class CommandNamesExtensions
    {
        /// <summary>The command's name as the comm service's command metadata keys it.</summary>
        internal static string GetCommandName(this CommandNames command) => command.ToString();
    }

    internal static class DIDDataIdentifiers
    {
        internal const string BOOTMODEETHPIPELINE_INTERFACE_ENABLE_2BAH = "BOOTMODEETHPIPELINE_INTERFACE_ENABLE_2BAH";

        /// <summary>The parameter id a data identifier is read by.</summary>
        internal static string GetDescriptionForIdentifier(string identifier) => identifier;
    }

    internal static class CustomExceptionHandler
    {
        internal static string EnterMsg() => "Entry";

        internal static string ExitMsg() => "Exit";
    }

    /// <summary>Hidden-string accessor: returns its key as text (no decoding).</summary>
    internal static class StringDecryptor
    {
        internal static string Decrypt(int key) => key.ToString();
    }

    internal static class Utility
    {
        /// <summary>Name of the calling method.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetMethodName() => new StackFrame(1).GetMethod()?.Name ?? string.Empty;

        /// <summary>"Assembly.Class" of the caller.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetClassName()
        {
            Type type = new StackFrame(1).GetMethod()?.DeclaringType;
            return type == null ? "." : type.Assembly.GetName().Name + "." + type.Name;
        }
    }

    internal static class Resources
    {
        internal const string ARGS_ELEMENTID = "ARGS_ELEMENTID";
        internal const string ARGS_PARAMETER = "ARGS_PARAMETER";
        internal const string BOOL_TYPE = "BOOL_TYPE";
        internal const string CoolantHeaterResetPulseDuration = "CoolantHeaterResetPulseDuration";
        internal const string CoolantHeaterResetTestService = "CoolantHeaterResetTestService";
        internal const string CoolingFanOneTestCommand = "CoolingFanOneTestCommand";
        internal const string CoolingFanTwoTestCommand = "CoolingFanTwoTestCommand";
        internal const string CoolingFansControlTestService = "CoolingFansControlTestService";
        internal const string EnteringMethod = "EnteringMethod";
        internal const string ExitingMethod = "ExitingMethod";
        internal const string HeaterControlTestService = "HeaterControlTestService";
        internal const string HeaterEnvGeneratorOneTestCommand = "HEATERENVGENERATORONETESTCOMMAND";
        internal const string HeaterEnvGeneratorTwoTestCommand = "HEATERENVGENERATORTWOTESTCOMMAND";
        internal const string InputMetadata = "InputMetadata";
        internal const string LOG_ENTERTYPE = "LOG_ENTERTYPE";
        internal const string LOG_LEAVINGTYPE = "LOG_LEAVINGTYPE";
        internal const string PARAMETER_TYPE = "PARAMETER_TYPE";
        internal const string STRING_TYPE = "STRING_TYPE";
        internal const string SectionMetadata = "SectionMetadata";
    }

    internal static class GeneralConstants
    {
        internal const string AtReturnOf = "AtReturnOf";
        internal const string DTSFGRidInputType = "DTSFGRidInputType";
        internal const string DTSFInputMetadataType = "DTSFInputMetadataType";
        internal const string DTSFInputType = "DTSFInputType";
        internal const string Dictionary_String_ListParameterValue = "Dictionary_String_ListParameterValue";
        internal const string EnterMethod = "EnterMethod";
        internal const string IParameterType = "IParameterType";
        internal const string InputMetadata = "InputMetadata";
        internal const string ListParameterValueType = "ListParameterValueType";
        internal const string StringType = "StringType";
    }

    internal static class Res
    {
        internal const string ControllerName = "ControllerName";
        internal const string ControllerType = "ControllerType";
        internal const string Entry = "Entry";
        internal const string Exit = "Exit";
        internal const string ExitFail = "ExitFail";
        internal const string Feature = "Feature";
        internal const string GetSupportedFeatures = "GetSupportedFeatures";
        internal const string GotoExtendedDiagnosticSession = "GotoExtendedDiagnosticSession";
        internal const string OnCommsServiceConnectionStatusChanged = "OnCommsServiceConnectionStatusChanged";
        internal const string OpenService = "OpenService";
        internal const string ReadyToTransfer = "ReadyToTransfer";
        internal const string ReturnBoolType = "ReturnBoolType";
        internal const string ReturnGroupType = "ReturnGroupType";
        internal const string ReturnType = "ReturnType";
        internal const string ReturnWOType = "ReturnWOType";
        internal const string StatusName = "StatusName";
        internal const string StatusType = "StatusType";
        internal const string SubSystemCommServiceName = "SubSystemCommServiceName";
        internal const string SubSystemCommServiceType = "SubSystemCommServiceType";
        internal const string TELMERIO = "TELMERIO";
        internal const string TELMERIOSystemService = "TELMERIOSystemService";
        internal const string TELMERIOUnitKey = "TELMERIOUnitKey";
    }

    internal static class LogHeader
    {
        internal const string OnEntry = "OnEntry";
        internal const string OnExit = "OnExit";
    }

    internal static class clsVariables
    {
        internal const string cnCaptureValTCR = "cnCaptureValTCR";
        internal const string cnReadValTCR = "cnReadValTCR";
        internal const string cnDEVELOPMENT_INFO = "cnDEVELOPMENT_INFO";
        internal const string cnTELMERIOCommsGatewayService = "cnTELMERIOCommsGatewayService";
    }

    internal static class LogMessageIDs
    {
        internal const string ERROR_UNKNOWN_EXCEPTION = "ERROR_UNKNOWN_EXCEPTION";
        internal const string METHOD_ENTRY_IDENTIFIER = "METHOD_ENTRY_IDENTIFIER";
        internal const string METHOD_EXIT_IDENTIFIER = "METHOD_EXIT_IDENTIFIER";
        internal const string WARN_EXCEPTION_IN_FUNCTION = "WARN_EXCEPTION_IN_FUNCTION";
    }

    internal static class LogTextConstants
    {
        internal const string Entry = "Entry";
        internal const string Exit = "Exit";
    }

    internal static class TranslationCodes
    {
        internal const string MSGID_WIZ_PAGE_MSG__CLEAR_SAVE = "MSGID_WIZ_PAGE_MSG__CLEAR_SAVE";
        internal const string MSGID_WIZ_PAGE_MSG__ERASING_MEMORY = "MSGID_WIZ_PAGE_MSG__ERASING_MEMORY";
        internal const string MSGID_WIZ_PAGE_MSG__INSTALLING_CAL = "MSGID_WIZ_PAGE_MSG__INSTALLING_CAL";
        internal const string MSGID_WIZ_PAGE_MSG__INSTALL_FINISHED = "MSGID_WIZ_PAGE_MSG__INSTALL_FINISHED";
        internal const string MSGID_WIZ_PAGE_MSG__PARAM_SAVE = "MSGID_WIZ_PAGE_MSG__PARAM_SAVE";
        internal const string MSGID_WIZ_PAGE_MSG__PREPARING = "MSGID_WIZ_PAGE_MSG__PREPARING";
        internal const string MSGID_WIZ_PAGE_MSG__RESTORING_SETTINGS = "MSGID_WIZ_PAGE_MSG__RESTORING_SETTINGS";
        internal const string MSGID_WIZ_PAGE_MSG__VERIFYING = "MSGID_WIZ_PAGE_MSG__VERIFYING";
    }

    internal static class CoreConstants
    {
        internal const string DatalinkControlBlockedDevices = "DatalinkControlBlockedDevices";
        internal const string DatalinkControlRoutine = "DatalinkControlRoutine";
        internal const string DatalinkControlSupportedDevices = "DatalinkControlSupportedDevices";
        internal const string InputParameter_bDLC_1 = "InputParameter_bDLC_1";
        internal const string InputParameter_bDLC_2 = "InputParameter_bDLC_2";
        internal const string InputParameter_bDLC_3 = "InputParameter_bDLC_3";
        internal const string InputParameter_bDLC_4 = "InputParameter_bDLC_4";
    }

    internal static class TranslationConstants
    {
        internal const string EcmRealtimeGridHeader = "EcmRealtimeGridHeader";
        internal const string GridInput = "GridInput";
        internal const string KeyOnTimeGridHeader = "KeyOnTimeGridHeader";
        internal const string MuxComponentOrDataParamGridHeader = "MuxComponentOrDataParamGridHeader";
        internal const string StatusGridHeader = "StatusGridHeader";
    }

    internal static class ParameterGUIDs
    {
        internal const string Assembly_Num_2 = "Assembly_Num_2";
        internal const string Customer_Unit_Number = "Customer_Unit_Number";
        internal const string Panel_1_Mfg_Serial_Number = "Panel_1_Mfg_Serial_Number";
        internal const string Product_Id = "Product_Id";
        internal const string Software_Mfg = "Software_Mfg";
    }

    internal static class ParameterConstants
    {
        internal const string NoRecordOnData = "NoRecordOnData";
        internal const string NoRecordOnTimeOut = "NoRecordOnTimeOut";
        internal const string Param_Mux_ECM_Real_Time = RalviNex.Models.TELMERIOConstants.CommanConstants.EcmRealTimeDisplayFormat;
        internal const string Param_Mux_Key_On_Time = RalviNex.Models.TELMERIOConstants.CommanConstants.KeyOnTimeDisplayFormat;
        internal const string Param_Mux_Timeout_Fault_Data_Log = "Param_Mux_Timeout_Fault_Data_Log";
        internal const string ParameterValue = "ParameterValue";
    }

    internal static class TELMERIOMetaConstants
    {
        internal const string CalibrationScmCode = "SelectedSCMCode";
        internal const string DTAFormat = "DTAFormat";
        internal const string DTAValue = "DTAValue";
        internal const string FlashParamScmFileId = "FlashParamScmFileId";
    }

    internal static class ConfigParameter
    {
        internal const string CFGRecentChargeSessionHistory_ActiveChargeDuration = "CFGRecentChargeSessionHistory_ActiveChargeDuration";
        internal const string CFGRecentChargeSessionHistory_ConnectionDuration = "CFGRecentChargeSessionHistory_ConnectionDuration";
        internal const string CFGRecentChargeSessionHistory_DelayedChargeDuration = "CFGRecentChargeSessionHistory_DelayedChargeDuration";
        internal const string CFGRecentChargeSessionHistory_DischargeDuration = "CFGRecentChargeSessionHistory_DischargeDuration";
        internal const string CFGRecentChargeSessionHistory_Duration = "CFGRecentChargeSessionHistory_Duration";
        internal const string CFGRecentChargeSessionHistory_EndReason = "CFGRecentChargeSessionHistory_EndReason";
        internal const string CFGRecentChargeSessionHistory_EnergyDelivered = "CFGRecentChargeSessionHistory_EnergyDelivered";
        internal const string CFGRecentChargeSessionHistory_NetStateChargeChange = "CFGRecentChargeSessionHistory_NetStateChargeChange";
        internal const string CFGRecentChargeSessionHistory_Number = "CFGRecentChargeSessionHistory_Number";
        internal const string CFGRecentChargeSessionHistory_Type = "CFGRecentChargeSessionHistory_Type";
        internal const string CFGRecentChargeSessionSize = "CFGRecentChargeSessionSize";
    }

    internal static class ConfigParameterValue
    {
        internal const string CFGBlank = "CFGBlank";
    }

    internal static class ArgTypes
    {
        internal const string Action = "Action";
        internal const string Boolean = "Boolean";
        internal const string Calibration = "Calibration";
        internal const string Enum = "Enum";
        internal const string IFlashFileReader = "IFlashFileReader";
        internal const string Integer = "Integer";
        internal const string Short = "Short";
    }

    internal static class Msg
    {
        internal const string Empty = "Empty";
        internal const string Exec = "Exec";
        internal const string Exit = "Exit";
    }

    internal static class J1939MuxConstants
    {
        internal const string J1939MuxDataFaultDataLog = "J1939MuxDataFaultDataLog";
        internal const string J1939MuxTimeoutFaultDataLog = "J1939MuxTimeoutFaultDataLog";
        internal const string KeyOnTime = "KeyOnTime";
        internal const string Status = "Status";
        internal const string rowParametervalue = "rowParametervalue";
    }

    internal static class FlashingConstants
    {
        internal const string INVALID_ENUM_ABBREVIATION = "INVALID_ENUM_ABBREVIATION";
        internal const string PID = "PID";
        internal const string SAVING_STATE_NAME = TranslationCodes.MSGID_WIZ_PAGE_MSG__CLEAR_SAVE;
    }

    internal static class ConstantFlashing
    {
        internal const string ECU_FLASH_PARAMETERS_SAVE_STATE_COMPLETED = "ECU_FLASH_PARAMETERS_SAVE_STATE_COMPLETED";
        internal const string PARAMETER_BUNDLE_READING_FAILED = "PARAMETER_BUNDLE_READING_FAILED";
        internal const string VERBOSE = "VERBOSE";
    }

    internal static class ConstantDIDParameters
    {
        internal const string RTCValueDID = "RTCValueDID";
    }

    internal static class ErrorMsgs
    {
        internal const string TELMERIO_Unhandled_Exception = "TELMERIO_Unhandled_Exception";
    }

    internal static class VariableDataType
    {
        internal const string DOUBLE = "DOUBLE";
        internal const string STRING = "STRING";
    }

    internal static class constants
    {
        internal const string J1939MuxTimeoutFaultDataLog = "J1939MuxTimeoutFaultDataLog";
    }

    internal static class SerialNumberConstants
    {
        internal const string LogParameter = "LogParameter";
    }

    internal static class MetadataFnPFeatures
    {
        internal const string OVERALL_FUNCTIONALITY_VIEW = "FUNCTION4";
    }

    internal static class SystemIdentifiers
    {
        internal const string ECU_BUILD_NUMBER = "ECU_BUILD_NUMBER";
    }
}

namespace Common.Logging
{
    internal static class MessageCodes
    {
        internal const string ENTER_METHOD = "Entry";
        internal const string EXIT_METHOD = "Exit";
        internal const string EXCEPTION = "Exception";
        internal const string UNEXPECTED_EXCEPTION = "Unexpected exception";
    }
}
