using System;
using System.Runtime.Serialization;

namespace Torlalor.UpdateManager.Errors
{
    /// <summary>
    /// An update manager error identified by its number; the number crosses remoting with it.
    /// </summary>
    [Serializable]
    public class ErrorException : Exception
    {
        public ErrorException(int errorNumber)
            : this(errorNumber, null)
        {
        }

        public ErrorException(int errorNumber, string message)
            : base(message ?? "Update manager error " + errorNumber)
        {
            ErrorNumber = errorNumber;
        }

        protected ErrorException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ErrorNumber = info.GetInt32(nameof(ErrorNumber));
        }

        public int ErrorNumber { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(ErrorNumber), ErrorNumber);
        }
    }

    /// <summary>
    /// Raised when a step of an update ends in a state that it has no error number for.
    /// </summary>
    [Serializable]
    public class ExecutionNotCompleted : Exception
    {
        public ExecutionNotCompleted(string message)
            : base(message)
        {
        }

        protected ExecutionNotCompleted(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    public static class UpdateManagerErrors
    {
        public const int ErrorLongPathDuringInstall = 6501;
    }
}
