using System;

namespace Applications.Core
{
    /// <summary>
    /// Provides method to log message details in log file
    /// </summary>
    /// <typeparam name="T">Type of log message</typeparam>
    public class MessageLogDetails<T>
    {

        #region PublicMembers

        /// <summary>
        /// Backing field for LogLevel.
        /// </summary>
        private LogLevel LogLevelType;

        /// <summary>
        /// Get or set log level
        /// </summary>
        public LogLevel LogLevel
        {
            get { return LogLevelType; }
            set { this.LogLevelType = value; }
        }

        private T LogDetails;

        /// <summary>
        /// Get or set log message details
        /// </summary>
        public T LogMessageDetails
        {
            get { return this.LogDetails; }
            set { this.LogDetails = value; }
        }

        /// <summary>
        /// Only code in this assembly can set the path, while callers can read it.
        /// </summary>
        private string FilePathDetails;

        /// <summary>
        /// Get or set log file target path
        /// </summary>
        public string FilePath
        {
            get { return this.FilePathDetails; }
            // Setting is limited to this assembly so external callers cannot change where a
            // message is stored.
            internal set { this.FilePathDetails = value; }
        }
        #endregion

    }
}
