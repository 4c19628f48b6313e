using System.Collections.Generic;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Services;

// The families name the shared system services of this part also by their Accelera names: each
// Accelera class is the Zenvivan class of the same job under that name.
namespace EltaNia.Services
{
    public class AcceleraSpeedEcuCalibrationService : ZenvivanSpeedEcuCalibrationService
    {
        /// <summary>The feature id the speed calibration service is asked for by.</summary>
        public const string EcuCalibrationFeatureId = EltaNia.Models.Constants.Features.EcuCalibrationService;

        public AcceleraSpeedEcuCalibrationService(string workingDir, IDataService dataService, IMetadataService metadataService, WebServiceWrapper webServiceWrapper = null, ICalFileDecrypter calFileDecrypter = null, IAppSecurityMetadataService appSecurityMetadataService = null)
            : base(workingDir, dataService, metadataService, webServiceWrapper, calFileDecrypter, appSecurityMetadataService) { }

        public AcceleraSpeedEcuCalibrationService(string workingDir, ITranslationMetadataService translationMetadataService, WebServiceWrapper webServiceWrapper = null, ICalFileDecrypter calFileDecrypter = null, IAppSecurityMetadataService appSecurityMetadataService = null)
            : base(workingDir, translationMetadataService, webServiceWrapper, calFileDecrypter, appSecurityMetadataService) { }
    }

    public class AcceleraSystemMetadataService : ZenvivanSystemMetadataService
    {
        public AcceleraSystemMetadataService(string workingDir, IMetadataService metadataService) : base(workingDir, metadataService) { }
    }

    public class AcceleraSystemService : ZenvivanSystemService
    {
        public AcceleraSystemService(ICommService commService) : base(commService) { }
    }

    public class AcceleraUDSDataService : ZenvivanUDSDataService, IAcceleraUDSDataService
    {
        public AcceleraUDSDataService(ICommService service, IMetadataService metadataService, BaseServices.Models.UnitGroup unitGroup)
            : base(service, metadataService, unitGroup) { }

        public AcceleraUDSDataService(ICommService service, IMetadataService metadataService, BaseServices.Models.UnitGroup unitGroup, ZenvivanSystemMetadataService systemMetadataService)
            : base(service, metadataService, unitGroup, systemMetadataService) { }
    }

    public interface IAcceleraUDSDataService : IZenvivanUDSDataService
    {
    }

    public class AcceleraCalibrationUpdateCheckResultDataOM : ZenvivanCalibrationUpdateCheckResultDataOM
    {
        public AcceleraCalibrationUpdateCheckResultDataOM(bool isRevisionAvailable, CalibrationSource source = default(CalibrationSource), string availableRevisionCode = "",
            RevisonCalType revisonCalType = RevisonCalType.None, ECUCalibrationError error = null)
            : base(isRevisionAvailable, source, availableRevisionCode, revisonCalType, error) { }
    }
}

namespace EltaNia.Services.Comms
{
    public class AcceleraUDSCommsService : ZenvivanUDSCommsService, IAcceleraUDSCommsService
    {
        public AcceleraUDSCommsService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations) { }
    }

    public interface IAcceleraUDSCommsService : IZenvivanUDSCommsService
    {
    }
}

namespace EltaNia.Services.ECUFlashing.ECUFlashServices
{
    public abstract class AcceleraECUFlashService : ZenvivanECUFlashService
    {
        protected AcceleraECUFlashService(BaseServices.Services.ECUFlashing.ECUFlashServices.IECUFlashServiceContext ecuFlashServiceContext) : base(ecuFlashServiceContext) { }
    }
}

namespace EltaNia.Services.ECUFlashServices.FlashFileReaders
{
    public class AcceleraFlashFileReaderProvider : ZenvivanFlashFileReaderProvider
    {
    }
}

namespace EltaNia.Models.Rules
{
    public class AcceleraRuleEvaluationResult : ZenvivanRuleEvaluationResult
    {
    }
}
