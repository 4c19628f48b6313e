/*
 * Pushes diagnostics session records to the cloud for callers that work through the
 * IDiagnosticsDataSyncClient contract. The overloaded constructor fixes the client's identity and
 * retry policy, then stores the auth token and a security metadata service, building one from the
 * working directory when none is given. Each PushToCloudAsync call builds a web service wrapper
 * from current application settings, reads the stored access token through that service and awaits
 * the upload result.
 */
using Applications.Core;
using Common;
using Common.Models;
using DiagnosticsDataStore;
using MetadataServices.Models;
using MetadataServices.Services;
using SecurityServices;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using EltaNia.Services.Security;

namespace EltaNia.Services.DiagnosticsSession
{
    //This will be the wrapper between the Zenvivan Diag platform sync library and our implementation
    internal class DiagnosticsSessionDataSyncClient : IDiagnosticsDataSyncClient
    {
        //Identifier for logging
        private string _definitionID = PrivacyClass.PublicClass.Identifier(30170);

        //Identifier of this client
        public Guid ClientID { get; private set; }

        //Synchronization policies to establish this Diagnostics Session Client
        public SynchronizationPolicies SynchronizationPolicies { get; private set; }

        //The wrapper to the zenvivan diag platform
        private ADPWebServiceWrapper _diagPlatformWebServiceWrapper;

        //Authentication object
        private AuthToken _authToken;

        //Security metadata service
        private IAppSecurityMetadataService _appSecurityMetadataService;

        /// <summary>
        /// Constructor
        /// </summary>
        public DiagnosticsSessionDataSyncClient()
        {
        }

        /// <summary>
        /// Overloaded Constructor
        /// </summary>
        public DiagnosticsSessionDataSyncClient(AuthToken authToken, string workingDir, IAppSecurityMetadataService appSecurityMetadataService = null)
        {
            // The method name logged here is the same identifier used for _definitionID.
            var sMethod = PrivacyClass.PublicClass.Identifier(30170);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE_METHOD_SAMPLING))
            {
                var listr = new System.Collections.Generic.List<Argument>()
                {
                    new Argument { Name = PrivacyClass.PublicClass.Identifier(5134), Value = workingDir, Type = PrivacyClass.PublicClass.Identifier(634)}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(218), _definitionID, sMethod, listr, null, null), LogLevel.TRACE_METHOD_SAMPLING);
            }

            // Every instance gets the same ClientID, parsed from a constant string, and the Guid
            // constructor throws FormatException if that text is not a valid GUID.
            this.ClientID = new Guid(PrivacyClass.PublicClass.Identifier(30238));
            // Retries are effectively unbounded at int.MaxValue, and a sync cycle is 60000 ms, or
            // one minute.
            this.SynchronizationPolicies = new SynchronizationPolicies()
            {
                MaxRetries = int.MaxValue,
                SyncCycleTimeMs = 60000
            };

            //Initialize services and variables
            Initialize(authToken, workingDir, appSecurityMetadataService);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(238), _definitionID, sMethod, null, null, null), LogLevel.TRACE_METHOD_SAMPLING);
        }

        /// <summary>
        /// Called only from the overloaded constructor, so an instance made with the parameterless
        /// constructor has no token and no security service set.
        /// </summary>
        private void Initialize(AuthToken authToken, string workingDir, IAppSecurityMetadataService appSecurityMetadataService)
        {
            //Authentication
            _authToken = authToken;

            // With a null argument, a new AppSecurityMetadataService is built over workingDir.
            _appSecurityMetadataService = appSecurityMetadataService ?? new AppSecurityMetadataService(workingDir);
        }

        /// <summary>
        /// Settings are read again and a new wrapper replaces _diagPlatformWebServiceWrapper on
        /// every call, so a changed base URL or SAS endpoint takes effect on the next push.
        /// </summary>
        public async Task<PushResult> PushToCloudAsync(DiagnosticsDataRecord record)
        {
            var sMethod = PrivacyClass.PublicClass.Identifier(42736);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE_METHOD_SAMPLING))
            {
                var listr = new System.Collections.Generic.List<Argument>()
                {
                    new Argument { Name = PrivacyClass.PublicClass.Identifier(42772), Value = record, Type = PrivacyClass.PublicClass.Identifier(39022)}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(218), _definitionID, sMethod, listr, null, null), LogLevel.TRACE_METHOD_SAMPLING);
            }

            //Get environments(DEV, PROD) and configurations
            var adpConfiguration = new ADPWebServiceConfiguration
            {
                Base_URL = ApplicationSettingsDataProvider.Instance.GetEvsaNiaPlatformBaseURL(),
                SASEndPoint = ApplicationSettingsDataProvider.Instance.GetEvsaNiaPlatformSASEndpoint()
            };

            //Create a web service to upload the session
            _diagPlatformWebServiceWrapper = new ADPWebServiceWrapper(adpConfiguration, _appSecurityMetadataService);
            //Get the authorization token
            string accessToken = GetAccessTokenFromDB(_authToken);
            // The token goes on as is, even when empty. Exceptions from the upload are not caught
            // here, and no exit trace is written.
            var pushResult = await _diagPlatformWebServiceWrapper.PushDiagSessionDataAsync(accessToken, record);

            return pushResult;
        }

        /// <summary>
        /// Returns TokenValue of the stored app token matching authToken, or an empty string when
        /// FetchAppToken returns null.
        /// </summary>
        private string GetAccessTokenFromDB(AuthToken authToken)
        {
            string sMethod = PrivacyClass.PublicClass.Identifier(5778);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(218), _definitionID,
                sMethod, null, null, null), LogLevel.TRACE_METHOD_SAMPLING);

            //Fetch the token from the metadata database
            string accessToken = "";
            AppTokenDataOM token = _appSecurityMetadataService.FetchAppToken(authToken, PrivacyClass.PublicClass.Identifier(0));
            if (token != null)
                accessToken = token.TokenValue;

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(238), _definitionID, sMethod, null,
                    new ReturnValue { Type = PrivacyClass.PublicClass.Identifier(634), Value = string.IsNullOrEmpty(accessToken) ? accessToken : "***" }, null), LogLevel.TRACE_METHOD_SAMPLING);

            return accessToken;
        }
    }
}
