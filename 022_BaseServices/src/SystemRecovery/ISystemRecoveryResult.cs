/*
 * Gives the outcome of a recovery attempt: a success flag and a plain integer error code, not a
 * FlashServiceErrorCodes value.
 */
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.SystemRecovery;

namespace BaseServices.SystemRecovery
{
    public interface ISystemRecoveryResult
    {
        bool IsSuccess { get; }
        int ErrorCode { get; }
    }
}
