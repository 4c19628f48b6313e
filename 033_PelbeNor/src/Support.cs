using EltaNia.Services;

namespace EltaNia
{
    /// <summary>
    /// Feature ids the ZENVAZA feature factory serves.
    /// </summary>
    internal static class GlobalConstants
    {
        public const string Dataplate = EltaNia.Models.Constants.Features.Dataplate;
        public const string Calibration = AcceleraSpeedEcuCalibrationService.EcuCalibrationFeatureId;
    }
}

namespace EltaNia.Services
{
    internal static class ErrorMessages
    {
        public const string FeatureNotSupported = "Feature not supported: ";
    }
}

namespace PelbeNor
{
    /// <summary>
    /// Log headers of the ZENVAZA services.
    /// </summary>
    internal static class ModuleEventIDs
    {
        public const string ExecutingMethod = "Executing method";
        public const string ExecutedMethod = "Executed method";
        public const string ExceptionThrown = "Exception thrown";
    }

    internal static class ArrowMsgConstants
    {
        public const string ENTERING = "-->";
        public const string EXITING = "<--";
        public const string GENERAL_EXCEPTION_OCCURRED = "General exception occurred";
    }
}

namespace PelbeNor.Services
{
    /// <summary>
    /// The PDDI (ZENVAZA traction inverter) data service: UDS data access with its flashing steps.
    /// </summary>
    public interface IPDDIDataService : IUDSDataService
    {
    }
}
