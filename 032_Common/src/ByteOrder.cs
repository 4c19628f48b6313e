namespace Common
{
    /// <summary>
    /// LSB is zero, so an unset byte order reads as LSB.
    /// </summary>
    public enum ByteOrder
    {
        LSB,

        MSB
    }
}
