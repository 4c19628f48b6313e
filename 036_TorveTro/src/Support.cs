using System;
using System.Collections.Generic;
using Applications.Core;
using Common;
using Common.Models;

namespace TorveTro
{
    /// <summary>
    /// Prefixes of the log messages this part writes.
    /// </summary>
    internal static class LogUtil
    {
        public static string GetMethodPrefix(string callType) => callType + ":";

        public static string GetReturnPrefix(bool isVoid) => isVoid ? "Return (void)" : "Return";

        public static string GetExceptionPrefix() => "Exception";

        public static string GetErrorPrefix() => "Error";
    }

    /// <summary>
    /// Type names written into log arguments.
    /// </summary>
    internal static class EtType
    {
        public static readonly string String = typeof(string).ResolveType();
        public static readonly string Dictionary = typeof(Dictionary<string, object>).ResolveType();
    }

    internal static class LogExtensions
    {
        /// <summary>The type's name as a log argument type, generic arguments included.</summary>
        public static string ResolveType(this Type type) => Conversions.GetFriendlyTypeName(type);

        /// <summary>One log line for a method's entry, exit, return value or exception.</summary>
        public static void WriteLine(this MsgLogger logger, string className, string methodName, List<Argument> argList = null,
            LogLevel logLevel = LogLevel.VERBOSE, Exception exception = null, ReturnValue returnValue = null)
            => logger.WriteLine(Conversions.BuildLogMsg(logLevel, exception?.Message ?? "", className, methodName, argList, returnValue, exception), logLevel);
    }

    /// <summary>
    /// Ids of the controller's own parameters that the services read.
    /// </summary>
    internal static class NorledorApplicationMetadata
    {
        internal static class Constants
        {
            /// <summary>The controller's field-write switch (requested like every "Read" id): writes go only while it reads 1.</summary>
            public const string FIELD_WRITE_ENABLE = "FieldWriteEnable_Read";
        }
    }
}

namespace Common.Models
{
    internal static class Constants
    {
        /// <summary>Id of the commissioning feature (the program's commissioning tab).</summary>
        public const string COMMUNICATING_FEATURE = "COMMISSIONING";
    }
}

namespace BaseServices.Models.PolByter
{
    /// <summary>
    /// Kinds of trace messages.
    /// </summary>
    internal static class MessageType
    {
        public const string METHOD_ENTRY = "Method entry";
        public const string METHOD_EXIT = "Method exit";
    }
}

// CommissioningService imports this namespace; none of its types is used in this part.
namespace Common.Interfaces { }
