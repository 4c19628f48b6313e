/*
 * Downloads certificate files for a system serial number from a remote web service and shows an
 * error dialog when certificate generation fails. DownloadCertificate checks connectivity, gets an
 * access token from the wrapper and passes it to GeneratedCertificateData, which asks the wrapper
 * to generate certificate data. It then downloads each generated certificate and collects the
 * results by certificate type. A non-zero status from generation goes to DisplayHttpErrorMessages,
 * which picks dialog text by HTTP status code. The constructor calls Initialize, which sets the
 * wrapper, the connectivity checker and the translation service that these methods share.
 */
using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using WebServices;
using EltaNia.Services.Security;
using EltaNia.Models.Feature.DTSF;
using System.Threading.Tasks;
using EltaNia.Services.DTSF;

namespace EltaNia.Services.DigitalServices
{
    /// <summary>
    /// A service for Zenvivan digital certificates
    /// </summary>
    public class ZenvivanDigitalServices : FeatureService
    {
        /// <summary>
        /// Identifies this class. Used for logging
        /// </summary>
        private string identity = "ZenvivanDigitalServices";
        private string className = nameof(ZenvivanDigitalServices);

        /// <summary>
        /// Declared as the base WebServiceWrapper, but DownloadCertificate uses it through an `as`
        /// cast to ZenvivanDigitalWebservicesWrapper, so an injected wrapper must be of that type
        /// or the cast yields null before GetToken is called.
        /// </summary>
        private WebServiceWrapper _WebWebServiceWrapper;

        private InternetConnectionChecker _iConnected;

        private ITranslationMetadataService _translationMetadataService;

        // constructor
        public ZenvivanDigitalServices(IDataService dataService, IMetadataService metadataService, WebServiceWrapper webServiceWrapper = null) : base(dataService, metadataService)
        {
            string method = "ZenvivanDigitalServices";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, className, identity, method, null, null), LogLevel.INFO);

            // Runs in the constructor, so every field used by the other methods is set before any
            // of them can be called; the translation service comes from the metadata service
            // handed to the base class.
            Initialize(_metadataService.TranslationMetadata, webServiceWrapper);
        }

        /// <summary>
        /// Downloads the certificates for the provided serial number.
        /// </summary>
        /// <param name="systemSerialNumber">The end user system serial number to retreive the certificate for.</param>
        /// <param name="filePath">The file path used for the certificate generation.</param>
        public async Task<Dictionary<string, string>> DownloadCertificate(string systemSerialNumber, string filePath)
        {
            string method = "DownloadCertificate";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFO))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){ Name = "systemSerialNumber", Value = systemSerialNumber, Type="string" },
                    new Argument(){ Name = "filePath", Value = filePath, Type="string" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, className, identity, method, arguments), LogLevel.INFO);
            }

            // Stays null when there is no connection, no token, or no usable generation result, so
            // callers must check for null rather than an empty dictionary.
            Dictionary<string, string> returnDictionary = null;
            // No token or certificate request is made unless the checker reports a connection.
            if (await _iConnected.IsConnectedToInternet(3000))
            {
                ZenvivanDigitalWebservicesWrapper zenvivanWebservicesWrapper = _WebWebServiceWrapper as ZenvivanDigitalWebservicesWrapper;
                var dictionaryToken = await zenvivanWebservicesWrapper.GetToken();
                if (dictionaryToken != null)
                {
                    // The token result must contain an "accessToken" entry; only that entry is
                    // used.
                    string token = dictionaryToken["accessToken"];
                    var tupleData = await GeneratedCertificateData(zenvivanWebservicesWrapper, token, systemSerialNumber, filePath);
                    // Item1 is the status from generation, where 0 is treated as success; any
                    // other value has already produced an error dialog inside
                    // GeneratedCertificateData.
                    if (tupleData != null && tupleData.Item1 == 0 && tupleData.Item2 != null)
                    {
                        returnDictionary = new Dictionary<string, string>();
                        foreach (var item in tupleData.Item2)
                        {
                            // The security data is appended as a token query parameter without
                            // encoding, e.g. CertUrl "X" with CertSecurityData "Y" gives
                            // "X?token=Y".
                            string certificateLink = $"{item.CertUrl}{"?token="}{item.CertSecurityData}";
                            var result = await zenvivanWebservicesWrapper.DownloadCertificate(certificateLink);
                            // Dictionary.Add throws on a duplicate or null CertType, which ends
                            // the method without returning the certificates already downloaded.
                            returnDictionary.Add(item.CertType, result);
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, className, identity, method, null, new ReturnValue { Type = "bool", Value = returnDictionary }), LogLevel.INFO);

            return returnDictionary;
        }

        /// <summary>
        /// Returns the wrapper's tuple unchanged, so the caller decides success from Item1 and
        /// Item2; the only side effect besides logging is the error dialog for a non-zero status.
        /// </summary>
        private async Task<Tuple<int, List<GeneratedCertificateData>>> GeneratedCertificateData(ZenvivanDigitalWebservicesWrapper webWebservicesWrapper, string accessToken, string systemSerialNumber, string filePath)
        {
            string method = "GeneratedCertificateData";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFO))
            {
                // The access token is masked in the log so it is never written out.
                List<Argument> arguments = new List<Argument>() {
                    new Argument(){ Name = "accessToken", Value = "********", Type="string" },
                    new Argument(){ Name = "systemSerialNumber", Value = systemSerialNumber, Type="string" },
                    new Argument(){ Name = "filePath", Value = filePath, Type="string" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, className, identity, method, arguments), LogLevel.INFO);
            }

            var result = await webWebservicesWrapper.GenerateCertificate(accessToken, systemSerialNumber, filePath);
            if (result != null && result.Item1 != 0)
            {
                // The error code and message are placeholders here; only the HTTP status carried
                // in the third argument decides the dialog text.
                DisplayHttpErrorMessages(new CertificateProviderErrorMessage(0, null, result.Item1));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, className, identity, method, null, new ReturnValue { Type = "bool", Value = result }), LogLevel.INFO);

            return result;
        }

        /// <summary>
        /// Builds dialog text only for a CertificateProviderErrorMessage; any other ErrorMessage
        /// leaves the text empty, so no dialog is shown and only the log entries are written.
        /// </summary>
        private void DisplayHttpErrorMessages(Applications.Core.DataModel.ErrorMessage errorMessage)
        {
            string method = "DisplayHttpErrorMessages";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFO))
            {
                List<Argument> arguments = new List<Argument>() {
                    new Argument(){ Name = "errorMessage", Value = errorMessage, Type="ErrorMessage" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, className, identity, method, arguments), LogLevel.INFO);
            }

            string display = string.Empty;
            // The title is looked up before the type check, even when no dialog ends up being
            // shown.
            string title = _translationMetadataService.Get(CommonStrings.SimpleWorkFlowTitle);

            CertificateProviderErrorMessage certificateProviderErrorMessage = errorMessage as CertificateProviderErrorMessage;
            if (certificateProviderErrorMessage != null)
            {
                // 401, 403 and 406 share the generic text; 415, 429, 503 and 504 add a specific
                // reason; any other status, e.g. 500, falls to the default text. Every case ends
                // with two line breaks and the sales representative message.
                switch (certificateProviderErrorMessage.HttpStatusCode)
                {
                    case 401:
                    case 403:
                    case 406:
                        display = _metadataService.TranslationMetadata.Get("DTSFCertGeneration") + " " +
                        System.Environment.NewLine + System.Environment.NewLine +
                        _translationMetadataService.Get(CommonStrings.DTSFSalesRepMessage);
                        break;
                    case 415:
                        display = _metadataService.TranslationMetadata.Get("DTSFCertGeneration") + " due to the image format of the calibration report is not supported." +
                            System.Environment.NewLine + System.Environment.NewLine +
                            _translationMetadataService.Get(CommonStrings.DTSFSalesRepMessage);
                        break;
                    case 503:
                        display = _metadataService.TranslationMetadata.Get("DTSFCertGeneration") + " CELB server is temporarily down." +
                            System.Environment.NewLine + System.Environment.NewLine +
                            _translationMetadataService.Get(CommonStrings.DTSFSalesRepMessage);
                        break;
                    case 429:
                        display = _metadataService.TranslationMetadata.Get("DTSFCertGeneration") + " Too many requests received to CELB server." +
                            System.Environment.NewLine + System.Environment.NewLine +
                            _translationMetadataService.Get(CommonStrings.DTSFSalesRepMessage);
                        break;
                    case 504:
                        display = _metadataService.TranslationMetadata.Get("DTSFCertGeneration") + " Request timed out from CELB server." +
                            System.Environment.NewLine + System.Environment.NewLine +
                            _translationMetadataService.Get(CommonStrings.DTSFSalesRepMessage);
                        break;
                    default:
                        display = _metadataService.TranslationMetadata.Get("DTSFCertGeneration") + " Certificate is not generated from CELB." +
                            System.Environment.NewLine + System.Environment.NewLine +
                            _translationMetadataService.Get(CommonStrings.DTSFSalesRepMessage);
                        break;
                }
            }

            // An empty display means no HTTP status was known, so nothing is shown to the user.
            if (!string.IsNullOrEmpty(display))
            {
                IDialogService dialog = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
                // The composed text is passed through the translation lookup again, so it is used
                // as a key rather than shown directly.
                var dialogcontext = new DialogContext(_translationMetadataService.Get(display), MessageType.Error, ResultSelectionOptions.OKAY);
                dialogcontext.Title = title;
                dialog.CreateDialog(dialogcontext).ShowDialog();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, className, identity, method), LogLevel.INFO);
        }

        /// <summary>
        /// Initializes the services required by the Zenvivan.
        /// </summary>
        private void Initialize(ITranslationMetadataService translationMetadataService, WebServiceWrapper webServiceWrapper = null)
        {
            // An injected wrapper takes precedence, which allows replacing the web calls;
            // otherwise one is built from the application settings.
            // The setting DIGITAL_SERVICES_URL (with DIGITAL_SERVICES_CLIENT_ID) points the service at another host, e.g. a server on this machine.
            string url = Environment.GetEnvironmentVariable("DIGITAL_SERVICES_URL");
            // An injected wrapper takes precedence and the environment is then ignored. When
            // DIGITAL_SERVICES_URL is set, the client id also comes from the environment, so a
            // missing DIGITAL_SERVICES_CLIENT_ID leaves ClientId null instead of falling back to
            // the settings value.
            _WebWebServiceWrapper = webServiceWrapper ?? new ZenvivanDigitalWebservicesWrapper(new ZenvivanDigitalWebServiceConfiguration()
            {
                Base_URL = url ?? ApplicationSettingsDataProvider.Instance.GetZenvivanDigitalBaseURL(),
                ClientId = url != null ? Environment.GetEnvironmentVariable("DIGITAL_SERVICES_CLIENT_ID") : ApplicationSettingsDataProvider.Instance.GetTorlalorFedratedCID()
            });

            // A new checker is created for each service instance and used only by
            // DownloadCertificate.
            _iConnected = new InternetConnectionChecker(null, null);

            // DisplayHttpErrorMessages reads titles and messages through this service, so it must
            // be set before any download runs.
            _translationMetadataService = translationMetadataService;
        }
    }
}
