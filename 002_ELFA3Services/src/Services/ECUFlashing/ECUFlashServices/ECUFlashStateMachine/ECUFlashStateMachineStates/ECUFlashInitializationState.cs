/*
 * Prepares an ECU for flashing. It reports progress, runs the base state actions and checks that
 * the existing comm service is connected, setting UDS tool details first when it can. When running
 * on the vehicle, it suspends that main connection and opens a separate raw CAN connection to the
 * Rx module subsystem. It then reads the Tx/Rx CAN IDs and the bootloader request and expected
 * response from the flash package config, and asks the raw service to switch the ECU to
 * bootloader. Afterwards it closes the raw connection, resumes the main one, and either reports
 * Completed or passes the final error code to OnErrorTransitToCompleteState.
 */
using Applications.Core;
using BaseServices;
using BaseServices.Factory;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine;
using ELFA3Services.Services.Comms;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// State class to handle ECU flashing initialization actions.
    /// </summary>
    public class ECUFlashInitializationState : ECUFlashBaseState
    {
        #region Private Members

        /// <summary>
        /// Name of this class, used as the source tag in every log message written here.
        /// </summary>
        private readonly string m_FileName = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private readonly ICommService m_commService = null;

        /// <summary>
        /// May be null; when it is, no UDS tool details are set and the vehicle bootloader branch
        /// is skipped, so only the connection check decides success.
        /// </summary>
        private readonly ECUFlashConnectionConfig m_ecuFlashConnConfig = null;

        /// <summary>
        /// Hold the instance of IVehicleSystem object.
        /// </summary>
        private IVehicleSystem m_vehicle = null;

        /// <summary>
        /// Hold the instance of IFactoryProvider object.
        /// </summary>
        private IFactoryProvider m_factoryProvider = null;

        /// <summary>
        /// MetadataService object to get metadata service data.
        /// </summary>
        private readonly IMetadataService m_metadataService = null;

        /// <summary>
        /// Instance of IDialogService. Used to handle Dialog Box opening.
        /// </summary>
        private readonly IDialogService m_dialogService = null;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataService">Instance of IDataService to use.</param>
        /// <param name="commService">Instance of ICommService to use.</param>
        /// <param name="ecuFlashConnectionConfig">Instance of ECUFlashConnectionConfig to use.</param>
        /// <param name="vehicleSystem">Instance of IVehicleSystem to use.</param>
        /// <param name="factoryProvider">Instance of IFactoryProvider to use.</param>
        /// <param name="progressType">Progress type for the state.</param>
        /// <param name="description">Description of the state. By Default empty string.</param>
        /// <param name="possibleNextStates">List of possible next states for the state.  By Default null.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashInitializationState(IDataService dataService, ICommService commService, ECUFlashConnectionConfig ecuFlashConnectionConfig,
            IVehicleSystem vehicleSystem, IFactoryProvider factoryProvider,
            ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            m_commService = commService;
            m_ecuFlashConnConfig = ecuFlashConnectionConfig;
            m_vehicle = vehicleSystem;
            m_factoryProvider = factoryProvider;
            // The comm service is dereferenced here, so a null commService argument throws during
            // construction.
            m_metadataService = m_commService.MetadataService;

            // The dialog service is optional; the field stays null when the service locator has no
            // instance registered.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IDialogService dialogService, ""))
            {
                m_dialogService = dialogService;
            }
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Method to execute the state actions.
        /// Opens the connection and, when running on the vehicle, switches the ECU to bootloader mode
        /// over a raw CAN connection to the Rx module.
        /// </summary>
        /// <param name="inputActionData">Input parameter of actions.</param>
        /// <returns>Output received after executing the actions.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string logMessage = nameof(ExecuteAction);

            // Input arguments are only formatted and logged when Initialization-level logging is
            // enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Initialization))
            {
                List<Argument> logArgs = new List<Argument>
                {
                    new Argument { Name = nameof(inputActionData), Value = inputActionData, Type = Argument.ArgType.Ref }
                };

                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Initialization, Constants.PARAM_MESSAGE_DESIGN, m_FileName, logMessage, logArgs), LogLevel.Initialization);
            }

            // Started is reported before the base actions run, so listeners see the state begin
            // even if the connection check then fails.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started));

            // Base actions run on a thread-pool task that blocks on their Result; awaiting it
            // makes sure they finish before the connection is checked. Their returned value is
            // discarded.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            // Starts at Success so that an off-vehicle run with an open connection finishes
            // successfully without further steps; every later branch only overwrites it with a
            // failure or keeps it.
            FlashServiceErrorCodes errorCode = FlashServiceErrorCodes.Success;

            if (OpenConnection())
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Progress));

                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Progress));

                // Only vehicle runs switch the ECU to bootloader; other run locations keep
                // Success.
                if (m_ecuFlashConnConfig != null && m_ecuFlashConnConfig.CurrentRunLocation == RunLocation.Vehicle)
                {
                    // The main connection is suspended before the raw CAN connection is opened,
                    // and it is resumed below after that connection is closed, whichever branch is
                    // taken.
                    m_commService.SuspendConnection();

                    ICommService commService = await OpenRawCANConnection();

                    if (commService != null)
                    {
                        uint txCANID = 0;
                        uint rxCANID = 0;

                        // The non-short-circuit & runs both parses, so both out values are always
                        // assigned; the result is false if either the Tx or the Rx text is not
                        // valid hex. For example, a valid Tx with an invalid Rx gives
                        // InvalidCANID.
                        bool canConfigSuccessful = Common.Models.Conversions.TryParseHexToUInt32(((ELFA3_V3_1FlashPackageData)FlashPackageData).ConfigXmlData.ConfigurationTable.CAN.Tx, out txCANID) &
                            Common.Models.Conversions.TryParseHexToUInt32(((ELFA3_V3_1FlashPackageData)FlashPackageData).ConfigXmlData.ConfigurationTable.CAN.Rx, out rxCANID);

                        errorCode = canConfigSuccessful ? FlashServiceErrorCodes.Success : FlashServiceErrorCodes.InvalidCANID;

                        if (errorCode == FlashServiceErrorCodes.Success)
                        {
                            // The cast throws InvalidCastException if FlashPackageData is not an
                            // ELFA3_V3_1FlashPackageData, and the exception is not caught in this
                            // method.
                            byte[] queryCommand = Conversions.HexToBytes(((ELFA3_V3_1FlashPackageData)FlashPackageData).ConfigXmlData.ConfigurationTable.SB.Request);

                            byte[] expectedResponse = Conversions.HexToBytes(((ELFA3_V3_1FlashPackageData)FlashPackageData).ConfigXmlData.ConfigurationTable.SB.Response);

                            // Sends the request on the Tx ID and waits for the expected response
                            // on the Rx ID. The default token means this call cannot be cancelled
                            // from here.
                            bool switchedToFlashMode = await ((ELFA3_V3_1RawCANCommService)commService).GoToBootloaderAsync(txCANID, queryCommand, rxCANID, expectedResponse, 5000, 10, default(CancellationToken));

                            errorCode = switchedToFlashMode ? FlashServiceErrorCodes.Success : FlashServiceErrorCodes.SwitchToFlashModeFailed;
                        }

                        // The raw connection is closed whether or not the switch succeeded, before
                        // the main connection is resumed.
                        commService.CloseConnection();
                    }
                    else
                    {
                        // Reached when the Rx subsystem is missing, the factory returned no
                        // service, or opening the raw connection failed.
                        errorCode = FlashServiceErrorCodes.InitializationFailed;
                    }

                    // The resume is attempted on every vehicle run. A failed resume replaces any
                    // earlier code, including InvalidCANID or SwitchToFlashModeFailed, with
                    // RxModuleConnectionFailed.
                    ICommsResult resumeResult = await m_commService.ResumeConnection();

                    errorCode = resumeResult.IsSuccess ? errorCode : FlashServiceErrorCodes.RxModuleConnectionFailed;

                    commService = null;
                }
            }
            else
            {
                // Also reached when OpenConnection caught an exception, because it then returns
                // false.
                errorCode = FlashServiceErrorCodes.NotConnected;
            }

            if (errorCode == FlashServiceErrorCodes.Success)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed));
            }
            else
            {
                // On any failure the completion is delegated with the error code, and no Completed
                // progress event is raised.
                OnErrorTransitToCompleteState(errorCode);
            }

            // The exit log is always written at Warning level and carries the final error code,
            // even on success.
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Warning,
                Constants.EXIT_MESSAGE + String.Format("Error code: {0}", errorCode),
                m_FileName, logMessage, null, new ReturnValue { Type = Argument.ArgType.Ref, Value = _outputActionData }), LogLevel.Warning);

            // Returns the inherited output field rather than a value built in this method.
            return _outputActionData;
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Opens nothing itself: it returns true only when the comm service already reports
        /// IsConnected, and in that case it initializes the data service with null. Any exception
        /// is logged and yields false, so ExecuteAction treats it as NotConnected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool OpenConnection()
        {
            string logMessage = nameof(OpenConnection);

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Initialization, Constants.PARAM_MESSAGE_DESIGN,
                m_FileName, logMessage), LogLevel.Initialization);

            bool isConnected = false;

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Progress));

            try
            {
                // Tool details are set only when the service supports UDS and a config is
                // present. Otherwise the method goes straight to the connection check.
                if (m_commService is IUDSCommService udsCommService && m_ecuFlashConnConfig != null)
                {
                    // Tool instance, ID and app version all come from the flash connection config.
                    udsCommService.SetToolDetails(m_ecuFlashConnConfig.ToolInstance, m_ecuFlashConnConfig.ToolID, m_ecuFlashConnConfig.ToolAppVersion);
                }

                if (m_commService.IsConnected)
                {
                    // The data service is reset only once a live connection is confirmed.
                    _dataService.Initialize(null);
                    isConnected = true;
                }
                else
                {
                    isConnected = false;
                }
            }
            catch (Exception ex)
            {
                // The logged return value is the false assigned before the try block, unless the
                // exception was thrown after isConnected was set.
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred while opening connection", m_FileName, logMessage, null, new ReturnValue { Value = isConnected, Type = Argument.ArgType.BOOL }, ex), LogLevel.Error);
            }

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Progress));

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Initialization, Constants.EXIT_MESSAGE,
                m_FileName, logMessage, null, new ReturnValue { Value = isConnected, Type = Argument.ArgType.BOOL }), LogLevel.Initialization);

            return isConnected;
        }

        /// <summary>
        /// Finds the Rx module subsystem of the vehicle, gets a comm service for its controller
        /// from the factory and opens a connection on it. It returns that service only when the
        /// open reports IsSuccess; in every other case it returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<ICommService> OpenRawCANConnection()
        {
            string logMessage = nameof(OpenRawCANConnection);

            // List.Find returns the first subsystem whose Id matches, or null when none does.
            IVehicleSystem rxVehicleSystem = m_vehicle.SubSystems.Find(ss => ss.Id == CommsConstants.RX_MODULE_ID);

            if (rxVehicleSystem == null)
            {
                // A vehicle without an Rx module subsystem is logged as an unsupported network
                // definition, and null is returned.
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Warning, "Wide Network definition not supported: " + m_vehicle.Id,
                m_FileName, logMessage), LogLevel.Error);

                return null;
            }

            // Uses the controller of the Rx subsystem and the current language code from the
            // application settings.
            ICommService commService = m_factoryProvider.CommFactory.Get(rxVehicleSystem.Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode, true);

            if (commService != null)
            {
                // The open runs on a thread-pool task that blocks on its Result, and the state
                // awaits that task.
                ICommsResult IsCommServiceConnected = await Task.Factory.StartNew(() => commService.OpenConnection(rxVehicleSystem.Controller).Result);

                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Warning,
                       Constants.EXIT_MESSAGE + String.Format("IsSuccess: {0}, ErrorCode: {1}, ConnectionID: {2}, Connected: {3}",
                       IsCommServiceConnected.IsSuccess, IsCommServiceConnected.ErrorCode, IsCommServiceConnected.ConnectionID, IsCommServiceConnected.IsSuccess),
                       m_FileName, logMessage, null, new ReturnValue { Value = commService, Type = Argument.ArgType.CommService }), LogLevel.Warning);

                // A service whose open failed is not returned, so the caller cannot close it.
                return IsCommServiceConnected.IsSuccess ? commService : null;
            }

            // Reached only when the factory returned no comm service.
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Warning, "Exception occurred while opening connection",
                m_FileName, logMessage, null, new ReturnValue { Value = null, Type = Argument.ArgType.CommService }), LogLevel.Warning);

            return null;
        }

        #endregion Private Methods
    }
}
