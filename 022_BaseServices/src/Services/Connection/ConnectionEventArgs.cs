/*
 * Carries the outcome of one ECU connection attempt: its status, the comm service and vehicle
 * system involved, an error code and an optional gateway service. Every property has a private
 * setter, so the values are fixed by the internal constructor and can only be read afterwards.
 */
using System.Runtime.CompilerServices;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;

namespace BaseServices.Services.Connection
{
    internal class ConnectionEventArgs : IConnectionEventArgs
    {
        public ICommsGatewayService GatewayService { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public ECUConnectionStatus ConnectionStatus { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public ICommService CommService { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public IVehicleSystem VehicleSystem { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public CommsErrorCode ErrorCode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// When omitted, the error code defaults to CommsErrorCode.Undefined and the gateway
        /// service to null, so readers of these args must handle a null GatewayService.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ConnectionEventArgs(ECUConnectionStatus connectionStatus, ICommService commService, IVehicleSystem vehicleSystem, CommsErrorCode errorCode = CommsErrorCode.Undefined, ICommsGatewayService commsGatewayService = null)
        {
            ConnectionStatus = connectionStatus;
            CommService = commService;
            VehicleSystem = vehicleSystem;
            ErrorCode = errorCode;
            GatewayService = commsGatewayService;
        }

    }

}
