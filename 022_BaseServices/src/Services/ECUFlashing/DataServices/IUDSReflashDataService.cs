/*
 * Drives a UDS reflash: it enters bootloader state with a retry count, either blocking or with a
 * status callback, then transfers flash file segments with progress callbacks.
 */
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using System;
using System.Threading.Tasks;

namespace BaseServices.Services.ECUFlashing.DataServices
{
    public interface IUDSReflashDataService
    {
        bool GoToBootloaderState(int retryCount);
        Task GoToBootloaderStateAsync(int retryCount, Action<bool, int> statusMonitorCallback);
        Task<bool> TransferSegments(IFlashFileReader flashFileReader, short timeoutMilliSeconds, Action<ITransferSegmentsResultDataOM> statusMonitorCallback);
    }
}
