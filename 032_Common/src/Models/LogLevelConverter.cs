using System;
using Applications.Core;
using Newtonsoft.Json;

namespace Common.Models
{
    /// <summary>
    /// Writes a log level under the name of its level, one of the seven; the enum's other names
    /// share those values, so its own ToString may give any of them.
    /// </summary>
    public class LogLevelConverter : JsonConverter
    {
        private static readonly string[] Names = { "None", "Critical", "Error", "Warning", "Information", "Debug", "Trace" };

        public static string NameOf(LogLevel logLevel)
        {
            int index = (int)logLevel;
            return index >= 0 && index < Names.Length ? Names[index] : index.ToString();
        }

        public override bool CanConvert(Type objectType) => objectType == typeof(LogLevel);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(NameOf((LogLevel)value));

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) =>
            reader.Value is string name ? (LogLevel)Enum.Parse(typeof(LogLevel), name, true) : (LogLevel)Convert.ToInt32(reader.Value);
    }
}
