/*
 * Maps Intel HEX record type bytes to names; each value equals the type field read from a record.
 */
namespace BaseServices.Services.ECUFlashing.Readers
{
    // Ref: https://en.wikipedia.org/wiki/Intel_HEX
    public enum IntelHexRecordType
    {
        Data = 0x00,
        EndOfFile = 0x01,
        ExtendedSegmentAddress = 0x02,
        StartSegmentAddress = 0x03,
        ExtendedLinearAddress = 0x04,
        StartLinearAddress = 0x05
    }
}
