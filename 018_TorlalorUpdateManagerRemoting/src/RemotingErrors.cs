using System;
using System.Runtime.Serialization;

namespace Torlalor.UpdateManager.Errors
{
    public static class RemotingErrors
    {
        public const int ServiceNotRunning = 7001;
        public const int ServiceNotRunningError = 7002;
        public const int PushUINotRunning = 7003;
        public const int PushUINotRunningError = 7004;
    }

    /// <summary>
    /// The update service is not running, so its remote objects cannot be reached.
    /// </summary>
    [Serializable]
    public class ServiceNotRunningErrorException : ErrorException
    {
        public ServiceNotRunningErrorException(int errorNumber) : base(errorNumber) { }

        protected ServiceNotRunningErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The push application is not running, so it cannot be asked for dialogs.
    /// </summary>
    [Serializable]
    public class PushUINotRunningErrorException : ErrorException
    {
        public PushUINotRunningErrorException(int errorNumber) : base(errorNumber) { }

        protected PushUINotRunningErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
