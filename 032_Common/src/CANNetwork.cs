/*
 * Numbers CAN channels 1 to 4; zero, the default value, names no member.
 */
namespace Common
{
    public enum CANNetwork
    {
        CAN1 = 1,

        CAN2,

        CAN3,

        CAN4,
    }
}
