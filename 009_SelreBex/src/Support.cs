using System.Runtime.CompilerServices;

namespace SelreBex.Factory
{
    /// <summary>
    /// Feature ids the CYLADOR feature factory serves.
    /// </summary>
    internal static class FeaturesFactory
    {
        public const string DATAPLATE_SERVICE = EltaNia.Models.Constants.Features.Dataplate;
        public const string DML_SERVICE = EltaNia.Models.Constants.Features.DML;
        public const string FNP_ADJUSTMENT_SERVICE = EltaNia.Models.Constants.Features.FNP;
        public const string AUDIT_TRAIL_SERVICE = EltaNia.Models.Constants.Features.AuditTrail;
        public const string DTC_SERVICE = EltaNia.Models.Constants.Features.Faults;
        public const string ECU_FLASHING_SERVICE = EltaNia.Models.Constants.Features.EcuCalibrationService;
        public const string CYLADOR_DTSF_CONTAINER_SERVICE = EltaNia.Models.Constants.Features.DiagnosticTests;
        public const string DTSF_CONTAINER_SERVICE = EltaNia.Models.Constants.Features.SpecialFeatures;
    }
}

namespace SpeedCalibration
{
    /// <summary>Error codes of the CYLADOR speed calibration check.</summary>
    internal enum ECMErrorCodes
    {
        ECMCalibrationFileNotAvailable = 0x0201,
        ECMCalibrationOptionNotAvailable7 = 0x0207,
        ECMCalibrationUpdateCheckError7 = 0x0208,
        ECMCalibrationFileNotAvailable7 = 0x0209,
    }
}

namespace Common.Constants
{
    /// <summary>Type names written in the flashing states' logs.</summary>
    internal static class IntrospectionConstants
    {
        public const string ActionData = "IActionData";
        public const string EcuFlashingError = "FlashServiceErrorCodes";
    }
}

namespace BaseServices.Services.ECUFlashing.ECUFlashMetadata
{
    /// <summary>Translation ids of the flashing steps' titles.</summary>
    internal static class ECUFlashMetadataHelper
    {
        public const string FLASH_INITIALIZATION_STATE_MSG_ID = "Start";
        public const string FLASH_LOGON_STATE_MSG_ID = "Security_Access";
        public const string FLASH_INSTALLING_STATE_MSG_ID = "Install";
        public const string FLASH_CHECKING_STATE_MSG_ID = "Check";
        public const string FLASH_FINISH_STATE_METADATA_ID = "Finish";
    }
}

namespace SelreBex.Services.Comms
{
    /// <summary>UDS service ids and response codes (ISO 14229) the CYLADOR comm service compares.</summary>
    internal enum ZenvivanUDSCommand : byte
    {
        ReadDTCInformation = 0x19,
        ReadDataById = 0x22,
        WriteDataById = 0x2E,
        PositiveResponse = 0x40,
        NegativeResponse = 0x7F,
    }

    internal enum ZenvivanUDSNegativeCode : byte
    {
        RequestOutOfRange = 0x31,
    }

    /// <summary>Sub-functions of ReadDTCInformation.</summary>
    internal enum PIDServiceCommand : byte
    {
        ReadDTC_With_SnapshotRecordIDInformation = 0x04,
    }

    internal static class TypeInformation
    {
        public static string Get(object value) => value?.GetType().Name ?? "null";
    }
}

namespace SelreBex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    internal static class ErrorLogging
    {
        internal static class MethodHelper
        {
            /// <summary>The calling method's own name, also from inside an async method.</summary>
            public static string GetActualAsyncMethodName([CallerMemberName] string name = "") => name;
        }
    }
}
