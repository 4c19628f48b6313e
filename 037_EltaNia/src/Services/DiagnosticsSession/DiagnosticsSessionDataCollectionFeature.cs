/*
 * Reads diagnostic data from a vehicle controller, and from an open gateway when one is present,
 * each time its connection status changes to disconnected, then saves the result as a JSON record
 * in a local diagnostics database. The constructor creates the metadata, security, translation and
 * data store services, then subscribes to connection status and setting change events. The
 * connection handler filters events and calls ReadVehicleDataAsync for the controller and
 * optionally the gateway. It merges their parameter groups and hands the combined VehicleData to
 * SaveDiagnosticsDataAsync. The OTA parameter list is fetched from a web service when the internet
 * is reachable and cached locally, and is otherwise read from local metadata.
 */
using EltaNia.Models.Feature.DiagSession;
using EltaNia.Services.Connection.Gateways;
using EltaNia.Services.Security;
using Applications.Core;
using BaseServices;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using DiagnosticsDataStore;
using MetadataServices.Metadata;
using MetadataServices.Models;
using MetadataServices.Services;
using Newtonsoft.Json;
using Dorvodor.Registration.Api;
using SecurityServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using WebServices;

namespace EltaNia.Services.DiagnosticsSession
{
    /// <summary>
    /// Lives as long as its event subscriptions: the connection service and the settings handler
    /// both hold references to its handlers once the constructor has run.
    /// </summary>
    public class DiagnosticsSessionDataCollectionFeature
    {
        #region Private Readonly Variables

        /// <summary>
        /// Set from the reflected type of the constructor, so it holds the class name, and every
        /// log line in the class uses it as its method field.
        /// </summary>
        private readonly string _methodName;  
        private readonly IConnectionService _connectionService;
        /// <summary>
        /// Supplies the ClientID stamped on every saved record, and is registered with the data
        /// store under the same auth token.
        /// </summary>
        private readonly DiagnosticsSessionDataSyncClient _diagnosticsSessionDataSyncClient;
        private readonly DiagnosticsDataStoreService _diagnosticsDataStoreService;
        #endregion

        #region Private Variables

        /// <summary>
        /// The same token is used to register the sync client, to add records and to fetch the
        /// access token for the OTA web call.
        /// </summary>
        private AuthToken _authToken;
        private IAppSecurityMetadataService _appSecurityMetadataService;
        private readonly IApplicationMetadataService _applicationMetadataService;
        /// <summary>
        /// Used only by GetDiagSessionOTAParameters, to decide between the web service and the
        /// local fallback.
        /// </summary>
        private InternetConnectionChecker _internetConnectionChecker;
        /// <summary>
        /// Loaded for the current language at construction and reloaded on each settings change;
        /// GetJsonData reads the tool name and the unknown fault id text from it.
        /// </summary>
        private ITranslationMetadataService _translationMetadataService;
        #endregion

        #region Constructor

        /// <summary>
        /// The order matters for null input: a null connection service throws before any event is
        /// subscribed or any service is built. The entry and exit logs write the same message.
        /// </summary>
        public DiagnosticsSessionDataCollectionFeature(IConnectionService connectionService, AuthToken authToken)
        {
            _methodName = MethodBase.GetCurrentMethod()?.ReflectedType?.Name;
            var loggerEntryMessage = Key.App.MethodEnter;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));

            _connectionService = connectionService ?? throw new ArgumentNullException(nameof(connectionService));
            _connectionService.ConnectionStatusChanged += ConnectionService_ConnectionStatusChanged;
            // The metadata, security and translation services all read from WorkingDir, while the
            // database file below is placed under BaseDir.
            _applicationMetadataService = new ApplicationMetadataService(AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.WorkingDir);
            this._appSecurityMetadataService = new AppSecurityMetadataService(AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.WorkingDir);
            this._authToken = authToken;
            var options = new DiagnosticsDataStoreContext
            {
                DatabaseFileName = "DiagnosticsDataStore.db",
                WorkingDirectoryPath = AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.BaseDir
            };
            _diagnosticsSessionDataSyncClient = new DiagnosticsSessionDataSyncClient(this._authToken,AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.WorkingDir, this._appSecurityMetadataService);
            _diagnosticsDataStoreService = new DiagnosticsDataStoreService(options);
            // Registers the sync client with the store using the same token that
            // SaveDiagnosticsDataAsync later passes when adding records.
            _diagnosticsDataStoreService.RegisterClient(_diagnosticsSessionDataSyncClient, this._authToken);
            _internetConnectionChecker = new InternetConnectionChecker(null, null);
            // A language change reaches the translation service through InstanceOnSettingChanged,
            // so tool names and unknown fault ids follow the user's current language.
            AppSettingsHandler.Instance.OnSettingChanged += InstanceOnSettingChanged;
            _translationMetadataService = new TranslationMetadataService(AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.WorkingDir, "", "", null);
            // The first load happens here, so GetJsonData can translate even before any setting
            // changes.
            _translationMetadataService.Load(AppSettingsHandler.Instance.CurrentSettings.LanguageCode);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Runs in order: debug log, then three early exits (null args, any status other than
        /// DISCONNECTED, J1939_RP1210 or ZenvivanOiU controllers). Only Zenvivan services are then
        /// read and saved. Errors from reading, merging and saving are caught here and logged at
        /// ERROR level.
        /// </summary>
        private async void ConnectionService_ConnectionStatusChanged(object sender, IConnectionEventArgs e)
        {
            var loggerEntryMessage = Key.App.ConnectionServiceConnectionStatusChanged;
            // The argument list is built only when debug logging is enabled, so the handler skips
            // those allocations otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument> //Log Arguments
                {
                    new Argument
                    {
                        Name = Key.App.Sender,
                        Type = Key.App.NullableObject, Value = sender
                    },
                    new Argument
                    {
                        Name = Key.App.ConnectionInfo,
                        Type = Key.App.IDictionaryToConnectionInfoData, Value = e
                    }
                };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage, arguments));
            }

            // A null event argument only writes the exit log; nothing is read.
            if (e == null) //Null input
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
                return;
            }

            // Every status except DISCONNECTED returns at this point, so data is collected only
            // once the controller reports a disconnect.
            if (e.ConnectionStatus != ECUConnectionStatus.DISCONNECTED)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName,
                    loggerEntryMessage));
                return;
            }
            // These two comm types are excluded even when disconnected; the handler exits before
            // the system service is checked.
            if (e.VehicleSystem.Controller.CommType == CommType.J1939_RP1210 ||
                e.VehicleSystem.Controller.CommType == CommType.ZenvivanOiU)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName,
                    loggerEntryMessage));
                return;
            }

            // Only Zenvivan system services are collected. Any other service type falls through to
            // the exit log without reading or saving.
            if (e.VehicleSystem.SystemService is ZenvivanSystemService zenvivanService)
            {
                try
                {
                    // The controller's own read passes null comm and data services, so the
                    // Zenvivan service uses its default channel. Only the gateway read below
                    // passes the gateway's own services.
                    VehicleData data = await ReadVehicleDataAsync(zenvivanService, null, null, e.VehicleSystem.Title, ((ECU)e.VehicleSystem.Controller).SourceAddress);
                    // The gateway is read only when it exists, is open and is an IOTIS gateway;
                    // any other gateway type is ignored.
                    if (e.GatewayService != null && e.GatewayService.IsOpen && e.GatewayService is IOTISCommsGatewayService)
                    {
                        IOTISCommsGatewayService gatewayService = e.GatewayService as IOTISCommsGatewayService;
                        VehicleData gatewayData = await ReadVehicleDataAsync(zenvivanService,
                            gatewayService.CommService,
                            gatewayService.DataService,
                            e.GatewayService.GatewaySystemName,
                            ((ECU)e.GatewayService.GatewayController).SourceAddress);

                        // Only the OTA and UDS groups from the gateway are appended, after the
                        // controller's own groups; gateway faults are not merged into the saved
                        // record.
                        if (gatewayData != null)
                        {
                            if (gatewayData.OTAParameters != null && gatewayData.OTAParameters.Count > 0) data.OTAParameters.AddRange(gatewayData.OTAParameters);
                            if (gatewayData.UDSParameters != null && gatewayData.UDSParameters.Count > 0) data.UDSParameters.AddRange(gatewayData.UDSParameters);
                        }
                    }
                    // GetJsonData returns null when building fails before the record is created,
                    // and in that case nothing is saved.
                    if (data != null) await SaveDiagnosticsDataAsync(data);
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"Error while reading vehicle data, exception:{ex}", _methodName, loggerEntryMessage, null, null, ex), LogLevel.ERROR);
                }
            }

            // Reached both for services that are not Zenvivan and after the try block, whether it
            // succeeded or logged an error.
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
            
        }

        /// <summary>
        /// The null-conditional call guards the case where the translation service is not set.
        /// </summary>
        private void InstanceOnSettingChanged(object? e, AppSettings o)
        {
            _translationMetadataService?.Load(o.LanguageCode);
        }

        /// <summary>
        /// Starts the parameter and fault reads before awaiting anything, so they run at the same
        /// time. The OTA read is added only for a TrioDevice service or a Laptop comm controller.
        /// For the controller read, commService is null, so the ?. check is false and only the
        /// TrioDevice type name can enable it.
        /// </summary>
        private async Task<VehicleData> ReadVehicleDataAsync(ZenvivanSystemService zenvivanService, ICommService commService, IDataService dataService, string smn, string sourceAddress)
        {
            var loggerEntryMessage = Key.App.ReadVehicleData;
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));

            Task<DiagParamsReadResult> parametersTask = zenvivanService.GetDiagnosticSessionParameters(commService, dataService);
            // The as cast hands GetFaults a null service when the DTC feature service is not an
            // IDTCService.
            Task<FaultsReadResult> faultsTask = zenvivanService.GetFaults(zenvivanService.GetFeatureService(ServiceKey.DTC) as IDTCService);
            // An already completed null task lets WhenAll and the result awaits below treat the
            // OTA read the same way whether or not it runs.
            Task<DiagParamsReadResult> diagSessionOTAParametersTask = Task.FromResult<DiagParamsReadResult>(null);

            if (zenvivanService.GetType().Name == "TrioDevice" ||
                commService?.Controller.SystemType == "Laptop")
            {
                // The OTA list must be fetched, from the web or locally, before the OTA read can
                // start, so that read begins after the parameter and fault reads are already
                // running.
                var diagSessionOTAParams = await GetDiagSessionOTAParameters().ConfigureAwait(false);
                diagSessionOTAParametersTask = zenvivanService.GetOTADiagnosticSessionParameters(diagSessionOTAParams, dataService);
            }

            // If any of the three tasks faults, WhenAll throws, and the exception reaches the
            // handler's catch instead of building a record.
            await Task.WhenAll(
                parametersTask,
                diagSessionOTAParametersTask,
                faultsTask
            ).ConfigureAwait(false);

            // These awaits only unwrap results, because every task has already completed after
            // WhenAll.
            DiagParamsReadResult parametersResult = await parametersTask.ConfigureAwait(false);
            DiagParamsReadResult diagSessionOTAParametersResult = await diagSessionOTAParametersTask.ConfigureAwait(false);
            FaultsReadResult faultsReadResult = await faultsTask.ConfigureAwait(false);

            // The SMN is stamped on each non-null result so CreateParamGroup and the fault group
            // can copy it into their groups.
            if (parametersResult != null)
            {
                parametersResult.SMN = smn;
            }

            if (diagSessionOTAParametersResult != null)
            {
                diagSessionOTAParametersResult.SMN = smn;
            }

            if (faultsReadResult != null)
            {
                faultsReadResult.SMN = smn;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
            // The source address is passed separately because the read results do not carry it.
            return GetJsonData(parametersResult, faultsReadResult, diagSessionOTAParametersResult, sourceAddress);
        }

        /// <summary>
        /// Serializes the record as indented JSON and wraps it with a fresh ULID, the sync client's
        /// id, a NotInitialized sync state and the DiagSession storage type. A failed add is logged
        /// only: there is no retry, and no error reaches the caller.
        /// </summary>
        private async Task SaveDiagnosticsDataAsync(VehicleData vehicleData)
        {
            var loggerEntryMessage = Key.App.SaveDiagnosticsData;
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));

            var json = JsonConvert.SerializeObject(vehicleData, Newtonsoft.Json.Formatting.Indented);
            var diagnosticsDataRecord = new DiagnosticsDataRecord()
            {
                ID = Ulid.NewUlid(),
                ClientID = this._diagnosticsSessionDataSyncClient.ClientID,
                IsPushedToCloud = (uint)DataSyncState.NotInitialized,
                LastSyncFailureDetails = String.Empty,
                StorageType = (uint)DiagnosticsDataStoreType.DiagSession,
                Data = json
            };

            //save diagnostics data to local db
            bool blnAdded = await _diagnosticsDataStoreService.AddDiagnosticsDataRecord(diagnosticsDataRecord, this._authToken);
            // AddDiagnosticsDataRecord reports failure through its return value, not by throwing,
            // so this check is the only trace of a lost record.
            if (!blnAdded)
            {
                MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.ERROR, $"Error to Save DiagnosticsData", _methodName, loggerEntryMessage), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
        }

        /// <summary>
        /// Builds the record from up to three results. Any exception is logged and swallowed. If it
        /// happens while the object is being created, null is returned. If it happens after
        /// creation, while groups are added, a partly filled record is returned.
        /// </summary>
        private VehicleData GetJsonData(DiagParamsReadResult parametersResult, FaultsReadResult faultsReadResult, DiagParamsReadResult diagSessionOTAParametersResult, string sourceAddress)
        {
            var loggerEntryMessage = Key.App.GetJsonData;
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
            VehicleData vehicleData = null;
            try
            {
                var version = Assembly.GetEntryAssembly().GetName().Version;
                var toolVersion = string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
                // The timestamp is UTC. SSN and VIN come from the controller parameters with
                // matching DIDs, or are empty when either is absent. UnitFamily indexes the
                // four-name array by the UnitGroup value, so a value of 2 gives "UnitMetric".
                vehicleData = new VehicleData()
                {
                    ReceivedFromVehicle = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                    ToolId = GetToolID() ?? string.Empty,
                    UserLicenseToolId = RegistrationAccess.ToolId,
                    ToolName = this._translationMetadataService.Get(Key.App.AppExeName, TargetMetadataType.TEXT),
                    ToolVersion = string.IsNullOrEmpty(toolVersion) ? string.Empty : toolVersion,
                    UserId = string.IsNullOrEmpty(AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.UserName) ? string.Empty : AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.UserName,
                    UnitFamily = "Unit" + new[] { "UK", "USA", "Metric", "LA" }[(int)AppSettingsHandler.Instance.CurrentSettings.UnitGroup],
                    SSN = parametersResult?.Parameters?.FirstOrDefault(e => e.ID == Key.OTAParameter.SSNDid)?.DisplayValue ?? string.Empty,
                    Location = string.Empty,
                    LanguageKey = AppSettingsHandler.Instance.CurrentSettings.LanguageCode.Name() ?? string.Empty,
                    VIN = parametersResult?.Parameters?.FirstOrDefault(e => e.ID == Key.OTAParameter.VinDid)?.DisplayValue ?? string.Empty,
                    UDSParameters = new List<UdsParameterGroup>(),
                    OTAParameters = new List<UdsParameterGroup>(),
                    Faults = new List<FaultGroup>()
                };

                // The controller's UDS group is added whatever the read status, when its result
                // is not null. The OTA and fault groups are added only when their results are not null.
                if (parametersResult != null)
                {
                    // The group is added whatever its read status, so a failed read still leaves a
                    // group with its status text.
                    vehicleData.UDSParameters.Add(CreateParamGroup(parametersResult, sourceAddress));
                }

                if (diagSessionOTAParametersResult != null)
                {
                    vehicleData.OTAParameters.Add(CreateParamGroup(diagSessionOTAParametersResult, sourceAddress));
                }

                if (faultsReadResult != null)
                {
                    // Each fault id is sorted into one field. An id equal to the translated
                    // unknown id leaves both fields empty. An id starting with P, U, B or C goes
                    // to PCode, so "P0420" becomes a PCode. Any other non-empty id, such as
                    // "1234", goes to TorlalorFaultCode.
                    vehicleData.Faults.Add(new FaultGroup()
                    {
                        SMN = faultsReadResult.SMN,
                        ReadStatus = faultsReadResult.Status.ToString(),
                        SourceAddress = sourceAddress,
                        FaultList = faultsReadResult.DTCs.Select(e => new FaultDetail()
                        {
                            SPN = e.SPN,
                            FMI = e.FMI,
                            PCode = e.Id == _translationMetadataService.Get(Key.Fault.UnknownId, TargetMetadataType.TEXT) ? string.Empty : e.Id.StartsWith("P") || e.Id.StartsWith("U") || e.Id.StartsWith("B") || e.Id.StartsWith("C") ? e.Id : string.Empty,
                            TorlalorFaultCode = e.Id == _translationMetadataService.Get(Key.Fault.UnknownId, TargetMetadataType.TEXT) ? string.Empty : string.IsNullOrEmpty(e.Id) ? string.Empty : (!e.Id.StartsWith("P") && !e.Id.StartsWith("U") && !e.Id.StartsWith("B") && !e.Id.StartsWith("C")) ? e.Id : string.Empty,
                            FaultCodeDescription = e.Description,
                            Status = e.Status,
                            OccurrenceCount = e.Count,
                            OccurrenceDatetime = e.Last_Occurrence ?? string.Empty,
                            LampColor = e.LampColor
                        }).ToList()
                    });
                }

            }
            catch (Exception e)
            {
                // The exception is logged at ERROR level, but without the level argument that the
                // other error logs pass to WriteLine.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception", _methodName, loggerEntryMessage, null, null, e));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
            // The caller must treat null as "nothing to save"; a non-null record may still lack
            // some groups.
            return vehicleData;

        }

        /// <summary>
        /// Combines the first two bytes of the tool id big-endian; bytes 0x01 and 0x2C give 256 +
        /// 44 = 300, returned as "300". Any further bytes are ignored.
        /// </summary>
        private string GetToolID()
        {
            var toolIDBytes = AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.ToolID;
            var value = (toolIDBytes[0] << 8) | toolIDBytes[1];
            return value.ToString();
        }
        /// <summary>
        /// Maps each read parameter to a UDS entry. Display names starting with "0000" are blanked,
        /// and null or empty values and units become empty strings. A null parameter list gives an
        /// empty list rather than null.
        /// </summary>
        private UdsParameterGroup CreateParamGroup(DiagParamsReadResult e, string sourceAddress)
        {
            return new UdsParameterGroup()
            {
                SMN = e.SMN,
                ReadStatus = e.Status.ToString(),
                SourceAddress = sourceAddress,
                ParameterList = e.Parameters?.Select(e => new UdsParameter()
                {
                    DidName = e.DisplayName.StartsWith("0000") ? string.Empty : e.DisplayName,
                    DidId = e.ID,
                    DidValue = string.IsNullOrEmpty(e.DisplayValue) ? string.Empty : e.DisplayValue,
                    DidUnit = string.IsNullOrEmpty(e.DisplayUnit) ? string.Empty : e.DisplayUnit
                }).ToList() ?? new List<UdsParameter>()
            };

        }

        /// <summary>
        /// Tries the web service only when the internet check succeeds within 3000. A null web
        /// result or no connection falls back to the local list. An exception instead returns the
        /// list built so far, which may be empty or partial, not the local list.
        /// </summary>
        private async Task<List<string>> GetDiagSessionOTAParameters()
        {
            var loggerEntryMessage = Key.App.ReadDiagSessionOTAParameters;
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
            List<string> diagSessionOTAParams = new List<string>();
            try
            {
                // The timeout passed here bounds how long a disconnect event can wait before the
                // local fallback is chosen.
                bool internetAvailabilityStatus = await _internetConnectionChecker.IsConnectedToInternet(3000);

                if (internetAvailabilityStatus)
                {
                    // An empty string is sent when no token could be read, and the web wrapper
                    // decides how to handle it.
                    string metatokenStr = GetAccessTokenFromDB(this._authToken);
                    ADPWebServiceConfiguration config = new ADPWebServiceConfiguration
                    {
                        Base_URL = ApplicationSettingsDataProvider.Instance.GetEvsaNiaPlatformBaseURL(),
                        OTAParametersEndPoint = ApplicationSettingsDataProvider.Instance.GetEvsaNiaPlatformOTAParamtersURL()
                    };

                    ADPWebServiceWrapper webService = new ADPWebServiceWrapper(config, this._appSecurityMetadataService);
                    var result = await webService.GetDiagSessionOTAParameters(metatokenStr);
                    if (result != null)
                    {
                        foreach(var OTAParam in result)
                        {
                            // Ids are compared case-insensitively. When they differ the entry is
                            // "DID:LEGACY", each padded to four characters, so "F190" and "190"
                            // give "F190:0190". When they match, only the padded DID is kept, so
                            // "A1" gives "00A1".
                            if(!string.Equals(OTAParam.DidHex, OTAParam.LegacyHex, StringComparison.OrdinalIgnoreCase))
                            {
                                diagSessionOTAParams.Add(OTAParam.DidHex.PadLeft(4, '0') + ":" + OTAParam.LegacyHex.PadLeft(4, '0'));
                            }
                            else
                            {
                                diagSessionOTAParams.Add(OTAParam.DidHex.PadLeft(4, '0'));
                            }
                            
                        }
                        // Caches the freshly formatted list in the application metadata so later
                        // offline reads in GetDiagSessionOTAParametersFromLocal return it.
                        this.UpdateDaigSessionOTAParametersAsync(diagSessionOTAParams);
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(
                            Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
                        return GetDiagSessionOTAParametersFromLocal();
                    }
                }
                else
                {
                    // Fallback to the local model if internet connection not available
                    MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
                    return GetDiagSessionOTAParametersFromLocal();
                }

            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception", _methodName, loggerEntryMessage, null, null, ex), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
            return diagSessionOTAParams;
        }

        /// <summary>
        /// Returns the cached list; if reading it throws, the error is logged and an empty list is
        /// returned, so the OTA read then requests no parameters.
        /// </summary>
        private List<string> GetDiagSessionOTAParametersFromLocal()
        {
            var loggerEntryMessage = Key.App.ReadDiagSessionOTAParameters;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
            //Read Session OTA Parameters from local db instead of calling cloud server API
            List<string> diagSessionOTAParams = new List<string>();
            try
            {
                diagSessionOTAParams = _applicationMetadataService.GetDiagSessionOTAParameters();
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception", _methodName, loggerEntryMessage, null, null, e), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));

            return diagSessionOTAParams;
        }

        /// <summary>
        /// Runs synchronously; the write to application metadata finishes before
        /// GetDiagSessionOTAParameters returns its list.
        /// </summary>
        private void UpdateDaigSessionOTAParametersAsync(List<string> diagSessionOTAParams)
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, $"{nameof(UpdateDaigSessionOTAParametersAsync)}"));
            _applicationMetadataService.UpdateDiagSessionOTAParameters(diagSessionOTAParams);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, $"{nameof(UpdateDaigSessionOTAParametersAsync)}"));
        }

        /// <summary>
        /// Looks up the token stored as "AccessToken" for the given auth token. A missing token or
        /// a lookup exception both give an empty string.
        /// </summary>
        private string GetAccessTokenFromDB(AuthToken authToken)
        {
            var loggerEntryMessage = Key.App.FetchAppToken;
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));
            //Read Access token from local db
            string metaTokenStr = "";
            try
            {
                var metaToken = this._appSecurityMetadataService.FetchAppToken(authToken, "AccessToken");
                if (metaToken != null)
                {
                    metaTokenStr = metaToken.TokenValue;
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception", _methodName, loggerEntryMessage, null, null, e), LogLevel.ERROR); 
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, Key.App.Class, _methodName, loggerEntryMessage));

            return metaTokenStr;
        }
        #endregion
    }
}
