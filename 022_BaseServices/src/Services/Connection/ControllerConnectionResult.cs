using CommServices.Services;
using System.Collections.Generic;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// Result of one ScanAsync call; DetectedIdentifiers is set only when identification
    /// mismatches.
    /// </summary>
    internal class ControllerConnectionResult
    {
        internal ICommsResult CommsResult { get; set; }
        internal List<string> DetectedIdentifiers { get; set; }

        public ControllerConnectionResult()
        {
        }
    }
}
