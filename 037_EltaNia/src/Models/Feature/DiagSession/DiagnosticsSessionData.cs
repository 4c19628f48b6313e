/*
 * Defines plain data shapes that Json.NET maps to and from JSON for diagnostics session work. They
 * cover a blob URL request and its URL-plus-token response, a parameter row, and feature metadata
 * that adds a list of parameter names. There are also fault and diagnostic-parameter read results
 * that pair an SMN with a ReadStatus. VehicleData gathers tool, user, unit and vehicle fields with
 * fault and parameter groups into one document whose JSON key order comes from Order values, not
 * declaration order.
 */
using System.Collections.Generic;
using System.IO.Compression;


using BaseServices.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MetadataServices.Models;

namespace EltaNia.Models.Feature.DiagSession
{
    public class BlobURLReq
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }
        [JsonProperty("fileType")]
        public string FileType { get; set; }
        [JsonProperty("relativePath")]
        public string RelativePath { get; set; }
        /// <summary>
        /// Serialized as a JSON integer under "expiryMinutes"; being a long, it accepts values
        /// above the int maximum.
        /// </summary>
        [JsonProperty("expiryMinutes")]
        public long ExpiryMinutes { get; set; } 
        [JsonProperty("isDownload")]
        public bool IsDownload { get; set; }
    }

    public class BlobURLAndSASRes
    {
        public string BlobUrl { get; set; }
        public string SASToken { get; set; }
    }

    public class OTAUDSParameter
    {
        public int Id { get; set; }
        public string DidHex { get; set; }
        public string LegacyHex { get; set; }
        public string DidName { get; set; }
        public string DidId { get; set; }
        public string LegacyDidId { get; set; }

    }

    public class DiagnosticsSessionDataFeatureMetadata : FeatureMetadata
    {
        /// <summary>
        /// Adds a "Parameters" name list to the base feature metadata; it stays null when the
        /// incoming JSON lacks that key.
        /// </summary>
        [JsonProperty("Parameters")]
        public List<string> Parameters { get; set; }
    }

    public class FaultsReadResult
    {
        public string SMN { get; set; }
        public List<DTCElement> DTCs { get; set; }
        public ReadStatus Status { get; set; }
    }

    public class DiagParamsReadResult
    {
        public string SMN { get; set; }
        public IParameterGroup Parameters { get; set; }
        public List<string> FailedParams { get; set; }
        public ReadStatus Status { get; set; }
    }


    internal class VehicleData
    {
        [JsonProperty("receivedFromVehicle", Order = 1)]
        public string ReceivedFromVehicle { get; set; }
        [JsonProperty("toolId", Order = 2)]
        public string ToolId { get; set; }
        [JsonProperty("toolName", Order = 3)]
        public string ToolName { get; set; }
        [JsonProperty("toolVersion", Order = 4)]
        public string ToolVersion { get; set; }
        [JsonProperty("userId", Order = 5)]
        public string UserId { get; set; }
        [JsonProperty("userLicenseToolId", Order = 6)]
        public string UserLicenseToolId { get; set; }
        [JsonProperty("unitFamily", Order = 7)]
        public string UnitFamily { get; set; }
        [JsonProperty("SSN", Order = 8)]
        public string SSN { get; set; }
        [JsonProperty("location", Order = 9)]
        public string Location { get; set; }
        [JsonProperty("languageKey", Order = 10)]
        public string LanguageKey { get; set; }
        /// <summary>
        /// Json.NET writes keys sorted by Order, not by declaration. After languageKey (10) come
        /// vin (11), udsParameters (12), faults (13) and otaParameters (14), even though vin is
        /// declared last.
        /// </summary>
        [JsonProperty("udsParameters", Order = 12)]
        public List<UdsParameterGroup> UDSParameters { get; set; }
        [JsonProperty("otaParameters", Order = 14)]
        public List<UdsParameterGroup> OTAParameters { get; set; }
        [JsonProperty("faults", Order = 13)]
        public List<FaultGroup> Faults { get; set; }
        [JsonProperty("vin", Order = 11)]
        public string VIN { get; set; }

        public VehicleData()
        {

        }
    }
}
