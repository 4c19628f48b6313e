/*
 * Configuration shapes for controller health monitoring, read from JSON under the names that the
 * Json.NET attributes give. A HealthParameter carries the polled parameter id, a poll interval, a
 * static message template and a list of HealthRule entries. Each rule pairs a type, a key/value
 * RuleCondition and a limit with the message text to show.
 */
using System.Collections.Generic;
using BaseServices.Models;
using Newtonsoft.Json;

namespace EltaNia.Models.Feature.ControllerHealthMonitor
{
    public class HealthParameter
    {
        #region Properties

        /// <summary>
        /// The JSON key is "Did", not "ParameterId", so renaming either side breaks deserialization
        /// of this field.
        /// </summary>
        [JsonProperty("Did")]
        public string ParameterId { get; set; }

        [JsonProperty("PollInterval")]
        public int PollInterval { get; set; }

        [JsonProperty("Rules")]
        public List<HealthRule> Rules { get; set; }

        [JsonProperty("StaticMessageTemplate")]
        public string StaticMessageTemplate { get; set; }

        [JsonProperty("Id")]
        public string Id { get; set; }

        #endregion Properties
    }

    public class HealthRule
    {
        #region Properties

        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Condition")]
        public RuleCondition Condition { get; set; }

        [JsonProperty("Limit")]
        public RuleLimit Limit { get; set; }

        [JsonProperty("Message")]
        public string Message { get; set; }

        #endregion Properties
    }

    public class RuleCondition
    {
        #region Properties

        /// <summary>
        /// This class uses lower-case JSON keys, unlike the other classes in this file.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        #endregion Properties
    }
}
