using Diagnostics.Communications;

namespace CommServices.Services.Comms
{
    /// <summary>
    /// UDS (ISO 14229) service identifiers of the requests.
    /// </summary>
    internal static class Request
    {
        public const byte DiagnosticSessionControl = 0x10;
        public const byte EcuReset = 0x11;
        public const byte Dtc = 0x14;
        public const byte ReadDtcInfo = 0x19;
        public const byte ReadDataByIdentifier = 0x22;
        public const byte SecurityAccess = 0x27;
        public const byte CommunicationControl = 0x28;
        public const byte WriteDataByIdentifier = 0x2E;
        public const byte InputOutputControlById = 0x2F;
        public const byte Routine = 0x31;
        public const byte RequestDownload = 0x34;
        public const byte TransferData = 0x36;
        public const byte RequestTransferExit = 0x37;
        public const byte ControlDTCSettings = 0x85;
    }

    /// <summary>
    /// A positive response is the request's service identifier plus Positive.
    /// </summary>
    internal static class Response
    {
        public const byte Positive = 0x40;
        public const byte Negative = 0x7F;
    }

    /// <summary>
    /// Keys of the channel configuration that the channels read.
    /// </summary>
    internal static class ConfigurationValueKeys
    {
        public const string BAUD_RATE = CommonConstants.BAUD_RATE_KEY_NAME;
        public const string DIAGNOSTIC_PROTOCOL = CommonConstants.PROTOCOL_KEY_NAME;
        public const string RESPONDER_CAN_ID = CommonConstants.RECV_ADDR_KEY_NAME;
        public const string REQUESTER_CAN_ID = CommonConstants.SEND_ADDR_KEY_NAME;
        public const string ISTESTERPRESENT = CommonConstants.START_TP_FLAG_KEY_NAME;
        public const string PING_REQUEST = CommonConstants.TST_PRSNT_DATA_KEY_NAME;
        public const string PING_RESPONSE = CommonConstants.POS_RESPONSE_DATA_KEY_NAME;
        public const string ADDRESSMODE = CommonConstants.UDS_ADDR_MODE_KEY_NAME;
        public const string SUBSYSTEMS = CommonConstants.UDS_REGEN_MAPPING_KEY_NAME;
        public const string LANGUAGE_CODE = "LanguageCode";
    }
}
