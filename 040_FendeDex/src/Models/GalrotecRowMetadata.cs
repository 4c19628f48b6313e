/*
 * Serves as the shared base for row metadata. It gives every derived row a parameter id, a row
 * type string and a display order, which Json.NET reads and writes under fixed key names.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace FendeDex.Models
{
    public class GalrotecRowMetadata
    {
        private string parameterId;
        /// <summary>
        /// Backs RowType. The field and property names differ, but the JSON key comes only from the
        /// attribute, so this value is read and written as RowType.
        /// </summary>
        private string type;
        private int displayOrder;


        [JsonProperty(PropertyName = "ParameterID")]
        public string ParameterID
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => parameterId;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => parameterId = value;
        }

        [JsonProperty("RowType")]
        public string RowType
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => type;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => type = value;
        }


        [JsonProperty(PropertyName = "DisplayOrder")]
        public int DisplayOrder
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => displayOrder;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => displayOrder = value;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GalrotecRowMetadata() : base()
        {


        }

    }
}
