/*
 * Builds a JSON document of log entries in a caller's StringBuilder across calls: Initialize opens
 * a "LogDetails" array, each WriteLog appends one indented entry with a comma and newline before
 * all but the first, and Close ends the array. A flag kept between calls tracks whether the next
 * entry is the first.
 */
using System;
using System.Text;
using Common.Models;
using Newtonsoft.Json;

namespace Common
{
    public class ActivityLogJSONFormatter : IDataFormatter
    {
        /// <summary>
        /// Stays true until an entry is written after Initialize; despite its name, true means no
        /// comma is added before the next entry.
        /// </summary>
        private bool AddCommaSeperator;

        public ActivityLogJSONFormatter()
        {
            AddCommaSeperator = true;
        }

        public void Initialize(StringBuilder builder)
        {
            builder.Append("{\"LogDetails\":[");
            AddCommaSeperator = true;
        }

        public void WriteLog(StringBuilder builder, string appVersion, string activityId, string activityDetails, string connectionType, string ecuInfo, string error, string user)
        {
            // The ecuInfo argument is stored as MarketingName, and the timestamp is UTC with the
            // day first.
            var jsonString = JsonConvert.SerializeObject(new LogEvent { AppVersion = appVersion, Timestamp = DateTime.UtcNow.ToString("dd/MM/yyyy HH:mm:ss"), Activity = activityId, ActivityDetails = activityDetails, ConnectionType = connectionType, MarketingName = ecuInfo, ErrorId = error, User = user }, Formatting.Indented);

            if (!AddCommaSeperator)
            {
                builder.Append(",");
                builder.Append(Environment.NewLine);
            }

            builder.Append(jsonString);
            AddCommaSeperator = false;
        }

        public void Close(StringBuilder builder)
        {
            builder.Append("]}");
            builder.Append(Environment.NewLine);
        }
    }
}
