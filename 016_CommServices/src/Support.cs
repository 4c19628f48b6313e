using System;
using System.Linq;
using Common.Exceptions;

namespace CommServices
{
    /// <summary>
    /// Tags of the log entries.
    /// </summary>
    internal static class SubEvent
    {
        public const string MethodIn = "MethodIn";
        public const string MethodOut = "MethodOut";
        public const string Exception = "Exception";
        public const string Failed = "Failed";
    }

    internal static class CLogMsgTag
    {
        public const string Enter = "Enter";
        public const string Leave = "Leave";
    }

    internal static class Constants
    {
        public const string LogFunctionTag = "Function";
        public const string LogReturn = "Return";
        public const string LogError = "Error";
        public const string Result = "Result";
        public const string DotSeparator = ".";
    }

    internal static class ErrorCodeType
    {
        public const int InvalidParameterId = (int)DiagnosticErrorCodes.InvalidArgument;
    }

    internal static class Utilities
    {
        private static readonly string[] prefixes = { ".", "get_", "set_", "add_", "remove_" };

        /// <summary>
        /// The member name without its compiler prefix: ".ctor" gives "ctor", "get_Id" gives "Id".
        /// </summary>
        public static string RemoveMemberPrefix(string memberName)
        {
            string prefix = prefixes.FirstOrDefault(p => memberName.StartsWith(p, StringComparison.Ordinal));
            return prefix == null ? memberName : memberName.Substring(prefix.Length);
        }
    }
}
