using BaseServices.Models;

namespace BraviMex.Models
{
    /// <summary>
    /// Container for the enums and string keys shared by the BP74E models; it holds no state of its
    /// own.
    /// </summary>
    public class BP74EEnumsAndConstants
    {
        /// <summary>The DTC feature (the factory's id of BP74EDL3DTCService), whose metadata lists the DTCs by SPN and FMI.</summary>
        public const string J1939DTCsFeatureId = "BP74E_DL3DTC_SVC";
        // Keys of the J1939 channel settings and the extended-id mask filter mode.
        public const string BaudRate = Diagnostics.Communications.CommonConstants.BAUD_RATE_KEY_NAME, RxBufferSize = "RX_BUFFER_SIZE", UseGlobalReception = "USE_GLOBAL_RECEPTION";
        public const string RxFilterArgs = "RX_FILTER_ARGS", RxFilterCode = "RX_FILTER_CODE", RxFilterMode = "RX_FILTER_MODE", FilterMaskExtendedMode = "MASK_EXTENDED";

        /// <summary>
        /// Diagnostic link channels; the log graph feature keys below follow the same DL3, DL5 and
        /// DL6 naming.
        /// </summary>
        public enum DLChannel
        {
            DL3,
            DL5,
            DL6
        }

        /// <summary>
        /// These are the BP74E DiagnosticLinkKeys, that is,
        /// the keys in the app info json which appear in the CONNECTIONS
        /// list.
        /// </summary>
        public static class FeatureId
        {
            /// <summary>
            /// Values must match the CONNECTIONS keys in the app info json exactly, including case.
            /// </summary>
            public const string BMCData = "BMC_DATA";
            public const string Diagnostic = "DL3_DIAG";
            public const string DL5LIBINFO = "DL5_LIB_INFO";
            public const string DL5FWUPDT = "DL5_FW_UPDT";
            /// <summary>
            /// Unlike the other keys this one is mixed case without underscores, so it cannot be
            /// built from a pattern.
            /// </summary>
            public const string BootloaderUpdate = "BootloaderUpdate";
            public const string DL5LOGGRAPH = "DL5_LOG_GRAPH";
            public const string DL3LOGGRAPH = "DL3_LOG_GRAPH";
            public const string DL6LOGGRAPH = "DL6_LOG_GRAPH";
        }

        /// <summary>
        /// These are the parameter ID string keys used to read from
        /// the parameter cache.  They are defined in CaniLec.
        /// </summary>
        public static class ParameterIds
        {
            /// <summary>
            /// Keys take the form index:subindex:suffix, all three parts part of the cache lookup
            /// string.
            /// </summary>
            public const string XMC4400BLVersion = "0x2100:0x01:40";     // CaniLec::IoId::LIB_INFO
            public const string XMC1404BLVersion = "0x2100:0x02:40";     // CaniLec::IoId::LIB_1404_INFO
            public const string PMU4400SWVersion = "0x2203:0x01:40";     //CaniLec::IoId::APP_PMU4400_VER
            public const string PMU1404SWVersion = "0x2203:0x02:40";     //CaniLec::IoId::APP_PMU1404_VER
            public const string BootloaderBlobCRC = "0x2100:0x03:40"; // CaniLec::IoId::FWBUCRC
        }
    }

    /// <summary>
    /// These are the JSON-configured specifications for nodes on the BP74E network.
    /// Contains only class members which map to json file properties.
    /// </summary>
    class BP74ENodeProperties
    {
        /// <summary>
        /// Property names are set explicitly so renaming a C# member does not break reading the
        /// json.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Id")]
        public byte Id { get; internal set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "Mnemonic")]
        public string Mnemonic { get; internal set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "MustPresent")]
        public bool MustPresent { get; internal set; }
    }
}
