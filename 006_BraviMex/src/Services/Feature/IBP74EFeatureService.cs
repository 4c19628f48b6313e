/*
 * Start, stop and initial-state reading shared by every BP74E feature service.
 */
namespace BraviMex.Services.Feature
{
    public interface IBP74EFeatureService : BaseServices.Services.IFeatureService
    {
        bool StartFeature();
        Models.BP74EFeature ReadInitialState();
        bool StopFeature();
    }
}
