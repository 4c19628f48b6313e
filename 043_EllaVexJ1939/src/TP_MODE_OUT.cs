namespace EllaVex.J1939
{
    /// <summary>
    /// Control bytes (byte 0 of a TP.CM frame, PGN 0xEC00) that a receiver answers an RTS with.
    /// </summary>
    public enum TP_MODE_OUT : byte
    {
        CM_CTS = 0x11,
        CM_EndAck = 0x13
    }
}
