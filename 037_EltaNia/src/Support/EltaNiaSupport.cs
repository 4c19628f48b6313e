using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using Applications.Core;
using Common;
using Common.Models;

namespace EltaNia
{
    // Log tags and names that the services of this part use; each value is its own name.
    internal static class MethodInfo
    {
        public const string Instance = "Instance";
        public const string In = "In";
        public const string Exit = "Exit";

        /// <summary>The method that calls this one (the form System.Reflection.MethodBase offers).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MethodBase GetCurrentMethod() => new StackFrame(1).GetMethod();
    }

    internal static class ApplicationStatus
    {
        public const string ENTRY = "ENTRY";
        public const string EXIT = "EXIT";
        public const string FAILED = "FAILED";
    }

    internal static class FunctionCallType
    {
        public const string CallTypeMethod = "CallTypeMethod";
        public const string CallTypeMethodExit = "CallTypeMethodExit";
        public const string CallTypeException = "CallTypeException";
        public const string CallTypeError = "CallTypeError";
    }

    internal static class BaseResponseCodes
    {
        public const string STARTING = "STARTING";
        public const string ENDING = "ENDING";
    }

    internal static class LoggerTemplate
    {
        public const string METHOD_STARTED = "METHOD_STARTED";
        public const string METHOD_COMPLETED = "METHOD_COMPLETED";
        public const string METHOD_EXCEPTION = "METHOD_EXCEPTION";
    }

    internal static class MessageCode
    {
        public const string Entry = "Entry";
        public const string Exception = "Exception";
        public const string RetVal = "RetVal";
    }

    internal static class CommonConstants
    {
        public const string LogMsgTypeEnter = "Enter";
        public const string LogMsgTypeExit = "Exit";
        public const string LogMsgTypeError = "Error";
    }

    internal static class EltaNiaRes
    {
        public const string DDSBKGmethodStart = "DDSBKGmethodStart";
        public const string DDSBKGmethodStop = "DDSBKGmethodStop";
        public const string VelrelorDDSService = "VelrelorDDSService";
        public const string boolText = "Boolean";
    }

    internal static class NexDocConstants
    {
        public const string FeatureType_AuditTrail = "AUDITTRAIL";
        public const string LogArgumentList = "LogArgumentList";
        public const string LogInfoEvent_GetDiagnosticSessionParameters = "GetDiagnosticSessionParameters";
        public const string LogInfoEvent_GetOTADiagnosticSessionParameters = "GetOTADiagnosticSessionParameters";
        public const string LogInfoMode_Start = "Start";
        public const string LogInfoMode_End = "End";
        public const string LogInfoMode_Exception = "Exception";
        public const string LogInfo_FollowingParametersFailedToRead = "Following parameters failed to read: ";
        public const string LogZenvivan_CyveVo_ZenvivanSystemService = "ZenvivanSystemService";
        public const string Msg_SubClassedMethodOnly = "Only a subclass implements this method";
        public const string UDSParameters = "UDSParameters";
    }

    internal static class ParameterNames
    {
        public const string AUTH_TOKEN = "authToken";
        public const string METADATA_SERVICE = "metadataService";
        public const string REQUEST_TYPE = "requestType";
        public const string TOKEN = "token";
    }

    internal static class ParameterTypeNames
    {
        public const string APPTOKENDATAOM = "AppTokenDataOM";
        public const string AUTH_TOKEN = "AuthToken";
        public const string BOOLEAN = "Boolean";
        public const string IAPPSECURITYMETADATASERVICE = "IAppSecurityMetadataService";
        public const string REQUEST_TYPE = "RequestType";
    }

    internal static class ServiceConstants
    {
        public const string AD_AUTHORIZATION_BEARER = "Bearer ";
        public const string AD_AUTHORIZATION_HEADER = "Authorization";
        public const string BYTEARRAY = "Byte[]";
        public const string CONST_STR_ACCESTOKEN = "accessToken";
        public const string CONST_STR_DICTIONARY = "Dictionary";
        public const string CONST_STR_METHODENTERED = "Method entered";
        public const string CONST_STR_METHODEXITED = "Method exited";
        public const string CONST_STR_STRING = "String";
        public const string CONST_STR_TUPLE = "Tuple";
        public const string GEN_CERT_FILE_CONTENT_TYPE = "application/octet-stream";
        public const string GEN_CERT_URL = "/certificate/generate";
        public const string ZENVIVAN_DIGITAL_CLIENT_ID = "client_id";
        public const string ZENVIVAN_DIGITAL_FILE_KEYWORD = "file";
        public const string ZENVIVAN_DIGITAL_FILE_TYPE = "CSR";
        public const string ZENVIVAN_DIGITAL_FILE_TYPE_KEY = "fileType";
        public const string ZENVIVAN_DIGITAL_SYSTEM_SERIAL_NUMBER = "systemSerialNumber";
        public const string ZENVIVAN_DIGITAL_TOKEN_URL = "/token";
    }

    internal static class KeyConstants
    {
        public const string FeatureNameParameter = "FEATURE_NAME";
        public const string MiniSecurityStateUnprogrammedTranslationKey = "MiniSecurityStateUnprogrammed";
        public const string MiniSecurityStateUnprotectedTranslationKey = "MiniSecurityStateUnprotected";
        public const string PseudoAbstractParameterPrefix = "PSEUDO_";
        public const string ValidationRegxForNumericDataTypeConstant = @"^-?[0-9]*\.?[0-9]*$";
        public const string ValidationRegxForStringDataTypeConstant = @"^.*$";
    }

    internal static class ConstantsLocal
    {
        public const string ALGORITHM_DLL_PATH = "SeedKeyAlgorithm.dll";
        public const string ARGUMENT_SECURITY_LEVEL = "securityLevel";
        public const string ARGUMENT_SEED = "seed";
        public const string ARGUMENT_SEEDLENGTH = "seedLength";
        public const string BOOL_DATA_TYPE = "Boolean";
        public const string BYTE_DATA_TYPE = "Byte";
        public const string USHORT_DATA_TYPE = "UInt16";
        public const string LOG_MSG_EXCEPTION = "Exception";
        public const string LOG_MSG_METHOD_ENTRY = "Method entry";
        public const string LOG_MSG_METHOD_EXIT = "Method exit";
        public const string METHOD_NAME_VECTOR_SEED2KEY = "VectorSeed2Key";
    }

    internal static class CommonStrings
    {
        public const string DTSFSalesRepMessage = "DTSFSalesRepMessage";
        public const string SimpleWorkFlowTitle = "SimpleWorkFlowTitle";
    }

    internal static class StringConstants
    {
        public const string FeatureUnavailable = "Feature unavailable";
    }

    internal static class DTSFServiceConstants
    {
        public const string OperationPrefix = "RID_";
    }

    internal static class AccConstants
    {
        public const string TORLALOR_CUSTOM_AUTH_TOKEN_NAME = "Torlalor";   // the token the calibration services read
    }

    internal static class Key
    {
        public static class App
        {
            public const string Class = "Class";
            public const string AppExeName = "EvsaNia.exe";
            public const string ConnectionInfo = "ConnectionInfo";
            public const string ConnectionServiceConnectionStatusChanged = "ConnectionServiceConnectionStatusChanged";
            public const string FetchAppToken = "FetchAppToken";
            public const string GetJsonData = "GetJsonData";
            public const string IDictionaryToConnectionInfoData = "IDictionaryToConnectionInfoData";
            public const string MethodEnter = "MethodEnter";
            public const string NullableObject = "NullableObject";
            public const string ReadDiagSessionOTAParameters = "ReadDiagSessionOTAParameters";
            public const string ReadVehicleData = "ReadVehicleData";
            public const string SaveDiagnosticsData = "SaveDiagnosticsData";
            public const string Sender = "Sender";
        }

        public static class Fault
        {
            public const string UnknownId = "UnknownId";
        }

        public static class OTAParameter
        {
            public const string SSNDid = "SSN";
            public const string VinDid = "VIN";
        }
    }

    // Names of the speed-calibration package database: the Tag values of its TABLEINFO rows and
    // the markers its selection queries carry.
    internal static class CalSectionSearch
    {
        public const string PART = "PART";
        public const string RELEASE = "RELEASE";
        public const string CALIBRATION_SELECTION = "CALIBRATION_SELECTION";
        public const string CALIBRATION_HISTORY = "CALIBRATION_HISTORY";
        public const string CERTIFICATION_CODE_MAP = "CERTIFICATION_CODE_MAP";
    }

    // The placeholders a package's query names: PrepareCalibrationSelectionQuery finds them by their ':'.
    internal static class CalibrationSelectionInputQueryParameter
    {
        public const string PART_NUMBER = ":PART_NUMBER";
        public const string SESSION_FLAG = ":flag";
        public const string SCM_CODE = ":SCM_CODE";
        public const string CERTIFICATION = ":CERTIFICATION";
    }

    internal static class ZenvivanEcuCalibrationModuleConstants
    {
        public const string Calibrations = "Calibrations";
        public const string OneString = "1";
        public const string TrueString = "True";
        public const string SuppersessionFlag = "SuppersessionFlag";
        public const string SuppersessionFlagPerformanceTuneVehicleQuery = "SELECT {1} {0} FROM CalibrationSelection";
    }

    internal static class SuppersessionFlagQueryConstant
    {
        public const string DISTINCT = "DISTINCT";
    }

    internal static class BaseServicesConstants
    {
        public const string SCOM_SENNUMBER = "SCOM_SENNUMBER";

        public static class StoreTypes
        {
            public const string SECURITY = "SECURITY";
        }
    }

    internal static class DataNames
    {
        public const string DataSetRetrieved = "DataSetRetrieved";
    }

    /// <summary>
    /// The shorter read forms the services of this part call: no flags means a plain read.
    /// </summary>
    internal static class DataServiceForms
    {
        public static BaseServices.Models.IParameter Read(this BaseServices.Services.IDataService dataService, string id)
            => dataService.Read(id, BaseServices.Models.ReadWriteFlags.None);

        public static BaseServices.Models.IParameterGroup Read(this BaseServices.Services.IDataService dataService, List<string> ids, out List<string> failedParameters)
        {
            failedParameters = new List<string>();
            return dataService.Read(ids, ref failedParameters, BaseServices.Models.ReadWriteFlags.None);
        }

        public static BaseServices.Models.IParameterGroup Read(this BaseServices.Services.IDataService dataService, List<string> ids, out List<string> failedParameters,
            BaseServices.Models.ReadWriteFlags flags, bool updateCache = true, System.Threading.CancellationToken cancellationToken = default)
        {
            failedParameters = new List<string>();
            return dataService.Read(ids, ref failedParameters, flags, updateCache, cancellationToken);
        }

        public static BaseServices.Models.IParameterGroup Read(this BaseServices.Services.IDataService dataService, List<string> ids)
            => dataService.Read(ids, BaseServices.Models.ReadWriteFlags.None);

        public static Dictionary<uint, BaseServices.Models.IParameter> ReadBroadcast(this BaseServices.Services.IDataService dataService, string id)
            => dataService.ReadBroadcast(id, BaseServices.Models.ReadWriteFlags.None);
    }

    internal static class FeatureType
    {
        public const string BatteryDashboard = EltaNia.Models.Constants.Features.BatteryDashboard;
    }

    /// <summary>Feature ids by the service names the session features use.</summary>
    internal static class ServiceKey
    {
        public const string DTC = EltaNia.Models.Constants.Features.Faults;
    }

    internal static class Reflector
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallingClassName() => new StackFrame(1).GetMethod().DeclaringType?.Name;
    }

    /// <summary>
    /// Hidden strings of the program: no text is kept here; each key gives a neutral placeholder.
    /// </summary>
    internal static class ProtectedStrings
    {
        public static string Get(int key) => key.ToString();
    }

    internal static class PrivacyClass
    {
        public static class PublicClass
        {
            public static string Identifier(int key) => key.ToString();
        }
    }

    /// <summary>
    /// The logging call forms the services of this part use beside MsgLogger's own.
    /// </summary>
    internal static class MsgLoggerForms
    {
        public static void WriteLine(this MsgLogger logger, string className, string methodName, List<Argument> argList = null)
            => logger.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "", className, methodName, argList), LogLevel.Trace);

        public static void WriteLine(this MsgLogger logger, string className, string methodName, ReturnValue returnValue)
            => logger.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "", className, methodName, null, returnValue), LogLevel.Trace);

        public static void WriteLine(this MsgLogger logger, LogLevel logLevel, string className, string methodName, string msg, List<Argument> argList = null)
            => logger.WriteLine(Conversions.BuildLogMsg(logLevel, msg, className, methodName, argList), logLevel);

        public static void WriteLine(this MsgLogger logger, LogLevel logLevel, string className, string methodName, string msg, ReturnValue returnValue, System.Exception exception = null)
            => logger.WriteLine(Conversions.BuildLogMsg(logLevel, msg, className, methodName, null, returnValue, exception), logLevel);

        public static void WriteLine(this MsgLogger logger, LogLevel logLevel, string className, string methodName, System.Exception exception)
            => logger.WriteLine(Conversions.BuildLogMsg(logLevel, exception?.Message, className, methodName, null, null, exception), logLevel);

        public static string BuildLogMsg(this MsgLogger logger, LogLevel logLevel, string className, string methodName, List<Argument> argList = null, System.Exception exception = null, ReturnValue returnValue = null)
            => Conversions.BuildLogMsg(logLevel, "", className, methodName, argList, returnValue, exception);
    }
}

namespace EltaNia.Services
{
    internal static class Resources
    {
        public const string DEFAULT_STRING = "";
        public const string DOT_ZIP = ".zip";
        public const string DOT_ZST = ".zst";
        public const string INSUFFICIENT_DISK_SPACE = "INSUFFICIENT_DISK_SPACE";
        public const string NO_PERMISSION_TO_WRITE_FILE = "NO_PERMISSION_TO_WRITE_FILE";
        public const string READ_TEMPLATE_SUBFOLDER = "\\ZenvivanScm WO_Photo Files\\";
        public const string SEPARATOR_FOR_NUMERIC_VALUES = ",";
        public const string TEMP = "Temp";
        public const string TEMPLATE_FEATURE_NODE = "//Features";
        public const string TEMPLATE_INPUT_ARGUMENT_TAG = "</ExportedTemplate>";
        public const string TEMPLATE_PASSWORD = "TEMPLATE_PASSWORD";
        public const string TEMP_EXPORT_TEMPLATE_FILENAME = "ExportTemplate";
        public const string XML = ".xml";

        public static class Strings
        {
            public const string AQS_CertificateId = "certificateId";
            public const string AQS_Filepath = "filepath";
            public const string AQS_GenerateCertificateFB = "GenerateCertificate";
            public const string AQS_GetTokenFB = "GetToken";
            public const string AQS_GetTokenFBError = "GetToken failed";
            public const string AQS_SystemSerialNumber = "systemSerialNumber";
        }
    }
}

namespace EltaNia.Resources
{
    internal static class ECUCalibrationStrings
    {
        public const string Torlalor_DefaultCalibrationDownloadServerName = "Torlalor_DefaultCalibrationDownloadServerName";
        public const string Torlalor_DefaultCalibrationCheckServerName = "Torlalor_DefaultCalibrationCheckServerName";
    }
}

namespace EltaNia.Services.ECUCalibration
{
    internal static class Constants
    {
        public static class Database
        {
            public const string DatabaseName = "ZenvivanCalPreferences.db";
        }

        public static class DataStore
        {
            public const string DBNameKey = "ZenvivanCalPreferences";
            public const string PrebuiltDBKey = "PrebuiltDBKey";
        }

        public static class Settings
        {
            public const string Show_All_Cals_String = "False";
        }
    }
}

namespace Common
{
    internal static class Strings
    {
        public const string BLANK = "";
        public const string BOOL = "Boolean";
        public const string DAS = "DAS";
        public const string DTC = "DTC";
        public const string ELEMENT = "Element";
        public const string TYPE_IPARAMETER = "IParameter";
    }

    internal static class Generators
    {
        /// <summary>A new sortable unique id as text.</summary>
        public static string GenerateUlid() => System.Ulid.NewUlid().ToString();
    }
}

namespace MetadataServices.Metadata
{
    internal static class FeatureTypes
    {
        public const string ControllerHealthMonitor = "CONTROLLERHEALTHMONITOR";
    }

    internal static class ArgumentTypes
    {
        public const string Bool = "bool";
        public const string HealthRule = "HealthRule";
    }
}

namespace Applications.Core
{
    internal static class ActivityChange
    {
        public const string DiagnosticsSessionDataUploadedSuccessfulWithTimeStamp = "DiagnosticsSessionDataUploadedSuccessfulWithTimeStamp";
    }
}

namespace EltaNia.Services.DiagnosticsSession
{
    /// <summary>A background service that runs for the diagnostics session data.</summary>
    public interface IDiagnosticSessionBackgroundService : BaseServices.Services.BackgroundServices.IBackgroundService
    {
    }
}

namespace Common.Utils
{
    internal static class ModuleUtils
    {
        /// <summary>The name a module logs under.</summary>
        public static string GetModuleName(string moduleName) => moduleName;
    }

    internal static class ReflectionUtils
    {
        /// <summary>A list type as C# writes it, such as "List&lt;String&gt;".</summary>
        public static string GetFriendlyListTypeName(System.Type listType) => Common.Models.Conversions.GetFriendlyTypeName(listType);
    }
}
