using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Applications.Core;
using BaseServices.Services.Connection;
using CommServices.Services;
using CommServices.Services.VCIs;
using Common;
using Common.Models;


namespace EvsaNia.ViewModels
{
    /// <summary>
    /// This class Displays the current status of the scan. It
    /// gives the user an indication about the progress the
    /// vehicle interface is having scanning the network. It also
    /// provides the user real time feedback so the user gets a 
    /// better idea of whats going on internally. 
    /// </summary>
    public class ConnectionProgressViewModel : ZenvivanDialogContextViewModel
    {
        #region Global Variables
        /// <summary>
        /// The class name used for logging.
        /// </summary>
        private string _className = "ConnectionProgressViewModel";

        /// <summary>
        /// Used to attempt to cancel the connection instance.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// The current connectible item.
        /// </summary>
        private ConnectibleEntityViewModel _currentConnectibleItem;

        /// <summary>
        /// Flag indicating if the item can continue.
        /// </summary>
        private bool _canProceedWithConnection;

        /// <summary>
        /// Flag indicating if the user needs to be notified of something as it relates to the CAN connections and the ECUs on the network.
        /// </summary>
        private bool _needUserAttention;

        /// <summary>
        /// The connection progress (0 - 100).
        /// This should be data bound to the user interface.
        /// </summary>
        private double _progress;

        /// <summary>
        /// The progress displayed.
        /// This should be data bound to the user interface.
        /// </summary>
        private int _displayProgress;

        /// <summary>
        /// Flag describing whether or not the progress bar is visible.
        /// </summary>
        private bool _isProgressVisible;

        /// <summary>
        /// Flag indicating whether or not to display the 'Ok' button.
        /// </summary>
        private bool _displayOkButton;

        /// <summary>
        /// The connection progress maximum value.
        /// </summary>
        private double _maxValue = 100;

        /// <summary>
        /// The current status of the scan.
        /// </summary>
        private ConnectionProgressStatus _currentStatus;

        /// <summary>
        /// The vehicle system that was identified.
        /// </summary>
        private IVehicleSystem _system;

        /// <summary>
        /// The current vehicle interface channel being scanned.
        /// </summary>
        private IVCIChannel _currentChannel;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <seealso cref="ConnectionProgressViewModel"/> class.
        /// </summary>
        /// <param name="connectionService"> Reference to the connection service.</param>
        /// <param name="currentConnectibleItem">The connectible item to connect to, if presence.</param>
        public ConnectionProgressViewModel(IConnectionService connectionService, ConnectibleEntityViewModel currentConnectibleItem, MessageType messageType = MessageType.None, CancellationTokenSource cancellationTokenSource = null)
            : base(string.Empty, messageType, ResultSelectionOptions.YesNoCancel)
        {
            var methodName = "ConnectionProgressViewModel";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName));

            _currentConnectibleItem = currentConnectibleItem;

            // But do not show an 'OK' button (until known more information) because the underlying connection look will keep retry
            // connection until successful.
            OverrideButtonVisibility(DialogResult.OK, false);

            // Hold onto the reference to stop the connection.
            if (cancellationTokenSource == null)
                cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;

            ViewModelType = nameof(ConnectionProgressViewModel);

            // Register to know when the connection status changes.
            if (connectionService != null)
                connectionService.ConnectionStatusUpdate += ConnectionService_ConnectionStatusUpdate;

            HasWindowChrome = false;

            SetDialogTitle("CONNECTING_TO_PRODUCT");

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName));
        }

        /// <summary>
        /// The title is looked up from application resources by key. If reading fails, the error is
        /// logged and the previous title is kept.
        /// </summary>
        private void SetDialogTitle(string resourceName)
        {
            try
            {
                // A key that is not a string resource gives a null title.
                DialogTitle = Application.Current.Resources[resourceName] as string;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, "Exception occurred ", _className, nameof(SetDialogTitle), exception: ex));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Cancel is disabled once cancellation has been requested, so a second press cannot be
        /// issued. Without a token source it always stays enabled.
        /// </summary>
        protected override bool OnCanExecute_CancelCommand(object commandParameter)
        {
            if (_cancellationTokenSource != null)
                return !CancellationToken.IsCancellationRequested;
            else
                return true;
        }

        protected override void OnExecute_CancelCommand(object commandParameter)
        {
            var methodName = nameof(OnExecute_CancelCommand);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var argsList = new List<Argument>
                {
                    new Argument { Name = "commandParameter", Value = commandParameter, Type="object" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName, argsList));
            }

            // Cancel is signalled only once, and before the base handler closes the dialog. That
            // way the connection loop sees the request even if it outlives this dialog.
            if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
                _cancellationTokenSource?.Cancel();

            base.OnExecute_CancelCommand(commandParameter);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName));
        }

        /// <summary>
        /// OK is enabled only after a status handler has flagged that the user may proceed.
        /// </summary>
        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            return _canProceedWithConnection;
        }
        #endregion

        #region public Properties

        /// <summary>
        /// Gets or sets a value indicating the progresses maximum value.
        /// </summary>
        public double MaxValue
        {
            get { return _maxValue; }
            set { SetPropertyValue<double>(ref _maxValue, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the progress (0 - 100).
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set { SetPropertyValue<double>(ref _progress, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the progress value displayed.
        /// </summary>
        public int DisplayProgress
        {
            get { return _displayProgress; }
            set { SetPropertyValue<int>(ref _displayProgress, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the progress is visible.
        /// </summary>
        public bool IsProgressVisible
        {
            get { return _isProgressVisible; }
            set { SetPropertyValue<bool>(ref _isProgressVisible, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating if 'OK' button should be displayed.
        /// </summary>
        public bool DisplayOkButton
        {
            get { return _displayOkButton; }
            set { SetPropertyValue<bool>(ref _displayOkButton, value); }
        }

        /// <summary>
        /// The current vehicle system that was found,
        /// valid after connection is done,
        /// may be null otherwise.
        /// </summary>
        public IVehicleSystem System
        {
            get { return _system; }
            set { SetPropertyValue<IVehicleSystem>(ref _system, value); }
        }

        /// <summary>
        /// The current vehicle interface channel that is being attempted to connect,
        /// valid after connection is done,
        /// may be null otherwise.
        /// </summary>
        public IVCIChannel CurrentChannel
        {
            get { return _currentChannel; }
            set { SetPropertyValue<IVCIChannel>(ref _currentChannel, value); }
        }

        /// <summary>
        /// Used to attempt to cancel the connection instance.
        /// </summary>
        public CancellationToken CancellationToken
        {
            // Without a source this returns the default token, which can never be cancelled.
            get
            {
                if (_cancellationTokenSource == null)
                    return default(CancellationToken);
                else
                    return _cancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// The location of the code that is going to run during update.
        /// </summary>
        public RunLocation CurrentRunLocation { get; private set; } = RunLocation.Unknown;

        #endregion

        #region event handlers

        /// <summary>
        /// Handler for events occurring during connection.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e"><seealso cref="IConnectionStatusEventArgs"/> describing what occurred.</param>
        private void ConnectionService_ConnectionStatusUpdate(object sender, IConnectionStatusEventArgs e)
        {
            var methodName = "ConnectionService_ConnectionStatusUpdate";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName));

            // These start from the dialog's current values, so statuses that do not change them
            // keep the current title and message type when both are written back below.
            MessageType currentMessageType = MessageType;
            string currentTitle = DialogTitle;
            string currentText = string.Empty;

            // This is the default template for progress statuses; Connected and failure branches
            // replace it.
            string message1 = Application.Current.Resources["CONNECTIONSTATUSPROGRESS"] as string;

            string message2 = string.Empty;
            string message3 = string.Empty;

            // Without event data or a connectible item, only the system is cleared. The title,
            // message type and log below still run with the existing values.
            if (e != null && _currentConnectibleItem != null)
            {
                this.System = e.ScanningForVehicleSystem;
                this.CurrentChannel = e.ScanningOnVCIChannel;
                this.Progress = e.ProgressValue;

                // This is a whole percent of the maximum, truncated and not rounded. For example,
                // progress 30 of maximum 60 gives 50, and 33.9 of 100 gives 33. MaxValue comes
                // from the last Initialized event, or 100 before one arrives, and is expected to
                // be non-zero.
                this.DisplayProgress = (int)((e.ProgressValue * 100.0) / this.MaxValue);

                // Special group of messages for showing the channel or vehicle interface ID.
                string detailsMessage = string.Empty;

                // The name is read before the switch, for the texts that use it; the boot and
                // bad-state branches read it again before it is used.
                string systemScanName = GetSystemDisplayName();

                // When a channel is known, scanning details are prefixed to the message, followed
                // by a blank line. Failure branches clear this prefix so an error stands alone.
                if (this.CurrentChannel != null)
                    detailsMessage = string.Format(Application.Current.Resources["SCANNING_STATUS"] as string, systemScanName, this.CurrentChannel.Id) + Environment.NewLine + Environment.NewLine;

                switch (e.Status)  // Handle status events.
                {
                    case ConnectionProgressStatus.Initialized:
                        // A new scan starts with proceed disabled and OK hidden, whatever an
                        // earlier attempt allowed.
                        _canProceedWithConnection = false;
                        IsProgressVisible = true;
                        OverrideButtonVisibility(DialogResult.OK, false);
                        // The range reported by the connection service replaces the default 100.
                        // The percent above was already computed with the old maximum for this
                        // same event.
                        MaxValue = e.ProgressMaximumValue;
                        currentText = Application.Current.Resources["CONNECTIONSTATUSINITIALIZED"] as string;
                        break;

                    case ConnectionProgressStatus.ScanningForResponse:
                        currentText = Application.Current.Resources["CONNECTIONSTATUSSCANNING"] as string;
                        break;

                    case ConnectionProgressStatus.SystemFound:
                        currentText = Application.Current.Resources["CONNECTIONSTATUSIDENTIFYING"] as string;
                        break;

                    case ConnectionProgressStatus.VehicleSystemIdentified:
                        currentText = Application.Current.Resources["CONNECTIONSTATUSIDENTIFIED"] as string;
                        break;

                    case ConnectionProgressStatus.VehicleSystemIdentificationFailed:
                        currentText = Application.Current.Resources["CONNECTIONSTATUSIDENTIFICATIONFAILED"] as string;
                        break;

                    case ConnectionProgressStatus.Connecting:
                        currentText = Application.Current.Resources["CONNECTIONSTATUSCONNECTING"] as string;
                        break;

                    case ConnectionProgressStatus.Connected:
                        message1 = Application.Current.Resources["CONNECTIONSTATUSCONNECTED"] as string;
                        currentText = systemScanName;
                        currentMessageType = MessageType.Message;
                        // Normal is taken only from a successful result. The error-code branches
                        // below may then replace it with Bootloader or Unknown, so this line must
                        // stay before that switch.
                        CurrentRunLocation = e.SystemConnectionResult.IsSuccess ? RunLocation.Normal : RunLocation.Unknown;
                        currentTitle = Application.Current.Resources["CONNECTION_SUCCESS"] as string;

                        switch (e.SystemConnectionResult.ErrorCode)
                        {
                            // In the Connected path a boot-state controller gets no OK button,
                            // only Close, even though proceeding is flagged as allowed. The run
                            // location becomes Bootloader so the auto-close check below does not
                            // fire.
                            case CommsErrorCode.IsInBootState:
                                message1 = Application.Current.Resources["CONNECTIONSTATUSSYSTEMINBOOTSTATE"] as string;
                                OverrideButtonVisibility(DialogResult.OK, false);
                                OverrideButtonVisibility(DialogResult.Cancel, true);
                                OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"] as string);
                                currentTitle = Application.Current.Resources["CONNECTION_FAILED"] as string;

                                _canProceedWithConnection = true;
                                ErrorCode = (int)e.SystemConnectionResult.ErrorCode;
                                CurrentRunLocation = RunLocation.Bootloader;
                                _needUserAttention = true;
                                currentMessageType = MessageType.Error;

                                systemScanName = GetSystemDisplayName();
                                IsProgressVisible = false;
                                detailsMessage = string.Empty;

                                break;

                            // Bad state leaves the run location Unknown, which also keeps the
                            // dialog from closing itself.
                            case CommsErrorCode.IsInBadState:
                                message1 = Application.Current.Resources["CONNECTIONSTATUSSYSTEMINBADSTATE"] as string;
                                OverrideButtonVisibility(DialogResult.OK, false);
                                OverrideButtonVisibility(DialogResult.Cancel, true);
                                OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"] as string);
                                currentTitle = Application.Current.Resources["CONNECTION_FAILED"] as string;

                                _canProceedWithConnection = true;
                                ErrorCode = (int)e.SystemConnectionResult.ErrorCode;
                                CurrentRunLocation = RunLocation.Unknown;
                                _needUserAttention = true;
                                currentMessageType = MessageType.Error;

                                systemScanName = GetSystemDisplayName();
                                IsProgressVisible = false;
                                detailsMessage = string.Empty;
                                break;

                            // Any other code is a plain connection: the progress bar is hidden,
                            // and Cancel is relabelled Close in case the dialog stays open.
                            default:
                                IsProgressVisible = false;
                                currentMessageType = MessageType.Message;
                                detailsMessage = string.Empty;
                                OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"] as string);
                                break;
                        }

                        // This switch runs after the error-code switch and can overwrite its
                        // message, buttons, title and error code. For the locked code, this is the
                        // text the user finally sees.
                        switch (e.SystemConnectionResult.ClientSpecificErrorCode)
                        {
                            // This value leaves everything exactly as the error-code switch set
                            // it.
                            case 23: // SCM Done
                                {
                                    break;
                                }
                            // Here the message is fully formatted; no placeholders are left for
                            // the generic formatting below. The details prefix is cleared so the
                            // message starts directly with this text.
                            case 16855298: // SCM Locked
                                {
                                    detailsMessage = string.Empty;

                                    // Arguments fill {0} with the system name, {1} with a blank
                                    // line and {2} with the system name again.
                                    message1 = string.Format(Application.Current.Resources["CONNECTIONSTATUS_SCMLOCKED"] as string, systemScanName, Environment.NewLine + Environment.NewLine, systemScanName);
                                    OverrideButtonVisibility(DialogResult.Cancel, true);
                                    OverrideButtonVisibility(DialogResult.OK, false);
                                    OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"] as string);

                                    // The client-specific code replaces any ErrorCode stored by
                                    // the boot or bad-state branches above.
                                    base.ErrorCode = e.SystemConnectionResult.ClientSpecificErrorCode;
                                    currentMessageType = MessageType.Error;
                                    // Allow the user to view any stored fault codes, if they desire.
                                    _canProceedWithConnection = true;
                                    _needUserAttention = true;
                                    currentTitle = Application.Current.Resources["READ_ONLY_MODE"] as string;
                                    break;
                                }
                        }

                        break;

                    case ConnectionProgressStatus.ConnectionFailed:
                        OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"] as string);

                        switch (e.SystemConnectionResult.ErrorCode)
                        {
                            // With a null template the generic message update below is skipped, so
                            // the current message stays.
                            case CommsErrorCode.OK:
                            case CommsErrorCode.IsInRunState:
                                message1 = null;
                                break;

                            case CommsErrorCode.CouldNotVerifyConnection:
                                message1 = Application.Current.Resources["SIMULATOR_NOT_SUPPORTED"] as string;
                                message2 = string.Empty;
                                message3 = string.Empty;
                                base.ErrorCode = (int)e.SystemConnectionResult.ErrorCode;

                                IsProgressVisible = false;
                                detailsMessage = string.Empty;
                                currentMessageType = MessageType.Error;
                                currentTitle = Application.Current.Resources["UNSUPPORTED_CONNECTION"] as string;
                                break;


                            case CommsErrorCode.SystemMismatchFound:
                                // Arguments fill {0} with the system name, {1} with a line break,
                                // {2} with a blank line, {3} with the name plus a line break and
                                // {4} with the detected identifiers joined by commas.
                                message1 = string.Format(Application.Current.Resources["CONNECTIONSTATUSSYSTEMMISMATCH"] as string, systemScanName, Environment.NewLine ?? "", Environment.NewLine + Environment.NewLine, systemScanName + Environment.NewLine, GetDetectedIdentifierToString(e.SystemConnectionResult.DetectedIdentifiers));
                                message2 = string.Empty;
                                message3 = string.Empty;
                                base.ErrorCode = (int)e.SystemConnectionResult.ErrorCode;

                                IsProgressVisible = false;
                                detailsMessage = string.Empty;
                                currentMessageType = MessageType.Error;
                                currentTitle = Application.Current.Resources["CONNECTION_FAILED"] as string;
                                break;

                            case CommsErrorCode.ConnectionSystemIdentificationFailed:
                                message1 = Application.Current.Resources["CONNECTIONSTATUSFAILEDTOIDENTIFY"] as string;
                                IsProgressVisible = false;

                                // Identification failed, but the result still reports success. The
                                // user is offered OK to go on with the connection; otherwise the
                                // failure is final and only Close remains.
                                if (e.SystemConnectionResult.IsSuccess)
                                {
                                    message1 = message1 + " " + (Application.Current.Resources["CONNECTIONSTATUSFAILEDTOIDENTIFYCLICKOK"] as string);
                                    OverrideButtonVisibility(DialogResult.OK, true);
                                    _canProceedWithConnection = true;
                                    currentMessageType = MessageType.Warning;
                                    currentTitle = Application.Current.Resources["IDENTIFICATION_FAILED"] as string;
                                }
                                else
                                {
                                    // message1 is emptied so the generic update below skips, and
                                    // this directly assigned Message is what stays shown.
                                    detailsMessage = string.Empty;
                                    message1 = string.Empty;
                                    Message = Application.Current.Resources["SYSTEM_IDENTIFICATION_FAILED"] as string;
                                    OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"] as string);
                                    currentMessageType = MessageType.Error;
                                    base.ErrorCode = (int)e.SystemConnectionResult.ErrorCode;
                                    currentTitle = Application.Current.Resources["CONNECTION_FAILED"] as string;
                                }

                                break;

                            // In the failure path a boot-state controller is offered OK, unlike
                            // the Connected path, which shows only Close.
                            case CommsErrorCode.IsInBootState:
                                message1 = Application.Current.Resources["CONNECTIONSTATUSSYSTEMINBOOTSTATE"] as string;
                                OverrideButtonVisibility(DialogResult.OK, true);
                                _canProceedWithConnection = true;
                                base.ErrorCode = (int)e.SystemConnectionResult.ErrorCode;
                                CurrentRunLocation = RunLocation.Bootloader;
                                _needUserAttention = true;
                                currentMessageType = MessageType.Error;

                                systemScanName = GetSystemDisplayName();
                                IsProgressVisible = false;
                                detailsMessage = string.Empty;

                                break;

                            // OK stays hidden here although proceeding is flagged as allowed.
                            case CommsErrorCode.IsInBadState:
                                message1 = Application.Current.Resources["CONNECTIONSTATUSSYSTEMINBADSTATE"] as string;
                                OverrideButtonVisibility(DialogResult.OK, false);
                                _canProceedWithConnection = true;
                                base.ErrorCode = (int)e.SystemConnectionResult.ErrorCode;
                                CurrentRunLocation = RunLocation.Unknown;
                                _needUserAttention = true;
                                currentMessageType = MessageType.Error;

                                systemScanName = GetSystemDisplayName();
                                IsProgressVisible = false;
                                detailsMessage = string.Empty;
                                break;

                            case CommsErrorCode.VCIChannelScanFailed:
                            case CommsErrorCode.CANTransactionTimedOut:
                                message2 = string.Empty;
                                message3 = string.Empty;
                                OverrideButtonVisibility(DialogResult.Cancel, true);
                                OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"] as string);
                                base.ErrorCode = (int)e.SystemConnectionResult.ErrorCode;

                                IsProgressVisible = false;
                                detailsMessage = string.Empty;
                                currentMessageType = MessageType.Error;
                                // The two merged cases share setup, and this check picks the title
                                // and text for each.
                                if ((int)e.SystemConnectionResult.ErrorCode == (int)CommsErrorCode.CANTransactionTimedOut)
                                {
                                    currentTitle = Application.Current.Resources["CONNECTION_FAILED"] as string;
                                    message1 = Application.Current.Resources["CONNECTION_FAILED_ERROR"] as string;
                                }
                                else if ((int)e.SystemConnectionResult.ErrorCode == (int)CommsErrorCode.VCIChannelScanFailed)
                                {
                                    currentTitle = Application.Current.Resources["CONNECTION_FAILED"] as string;
                                    message1 = Application.Current.Resources["CONNECTION_FAILED_UNKNOWN_ERROR"] as string;
                                }

                                break;

                            //Added to be more specific about CAN Channel Errors
                            case CommsErrorCode.FailedToOpenSessionPassThru:
                            case CommsErrorCode.FailedToOpenSessionDrewTech:
                            case CommsErrorCode.FailedToOpenSessionDrewTechLiNK2:
                            case CommsErrorCode.FailedToOpenChannelDrewTech:
                            case CommsErrorCode.FailedToOpenChannelDrewTechLiNK2:
                            case CommsErrorCode.FailedToOpenChannelPassThru:
                                // All session and channel open failures, for any interface type,
                                // share one message.
                                message1 = Application.Current.Resources["FAILED_TO_OPEN_CAN_CHANNEL"] as string;
                                message2 = string.Empty;
                                message3 = string.Empty;
                                base.ErrorCode = (int)e.SystemConnectionResult.ErrorCode;

                                IsProgressVisible = false;
                                detailsMessage = string.Empty;
                                currentMessageType = MessageType.Error;
                                currentTitle = Application.Current.Resources["CONNECTION_FAILED"] as string;
                                break;
                        }

                        // The final system name, possibly re-read in a branch above, becomes the
                        // {0} argument of the failure message.
                        currentText = systemScanName;
                        break;

                    case ConnectionProgressStatus.CancelRequested:
                        currentText = Application.Current.Resources["CONNECTIONSTATUSREQUESTABORTED"] as string;
                        break;
                }

                // Update the message if needed.
                if (!string.IsNullOrEmpty(message1) && !string.IsNullOrEmpty(currentText))
                    Message = detailsMessage + string.Format(message1, currentText, message2, message3);

                // This is kept after the message update so it always matches the last handled
                // event.
                _currentStatus = e.Status;  // Save the Status.
            }
            else
            {
                System = null;
            }

            MessageType = currentMessageType;
            DialogTitle = currentTitle;
            // Every update is written to the activity log, even when Message did not change.
            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Connection", Message);

            // Proceed and cancel availability change inside this handler, so WPF must re-query
            // CanExecute for the dialog buttons.
            CommandManager.InvalidateRequerySuggested();

            // The dialog closes itself with OK only when the last reported run location is Normal
            // and no event has raised the attention flag. The flag is set by boot, bad state and
            // the locked case, and nothing in this class clears it. So once a problem has been
            // shown, a later clean connection on this instance still leaves the dialog open for
            // the user.
            if (RunLocation.Normal == CurrentRunLocation && !_needUserAttention)
                Result = DialogResult.OK; // continue with defaults

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName));
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// This joins the detected identifiers for the mismatch message, for example A and B become
        /// "A, B"; null gives an empty string.
        /// </summary>
        private string GetDetectedIdentifierToString(List<string> detectedIdentifiers)
        {
            if (detectedIdentifiers == null)
                return "";

            return string.Join(", ", detectedIdentifiers);
        }

        /// <summary>
        /// Gets the system display name. 
        /// </summary>
        /// <returns>The string related to the system display name.</returns>
        private string GetSystemDisplayName()
        {
            var methodName = nameof(GetSystemDisplayName);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName));
            var retVal = string.Empty;

            if (_currentConnectibleItem != null)
            {
                _currentConnectibleItem.System.Controller.SystemIdentifiers.TryGetValue("ControllerName", out object identifierObj);
                // A missing key or a value that is not a ParameterValue both end up as null here
                // and fall back to the title.
                // The unit's programming-mode name is used while this connection reports it in
                // its bootloader (the item's own run location is set only when the dialog ends).
                var identifierFromSystem = (identifierObj as ParameterValue)?.Value?.ToString();
                var inProgrammingModeName = string.IsNullOrEmpty(identifierFromSystem) ? _currentConnectibleItem.System.Title : identifierFromSystem;
                retVal = CurrentRunLocation != RunLocation.Bootloader ? _currentConnectibleItem.System.Title : inProgrammingModeName;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName, returnValue: new ReturnValue { Type = "string", Value = retVal }));
            return retVal;
        }

        #endregion
    }

    /// <summary>
    /// This class is the argument for command notifications. Primarily this is used to check if commands can execute.
    /// </summary>
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The class name used for logging.
        /// </summary>
        private string _className = "ConnectionStatusChangedEventArgs";

        /// <summary>
        /// The current item that is being connected to.
        /// </summary>
        public ConnectibleEntityViewModel CurrentItem { get; private set; }

        /// <summary>
        /// Gets a value indicating the current status of the connection.
        /// </summary>
        public ConnectionStatus CurrentStatus { get; private set; }


        /// <summary>
        /// Gets a value indicating the previously connected item.
        /// </summary>
        public ConnectibleEntityViewModel PreviousItem { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConnectionStatusChangedEventArgs(ConnectibleEntityViewModel previousItem, ConnectionStatus connectionStatus, ConnectibleEntityViewModel currentItem)
        {
            var methodName = "ConnectionStatusChangedEventArgs";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var argsList = new List<Argument>
                {
                    new Argument { Name = "previousItem", Value = previousItem, Type="ConnectibleEntityViewModel" },
                    new Argument { Name = "connectionStatus", Value = connectionStatus, Type="ConnectionStatus" },
                    new Argument { Name = "currentItem", Value = currentItem, Type="ConnectibleEntityViewModel" },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName, argsList));
            }

            PreviousItem = previousItem;
            CurrentStatus = connectionStatus;
            CurrentItem = currentItem;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName));
        }
    }

    /// <summary>
    /// This class is the argument for command notifications. Primarily this is used to check if commands can execute.
    /// </summary>
    public class ConnectionStatusChangingEventArgs : EventArgs
    {
        /// <summary>
        /// The class name used for logging.
        /// </summary>
        private string _className = "ConnectionStatusChangingEventArgs";

        /// <summary>
        /// The current item that is being connected to.
        /// </summary>
        public ConnectibleEntityViewModel CurrentItem { get; private set; }

        /// <summary>
        /// This is the status at the time the change was proposed.
        /// </summary>
        public ConnectionStatus CurrentStatus { get; private set; }

        /// <summary>
        /// The proposed status that will be attempted.
        /// </summary>
        public ConnectionStatus ProposedStatus { get; private set; }

        /// <summary>
        /// This is the item the proposed status applies to.
        /// </summary>
        public ConnectibleEntityViewModel ProposedItem { get; private set; }
        /// <summary>
        /// This wait handle is created by the constructor, signalled.
        /// </summary>
        public System.Threading.ManualResetEvent ConnectionResetEvent { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConnectionStatusChangingEventArgs(ConnectibleEntityViewModel currentItem, ConnectionStatus currentStatus, ConnectibleEntityViewModel proposedItem, ConnectionStatus proposedStatus)
        {
            var methodName = "ConnectionStatusChangingEventArgs";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var argsList = new List<Argument>
                {
                    new Argument { Name = "currentItem", Value = currentItem, Type="ConnectibleEntityViewModel" },
                    new Argument { Name = "currentStatus", Value = currentStatus, Type="ConnectionStatus" },
                    new Argument { Name = "proposedItem", Value = proposedItem, Type="ConnectibleEntityViewModel" },
                    new Argument { Name = "proposedStatus", Value = proposedStatus, Type="ConnectionStatus" },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName, argsList));
            }

            CurrentItem = currentItem;
            CurrentStatus = currentStatus;
            ProposedItem = proposedItem;
            ProposedStatus = proposedStatus;
            // The event starts signalled, so anything waiting on it continues at once until some
            // handler resets it.
            ConnectionResetEvent = new System.Threading.ManualResetEvent(true);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName));
        }
    }
}
