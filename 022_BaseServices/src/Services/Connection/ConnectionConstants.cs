namespace BaseServices.Services.Connection
{
    /// <summary>
    /// Headers of the log entries written by the connection service.
    /// </summary>
    internal static class CoreConstants
    {
        internal const string ENTRY = "Entry";
        internal const string EXIT = "Exit";
        internal const string SUB_ENTRY = "SubEntry";
        internal const string DEV_TRACE = "Trace";
    }

    /// <summary>
    /// Names of the system-state identifiers that tell where the controller runs.
    /// </summary>
    internal static class GenericConstants
    {
        internal const string SYSTEM_STATE_RESULT_ON_BENCH = "SystemStateResultOnBench";
        internal const string SYSTEM_STATE_RESULT_ON_TESTING_FACILITY = "SystemStateResultOnTestingFacility";
    }

    /// <summary>
    /// Kinds of system-state identifier: a diagnostic session switch or a DID read.
    /// </summary>
    internal static class IdentifierType
    {
        internal const string SESSION = "SESSION";
        internal const string DID = "DID";
    }

    /// <summary>
    /// Kinds of log entry whose names head the connection service's method logs.
    /// </summary>
    internal enum LogLevelDetails
    {
        Enter,
        Normal,
        Exit
    }
}

namespace Common.Models
{
    /// <summary>
    /// Headers of method log entries.
    /// </summary>
    public static class LogMsgType
    {
        public const string MethodEntry = "MethodEntry";
        public const string MethodExit = "MethodExit";
        public const string MethodSuccess = "MethodSuccess";
        public const string MethodSuccessNotNeeded = "MethodSuccessNotNeeded";
    }
}
