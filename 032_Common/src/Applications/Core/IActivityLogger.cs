/*
 * Extends ILogger with generic activity logging, which takes details and an optional error, plus
 * Close.
 */
using Applications.Core;

namespace Applications.Core
{
    public interface IActivityLogger : ILogger
    {
        void Log<T>(string activityName, T activityDetails, string error = null);
        void Close();
    }
}
