/*
 * Contract for tracking connectible systems and connecting to them. It exposes read-only
 * observable collections of items, active systems and images, the connected item, and events
 * around status changes. It also offers checks and calls to connect or disconnect, each with an
 * optional silent flag that defaults to false.
 */
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace EvsaNia.ViewModels
{
    public interface IConnectionViewModel
    {
        ReadOnlyObservableCollection<ConnectibleEntityViewModel> ActiveSystems { get; }
        ConnectibleEntityViewModel ConnectedItem { get; }
        bool IsConnected { get; }
        ReadOnlyObservableCollection<ConnectibleEntityViewModel> Items { get; }
        ReadOnlyObservableCollection<ConnectibleEntityViewModel> Images { get; set; }
        /// <summary>
        /// Unlike the observable collections above, ReadOnlyCollection raises no collection-change
        /// notifications itself.
        /// </summary>
        ReadOnlyCollection<ConnectibleEntityViewModel> ConnectedItems { get; }

        event EventHandler<ConnectionStatusChangedEventArgs> ConnectionChanged;
        event EventHandler<ConnectionStatusChangingEventArgs> ConnectionChanging;

        bool CanConnect(ConnectibleEntityViewModel connectibleItem, bool isSilentConnection = false);
        bool CanDisconnect(ConnectibleEntityViewModel connectibleItem, bool isSilentConnection = false);
        /// <summary>
        /// Connect is awaitable and returns a result object, while Disconnect returns void, so
        /// callers get no result or task to await.
        /// </summary>
        Task<ISystemConnectionResult> Connect(ConnectibleEntityViewModel connectibleItem, CommType commType, bool isSilentConnection = false);
        void Disconnect(ConnectibleEntityViewModel connectibleItem, bool isSilentConnection = false);
        bool ResetAutoscannedSystems();
    }
}
