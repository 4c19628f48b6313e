using System;
using System.Collections.Generic;
using Applications.Core;
using Common;
using Common.Models;

namespace BaseServices.Services.Connection
{
    internal static class MsgLoggerExtensions
    {
        /// <summary>
        /// Writes a trace entry; the message and the arguments are only built when trace logging
        /// is on.
        /// </summary>
        internal static void CanLogAndWriteLine(this MsgLogger logger, Func<string> message, Func<List<Argument>> arguments, string className, string methodName)
        {
            if (logger.CanLogMsg(LogLevel.Trace))
            {
                logger.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, message(), className, methodName, arguments?.Invoke(), null, null), LogLevel.Trace);
            }
        }

        internal static void CanLogAndWriteLine(this MsgLogger logger, Func<string> message, string className, string methodName, Func<List<Argument>> arguments = null)
            => logger.CanLogAndWriteLine(message, arguments, className, methodName);

        /// <summary>
        /// Writes an entry of a trace category, such as CoreConstants.DEV_TRACE, at trace level.
        /// </summary>
        internal static void WriteLine(this MsgLogger logger, string category, string message) => logger.WriteLine(message, LogLevel.Trace);
    }
}
