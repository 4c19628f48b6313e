using System;

namespace BaseServices.Services
{
    public interface ICustomEcuCalibrationService
    {
        /// <summary>
        /// Get the custom calibration service type
        /// </summary>
        Guid Type { get; }
    }
}
