/*
 * Values are implicit, 0 to 3, so inserting a member renumbers every member after it.
 */
namespace EvsaNia.ViewModels
{
    public enum ConnectionStatus
    {
        Unknown,
        Connected,
        Disconnected,
        VCIConnectedSystemDisconnected
    }
}
