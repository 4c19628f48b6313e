/*
 * Builds the system service for a system type over a given comm service and unit group.
 */
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;

namespace BaseServices.Factory
{
    public interface ISystemFactory
    {
        ISystemService Get(string systemType, ICommService commService, UnitGroup unitGroup);
    }
}
