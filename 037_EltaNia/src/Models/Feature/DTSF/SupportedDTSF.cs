/*
 * Carries a supported entry's Id and Mnemonic with an FTIS value from the metadata models, and
 * holds data only.
 */
using EltaNia.Models.Feature.DTSF;

using BaseServices.Models;

using Newtonsoft.Json;

using MetadataServices.Models;

namespace EltaNia.Models.Feature.DTSF
{
    public class SupportedDTSF 
    {
        public string Id { get; set; }
        public MetadataServices.Models.FTIS FTIS { get; set; }
        public string Mnemonic { get; set; }
    }
}
