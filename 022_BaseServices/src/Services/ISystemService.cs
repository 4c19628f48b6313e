using BaseServices.Models;
using CommServices.Services.Comms;
using Common.Models;
using System.Collections.Generic;

namespace BaseServices.Services
{
    /// <summary>
    /// Lists the features a system supports and gives their services.
    /// </summary>
    public interface ISystemService 
    {
        /// <summary>
        /// Supported features of this system.
        /// </summary>
        List<SupportedFeature> GetSupportedFeatures();
        /// <summary>
        /// Service for one supported feature.
        /// </summary>
        IFeatureService GetFeatureService(string featureId);

        /// <summary>
        /// Communication link of the system's main controller.
        /// </summary>
        ICommService CommService { get; }
    }
}
