using System;
using System.Collections.Generic;
using System.Diagnostics;
using Applications.Core;
using Common.Models;

namespace Common
{
    /// <summary>
    /// Kind of a log entry written through <see cref="MsgLoggerEventExtensions.WriteLine"/>.
    /// </summary>
    internal enum AppEventId
    {
        MethodEnter,
        MethodExit,
        NotifyInfo,
        NotifyError,
        Exception
    }

    /// <summary>
    /// Message heads of the log entries of the data service.
    /// </summary>
    internal static class LogCategory
    {
        public const string Function = "Function";
        public const string Return = "Return";
        public const string Error = "Error";
        public const string Exception = "Exception";
    }

    /// <summary>
    /// The event-id form of MsgLogger.WriteLine that this part calls.
    /// </summary>
    internal static class MsgLoggerEventExtensions
    {
        public static void WriteLine(this MsgLogger logger, AppEventId eventId, string className = null, string methodName = null,
            List<Argument> arguments = null, ReturnValue returnValue = null, string message = null, Exception exception = null)
        {
            LogLevel level = eventId == AppEventId.NotifyError || eventId == AppEventId.Exception ? LogLevel.Error
                : eventId == AppEventId.NotifyInfo ? LogLevel.Info : LogLevel.TRACE;
            if (logger.CanLogMsg(level))
            {
                logger.WriteLine(Conversions.BuildLogMsg(level, message, className, methodName, arguments, returnValue, exception), level);
            }
        }
    }

    /// <summary>
    /// Name of the method that logs, also from inside an async state machine.
    /// </summary>
    internal static class ExceptionHelper
    {
        public static string GetActualAsyncMethodName()
        {
            var method = new StackFrame(1).GetMethod();
            string name = method?.DeclaringType?.Name ?? string.Empty;
            // An async method runs in a generated type named "<Method>d__N".
            int start = name.IndexOf('<'), end = name.IndexOf('>');
            return start == 0 && end > 1 ? name.Substring(1, end - 1) : method?.Name;
        }
    }
}

namespace Common
{
    /// <summary>
    /// Name of the class whose member calls it (for the class name in log entries).
    /// </summary>
    internal static class Reflection
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetClassName() => new StackFrame(1).GetMethod()?.DeclaringType?.Name;
    }

    /// <summary>
    /// Translation keys of the flash states.
    /// </summary>
    internal static class StringIds
    {
        /// <summary>
        /// Key of the parameter save state's description, which the restore state looks for
        /// among the states before it.
        /// </summary>
        public const string ECU_FLASH_PARAMS_SAVE_STATE_DESC = "ECUFlash.ECUFlashStateMachine.ParametersSave";
    }
}

namespace Common.Exceptions
{
    /// <summary>
    /// Error codes the audit trail service puts on its DiagnosticExceptions.
    /// </summary>
    internal enum DiagnosticExceptionErrorCodes
    {
        GENERICEXCEPTION = 1,
        RESULTWASNULLOREMPTY = 2
    }
}
