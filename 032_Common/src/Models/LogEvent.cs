/*
 * Carries one activity log record of eight string properties. Newtonsoft.Json writes and reads
 * each under the camelCase name in its JsonProperty attribute, so renaming a C# property leaves
 * the JSON field name unchanged.
 */
using Newtonsoft.Json;

namespace Common.Models
{
    public class LogEvent
    {
        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }

        /// <summary>
        /// The timestamp stays a string, so its format is whatever the producer wrote.
        /// </summary>
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty("activity")]
        public string Activity { get; set; }

        [JsonProperty("activityDetails")]
        public string ActivityDetails { get; set; }

        [JsonProperty("connectionType")]
        public string ConnectionType { get; set; }

        [JsonProperty("marketingName")]
        public string MarketingName { get; set; }

        [JsonProperty("errorId")]
        public string ErrorId { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }
    }
}
