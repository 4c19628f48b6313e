/*
 * Wraps one flash service error code as an IResultData, fixed at construction.
 */
using DiagnosticFrameworkStateMachine;

namespace BaseServices.Services.ECUFlashing.ECUFlashServices
{
    public class ResultData : IResultData
    {
        public FlashServiceErrorCodes Error { get; private set; }
        public ResultData(FlashServiceErrorCodes error)
        {
            Error = error;
        }
    }
}
