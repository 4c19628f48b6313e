/*
 * A cloneable collection item that reports its connection state and offers a connect/disconnect
 * command, along with its system view model and connection configurator.
 */
using Applications.Core;

namespace EvsaNia.ViewModels
{
    public interface IConnectibleEntityViewModel : ICollectionItemViewModel, System.ICloneable
    {
        bool IsConnected { get; }
        System.Windows.Input.ICommand ConnectDisconnectCommand { get; }
        ISystemViewModel SystemViewModel { get; }
        IControllerConnectionConfigurator ConnectionConfigurator { get; }

    }
}
