/*
 * Extends the UDS comm service with a lookup of routine properties by string identifier.
 */
using CommServices.Models;
using CommServices.Services.Comms;
using MetadataServices.Models;

namespace EltaNia.Services.Comms
{
    public interface IZenvivanUDSCommsService : IUDSCommService
    {
        RoutineProperties GetRoutineProperties(string id);
    }
}
