/*
 * Connection state; zero is Unknown, so an unset value reads Unknown.
 */
namespace Common
{
    public enum ConnectionStatus
    {
        Unknown,

        Connected,

        Disconnected,
    }
}
