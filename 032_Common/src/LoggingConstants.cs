namespace Common
{
    /// <summary>
    /// Defines constants used to log a message
    /// </summary>
    public static class LoggingConstants
    {
        /// <summary>
        /// message to be logged when entering a method
        /// </summary>
        public const string EnteringLogMsg = "Entered ";

        /// <summary>
        /// message to be logged when exiting a method
        /// </summary>
        public const string ExitingLogMsg = "Exiting ";

        /// <summary>
        /// message to be logged when exception occurred in a method
        /// </summary>
        public const string ExceptionLogMsg = "Exception occurred ";
    }
}
