namespace Applications.Core
{
    /// <summary>
    /// Interface for message logger.
    /// </summary>
    public interface IMessageLogger : ILogger
    {
        /// <summary>
        /// Logs a message based on log level.
        /// </summary>
        /// <param name="logLevel"></param>
        /// <param name="logMessageDetails"></param>
        void Log<T>(LogLevel logLevel, T logMessageDetails);
    }
}
