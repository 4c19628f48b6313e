/*
 * CANopen function codes written out of numeric order: EMCY is 17 though listed third, and UNKNOWN
 * takes 255, far above the rest.
 */
namespace CommServices.Services.Comms
{
    public enum CANOpenFunctionCode
    {
        NMT = 0,
        SYNC = 1,
        EMCY = 17,
        TIME = 2,
        TPDO1 = 3,
        RPDO1 = 4,
        TPDO2 = 5,
        RPDO2 = 6,
        TPDO3 = 7,
        RPDO3 = 8,
        TPDO4 = 9,
        RPDO4 = 10,
        TSDO = 11,
        RSDO = 12,
        HEARTBEAT = 14,
        UNKNOWN = 255
    }
}
