using System;
using System.Text;

namespace Common
{
    public class ActivityLogCSVFormatter : IDataFormatter
    {
        public void Initialize(StringBuilder builder)
        {
            builder.AppendLine("AppVersion,TimeStamp(UTC),Activity,ActivityDetails,ConnectionType,ECUInfo,ErrorId,User");
        }

        public void WriteLog(StringBuilder builder, string appVersion, string activityId, string activityDetails, string connectionType, string ecuInfo, string error, string user)
        {
            // Date and time share the single TimeStamp column, so each of the eight values
            // lines up with its header.
            builder.AppendFormat("{0},{1},{2},{3},{4},{5},{6},{7}", appVersion, DateTime.UtcNow.ToString("dd/MM/yyyy HH:mm:ss"), activityId, activityDetails, connectionType, ecuInfo, error, user);
            builder.AppendLine();
        }

        /// <summary>
        /// CSV needs no closing text, so nothing is flushed at rollover or close.
        /// </summary>
        public void Close(StringBuilder builder)
        {
        }
    }
}
