namespace EllaVex.J1939
{
    /// <summary>
    /// Control bytes (byte 0 of a TP.CM frame, PGN 0xEC00) that start or end an incoming transfer.
    /// </summary>
    public enum TP_MODE_IN : byte
    {
        CM_RTS = 0x10,
        BAM = 0x20,
        ABORT = 0xFF
    }
}
