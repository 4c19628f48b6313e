/*
 * Connection states in order; DISCONNECTED is 0, so it is the default value.
 */
namespace SelviTia.Interfaces
{
    public enum ConnectionState : int
    {
        DISCONNECTED,
        CONNECTING,
        CONNECTED,
    }
}
