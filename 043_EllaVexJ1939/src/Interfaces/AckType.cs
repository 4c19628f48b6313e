/*
 * Acknowledgement kinds for SendAck; members after POSITIVE auto-number 1 to 3.
 */
namespace EllaVex.J1939.Interfaces
{
    public enum AckType : int
    {
        POSITIVE = 0,
        NEGATIVE,
        ACCESS_DENIED,
        CANNOT_RESPOND
    }
}
