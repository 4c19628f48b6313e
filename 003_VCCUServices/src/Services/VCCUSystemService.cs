/*
 * Builds the system service for this unit with a VCCU feature factory and a VCCUDataService that
 * shares the base comms service. It keeps the ECU in the extended diagnostic session while
 * connected. Opening the service, and any later change of connection status to Connected, both
 * request that session. Closing first returns the ECU to the default session before the base
 * closes the connection.
 */
using EltaNia.Services;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using VCCUServices.Factory;

namespace VCCUServices.Services
{
    /// <summary>
    /// VCCU System Service
    /// </summary>
    public class VCCUSystemService : SystemService
    {
        private string PrefixText = "SystemService:";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VCCUSystemService(ICommService commService, string workingDir, UnitGroup unitGroup) : base(commService)
        {
            // The factory receives workingDir, and the data service takes its metadata from the
            // comms service passed to the base constructor.
            _featureFactory = new VCCUFeatureServiceFactory(workingDir);
            _dataService = new VCCUDataService(_commService, _commService.MetadataService, unitGroup);
        }

        /// <summary>
        /// Opens ECU connection
        /// </summary>
        /// <param name="controller">Controller object</param>
        /// <param name="subSystemCommServices">Sub-system comms services</param>
        /// <returns>System connection result</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ISystemConnectionResult OpenService(Controller controller, Dictionary<string, ICommService> subSystemCommServices)
        {
            string methodName = "OpenService";
            // Argument details are built only when the logger says it will accept a message, so
            // nothing is formatted otherwise.
            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "controller", Value = controller, Type = "Controller" },
                    new Argument() { Name = "subSystemCommServices", Value = subSystemCommServices, Type = "Dictionary<string, ICommService>" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Begin", PrefixText, methodName, args, null, null), LogLevel.Verbose);
            }

            ISystemConnectionResult result = base.OpenService(controller, subSystemCommServices);
            (_dataService as VCCUDataService).GotoExtendedDiagnosticSession();
            // The session switch runs after the base open whatever its result, and its success
            // flag is not reported; the base result is returned unchanged.
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CloseService()
        {
            UDSDataService vccuDataService = _dataService as UDSDataService;

            if (vccuDataService != null)
            {
                // The switch to the default session happens before the base close, while the
                // connection is still open.
                vccuDataService.SetSession(SessionType.Default_Session);
            }
            base.CloseService();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnCommsServiceConnectionStatusChanged(object sender, ECUConnectionStatus e)
        {
            // Any status other than Connected is ignored here.
            if (e == ECUConnectionStatus.Connected)
            {
                (_dataService as VCCUDataService).GotoExtendedDiagnosticSession();
            }
        }
    }
}
