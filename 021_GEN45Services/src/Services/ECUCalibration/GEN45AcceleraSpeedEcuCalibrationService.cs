using EltaNia.Services;
using MetadataServices.Metadata;

namespace GEN45Services.Services.ECUCalibration
{
    /// <summary>Speed calibration of a GEN4.5 controller, as the shared speed calibration service does it.</summary>
    internal class GEN45AcceleraSpeedEcuCalibrationService : AcceleraSpeedEcuCalibrationService
    {
        public GEN45AcceleraSpeedEcuCalibrationService(string workingDir, BaseServices.Services.IDataService dataService, IMetadataService metadataService)
            : base(workingDir, dataService, metadataService) { }
    }
}
