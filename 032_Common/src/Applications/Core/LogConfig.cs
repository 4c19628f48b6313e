using System.Linq;

namespace Applications.Core
{
    /// <summary>
    /// Log details from application to send details to Message and activity logging
    /// </summary>
    public class LogConfig
    {

        /// <summary>
        /// Get or set user details
        /// </summary>
        public string CurrentUser
        { get; set; }

        /// <summary>
        /// Get or set connection type
        /// </summary>
        public string ConnectionType
        { get; set; }

        /// <summary>
        /// Get or set application version
        /// </summary>
        public string AppVersion
        { get; set; }

        /// <summary>
        /// Get or set ecu info
        /// </summary>
        public string ECUInfo
        { get; set; }

        /// <summary>
        /// Gets or sets tool instance info.
        /// </summary>
        /// <value>
        /// The tool instance.
        /// </value>
        public string ToolInstance
        { get; set; }

        /// <summary>
        /// Gets or sets log files path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string FilePath
        { get; set; }
    }
}
