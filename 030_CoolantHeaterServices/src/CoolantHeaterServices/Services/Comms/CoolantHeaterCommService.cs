using System.Collections.Generic;
using Common;
using CommServices.Services;
using EltaNia.Services.Comms;

namespace CoolantHeaterServices.Services.Comms
{
    /// <summary>
    /// UDS comm service of the PWM coolant heater: the shared UDS service, with the extended
    /// diagnostic session that the heater's data service asks for.
    /// </summary>
    public class CoolantHeaterCommService : AcceleraUDSCommsService
    {
        public CoolantHeaterCommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
        }

        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            return SetSession(SessionType.Extended, timeoutMilliSeconds);
        }
    }
}
