using CommServices.Services;
using CommServices.Services.Gateways;
using System;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// The event arguments sent to the subscriber of IConnectionEvents.ConnectionStatusChanged event.
    /// </summary>
    public interface IConnectionEventArgs
    {
        /// <summary>
        /// The current connection status
        /// </summary>
        Common.ECUConnectionStatus ConnectionStatus { get; }

        /// <summary>
        /// Connected controller's connection info.
        /// </summary>
        IVehicleSystem VehicleSystem { get; }

        /// <summary>
        /// Error code of the connection.
        /// </summary>
        CommsErrorCode ErrorCode { get; }

        /// <summary>
        /// Comms Gateway service we're connected on.
        /// </summary>
        ICommsGatewayService GatewayService { get; }
    }

    /// <summary>
    /// The interface of the subscribee which the subscriber can use subscribe and unsubscribe to the events raised by the subscriber.
    /// </summary>
    public interface IConnectionEvents
    {
        /// <summary>
        /// The event will be raised whenever the status of the connection changed.
        /// </summary>
        event EventHandler<IConnectionEventArgs> ConnectionStatusChanged;
    }
}
