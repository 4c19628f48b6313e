/*
 * CAN bus speeds; Auto is zero and is also named DEFAULTBAUDRATE.
 */
namespace Common
{
    public enum CommsBaudRate
    {
        Auto,

        Baud_125k,

        Baud_250k,

        Baud_500k,

        Baud_1M,

        DEFAULTBAUDRATE = Auto
    }
}
