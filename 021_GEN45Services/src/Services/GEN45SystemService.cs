/*
 * Sets up the GEN45 system on top of SystemService. The constructor builds a feature factory over
 * workingDir and a GEN45DataService that combines the comm service, its metadata service, the unit
 * group and two system metadata services built over baseDir. OpenService runs the base opening and
 * then asks that data service to enter the extended diagnostic session, and the connection status
 * handler repeats the request when the status becomes ConnectedToBootMode. Both later steps cast
 * the inherited data service to GEN45DataService, so they rely on the one assigned in the
 * constructor.
 */
using EltaNia.Services;
using EltaNia.Services.Connection;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using Common.Util;
using GEN45Services.Factory;
using MetadataServices.Metadata;
using MetadataServices.Util;
using SimServices.Services;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GEN45Services.Services
{
    public class GEN45SystemService : SystemService
    {
        #region Private Fields

        /// <summary>
        /// Sanitized runtime type name passed as the class name to each log message.
        /// </summary>
        private string _className;

        #endregion

        /// <summary>
        /// The base constructor receives commService before this body runs; the body then reads
        /// _commService to get the metadata service.
        /// </summary>
        public GEN45SystemService(ICommService commService, string workingDir, string baseDir, UnitGroup unitGroup) : base(commService)
        {
            _className = GetType().Name.SanitizeValue(); ;
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> logMsgArguments = new List<Argument>
                {
                    new Argument { Name = "workingDir", Value = workingDir, Type = $"{workingDir.GetType().Name}" },
                    new Argument { Name = "baseDir", Value = baseDir, Type = $"{baseDir.GetType().Name}" },
                    new Argument { Name = "unitGroup", Value = unitGroup, Type = $"{unitGroup.GetType().Name}" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName, logMsgArguments));
            }
            // _featureFactory and _dataService are not declared in this class, so they are
            // inherited fields; this constructor assigns the GEN45 versions to them.
            _featureFactory = new GEN45FeatureServiceFactory(workingDir);
            // Both system metadata services are built over baseDir, while the feature factory
            // above uses workingDir.
            var gen45SystemMetadataService = new GEN45SystemMetadataService(baseDir, _commService.MetadataService);
            _dataService = new GEN45DataService(_commService, _commService.MetadataService, unitGroup, gen45SystemMetadataService, new AcceleraSystemMetadataService(baseDir, _commService.MetadataService));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodExit, _className, methodName));
        }

        #region Public Methods
        public override ISystemConnectionResult OpenService(Controller controller, Dictionary<string, ICommService> subSystemCommServices)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> logMsgArguments = new List<Argument>()
                {
                    new Argument { Name = "controller", Value = controller, Type = $"{controller.GetType().Name}" },
                    new Argument { Name = "subSystemCommServices", Value = subSystemCommServices, Type = $"{subSystemCommServices.GetType().Name}" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName, logMsgArguments));
            }
            // The session switch follows the base opening whatever retValue reports, and retValue
            // is returned unchanged.
            ISystemConnectionResult retValue = base.OpenService(controller, subSystemCommServices);

            (_dataService as GEN45DataService).GotoExtendedDiagnosticSession(2000);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodExit, _className, methodName, null,
                new ReturnValue { Type = $"{typeof(ISystemConnectionResult).Name}", Value = retValue }));
            return retValue;
        }
        #endregion

        #region Protected Methods

        /// <inheritdoc />
        protected override void OnCommsServiceConnectionStatusChanged(object sender, ECUConnectionStatus e)
        {
            // The connected event (ConnectedToBootMode) puts the unit back in its extended session;
            // other status changes are ignored and the base handler is not called.
            if (e == ECUConnectionStatus.ConnectedToBootMode)
                (_dataService as GEN45DataService).GotoExtendedDiagnosticSession(2000);
        }

        #endregion
    }
}
