/*
 * A collection item that exposes a display name and its BP74ENetwork value.
 */
using Applications.Core;

namespace EvsaNia.ViewModels
{
    public interface IBP74ENetworkViewModel : ICollectionItemViewModel
    {
        string DisplayName { get; }
        BP74ENetwork Network { get; }
    }
}
