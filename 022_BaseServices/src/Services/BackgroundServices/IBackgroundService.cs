using System;
using System.Threading.Tasks;

namespace BaseServices.Services.BackgroundServices
{
    /// <summary>
    /// The execution interface implemented by the background services.
    /// </summary>
    public interface IBackgroundService
    {
        /// <summary>
        /// Context of the service
        /// </summary>
        IBackgroundServiceContext Context { get; }

        /// <summary>
        /// Service type
        /// </summary>
        Guid ServiceType { get; }

        /// <summary>
        /// Flag showing whether the background service is already running.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Starts the background service.
        /// </summary>
        /// <returns>True if successfully start; false otherwise</returns>
        Task<bool> Start();

        /// <summary>
        /// Stops the background service.
        /// </summary>
        Task Stop();
    }
}
