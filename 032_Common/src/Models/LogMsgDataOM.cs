/*
 * Describes one structured log message for JSON exchange. LogMsgDataOM holds the message fields, a
 * list of Argument entries and an optional ReturnValue. Newtonsoft.Json serializes each of them
 * under its JsonProperty name.
 */
using Applications.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Common.Models
{
    public class LogMsgDataOM
    {
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// The level is passed through LogLevelConverter instead of the default enum handling, so
        /// that converter decides its JSON form.
        /// </summary>
        [JsonProperty("msgLogLevel"), JsonConverter(typeof(LogLevelConverter))]
        public LogLevel MsgLogLevel { get; set; }

        [JsonProperty("className")]
        public string ClassName { get; set; }

        [JsonProperty("methodName")]
        public string MethodName { get; set; }

        [JsonProperty("thread")]
        public int ThreadId { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("exception")]
        public Exception Exception { get; set; }

        [JsonProperty("arguments")]
        public List<Argument> Arguments { get; set; }

        [JsonProperty("return_value")]
        public ReturnValue ReturnValue { get; set; }
    }

    public class Argument
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Value is typed object, so reading JSON without type handling gives back whatever
        /// Newtonsoft.Json builds for the token, such as a long, a string or a JObject. Type
        /// carries the name separately.
        /// </summary>
        [JsonProperty("value")]
        public object Value { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>Type names the logs give for arguments and return values.</summary>
        public static class ArgType { public const string Ref = "Ref", BOOL = "bool", CommService = "CommService"; }

        /// <summary>Log message texts (GEN45FeatureServiceFactory).</summary>
        public const string CLASS = "Class", LOCATION = "Location";
    }

    public class ReturnValue
    {
        [JsonProperty("value")]
        public object Value { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
