namespace VelriVex
{
    #region Using Directives
    using Common;
    using System;
    using System.Threading.Tasks;
    using MetadataServices.Metadata;
    using SecurityServices;
    using BaseServices;
    using VelriVex.Factory;
    using BaseServices.Models;
    using BaseServices.Services.Connection;
    using BaseServices.Services.BackgroundServices;
    using CommServices.Services.Comms;
    using MetadataServices.Services;
    using EltaNia.Services;
    using RalviNex.Services.Connection.Gateways;
    #endregion

    /// <summary>
    /// API wrapper for Diagnostic Applications to consume.
    /// All injection operations are done in this class.
    /// </summary>
    public class DiagnosticAPIs
    {
        #region Singleton Initialization

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static readonly DiagnosticAPIs _instance = new DiagnosticAPIs();

        /// <summary>
        /// The singleton instance getter.
        /// </summary>
        public static DiagnosticAPIs Instance => _instance;

        #endregion

        #region Fields

        /// <summary>
        /// Factory provider for all Factory implementations
        /// </summary>
        private FactoryProvider _factoryProvider;

        /// <summary>
        /// Application metadata service.
        /// </summary>
        private IApplicationMetadataService _applicationMetadataService;

        /// <summary>
        /// Translation metadata service.
        /// </summary>
        private ITranslationMetadataService _translationMetadataService;

        /// <summary>
        /// User metadata service.
        /// </summary>
        private IUserMetadataService _userMetadataService;

        /// <summary>
        /// Connection service.
        /// </summary>
        private IConnectionService _connectionService;

        /// <summary>
        /// The application security service.
        /// </summary>
        private IApplicationSecurityService _applicationSecurityService;

        /// <summary>
        /// Set when initialization is complete.
        /// </summary>
        private bool _isInitialized;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticAPIs"/> class.
        /// </summary>
        private DiagnosticAPIs()
        {
            // The singleton subscribes once for the process lifetime; the handler only reloads
            // translations after Initialize has created the translation service, so settings
            // changes before that are applied only through the settings handler.
            AppSettingsHandler.Instance.OnSettingChanged += OnSettingChanged;
        }

        #endregion

        #region Propeties

        /// <summary>
        /// Metadata user service.
        /// </summary>
        public IUserMetadataService UserMetadataService
        {
            get
            {
                // Created lazily on first access and reads BaseDir from the current settings at
                // that moment, so later changes to BaseDir do not replace an already created
                // service.
                return _userMetadataService ?? (_userMetadataService = new UserMetadataService(AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.BaseDir));
            }
        }

        /// <summary>
        /// Connection service.
        /// </summary>
        public IConnectionService ConnectionService
        {
            get
            {
                if (this._connectionService == null)
                {
                    // The resources are captured when the connection service is first built; if
                    // this getter runs before Initialize, the metadata services and factory
                    // provider passed here are null and stay null for this instance.
                    ConnectionServiceResources crs = new ConnectionServiceResources()
                    {
                        ApplicationMetadataService = _applicationMetadataService,
                        FactoryProvider = _factoryProvider,
                        TranslationMetadataService = _translationMetadataService
                    };

                    // The connection service is always built with the PassThru driver type.
                    this._connectionService = new ConnectionService(VCIDriverType.PassThru, crs);

                    // The CAN repeater is registered under the default gateway id before any
                    // caller receives the service.
                    this._connectionService.AddOrUpdateGatewayService(RalviNex.Constants.Connection.CanGatewayId.Default, new CanRepeaterService());
                }

                return this._connectionService;
            }
        }

        /// <summary>
        /// Report service.
        /// </summary>
        public VelriVex.Factory.ReportGeneratorServiceFactory ReportService => this._factoryProvider.ReportServiceFactory;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when setting are changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="appSettings">The application settings.</param>
        private void OnSettingChanged(object sender, AppSettings appSettings)
        {
            // Translations are reloaded only after Initialize; before that the new language is
            // kept only in the settings.
            if (this._translationMetadataService != null)
            {
                this._translationMetadataService.Load(appSettings.LanguageCode);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes Zenvivan.
        /// Once this API is called, Language and AppConfiguration are frozen.
        /// </summary>
        /// <param name="appConfiguration">The app configuration.</param>
        /// <param name="releaseEnvironment">The release environment.</param>
        public void Initialize(AppConfiguration appConfiguration, ReleaseEnvironment releaseEnvironment)
        {
            // Repeated calls are ignored, so the configuration and release environment from the
            // first call stay in force.
            if (!this._isInitialized)
            {
                // Translations are loaded from the working directory of the configuration passed
                // in.
                this._translationMetadataService = new TranslationMetadataService(
                    appConfiguration.WorkingDir,
                    string.Empty,
                    string.Empty,
                    (ConversionsWrapper)null);

                this._applicationMetadataService = new ApplicationMetadataService(appConfiguration.WorkingDir);

                this._applicationSecurityService = new ApplicationSecurityService(appConfiguration.WorkingDir, releaseEnvironment);

                // Create factory provider
                this._factoryProvider = new FactoryProvider(
                    appConfiguration,
                    this._translationMetadataService);

                // The release environment is stored before the configuration is published to the
                // settings handler.
                AppSettingsHandler.Instance.SetReleaseEnvironment(releaseEnvironment);
                AppSettingsHandler.Instance.SetAppConfiguration(appConfiguration);

                // Set last, so a call that throws part way through leaves the flag false and a
                // later call builds every service again.
                this._isInitialized = true;
            }
        }

        /// <summary>
        /// Perform clean up
        /// </summary>
        public void Teardown()
        {
            // Teardown can run before Initialize; each step checks for a missing service.
            if (this._factoryProvider != null)
            {
                this._factoryProvider.CommFactory.Close();
            }

            // The user is logged off before background services stop, since those services run
            // under the user's role.
            this._applicationSecurityService?.LoggOff();

            // Blocks until every background service has stopped, so the connection teardown below
            // never runs beside them.
            BackgroundServiceHandler.Instance.StopAll().Wait();

            (this._connectionService as ConnectionService)?.Teardown();
        }

        /// <summary>
        /// Login user
        /// </summary>
        /// <param name="authToken">The AuthToken.</param>
        public async Task<bool> Logon(AuthToken authToken)
        {
            // Requires Initialize first; before it the security service is null and this throws.
            return await this._applicationSecurityService.Logon(authToken);
        }

        /// <summary>
        /// Sets the language based on <see cref="LanguageCode"/>
        /// </summary>
        /// <param name="code">The code.</param>
        public bool SetLanguageCode(LanguageCode code)
        {
            // The connection service is only read here, never created, so no connection is active
            // when it has not been built yet.
            // The language can change only while no connection is active, and false is returned
            // otherwise.
            if (this._connectionService == null || !(this._connectionService as ConnectionService).IsConnectionActive())
            {
                AppSettingsHandler.Instance.SetLanguage(code);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the unit group based on <see cref="UnitGroup"/>
        /// </summary>
        /// <param name="code">The code.</param>
        public bool SetUnitGroup(UnitGroup code)
        {
            // Units follow the same rule as the language: they are rejected while a connection is
            // active.
            if (this._connectionService == null || !(this._connectionService as ConnectionService).IsConnectionActive())
            {
                AppSettingsHandler.Instance.SetUnit(code);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the release environment.
        /// This is should be set only before initializing DiagnosticsAPI
        /// </summary>
        /// <param name="releaseEnvironment">The release code.</param>
        /// <returns>True if release environment was set, otherwise False.</returns>
        public bool SetReleaseEnvironment(ReleaseEnvironment releaseEnvironment)
        {
            // Always succeeds and returns true; it is not blocked by Initialize having run.
            AppSettingsHandler.Instance.SetReleaseEnvironment(releaseEnvironment);
            return true;
        }

        #endregion

        #region Background Services

        /// <summary>
        /// Starts all the background services associated with the application
        /// User login required to start background services as user role will apply
        /// </summary>
        public void StartBackgroundServices()
        {
            // Returns without waiting for the services to finish starting.
            BackgroundServiceHandler.Instance.StartAll();
        }

        /// <summary>
        /// Stops all the background services associated with the application
        /// </summary>
        public void StopBackgroundServices()
        {
            // Unlike Teardown, this does not wait for the services to stop.
            BackgroundServiceHandler.Instance.StopAll();
        }

        #endregion
    }
}
