using System;
using System.Threading.Tasks;

using BaseServices.Services.ECUFlashing.ECUFlashServices;
using SelviTia.Interfaces;

namespace CyvoDex.Services.ECUFlashing.ECUFlashServices.RaptorServices
{
    /// <summary>
    /// Definition of Raptor reflash service that enables ECU reprogrammability through MSCM
    /// </summary>
    public interface IRaptorReflashService
    {
        /// <summary>
        /// Triggers when the ECU flash progress has changed
        /// </summary>
        event EventHandler<ReflashEventArgs> ProgressChanged;

        /// <summary>
        /// Gain CAN access and start ECU reflash procedure
        /// </summary>
        Task<bool> Start();

        /// <summary>
        /// Perform cleanup and restores CAN access
        /// </summary>
        /// <param name="errorCode">flash error code</param>
        Task<FlashServiceErrorCodes> Stop(FlashServiceErrorCodes errorCode);

        /// <summary>
        /// Perform full ECU reflash process
        /// </summary>
        /// <param name="rpgFlashFilePath">Location of the flash file</param>
        Task<bool> Reflash(string rpgFlashFilePath);

        /// <summary>
        /// Indicates whether the current installed flash package is corrupt.
        /// </summary>
        bool IsFlashPackageCorrupt { get; }
    }
}
