/*
 * Describes a standard row. On top of the base parameter id, type and order, it names a header, a
 * color and three more parameter ids, for value, status and button, each paired with a visibility
 * flag. Json.NET maps every property by its attribute key, and the empty constructor leaves all
 * strings null and all flags false until they are set.
 */
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace FendeDex.Models
{
    public class GalrotecStdRowMetadata : GalrotecRowMetadata
    {
        private string header;
        /// <summary>
        /// The three ids are independent strings; nothing here checks that they differ from each
        /// other or from the inherited ParameterID.
        /// </summary>
        private string valueParamId;
        private string statusParamId;
        private string buttonParamId;
        private string color;
        /// <summary>
        /// Each flag defaults to false, so a JSON row that omits ValueVisible, StatusVisible or
        /// ButtonVisible comes out false for that part. The paired id string is stored whatever its
        /// flag holds.
        /// </summary>
        private bool buttonVisible;
        private bool valueVisible;
        private bool statusVisible;

        [JsonProperty(PropertyName = "Header")]
        public string Header
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => header;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => header = value;
        }

        [JsonProperty(PropertyName = "ValueParamID")]
        public string ValueParamID
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => valueParamId;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => valueParamId = value;
        }

        [JsonProperty(PropertyName = "StatusParamID")]
        public string StatusParamID
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => statusParamId;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => statusParamId = value;
        }

        [JsonProperty(PropertyName = "ButtonParamID")]
        public string ButtonParamID
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => buttonParamId;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => buttonParamId = value;
        }

        /// <summary>
        /// Color is a free string, with no format check in this class.
        /// </summary>
        [JsonProperty(PropertyName = "Color")]
        public string Color
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => color;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => color = value;
        }

        [JsonProperty(PropertyName = "ButtonVisible")]
        public bool ButtonVisible
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => buttonVisible;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => buttonVisible = value;
        }

        [JsonProperty(PropertyName = "ValueVisible")]
        public bool ValueVisible
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => valueVisible;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => valueVisible = value;
        }

        [JsonProperty(PropertyName = "StatusVisible")]
        public bool StatusVisible
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => statusVisible;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => statusVisible = value;
        }


        /// <summary>
        /// Calls the GalrotecRowMetadata constructor, which sets nothing itself, so the inherited
        /// DisplayOrder starts at 0.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GalrotecStdRowMetadata() : base()
        {
        }

    }
}
