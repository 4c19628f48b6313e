namespace BMSServices.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    /// Message texts of the BMS flash service's log lines.
    /// </summary>
    internal static class MessageFlags
    {
        public const string MethodEntry = "Entering";
        public const string MethodExit = "Exiting";
        public const string Success = "Success";
        public const string Failure = "Failure";
        public const string CommPort = "Comm port error";
    }
}
