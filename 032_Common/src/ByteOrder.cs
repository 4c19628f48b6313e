namespace Common
{
    /// <summary>
    /// LSB is zero, so an unset byte order reads as LSB.
    /// </summary>
    public enum ByteOrder
    {
        LSB,

        MSB,

        // Other names the parts use for these values.
        BigEndian = MSB, LittleEndian = LSB, MOTOROLA = MSB, INTEL = LSB, LITTLE_ENDIAN = LSB, Intel = LSB, MostSignificant = MSB
    }
}
