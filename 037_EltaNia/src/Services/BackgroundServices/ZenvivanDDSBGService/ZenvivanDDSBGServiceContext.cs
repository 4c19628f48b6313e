using Common;
using System;
using System.Runtime.CompilerServices;

namespace EltaNia.Services.BackgroundServices.ZenvivanDDSBGService
{
    /// <summary>
    /// Context class containing information for ZenvivanDDSBGService service
    /// </summary>
    public class ZenvivanDDSBGServiceContext : BaseServices.Services.BackgroundServices.IBackgroundServiceContext
    {
        /// <summary>
        /// DDS Background service type
        /// </summary>
        public Guid ServiceType { get; set; }

        /// <summary>
        /// Working directory of the diagnostics data store
        /// </summary>
        public string WorkingDirectoryPath { get; set; }

        /// <summary>
        /// File name of the diagnostics data store database
        /// </summary>
        public string DatabaseFileName { get; set; }

        /// <summary>
        /// The properties start null or empty, so ServiceType, WorkingDirectoryPath and
        /// DatabaseFileName must be set before this context goes to the background service, which
        /// copies them at construction.
        /// </summary>
        public ZenvivanDDSBGServiceContext()
        {
        }
    }
}
