/*
 * Holds one activity log entry: user, version, connection, ECUInfo and activity name strings, plus
 * a payload of type T.
 */
namespace Applications.Core
{
    public class ActivityLogDetails<T>
    {
        public string User { get; set; }

        /// <summary>
        /// Only code in this assembly can set this; outside code can only read it, and ECUInfo
        /// works the same way.
        /// </summary>
        public string ApplicationVersion { get; internal set; }

        public string ConnectionType { get; set; }

        public string ECUInfo { get; internal set; }

        public string ActivityName { get; set; }

        public T ActivityDetails { get; set; }
    }
}
