using System;
using System.IO;
using System.Runtime.CompilerServices;
using Applications.Core;
using Common;
using Common.Models;

namespace FendeDex
{
    /// <summary>Messages that mark a method's entry and exit in the log.</summary>
    internal static class UsageEnum
    {
        public const string ENTRY = "Entry";
        public const string EXIT = "Exit";
    }

    internal static class LoggingMessages
    {
        public const string START_OF_METHOD = "Start of method";
        public const string END_OF_METHOD = "End of method";
    }

    internal static class RecordSource
    {
        public const string Blended = "Trace";
    }

    internal static class ConstantValues
    {
        public const string StringType = "string";
    }

    internal static class Constants
    {
        /// <summary>Ids of parameters computed from others (ReadExp) start with this; the rest come from CAN frames.</summary>
        public const string NONSTD_ID_PREFIX = "NonStd_";
    }

    internal static class LogExtensions
    {
        /// <summary>One log line for the calling method: entry or exit, its return value or its exception.</summary>
        public static void WriteLine(this MsgLogger logger, LogLevel logLevel, ReturnValue returnValue = null, Exception exception = null,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "")
        {
            if (logger.CanLogMsg(logLevel))
                logger.WriteLine(Conversions.BuildLogMsg(logLevel, exception?.Message ?? "", Path.GetFileNameWithoutExtension(filePath), methodName, null, returnValue, exception), logLevel);
        }
    }
}

namespace FendeDex.Services.PCANBasicProvider
{
    /// <summary>Frame types passed as the message type of a raw CAN frame.</summary>
    public enum EnumCAN_Type : byte
    {
        PCAN_MESSAGE_STANDARD = Peak.Can.Basic.TPCANMessageType.PCAN_MESSAGE_STANDARD,
        PCAN_MESSAGE_RTR = Peak.Can.Basic.TPCANMessageType.PCAN_MESSAGE_RTR,
    }
}

// Imported by the services of this part; none of their types is used here.
namespace Common.Parameters { }
namespace CommServices.Device { }
namespace BaseServices.Extensions { }
