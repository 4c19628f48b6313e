/*
 * Byte codes marking an operation as a write (1) or a read (2).
 */
namespace CommServices.Services.Comms
{
    public enum FunctionCode : byte
    {
        Write = 0x1,
        Read = 0x2
    }
}
