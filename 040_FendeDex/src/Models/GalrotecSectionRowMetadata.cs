/*
 * Holds one entry of a section's Rows list as three strings that Json.NET reads and writes under
 * the Id, RowType and Row keys.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace FendeDex.Models
{
    public class GalrotecSectionRowMetadata
    {
        private string id;
        private string rowType;
        /// <summary>
        /// Row is a string, not a GalrotecRowMetadata, so Json.NET maps the Row key to plain text;
        /// a nested JSON object under that key fails to read as a string.
        /// </summary>
        private string row;

        [JsonProperty("Id")]
        public string Id
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => id;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => id = value;
        }

        [JsonProperty("RowType")]
        public string RowType
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => rowType;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => rowType = value;
        }

        [JsonProperty("Row")]
        public string Row
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => row;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => row = value;
        }


        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GalrotecSectionRowMetadata() : base()
        {

        }


    }
}
