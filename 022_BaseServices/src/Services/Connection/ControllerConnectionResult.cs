/*
 * Wraps the comms result of a controller scan. With no comms result it reports failure and
 * UnknownError, and it carries any identifier mismatch reasons.
 */
using CommServices.Services;
using System.Collections.Generic;

namespace BaseServices.Services.Connection
{
    public class ControllerConnectionResult : ISystemConnectionResult
    {
        internal ICommsResult CommsResult { get; set; }
        public List<string> DetectedIdentifiers { get; internal set; }

        public bool IsSuccess => CommsResult?.IsSuccess == true;

        public CommsErrorCode ErrorCode => CommsResult?.ErrorCode ?? CommsErrorCode.UnknownError;

        public int ClientSpecificErrorCode { get; set; }

        public ControllerConnectionResult()
        {
        }
    }
}
