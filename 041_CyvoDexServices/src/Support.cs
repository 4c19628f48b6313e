// Names, log tags and small helpers the MSCM services use that are not in this part; each text value is its own name (keys of the metadata or of hidden strings give a neutral placeholder).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Models;

namespace BaseServices
{
    /// <summary>Feature ids the MSCM factory serves (the ids the program asks for).</summary>
    public static class ServicesIDRepository
    {
        public const string FEATURE_DATAPLATE = "DATAPLATE";
        public const string FEATURE_DML = "DML";
        public const string FEATURE_FUNCTION_PACKAGES = "FNP";
        public const string FEATURE_AUDIT_TRAIL = "AUDITTRAIL";
        public const string FEATURE_DISCRETE_TEST = "FAULTS";
        public const string FEATURE_ECM_SPEED_CAL = "CALIBRATION";
        public const string FEATURE_DTS_CONTAINER = "DIAGNOSTICSTESTS";
    }
}

namespace CyvoDex
{
    internal static class FeatureType
    {
        public const string Dataplate = BaseServices.ServicesIDRepository.FEATURE_DATAPLATE;
    }

    /// <summary>Parameter ids and log names of the MSCM features.</summary>
    internal static class CyvoDexConstants
    {
        public const string CheckEngineIndicatorStatus = "CheckEngineIndicatorStatus";
        public const string CoolantTempParam = "CoolantTemp";
        public const string DEMAddress = "DEMAddress";
        public const string FnPAddress = "FnPAddress";
        public const string FnPAddress2 = "FnPAddress2";
        public const string TimeStampParam = "TimeStamp";
        public const string VINParam = "VIN";
        public const string FnPElementMetadataArg = "elementMetadata";
        public const string Key_1043 = "1043", Key_1044 = "1044", Key_1045 = "1045", Key_1046 = "1046", Key_1047 = "1047", Key_1048 = "1048", Key_1049 = "1049";
    }

    internal static class MSCMConstants
    {
        public const string CurrentState = "ECUState";
        public const string ECUStateApplication = "Application";
        public const string ECUStateNotApplication = "Bootloader";
        public const string PartNumberPID = "PartNumber";
        public const string SpeedDataPartNumberPID = "SpeedDataPartNumber";
        public const string DataMSCMSoftWareVersion = "DataMSCMSoftWareVersion";
        public const string DRMSCMSoftWareVersion = "DRMSCMSoftWareVersion";
        public const string RRMSCMSoftWareVersion = "RRMSCMSoftWareVersion";
        public const string RRR2MSCMSoftWareVersion = "RRR2MSCMSoftWareVersion";
        public const string RR5MSCMSoftWareVersion = "RR5MSCMSoftWareVersion";
        public const string ECUID = "ECUID";
        /// <summary>Ids of parameters outside the standard DIDs, read one at a time.</summary>
        public const string MSCMSpecificIdPrefix = "NSS_";
        public const string Immobilizer = "Immobilizer";
        public const string HardwarePartNumber = "HardwarePartNumber";
    }

    internal static class MSCMAppConstants
    {
        public const string PlatformType = "PlatformType";
        public const string AutonomousPlatform = "AutonomousPlatform";
        public const string NonAutonomousPlatform = "NonAutonomousPlatform";
        public const string AutonomousMode = "AutonomousMode";
        public const string SemiAutonomousMode = "SemiAutonomousMode";
        public const string CoordinatedMode = "CoordinatedMode";
    }

    internal static class MSCMInterfaceServicesConstants
    {
        public const string ParameterArg = "parameter";
    }

    internal static class CommonConstants
    {
        public const string TextMethodEntry = "Entry", TextMethodExit = "Exit", TextMethodException = "Exception";
        public const string TypeResponse = "IParameter", TypecList = "List";
    }

    internal static class GenericConstants
    {
        public const string Dot = ".";
    }

    internal static class FmwkLogging
    {
        public const string MSG748A0_WS_ARGUMENT_NOT_HANDLED = "MSG748A0_WS_ARGUMENT_NOT_HANDLED";
        public const string MSG749A0_WS_MEMBER_CALLED_WITH = "MSG749A0_WS_MEMBER_CALLED_WITH";
        public const string MSG750A0_WS_NA = "MSG750A0_WS_NA";
    }

    internal static class Localization
    {
        public const string TAG_MSCM_REFLASH = "MSCM_REFLASH", NAME_OF_METHOD_EXECUTE_ACTION = "ExecuteAction", NAME_OF_METHOD_INFO = "RaptorReflashService_ProgressChanged";
        public const string ACTION_DATA = "inputActionData", IACTION_DATA = "IActionData", INFO = "e", REFLASHEVENTARGS = "ReflashEventArgs";
        public const string ENTERING = "Entering", LEAVING = "Leaving";
    }

    /// <summary>Translation keys of the flash dialogs.</summary>
    internal static class StringResources
    {
        public const string ECUFlashing_DialogTitle = "ECUFlashing_DialogTitle";
        public const string ECUFlashing_Reboot = "ECUFlashing_Reboot";
    }

    internal enum ErrorCode
    {
        MetadataNotFound = Common.Exceptions.DiagnosticErrorCodes.FailedToLoadMetadata,
        UnhandledException = Common.Exceptions.DiagnosticErrorCodes.Unknown,
    }
}

namespace CyvoDex.Services.Resources
{
    /// <summary>Translation keys of the SCM override screen.</summary>
    internal static class CommandStrings
    {
        public const string OverrideStatus_Auto_Text = "OverrideStatus_Auto_Text", OverrideStatus_On_Text = "OverrideStatus_On_Text", OverrideStatus_Off_Text = "OverrideStatus_Off_Text";
        public const string SCMOverride_UpdateInProgress = "SCMOverride_UpdateInProgress", SCMOverride_UpdateInProgress_SendToSCMSuccessful = "SCMOverride_UpdateInProgress_SendToSCMSuccessful";
    }

    internal static class C620DTSFStrings
    {
        public const string MLResource_0006 = "MLResource_0006", MLResource_0015 = "MLResource_0015", MLResource_0025 = "MLResource_0025", MLResource_0030 = "MLResource_0030";
    }

    internal static class DataServiceHelperStrings
    {
        public const string MDF_NOT_DOWNLOADED_TOINVERTER = "MDF_NOT_DOWNLOADED_TOINVERTER";
    }
}

namespace CyvoDex.Services
{
    /// <summary>The MSCM data service as the features see it.</summary>
    public interface IMSCMDataService : IDataService
    {
    }

    public partial class MSCMDataplateService
    {
        private const ReadWriteFlags Cached = ReadWriteFlags.UseCached;
    }
}

namespace CyvoDex.Services.Comms
{
    public partial class MSCMCommService
    {
        /// <summary>Separates the DID from the rest of a parameter id ("F190-UF0F").</summary>
        private const string FPARAM_SEPARATOR = "-";

        private CommServices.Services.Comms.RoutineResponse Execute(string id) => Execute(id, new Dictionary<string, ParameterValue>());
    }
}

namespace CyvoDex.Services.ECUFlashing.ECUFlashServices
{
    public partial class MSCMECUFlashService
    {
        /// <summary>Hidden log strings: each key gives its number as text.</summary>
        private static string MTIDNTEVPWA(int key) => key.ToString();
    }
}

namespace CyvoDex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public partial class ECUFlashInitializationState
    {
        private const int CLASS_TRACE_LEVEL = (int)LogLevel.L6;
        private const string ARG_TYPE_PARAMETER = "IActionData", ARG_TYPE_RETURN = "IActionData", CLASS_ARGUMENT = "ReflashEventArgs", ENTERING = "Entering", EXITING = "Exiting";
    }

    public partial class ECUFlashInstallState
    {
        private const int CLASS_TRACE_LEVEL = (int)LogLevel.L6;
        private const string ARG_TYPE_PARAMETER = "IActionData", ARG_TYPE_RETURN = "IActionData", CLASS_ARGUMENT = "ReflashEventArgs", ENTERING = "Entering", EXITING = "Exiting";
    }
}

namespace SelreBex.Services.Features.DTSF
{
    internal partial class SolmezaSCMOverride
    {
        private const string ATTACHED_PROPERTY_OVERRIDE_STATUS = "OverrideStatus";
        private const string ATTACHED_PROPERTY_OVERRIDE_PARAMETER = "OverrideParameter";
    }
}

namespace CyvoDex.Rules
{
    /// <summary>
    /// Checks a value before it is written against a simple rule of its parameter: the operand is a fixed value or
    /// another parameter's value; numbers compare by the rule's operator, text must match the operand as a pattern.
    /// </summary>
    public class MSCMComplexRuleEvaluator
    {
        private readonly IDataService _dataService;

        public MSCMComplexRuleEvaluator(IDataService dataService)
        {
            _dataService = dataService;
        }

        public RuleEvaluationResult Evaluate(Rule rule, ReadWriteFlags flags, object value)
        {
            var simpleRule = rule as SimpleRule;
            if (simpleRule == null || value == null)
                return new RuleEvaluationResult { IsBlocking = false };
            string operand = simpleRule.OperandType == RuleOperandType.Parameter ? _dataService.Read(simpleRule.Operand, flags, true)?.DisplayValue : simpleRule.Operand;
            if (operand == null)
                return new RuleEvaluationResult { IsBlocking = false };
            string text = value.ToString();
            bool passes;
            var type = BlockingRuleType.ServiceRule;
            if (double.TryParse(text, out double number) && double.TryParse(operand, out double limit))
            {
                int order = number.CompareTo(limit);
                switch (simpleRule.Operator)
                {
                    case RuleOperator.LessThan: passes = order < 0; break;
                    case RuleOperator.GreaterThan: passes = order > 0; break;
                    case RuleOperator.LessThanEqual: passes = order <= 0; break;
                    case RuleOperator.GreaterThanEqual: passes = order >= 0; break;
                    case RuleOperator.NotEqual: passes = order != 0; break;
                    default: passes = order == 0; break;
                }
            }
            else
            {
                type = BlockingRuleType.Regex;
                bool matches = Regex.IsMatch(text, "^(?:" + operand + ")$");
                passes = simpleRule.Operator == RuleOperator.NotEqual ? !matches : matches;
            }
            return passes ? new RuleEvaluationResult { IsBlocking = false } : new RuleEvaluationResult { IsBlocking = true, BlockingRuleType = type, BlockingRuleID = rule.Id };
        }
    }
}

namespace Common.Models.Configuration
{
    /// <summary>Names the module (assembly file) the calling service runs from, for its log messages.</summary>
    internal class FunctionWrapper
    {
        internal class FileData
        {
            public string ModuleName { get; set; }
        }

        public FileData getFileData() => new FileData { ModuleName = typeof(FunctionWrapper).Assembly.Location };
    }
}

/// <summary>The shorter read form this part calls: no flags means a plain read.</summary>
internal static class MSCMCallForms
{
    public static IParameter Read(this IDataService dataService, string id) => dataService.Read(id, ReadWriteFlags.None);
}

// Namespaces the files import that hold nothing they use.
namespace Common.Interfaces.DataSources { internal static class NamespaceMarker { } }
namespace Common.Security { internal static class NamespaceMarker { } }
namespace Common.Helper.UOM { internal static class NamespaceMarker { } }
namespace SimServices.Controls.FnP { internal static class NamespaceMarker { } }
namespace CommServices.CommInterfaces { internal static class NamespaceMarker { } }
namespace CommServices.ProtocolMessages.RawMessage.Sid7F { internal static class NamespaceMarker { } }
namespace BaseServices.Services.ECUFlashing.FlashParameters { internal static class NamespaceMarker { } }
namespace BaseServices.Services.ECUFlashing.ECUFlashServices.ECUFlashingException { internal static class NamespaceMarker { } }
namespace BaseServices.Services.ECUFlashing.ECUFlashServices.RaptorServices { internal static class NamespaceMarker { } }
namespace BaseServices.Services.ECUFlashing.ECUFlashServices.BinCreationProcess.FlashFileReaders.FlashFileReaderActions { internal static class NamespaceMarker { } }
namespace BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineActions { internal static class NamespaceMarker { } }
namespace CyvoDex.Services.ECUFlashing.ECUFlashServices.StateMachine.PELDEVEXStates { internal static class NamespaceMarker { } }
namespace TDLib.MetadataServices.MetadataModels.SectionLibrary { internal static class NamespaceMarker { } }
namespace CyvoDex.Services.Features.DTSF.CellValidation { internal static class NamespaceMarker { } }
namespace CyvoDex.Services.Features.DTSF.ValueMapping { internal static class NamespaceMarker { } }
namespace CyvoDex.Services.MSCMDataServiceHelper { internal static class NamespaceMarker { } }
