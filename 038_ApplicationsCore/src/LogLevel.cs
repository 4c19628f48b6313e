/*
 * Defines seven log levels numbered 0 to 6, from None through Trace, followed by many alias names
 * that each equal one of those seven values. Because aliases share values, comparisons such as
 * level <= Warning treat an alias exactly as its base level, parsing any alias name yields the
 * base value, and ToString on a shared value may return any of its names.
 */
namespace Applications.Core
{
    public enum LogLevel
    {
        /// <summary>
        /// None is zero, so an unset or default LogLevel field reads as None.
        /// </summary>
        None,
        Critical,
        Error,
        Warning,
        Information,
        Debug,
        Trace,

        // The names the parts use for these seven levels, each equal to the level it means
        // (Low, Medium, High and Max are verbosity steps; Ln is the level of number n).
        NON = None,
        /// <summary>
        /// A switch statement cannot list two names of one value as separate cases; for example
        /// case CRITICAL and case L1 together fail to compile.
        /// </summary>
        CRITICAL = Critical, L1 = Critical,
        ERROR = Error, ERR = Error, Err = Error, ErrorLevel = Error, ErrorMsg = Error, ERROR_LVL = Error,
        ERROR_LOG = Error, ERROR_INFO = Error, L2_ERROR = Error, LL_ERROR = Error, L_ERROR = Error,
        APP_ERROR_HIGH = Error, Exception = Error, EXCEPTION = Error, Failure = Error, SEVERE = Error,
        L2 = Error, Level2 = Error,
        WARN = Warning, Warn = Warning, WARNING = Warning, WARN_LVL = Warning, LOG_LEVEL_WARNING = Warning,
        INFO = Information, Info = Information, INFORMATION = Information, INF = Information,
        INFO_LVL = Information, LOG_INFO = Information, LOG_LEVEL_INFO = Information, LOG4 = Information,
        CONFIG = Information, Successful = Information, Log = Information, Normal = Information,
        MINIMAL = Information, Low = Information, Application = Information, Initialization = Information,
        User_Functionality_Only = Information,
        DEBUG = Debug, DBG = Debug, DEBUG3 = Debug, DEBUG_LOG = Debug, DEBUGGING = Debug, LOG_DEBUG = Debug,
        L_DEBUG = Debug, kDebug = Debug, APP_DBG_LOW = Debug, APP_DBG_MED = Debug, DbgDetails = Debug,
        DbgL4PubMethEntry = Debug, Detail = Debug, Detailed = Debug, DETAILED = Debug, DETAIL_LVL = Debug,
        Diagnostic = Debug, DIAG = Debug, INTERNALINFO = Debug, FINE = Debug, Fine = Debug, Medium = Debug,
        /// <summary>
        /// Domain-style names here such as Comm or J1939Core are plain Debug, so filtering cannot
        /// tell them apart from other Debug messages.
        /// </summary>
        Comm = Debug, BUS_DEBUG = Debug, DATA_SERVICE = Debug, J1939Core = Debug, LFEATURE = Debug,
        /// <summary>
        /// L5_TRACE_METHOD equals Debug, value 5, not Trace, value 6, whatever its name says.
        /// </summary>
        Api = Debug, DEVELOPER = Debug, DVLOG = Debug, CUSTOM1LVL = Debug, L5_TRACE_METHOD = Debug,
        TRACE = Trace, TRC = Trace, TRACE_METHOD_SAMPLING = Trace, VERBOSE = Trace, Verbose = Trace,
        VerboseLevel = Trace, VERBOSE_LVL = Trace, VERBOSE_DEBUGGING = Trace, HighVerboseDebug = Trace,
        HighVerbosity = Trace, High = Trace, Max = Trace, FullDebug = Trace, FINER = Trace, FINEST = Trace,
        ALLUNITS = Trace, L6 = Trace, L6_TRACE = Trace, L6_VERBOSE = Trace, L6_LOG = Trace,
        L6_SERVICE_LOG = Trace, L6_ARCHITECTURE = Trace, L6_DEBUG_LOG_LEVEL = Trace, Level6 = Trace,
        Entry = Trace, Entrance = Trace, Entering = Trace, Exit = Trace, Exiting = Trace, MethodEntry = Trace,
        MethodEntryExit = Trace, MethodEntryExitMsg = Trace, METHOD_ARGS = Trace, METHODINFO = Trace,
        LogMethods = Trace, Function = Trace, File_Function_Only = Trace, Creation = Trace, CallFlow = Trace,
        Flow = Trace, Sys_Flow = Trace, AUTOFLOW = Trace
    }
}
