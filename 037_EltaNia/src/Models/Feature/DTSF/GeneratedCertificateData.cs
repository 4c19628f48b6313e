/*
 * Holds one generated certificate's type, name, URL and security data, each mapped by
 * Newtonsoft.Json to the camelCase key named in its attribute.
 */
using Newtonsoft.Json;

namespace EltaNia.Models.Feature.DTSF
{
    public class GeneratedCertificateData
    {
        [JsonProperty("certType")]
        public string CertType { get; set; }

        [JsonProperty("certName")]
        public string CertName { get; set; }

        [JsonProperty("certUrl")]
        public string CertUrl { get; set; }

        [JsonProperty("certSecurityData")]
        public string CertSecurityData { get; set; }
    }
}
