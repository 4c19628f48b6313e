using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CyvoDex.Factory;
using CyvoDex.Services;
using CyvoDex.Services.Features.DTSF;

namespace CyvoDex.Services
{
    /// <summary>
    /// Provides the ability to read all the available diagnostic information from a physical unit.
    /// </summary>
    public class MSCMSystemService : SystemService
    {
        #region _fields
        #region private
        private string MethodsClass = "CyvoDex.Services.MSCMSystemService";
        #endregion private
        #endregion _fields

        #region Public methods
        /// <summary>
        /// Initializes a new MSCMSystemService class instance.
        /// </summary>
        /// <param name="workingDir">The working directory where the MSCM Diagnostics is running.</param>
        /// <param name="unitGroup">An instance pointing to the physical unit being accessed.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MSCMSystemService(ICommService commService, string workingDir, UnitGroup unitGroup)
            : base(commService)
        {
            // Both services are built here, before any OpenService call, since OpenService and the
            // connection handler use the data service.
            this._featureFactory = new MSCMFeatureServiceFactory(workingDir);
            // OpenService and the status handler cast this field to MSCMDataService; assigning
            // another data service type here would make that cast yield null.
            this._dataService = new MSCMDataService(this._commService, this._commService.MetadataService, unitGroup);
        }

        /// <summary>
        /// Initializes communication between MSCM Diagnostic ans the physical Unit.
        /// </summary>
        /// <param name="controller">The ECU to communicate with.</param>
        /// <param name="subSystemCommServices">The available subsystem comment services for the current unit.</param>
        /// <returns> Returns an instance of ISystemConnectionResult which contains the following:
        /// bool CommServiceOpened.
        /// bool DataServiceEstablished.
        /// bool SystemServiceCompleted.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ISystemConnectionResult OpenService(Controller controller, Dictionary<string, ICommService> subSystemCommServices)
        {
            // Enter trace log event
            string MethodName = "CyvoDex.Services.MSCMSystemService.OpenService";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.LFEATURE))
            {
                List<Argument> argList = new List<Argument>()
                {
                    new Argument(){ Name = "Common.Controller", Value = controller, Type = "CommServices.Comms.Controller"},
                    new Argument(){ Name = "Common.SubSystemCommServices", Value = subSystemCommServices, Type = "SubSystemCommServices"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LFEATURE, "CyvoDex.Services.MSCMSystemService", MethodsClass, MethodName, argList, null, null), LogLevel.LFEATURE);
            }

            // The base class opens the comm and data services first; the session switch below
            // needs that open connection, so it must stay after this call.
            ISystemConnectionResult result = base.OpenService(controller, subSystemCommServices);

            // Change our diagnostic session to extended
            (this._dataService as MSCMDataService).GotoExtendedDiagnosticSession(2000);

            // Exit trace log event
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LFEATURE, "CyvoDex.Services.MSCMSystemService", MethodsClass, MethodName, null, new ReturnValue() { Value = result, Type = "BaseServices.Connection.ISystemConnectionResult" }, null), LogLevel.LFEATURE);

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnCommsServiceConnectionStatusChanged(object sender, ECUConnectionStatus e)
        {
            // Enter trace log event
            string MethodName = "CyvoDex.Services.MSCMSystemService.OnCommsServiceConnectionStatusChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.LFEATURE))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LFEATURE, "CyvoDex.Services.MSCMSystemService", MethodsClass, MethodName, new List<Argument>() { new Argument() { Name = "Common.Status", Value = e, Type = "Common.ECUConnectionStatus" } }, null, null), LogLevel.LFEATURE);
            }

            // This entry is written whether or not the level check above passed, so it appears
            // even when argument logging is off.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LFEATURE, "CyvoDex.Services.MSCMSystemService", MethodsClass, MethodName, null, null, null), LogLevel.LFEATURE);

            // The connected event (ConnectedNegotiatedSession) switches to the extended session, so a
            // reconnect lands in the session the initial open requested; other status changes leave it alone.
            if (e == ECUConnectionStatus.ConnectedNegotiatedSession)
            {
                // Change our diagnostic session to extended
                (this._dataService as MSCMDataService).GotoExtendedDiagnosticSession(2000);
            }

            // Exit trace log event
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LFEATURE, "CyvoDex.Services.MSCMSystemService", MethodsClass, MethodName, null, null, null), LogLevel.LFEATURE);
        }

        #endregion Public methods
    }
}
