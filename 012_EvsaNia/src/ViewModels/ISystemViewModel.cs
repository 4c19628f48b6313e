/*
 * View model for one vehicle system: it starts with an IVehicleSystem, shuts down, and reports
 * whether it is running and which system it holds.
 */
using BaseServices.Services.Connection;

namespace EvsaNia.ViewModels
{
    public interface ISystemViewModel
    {
        IVehicleSystem CurrentSystem { get; }
        IControllerConnectionConfigurator ConnectionConfigurator { get; }
        bool IsRunning { get; }
        void Shutdown();
        void Startup(IVehicleSystem vehicleSystem);
    }
}
