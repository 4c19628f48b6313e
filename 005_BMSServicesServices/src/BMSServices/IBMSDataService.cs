using EltaNia.Services;

namespace BMSServices.Services
{
    /// <summary>
    /// The battery management system's data service, as the system service hands it to its features.
    /// </summary>
    public interface IBMSDataService : IUDSDataService
    {
    }
}
