namespace BMSServices.Services.Comms
{
    /// <summary>
    /// UDS (ISO 14229) service identifiers of the requests the BMS comm service builds itself.
    /// </summary>
    internal enum UDSSID : byte
    {
        ReadDataByIdentifier = 0x22,
        WriteDataById = 0x2E
    }
}
