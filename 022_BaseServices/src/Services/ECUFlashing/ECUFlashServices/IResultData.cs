/*
 * Carries a flash error code from a step; the default value of that enum is NOERROR.
 */
namespace BaseServices.Services.ECUFlashing.ECUFlashServices
{
    public interface IResultData
    {
        FlashServiceErrorCodes Error { get; }
    };
}
