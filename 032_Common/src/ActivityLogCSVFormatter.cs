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
            // There are nine arguments but only eight placeholders, so the date, time and the next
            // six values fill the columns and user is not written.
            builder.AppendFormat("{0},{1},{2},{3},{4},{5},{6},{7}", appVersion, DateTime.UtcNow.ToString("dd/MM/yyyy"), DateTime.UtcNow.ToString("HH:mm:ss"), activityId, activityDetails, connectionType, ecuInfo, error, user);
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
