/*
 * Holds event data that pairs a recovery result with the VCI channel the recovery runs on.
 */
using CommServices.Services.VCIs;
using BaseServices.SystemRecovery;

namespace BaseServices.Services.SystemRecovery
{
    public interface IRecoveryStatusEventArgs
    {
        ISystemRecoveryResult SystemRecoveryResult { get; }
        IVCIChannel RecoveringOnVCIChannel { get; }
    }
}
