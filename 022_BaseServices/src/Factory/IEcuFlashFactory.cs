/*
 * Builds a flash service for one vehicle system from its comm service, the factory provider and a
 * unit group.
 */
using BaseServices.Models;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using CommServices.Services.Comms;

namespace BaseServices.Factory
{
    public interface IEcuFlashFactory
    {
        IECUFlashService Get(BaseServices.Services.Connection.IVehicleSystem vehicleSystem, ICommService commService, IFactoryProvider factoryProvider, UnitGroup unitGroup);
    }
}
