namespace Common.Models
{
    /// <summary>
    /// Log headers and argument names written by the flashing states.
    /// </summary>
    internal static class LogMsg
    {
        internal const string METHOD_ENTRY = "Entry";
        internal const string METHOD_EXIT = "Exit";
        internal const string ARG_ERROR_CODE = "error";
        internal const string ARG_RESULT_DATA = "resultData";
        internal const string TYPE_FLASH_SERVICE_ERROR_CODES = "FlashServiceErrorCodes";
        internal const string TYPE_IRESULT_DATA = "IResultData";
    }
}
