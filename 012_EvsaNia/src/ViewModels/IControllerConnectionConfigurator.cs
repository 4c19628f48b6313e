/*
 * Configures a connection target from a Controller and exposes the target's name and id.
 */
using CommServices.Services.Comms;

namespace EvsaNia.ViewModels
{
    public interface IControllerConnectionConfigurator
    {
        string TargetName { get; }
        string Id { get; }
        void SetConnectionConfiguration(Controller controller);
    }
}
