using Diagnostics.Communications;

namespace CommServices.Services.VCIs
{
    /// <summary>
    /// Keys and values of a VCI channel configuration, as the coolant heater's J1939 comm service
    /// names them; the keys the channel reads are its own.
    /// </summary>
    internal static class VCIConstants
    {
        public const string BaudRate = CommonConstants.BAUD_RATE_KEY_NAME;
        public const string RequestID = CommonConstants.SEND_ADDR_KEY_NAME;
        public const string ExtendedID = CommonConstants.RECV_ADDR_KEY_NAME;
        public const string FDMode = "FD_MODE";
        public const string J2534Settings = "J2534_SETTINGS";
        public const string RequestIDFormat = "REQUEST_ID_FORMAT";
        public const string J1939 = RP1210Channel.Protocol_J1939;
    }
}
