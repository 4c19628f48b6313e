/*
 * Extends the comms gateway contract so callers can reach the gateway's data service and comm
 * service through read-only properties.
 */
using BaseServices.Services;
using CommServices.Models;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using Common.Models;
using System.Diagnostics.Contracts;

namespace EltaNia.Services.Connection.Gateways
{
    public interface IOTISCommsGatewayService : ICommsGatewayService
    {
        IDataService DataService { get; }
        ICommService CommService { get; }
    }
}
