using CommServices.Services.Comms;

using System;
using System.Threading.Tasks;

namespace CommServices.Services.Gateways
{
    public interface ICommsGatewayService
    {
        /// <summary>
        /// Gateway counterpart to CommServiceConnectionStatusChanged on ICommService.
        /// </summary>
        event EventHandler<Common.ECUConnectionStatus> GatewayConnectionStatusChanged;

        bool IsOpen { get; }

        CommServices.Services.Comms.Controller GatewayController { get; }

        String GatewaySystemName { get; set; }

        /// <summary>
        /// Opens the gateway using the given comm service and controller, and reports the outcome
        /// as an ICommsResult.
        /// </summary>
        Task<ICommsResult> OpenGateway(ICommService commService, Controller controller);

        Task<ICommsResult> ResumeGatewayInterface();

        void SuspendGatewayInterface();

        void CloseGateway();

        /// <summary>The comm service that talks to the vehicle through this gateway.</summary>
        ICommService VehicleCommService { get; }

        /// <summary>The last connection status the gateway reported.</summary>
        Common.ECUConnectionStatus ConnectionStatus { get; }

        /// <summary>
        /// Opens the gateway again over the comm service and controller it was opened with; Item1
        /// tells success, Item2 gives the error code.
        /// </summary>
        Task<Tuple<bool, CommsErrorCode>> Open(CommType commType, Controller controller, System.Threading.CancellationToken token);

        /// <summary>Marks the gateway connection as complete (Connected).</summary>
        void SetConnectionComplete();
    }
}
