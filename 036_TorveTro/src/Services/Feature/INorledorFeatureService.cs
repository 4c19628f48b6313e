/*
 * Extends the general feature service contract with reading an initial NorledorFeature and with
 * starting and stopping monitoring.
 */
using BaseServices.Services;
using TorveTro.Models;

namespace TorveTro.Services.Feature
{
    public interface INorledorFeatureService : IFeatureService
    {
        NorledorFeature ReadInitialState();

        void StartMonitoring();
        void StopMonitoring();
    }
}
