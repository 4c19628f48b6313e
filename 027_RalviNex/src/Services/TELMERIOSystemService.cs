/*
 * Connects a diagnostic service to one ECU type and reports its features, building on the
 * inherited Accelera system service. The constructor creates the feature factory and a data
 * service; every later method reaches the ECU through that shared _dataService and the inherited
 * _commService. OpenService lets the base class open the link, then moves the ECU into an extended
 * diagnostic session with security access and stores the result code on the connection. When the
 * comms link reports Connected, the same session and security steps run again and unlocked domain
 * passwords are validated. GetSupportedFeatures reads the inherited _controller, so that
 * controller must be set before it is called.
 */
using EltaNia.Services;
using BaseServices.Services.Connection;
using Common.Models;
using CommServices.Services.Comms;
using Applications.Core;
using Common;
using RalviNex.Factory;
using RalviNex.Models;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;
using MetadataServices.Metadata;
using BaseServices.Models;

namespace RalviNex.Services
{
    /// <summary>
    /// The service to TELMERIO ECU
    /// </summary>
    public class TELMERIOSystemService : AcceleraSystemService
    {
        /// <summary>
        /// Used as the class label in every entry and exit log message below.
        /// </summary>
        private string ClassName = Res.TELMERIOSystemService;

        /// <summary>
        /// The default constructor for the TELMERIO system proxy
        /// </summary>
        /// <param name="commService">The communication service</param>
        /// <param name="workingDir">The working directory</param>
        /// <param name="baseDir">The base directory</param>
        /// <param name="unitGroup">The unit group</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TELMERIOSystemService(ICommService commService, string workingDir, string baseDir, UnitGroup unitGroup) : base(commService)
        {
            _featureFactory = new TELMERIOFeatureServiceFactory(workingDir);
            // Built from the base directory and the comm service's metadata; the data service
            // receives it on the next statement.
            AcceleraSystemMetadataService systemMetadataService = new AcceleraSystemMetadataService(baseDir, this._commService.MetadataService);

            // The data service is created here as a TELMERIODataService; the session, security and
            // work order code casts to that type and skips or fails if it is replaced by another.
            _dataService = new TELMERIODataService(_commService, _commService.MetadataService, unitGroup, systemMetadataService);
        }

        /// <summary>
        /// Gets the supported features list
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<SupportedFeature> GetSupportedFeatures()
        {
            string MethodName = Res.GetSupportedFeatures;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Entry, ClassName, MethodName), LogLevel.DEBUG);

            // Looks up this ECU's system metadata by the controller's SystemId and uses its
            // feature id list. An empty list yields an empty result.
            List<string> supportedFeatures = _commService.MetadataService.SystemMetadata.GetSystemMetadata<TELMERIOSystemMetadata>(_controller.SystemId).SupportedFeatures;
            List<SupportedFeature> supportedLocalizedFeatures = new List<SupportedFeature>();

            foreach (string supportedFeature in supportedFeatures)
            {
                SupportedFeature localizedSupportedFeature = new SupportedFeature();

                localizedSupportedFeature.Id = supportedFeature;
                // The translation key is the Res.Feature prefix joined to the raw id, so each
                // feature id needs its own ECU translation entry. The untranslated id is kept in
                // Id.
                localizedSupportedFeature.Name = _commService.MetadataService.TranslationMetadata.Get(Res.Feature + supportedFeature, TargetMetadataType.ECU);
                supportedLocalizedFeatures.Add(localizedSupportedFeature);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Exit, ClassName, MethodName, null, new ReturnValue() { Type = Res.ReturnType, Value = supportedLocalizedFeatures }), LogLevel.DEBUG);
            return supportedLocalizedFeatures;
        }

        /// <summary>
        /// Open the TELMERIO ECU
        /// </summary>
        /// <param name="controller">Which controller should we open (by ref) - In our case Metadata structure accoss the systems. </param>
        /// <param name="subSystemCommServices">ICommService dictionary</param>
        /// <returns>ISystemConnectionResult object</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ISystemConnectionResult OpenService(Controller controller, Dictionary<string, ICommService> subSystemCommServices)
        {
            string MethodName = Res.OpenService;
            ISystemConnectionResult connection;

            // The argument list is built only when debug logging is on, so the objects are not
            // created when nothing would be written.
            if(MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument()
                    {
                        Name = Res.ControllerName,
                        Value = controller,
                        Type = Res.ControllerType
                    },
                    new Argument()
                    {
                        Name = Res.SubSystemCommServiceName,
                        Value = subSystemCommServices,
                        Type = Res.SubSystemCommServiceType
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Entry, ClassName, MethodName, arguments), LogLevel.DEBUG);
            }

            // The base class opens the connection first; the session and security steps below need
            // it.
            connection = base.OpenService(controller, subSystemCommServices);
            // Overwrites whatever code the base open placed here with the result of the session
            // and security steps, where 0 means success.
            connection.ClientSpecificErrorCode = GotoExtendedDiagnosticSession();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Exit, ClassName, MethodName, null, new ReturnValue() { Type = Res.ReturnType, Value = connection }), LogLevel.DEBUG);

            return connection;
        }

        /// <summary>
        /// Event handler when the comms service connection status changes
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Connection Status</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnCommsServiceConnectionStatusChanged(object sender, ECUConnectionStatus e)
        {
            string MethodName = Res.OnCommsServiceConnectionStatusChanged;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument()
                    {
                        Name = Res.StatusName,
                        Value = e,
                        Type = Res.StatusType
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Entry, ClassName, MethodName, arguments), LogLevel.DEBUG);
            }

            // Only the Connected status triggers work; every other status is just logged.
            if(e == ECUConnectionStatus.Connected)
            {
                UDSDataService dataService = _dataService as UDSDataService;

                // The && stops early if the data service is not a UDSDataService or the session
                // change fails, and then nothing further is attempted.
                if (dataService != null && dataService.SetSession(SessionType.ExtendedDiagnosticSession, 2000, 0, 1000))
                {
                    // Security access is tried only after the session succeeds, and password
                    // validation runs only when access is granted.
                    if (dataService.EnableSecurity(SecurityAccessLevel.TtcFuncSet, 2000))
                    {
                        TELMERIODataService telmerioDataService = _dataService as TELMERIODataService;
                        if (telmerioDataService != null)
                        {
                            telmerioDataService.ValidateUnlockedDomainPasswords();
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Exit, ClassName, MethodName), LogLevel.DEBUG);

        }

        /// <summary>
        /// The extended diagnostics session for TELMERIO
        /// </summary>
        /// <returns>0 for success or the error code</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GotoExtendedDiagnosticSession()
        {
            string MethodName = Res.GotoExtendedDiagnosticSession;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Entry, ClassName, MethodName), LogLevel.DEBUG);
            // Starts as success, so the method still returns success if the data service is not a
            // UDSDataService or the session cannot be entered.
            int errorCode = (int)DiagAppErrorCodes.SUCCESS;

            UDSDataService dataService = _dataService as UDSDataService;
            if (dataService != null && dataService.SetSession(SessionType.ExtendedDiagnosticSession, 2000, 0, 1000))
            {
                TELMERIODataService telmerioDataService = _dataService as TELMERIODataService;
                if (telmerioDataService != null)
                {
                    // The refresh runs before the list is read on the next line, so the check
                    // below uses the list as it stands after the refresh.
                    telmerioDataService.RefreshSupportedEnabledPasswordOnConnection();
                    List<SecurityDomain> AccessDomainList = telmerioDataService.GetEnablePasswordList();
                    // A MainBoard entry in the enable password list means the caller must supply
                    // that password, reported as ENABLE_PASSWORD_REQD.
                    if (AccessDomainList.Contains(SecurityDomain.MainBoard))
                    {
                        errorCode = (int)DiagAppErrorCodes.ENABLE_PASSWORD_REQD;
                    }
                }
                // Security access is attempted even when a password is required. Because this
                // check comes later, a refusal replaces ENABLE_PASSWORD_REQD. For example, a list
                // containing MainBoard together with refused access returns
                // SECURITY_ACCESS_DENIED.
                if (!dataService.EnableSecurity(SecurityAccessLevel.TtcFuncSet, 2000))
                {
                    errorCode = (int)DiagAppErrorCodes.SECURITY_ACCESS_DENIED;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Res.Exit, ClassName, MethodName, null, new ReturnValue() { Type = Res.ReturnType, Value = errorCode }), LogLevel.DEBUG);
            // OpenService stores this value as the connection's client-specific error code.
            return errorCode;
        }
    }
}
