/*
 * Sets up the BMS vehicle system on top of the base system service. The constructor wires a BMS
 * feature factory, a metadata helper built on the base directory, and a BMSDataService that uses
 * the comm service's metadata. After the base opens the system, and again whenever the comm
 * service reports a connection, the data service is sent into the extended diagnostic session.
 * Closing first asks a UDS data service to return to the default session, then hands over to the
 * base. Both the open path and the reconnect path rely on _dataService still being the
 * BMSDataService created in the constructor.
 */
using EltaNia;
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services.Connection;
using BMSServices.Factory;
using MetadataServices.Services;
using System;
using System.Collections.Generic;
using CommServices.Services.Comms;
using Applications.Core;
using Common.Models;
using Common;

namespace BMSServices.Services
{
    /// <summary>
    /// BMS Implementation of the Vehicle System Service
    /// </summary>
    public class BMSSystemService : ZenvivanSystemService
    {
        string _className;

        /// <summary>
        /// Constructs a BMSSystemService
        /// </summary>
        public BMSSystemService(CommServices.Services.Comms.ICommService commService, string workingDir, string baseDir, UnitGroup unitGroup) : base(commService)
        {
            // Holds the runtime type name, so subclasses log under their own name; it is also used
            // as the method name for the constructor's log entries.
            _className = GetType().Name;
            string methodName = _className;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = "workingDir", Value = workingDir, Type = "string" });
                args.Add(new Argument() { Name = "baseDir", Value = baseDir, Type = "string" });
                args.Add(new Argument() { Name = "unitGroup", Value = unitGroup, Type = typeof(UnitGroup).Name });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName, args), LogLevel.INFORMATION);
            }

            // Feature services are built from workingDir, while the metadata helper, and with it
            // the work order database, uses baseDir.
            _featureFactory = new BMSFeatureServiceFactory(workingDir);
            // _commService can be read here because the base constructor, which receives the comm
            // service, runs before this body.
            BMSSystemMetadataService metadataService = new BMSSystemMetadataService(baseDir, _commService.MetadataService);
            // The data service keeps the metadata helper, and BMSWorkorderService later reads it
            // from there to reach the work order database.
            _dataService = new BMSDataService(_commService, _commService.MetadataService, unitGroup, metadataService);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName), LogLevel.INFORMATION);
        }

        /// <summary>
        /// Initializes the vehicle system.
        /// </summary>
        /// <param name="controller">The controller of the vehicle system.</param>
        /// <param name="subSystemCommServices">All CommServices available.</param>
        public override ISystemConnectionResult OpenService(Controller controller, Dictionary<string, ICommService> subSystemCommServices)
        {
            string methodName = "OpenService";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "controller", Value = controller, Type = typeof(Controller).Name },
                    new Argument() { Name = "subSystemCommServices", Value = subSystemCommServices, Type = typeof(Dictionary<string, ICommService>).Name }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName, args), LogLevel.INFORMATION);

            }

            // The base opens the system before the ECU is switched to the extended session. The
            // base result is returned unchanged, and nothing checks whether the switch worked.
            var result = base.OpenService(controller, subSystemCommServices);

            (_dataService as BMSDataService).GotoExtendedDiagnosticSession(2000);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName, null, returnValue: new ReturnValue() { Type = typeof(ISystemConnectionResult).Name, Value = result }), LogLevel.INFORMATION);

            return result;
        }

        /// <summary>
        /// Close the service and free up any resources.
        /// </summary>
        public override void CloseService()
        {
            string methodName = "CloseService";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName), LogLevel.INFORMATION);

            // The session reset runs only when the data service is a UDSDataService; otherwise
            // closing goes straight to the base cleanup.
            if ((_dataService as EltaNia.Services.UDSDataService) != null)
            {
                (_dataService as EltaNia.Services.UDSDataService).SetSession(SessionType.Default, 2000, 0, 1000);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName), LogLevel.INFORMATION);
            base.CloseService();
        }

        /// <summary>
        /// Called when the CommsService has a connection status change.
        /// </summary>
        protected override void OnCommsServiceConnectionStatusChanged(object sender, ECUConnectionStatus e)
        {
            // Every status other than Connected is ignored. This override does not call the base
            // handler, so any base reaction to status changes does not run here.
            if (e == ECUConnectionStatus.Connected)
            {
                // Always send into extended session when connection is established.
                (_dataService as BMSDataService).GotoExtendedDiagnosticSession(2000);
            }
        }
    }
}
