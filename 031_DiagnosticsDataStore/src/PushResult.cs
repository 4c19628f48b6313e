/*
 * Plain outcome record for a push: success flag, time string, error code and message, data and
 * exception.
 */
using System;

namespace DiagnosticsDataStore
{
    public class PushResult
    {
        public bool Success { get; set; }
        public string Time { get; set; }

        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        public string Data { get; set; }
        public Exception Exception { get; set; }
    }
}
