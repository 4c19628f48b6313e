/*
 * Produces the system view model for a given Controller.
 */
using CommServices.Services.Comms;

namespace EvsaNia.ViewModels
{
    public interface IControllerViewModelFactory
    {
        ISystemViewModel GetControllerViewModel(Controller controller);
    }
}
