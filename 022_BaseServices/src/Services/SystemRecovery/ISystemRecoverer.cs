/*
 * Declares an internal contract, internal because it has no access modifier, that tries to recover
 * a system over a given comm service and returns the result. It raises RecoveryStatusUpdate with a
 * result and a VCI channel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommServices.Services.Comms;
using BaseServices.SystemRecovery;
using CommServices.Services.VCIs;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;

namespace BaseServices.Services.SystemRecovery
{
    interface ISystemRecoverer
    {
        Task<ISystemRecoveryResult> TryRecoverSystemAsync(ICommService commService, CancellationToken cancellationToken = default);
        event EventHandler<IRecoveryStatusEventArgs> RecoveryStatusUpdate;
    }
}
