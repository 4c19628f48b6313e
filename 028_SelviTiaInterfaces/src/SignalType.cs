/*
 * Signal kinds with fixed integer values; UNKNOWN is -1, so default(SignalType) is SCALAR.
 */
namespace SelviTia.Interfaces
{
    public enum SignalType : int
    {
        UNKNOWN = -1,
        SCALAR = 0, // = ESIGNAL_SCALAR_DEC
        ORDARR = 1, // = ESIGNAL_ORDDEC
        MAP = 2, // = ESIGNAL_TPSDEC
        ARRAY = 3, // = ESIGNAL_ARRAY_DEC
        ENUMARR = 4,
        ENUM = 5,
        TEXT = 6,
        BITFIELD = 7
    }
}
