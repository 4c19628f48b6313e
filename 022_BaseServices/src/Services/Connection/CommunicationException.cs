using System;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// Raised when a controller cannot be reached; Code holds one of ExceptionDefines.
    /// </summary>
    public class CommunicationException : Exception
    {
        public enum ExceptionDefines : uint
        {
            CONNECTION_FAILURE_EXCEPTION = 1,
            NODE_CONNECTION_FAILURE_EXCEPTION = 2
        }

        public uint Code { get; }

        public CommunicationException(uint code, string message) : base(message)
        {
            Code = code;
        }
    }
}
