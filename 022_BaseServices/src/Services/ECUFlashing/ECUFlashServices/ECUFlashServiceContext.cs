/*
 * Carries what a flash service needs: the vehicle system, comm service, working directory path and
 * factory provider. The constructor sets each value once, and IECUFlashServiceContext exposes them
 * for reading. No argument is checked here, so null values pass through to whoever reads them.
 */
using BaseServices.Factory;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;

namespace BaseServices.Services.ECUFlashing.ECUFlashServices
{
    public class ECUFlashServiceContext : IECUFlashServiceContext
    {

        public IVehicleSystem VehicleSystem { get; private set; }
        public ICommService CommService { get; private set; }
        public string WorkingDirectoryPath { get; private set; }
        public IFactoryProvider FactoryProvider { get; private set; }

        /// <summary>
        /// Context holding all information required to go through reflash procedure
        /// </summary>
        public ECUFlashServiceContext(IVehicleSystem vehicleSystem, ICommService commService, string workingDirectoryPath, IFactoryProvider factoryProvider)
        {
            VehicleSystem = vehicleSystem;
            CommService = commService;
            WorkingDirectoryPath = workingDirectoryPath;
            FactoryProvider = factoryProvider;
        }
    }
}
