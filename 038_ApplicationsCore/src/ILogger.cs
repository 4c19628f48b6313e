namespace Applications.Core
{
    /// <summary>
    /// Interface for logger.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Specify the data structure of the log message
        /// </summary>
        DataFormat Type { get; set; }

        /// <summary>
        /// Encrypt and save logs
        /// </summary>
        void EncryptAndSaveLogs();
    }
}
