using System.Collections.Generic;
using CommServices.Services;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// The Connection result returned to the caller of IConnectionService.ConnectSystemAsync API.
    /// </summary>
    public interface ISystemConnectionResult
    {
        /// <summary>
        /// Flag which indicates whether the connection to the controller was successful or not.
        /// </summary>
        bool IsSuccess { get; }
        
        /// <summary>
        /// Comms error code, read together with IsSuccess.
        /// </summary>
        CommsErrorCode ErrorCode { get; }
        
        /// <summary>
        /// Settable so client code can attach its own error code.
        /// </summary>
        int ClientSpecificErrorCode { get; set; }

        /// <summary>
        /// Id strings reported by controller - hardware number and software numbers, etc.
        /// </summary>
        List<string> DetectedIdentifiers { get; }
    }
}
