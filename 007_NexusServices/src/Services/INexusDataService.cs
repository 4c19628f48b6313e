using EltaNia.Services;

namespace NexusServices.Services
{
    /// <summary>
    /// The Nexus battery system's data service, as the system service hands it to its features.
    /// </summary>
    public interface INexusDataService : IUDSDataService
    {
    }
}
