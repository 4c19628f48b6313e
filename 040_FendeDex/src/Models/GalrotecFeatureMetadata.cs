/*
 * Holds a feature's mnemonic and its list of sections on top of the shared FeatureMetadata base,
 * mapped to JSON by Json.NET. Every accessor is marked NoInlining, so the JIT keeps it as a
 * separate call.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FendeDex.Models
{
    public class GalrotecFeatureMetadata : MetadataServices.Models.FeatureMetadata
    {
        private string mnemonic;
        /// <summary>
        /// Stays null after construction; Json.NET fills it only when the JSON carries a Sections
        /// key.
        /// </summary>
        private List<GalrotecSectionMetadata> sections;



        [JsonProperty("Mnemonic")]
        public string Mnemonic
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => mnemonic;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => mnemonic = value;
        }

        [JsonProperty("Sections")]
        public List<GalrotecSectionMetadata> Sections
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => sections;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => sections = value;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GalrotecFeatureMetadata() : base()
        {

        }

    }
}
