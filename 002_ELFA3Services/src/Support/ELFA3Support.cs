// Names the ELFA3 family's files use that no other file holds: feature ids, log and validation texts,
// metadata ids, the base ELFA3 comm service and the V3.1 DTC service.
using System;
using System.Reflection;
using BaseServices.Services;
using MetadataServices.Metadata;

namespace ELFA3Services.Factory
{
    /// <summary>Feature ids the factories serve, as the program asks for them.</summary>
    internal static class FeatureType
    {
        internal static class Any
        {
            public const string HEADER = EltaNia.Models.Constants.Features.Dataplate;
            public const string DTC = EltaNia.Models.Constants.Features.Faults;
            public const string FNP = EltaNia.Models.Constants.Features.FNP;
            public const string SPEED = EltaNia.Models.Constants.Features.EcuCalibrationService;
            public const string DML = EltaNia.Models.Constants.Features.DML;
            public const string WorkOrder = EltaNia.Models.Constants.Features.Workorder;
        }
    }
}

namespace Common
{
    internal static class Constants
    {
        public const string EXIT_MESSAGE = "Exiting: ", PARAM_MESSAGE_DESIGN = "Parameters";
        // Keys of the pre-programming validation parameters (as the calibration panel fills them) and the markers found in their values.
        public const string ECU_VALIDATION_VISIBILITY_KEY = "ConnectedVCIName", ECU_VALIDATION_ATTEMPTS_KEY = "CurrentRunLocation";
        public const string ECU_DETECTION_FAILURE_INDICATOR = "ECUDetectionFailure", ECU_MULTIPLE_ECU_DETECTED_INDICATOR = "MultipleECUDetected";
    }
}

namespace ELFA3Services.Services
{
    internal static class LoggingGroup { public const string STANDARD = "STANDARD"; }

    /// <summary>Ids of the metadata parameters the V3.1 data service reads (and the keys of its calibration parameters;
    /// the calibration screen reads the controller state under ECUState).</summary>
    internal static class MetaDataConstants
    {
        public const string ECUInstanceCalibrationId = "ECUInstanceCalibration", CVNCalibrationId = "CVNCalibration";
        public const string ControllerSwStatusParameterId = "ECUState";
    }

    internal static class BaseMetadata { public const string WorkOrderNotSelectedKey = "WorkOrderNotSelected"; }

    internal enum ReturnStatus { SUCCESS = (int)Common.Status.OK }

    internal static class InternalLiterals { public const string DmfCommandTypeElfApplication = "ElfApplication"; }

    internal static class CommsConstants { public const string RX_MODULE_ID = "RxModule"; }

    internal static class ClassAndMethod
    {
        public static string Of(Type type, MethodBase method) => type.FullName + "." + method?.Name;
    }


    /// <summary>DTC service of ELFA3 V3.1 controllers.</summary>
    internal class ELFA3_V3_1DTCService : EltaNia.Services.DTCService
    {
        public ELFA3_V3_1DTCService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService) { }
    }

    internal partial class ELFA3V31SystemMetadataService
    {
        private const string _methodEntry = Common.Models.Conversions.MethodEntry, _methodExit = Common.Models.Conversions.MethodExit;
    }
}

namespace ELFA3Services.Services.Comms
{
    /// <summary>Comm service of ELFA3 controllers other than "3.1" (CommFactory).</summary>
    public class ELFA3CommService : EltaNia.Services.Comms.ZenvivanUDSCommsService
    {
        public ELFA3CommService(string workingDir, System.Collections.Generic.List<CommServices.Services.ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations) { }
    }
}

namespace EltaNia.Services.ECUCalibration.Models
{
    /// <summary>Dialog context of a calibration error; the dialog service shows it with its error code.</summary>
    public class ZenvivanECUCalibrationErrorDialogContext : Applications.Core.DialogContext
    {
        public ZenvivanECUCalibrationErrorDialogContext(string message) : base(message) { }

        public int ErrorCode { get; set; }
    }
}
