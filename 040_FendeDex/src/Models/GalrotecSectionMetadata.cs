/*
 * Groups the rows of one section under an id and a mnemonic for Json.NET. It sits between
 * GalrotecFeatureMetadata.Sections and the GalrotecSectionRowMetadata entries it lists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace FendeDex.Models
{
    public class GalrotecSectionMetadata
    {
        private string id;
        private string mnemonic;
        /// <summary>
        /// Left null by the constructor, so a section whose JSON has no Rows key comes out with
        /// Rows null rather than empty; check it before iterating.
        /// </summary>
        private List<GalrotecSectionRowMetadata> rows;


        [JsonProperty("Id")]
        public string Id
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => id;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => id = value;
        }

        [JsonProperty("Mnemonic")]
        public string Mnemonic
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => mnemonic;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => mnemonic = value;
        }

        [JsonProperty("Rows")]

        public List<GalrotecSectionRowMetadata> Rows
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => rows;
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            set => rows = value;
        }


        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public GalrotecSectionMetadata() : base()
        {

        }
    }
}
