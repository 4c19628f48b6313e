using System.Text;

namespace Common
{
    /// <summary>
    /// Writes the activity log's text: the opening text of a file, one entry, and the closing text.
    /// </summary>
    public interface IDataFormatter
    {
        void Initialize(StringBuilder builder);

        void WriteLog(StringBuilder builder, string appVersion, string activityId, string activityDetails, string connectionType, string ecuInfo, string error, string user);

        void Close(StringBuilder builder);
    }
}
