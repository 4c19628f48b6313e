/*
 * Compile-time string constants for OEM and VIN fields and their error codes.
 */
namespace CCU1Services.Models
{
    public static class CCU1Constants
    {
        public const string OEM = "OEM";
        public const string VIN = "Last 6 digits of VIN";
        /// <summary>
        /// Error codes are upper-case tokens, unlike the readable VIN text.
        /// </summary>
        public const string OEMError = "OEMERROR";
        public const string VINError = "VINERROR";
        public const string OEMNotSupportedError = "OEMNOTSUPPORTEDERROR";
    }
}
