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
    }
}
