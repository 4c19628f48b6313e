namespace BMSServices.Services.Features
{
    /// <summary>
    /// Texts that the BMS feature services put in front of their entry and exit log messages.
    /// </summary>
    internal static class LogResources
    {
        public const string Enter = "Entering";
        public const string Exit = "Exiting";
    }
}
