/*
 * Backs the settings dashboard: it builds the General and SCM passwords tabs, shows the
 * application version and the license user name, tool ID and subscription end date, and offers
 * commands to release the license and show the end-user agreement. The constructor resolves the
 * connection service, subscribes to language and connection events, loads label texts, sets the
 * version, creates the commands, builds the tabs and only then resolves a dialog service.
 * Afterwards, a connection change rebuilds the tabs, a re-registered side panel replaces the SCM
 * tab content, a selection change refreshes the license fields, and a language change relabels the
 * tab headers.
 */
using Applications.Core;
using EvsaNia.Common;
using Common;
using Common.Models;
using Dorvodor.Registration.Api;
using Dorvodor.Registration.Gui;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace EvsaNia.ViewModels
{
    public class SettingsDashboardViewModel : TabControlViewModel<CollectionItemViewModel>
    {
        #region Data Members
        /// <summary>
        /// Class name written into every trace and error log entry this class builds with
        /// Conversions.BuildLogMsg.
        /// </summary>
        private readonly string _className = "SettingsDashboardViewModel";
        /// <summary>
        /// Set in the constructor and overwritten each time InitializeSettingTabs finds the
        /// service. The ConnectionChanged handler is subscribed only on the instance found in the
        /// constructor.
        /// </summary>
        private IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Shows the agreement dialog. It is resolved from the service locator at the end of
        /// construction, or is a new ZenvivanDialogService when none is registered.
        /// </summary>
        private IDialogService _dialogService;
        private string userName;
        private string userNameText;
        /// <summary>
        /// Each of the four availability flags is only ever set to true, by its value's setter when
        /// the value is non-blank. A later blank value leaves the flag unchanged and only fills the
        /// warning message.
        /// </summary>
        private bool _isApplicationVersionAvailable;
        private string applicationVersion;
        private string applicationVersionText;
        private bool _isUserNameAvailable;
        private string _userNameWarningMessage;
        private string _applicationVersionWarningMessage;
        private string subscriptionEndDateText;
        private string toolID;
        private string subscriptionEndDate;
        private string toolIDText;
        private bool _isToolIDAvailable;
        private bool _isSubscriptionEndDateAvailable;
        /// <summary>
        /// Public tab fields that InitializeSettingTabs replaces on each rebuild. _scmTab stays
        /// null until a connection service is found, which the language handler checks for.
        /// </summary>
        public TabMenuItemViewModel _generalTab;
        public TabMenuItemViewModel _scmTab;
        private string _toolIDWarningMessage;
        private string _subscriptionEndDateWarningMessage;
        #endregion Data Members

        #region Commands

        public ICommand ReleaseLicenseCommand { get; set; }
        public ICommand ShowTermsAndCondition { get; }

        #endregion Commands

        #region Properties

        public IConnectionViewModel ConnectionVM
        {
            // The as cast returns null when the registered object is an IConnectionViewModel of
            // another type, even though the field itself is set.
            get { return _connectionViewModel as ConnectionViewModel; }
            set { SetPropertyValue(ref _connectionViewModel, value, true, nameof(ConnectionVM)); }
        }
        public bool IsDisconnected 
        {
            // Gives false, not true, when no connection service was found. It is computed on each
            // read, and this class raises no change notification for it.
            get { return _connectionViewModel != null && !_connectionViewModel.IsConnected; }
        }
        /// <summary>
        /// Holds the whole AssemblyCopyright string of the executing assembly, not only a year; it
        /// stays null when the attribute is absent.
        /// </summary>
        public string CopyrightYear { get; private set; }

        public string ApplicationVersionText
        {
            get { return applicationVersionText; }
            set
            {
                SetPropertyValue(ref applicationVersionText, value, true, nameof(ApplicationVersionText));
            }
        }

        public bool IsApplicationVersionAvailable
        {
            get
            {
                return _isApplicationVersionAvailable;
            }
            set
            {
                SetPropertyValue(ref _isApplicationVersionAvailable, value, true, nameof(IsApplicationVersionAvailable));
            }
        }

        public string ApplicationVersionWarningMessage
        {
            get
            {
                return _applicationVersionWarningMessage;
            }
            set
            {
                SetPropertyValue(ref _applicationVersionWarningMessage, value, true, nameof(ApplicationVersionWarningMessage));
            }
        }

        public string ApplicationVersion
        {
            get
            {
                return applicationVersion;
            }
            // The constructor passes a string starting with a space and a v, such as " v2.5.14".
            // The warning branch is therefore reached only when a blank value is assigned later.
            set
            {
                SetPropertyValue(ref applicationVersion, value, true, nameof(ApplicationVersion));
                if (!string.IsNullOrWhiteSpace(ApplicationVersion))
                {
                    IsApplicationVersionAvailable = true;
                }
                else
                {
                    int buildNumber;

                    // Formatted with X8 into eight upper-case hex digits, 0D01A001, and passed as
                    // the only argument of the resource format string.
                    buildNumber = 0x0D01A001;
                    ApplicationVersionWarningMessage = string.Format(Application.Current.Resources["ERROR_FETCHING_APPLICATION_VERSION"].ToString(), buildNumber.ToString("X8"));
                }
            }
        }

        public bool IsUserNameAvailable
        {
            get
            {
                return _isUserNameAvailable;
            }
            set
            {
                SetPropertyValue(ref _isUserNameAvailable, value, true, nameof(IsUserNameAvailable));
            }
        }

        public string UserNameWarningMessage
        {
            get
            {
                return _userNameWarningMessage;
            }
            set
            {
                SetPropertyValue(ref _userNameWarningMessage, value, true, nameof(UserNameWarningMessage));
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            // Same pattern as ApplicationVersion. However, the shared code 0x0D01A101 is used for
            // UserName, ToolID and SubscriptionEndDate, so the second format argument, a field
            // label resource, is what tells the three warnings apart.
            set
            {
                SetPropertyValue(ref userName, value, true, nameof(UserName));
                if (!string.IsNullOrWhiteSpace(UserName))
                {
                    IsUserNameAvailable = true;
                }
                else
                {
                    int buildNumber;
                    buildNumber = 0x0D01A101;
                    UserNameWarningMessage = string.Format(Application.Current.Resources["ERROR_FETCHING_LICENSE_INFO"].ToString(), buildNumber.ToString("X8"), Application.Current.Resources["USERNAMETEXTNEW"].ToString());
                }
            }
        }
        /// <summary>
        /// Label text. The constructor writes it straight into the field, so no change notification
        /// is raised then, only on later sets; the other label properties work the same way.
        /// </summary>
        public string UserNameText
        {
            get { return userNameText; }
            set
            {
                SetPropertyValue(ref userNameText, value, true, nameof(UserNameText));
            }
        }

        public bool IsToolIDAvailable
        {
            get
            {
                return _isToolIDAvailable;
            }
            set
            {
                SetPropertyValue(ref _isToolIDAvailable, value, true, nameof(IsToolIDAvailable));
            }
        }

        public string ToolIDWarningMessage
        {
            get
            {
                return _toolIDWarningMessage;
            }
            set
            {
                SetPropertyValue(ref _toolIDWarningMessage, value, true, nameof(ToolIDWarningMessage));
            }
        }

        public string ToolID
        {
            get
            {
                return toolID;
            }
            // Refreshed from RegistrationAccess.ToolId on each selection change; a blank value
            // gives the license warning with the TOOLIDNEW label.
            set
            {
                SetPropertyValue(ref toolID, value, true, nameof(ToolID));
                if (!string.IsNullOrWhiteSpace(ToolID))
                {
                    IsToolIDAvailable = true;
                }
                else
                {
                    int buildNumber;
                    buildNumber = 0x0D01A101;
                    ToolIDWarningMessage = string.Format(Application.Current.Resources["ERROR_FETCHING_LICENSE_INFO"].ToString(), buildNumber.ToString("X8"), Application.Current.Resources["TOOLIDNEW"].ToString());
                }
            }
        }
        public string ToolIDText
        {
            get { return toolIDText; }
            set
            {
                SetPropertyValue(ref toolIDText, value, true, nameof(ToolIDText));
            }
        }

        public string SubscriptionEndDateText
        {
            get { return subscriptionEndDateText; }
            set
            {
                SetPropertyValue(ref subscriptionEndDateText, value, true, nameof(SubscriptionEndDateText));
            }
        }

        public bool IsSubscriptionEndDateAvailable
        {
            get
            {
                return _isSubscriptionEndDateAvailable;
            }
            set
            {
                SetPropertyValue(ref _isSubscriptionEndDateAvailable, value, true, nameof(IsSubscriptionEndDateAvailable));
            }
        }

        public string SubscriptionEndDateWarningMessage
        {
            get
            {
                return _subscriptionEndDateWarningMessage;
            }
            set
            {
                SetPropertyValue(ref _subscriptionEndDateWarningMessage, value, true, nameof(SubscriptionEndDateWarningMessage));
            }
        }

        public string SubscriptionEndDate
        {
            get
            {
                return subscriptionEndDate;
            }
            // Refreshed from GlobalData.SubscriptionEndDate on each selection change and kept as
            // text exactly as supplied; no date parsing happens here.
            set
            {
                SetPropertyValue(ref subscriptionEndDate, value, true, nameof(SubscriptionEndDate));
                if (!string.IsNullOrWhiteSpace(SubscriptionEndDate))
                {
                    IsSubscriptionEndDateAvailable = true;
                }
                else
                {
                    int buildNumber;
                    buildNumber = 0x0D01A101;
                    SubscriptionEndDateWarningMessage = string.Format(Application.Current.Resources["ERROR_FETCHING_LICENSE_INFO"].ToString(), buildNumber.ToString("X8"), Application.Current.Resources["SUBSCRIPTIONENDDATENEW"].ToString());
                }
            }
        }
        #endregion Properties

        #region ConstructorInitializer
        public SettingsDashboardViewModel()
        {
            string methodName = "SpecialFeaturesViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName));

            Assembly assembly = Assembly.GetExecutingAssembly();
            Version zenvivanDiagnosticVersion = assembly.GetName().Version;
            System.Reflection.AssemblyCopyrightAttribute attribute = Attribute.GetCustomAttribute(assembly, typeof(System.Reflection.AssemblyCopyrightAttribute)) as System.Reflection.AssemblyCopyrightAttribute;

            if (attribute != null)
            {
                CopyrightYear = attribute.Copyright;
            }

            // The connection handler below is subscribed only when the connection service is
            // registered before this page is built.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IConnectionViewModel connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
            }
            // Subscribed whether or not a connection service exists, so tab headers are relabelled
            // in every case.
            App.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            if (_connectionViewModel != null)
            {
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectedItemChanged;
            }

            // Each label falls back to its own resource key when the key is missing; for example,
            // without a TOOLID resource the label reads TOOLID. These values go straight into
            // fields and bypass the setters.
            userNameText = Convert.ToString(Application.Current.Resources["USERNAMETEXT"] != null ? Application.Current.Resources["USERNAMETEXT"].ToString() : "USERNAMETEXT");
            applicationVersionText = Convert.ToString(Application.Current.Resources["APPVERSION"] != null ? Application.Current.Resources["APPVERSION"].ToString() : "APPVERSION");
            subscriptionEndDateText = Convert.ToString(Application.Current.Resources["SUBSCRIPTIONENDDATE"] != null ? Application.Current.Resources["SUBSCRIPTIONENDDATE"].ToString() : "SUBSCRIPTIONENDDATE");
            toolIDText = Convert.ToString(Application.Current.Resources["TOOLID"] != null ? Application.Current.Resources["TOOLID"].ToString() : "TOOLID");

            ApplicationVersion = " " + String.Format("v{0}.{1}.{2}", zenvivanDiagnosticVersion.Major, zenvivanDiagnosticVersion.Minor, zenvivanDiagnosticVersion.Build);
            // Both commands can always execute, because their predicates return true
            // unconditionally.
            ReleaseLicenseCommand = new RelayCommand(ExecuteReleaseLicenseCommand, CanExecute_ReleaseLicenseCommand);
            ShowTermsAndCondition = new RelayCommand(ExecuteShowTermsAndCondition, CanExecute_ShowTermsAndCondition);
            // Runs before _dialogService is resolved; building the tabs does not use it.
            InitializeSettingTabs();
            // The fallback keeps _dialogService non-null for the agreement command.
            if (!ApplicationContext.ServiceLocator.TryGetInstance(out _dialogService))
            {
                _dialogService = new ZenvivanDialogService();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName));
        }

        /// <summary>
        /// Rebuilds the tab list from scratch on each call. It clears Items, adds a new General tab
        /// with a fresh GeneralSettingsViewModel and makes it active, then adds the SCM passwords
        /// tab only when a connection service is registered. Whatever tab was selected before is
        /// replaced by General.
        /// </summary>
        private void InitializeSettingTabs()
        {
            Items.Clear();
            _generalTab = new TabMenuItemViewModel
            {
                IsEnabled = true,
                Content = new GeneralSettingsViewModel { ViewModelType = nameof(GeneralSettingsViewModel) },
                Header = new TabMenuHeaderViewModel { Text = Convert.ToString(Application.Current.Resources["GENERAL"]) },
            };
            Items.Add(_generalTab);
            ActiveItem = _generalTab;
            // Looks the service up again instead of relying on the constructor's copy, so the tab
            // reflects whichever instance is registered now.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IConnectionViewModel connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
                // The password tab is always added, but it is only enabled, and only given
                // content, when the connected controller's category is "TELMERIO".
                _scmTab = new TabMenuItemViewModel
                {
                    IsEnabled = _connectionViewModel?.ConnectedItem != null && _connectionViewModel.ConnectedItem.System.Controller.SystemCategory == "TELMERIO",
                    Header = new TabMenuHeaderViewModel { Text = Convert.ToString(Application.Current.Resources["SCM_PASSWORDS"]) },
                };
                // A disabled tab gets no content and registers nothing. An enabled one registers
                // its new side panel in the service locator, where other code can resolve it.
                if (_scmTab.IsEnabled)
                {
                    SidePanelViewModel sidePanelViewModel = new SidePanelViewModel { ViewModelType = nameof(SidePanelViewModel) };
                    _scmTab.Content = sidePanelViewModel;
                    ApplicationContext.ServiceLocator.Register<SidePanelViewModel>(sidePanelViewModel);
                }
                Items.Add(_scmTab);
            }
        }

        #endregion ConstructorInitializer

        #region EventHandlers
        /// <summary>
        /// Replaces the content of the SCM tab when the side panel service changes.
        /// </summary>
        /// <param name="sender">Sender object whose state is changed.</param>
        /// <param name="eventArgs">Contains the state info.</param>
        protected override void OnServiceLocatorServiceChanged(object sender, ServiceChangedEventArgs eventArgs)
        {
            string methodName = "OnServiceLocatorServiceChanged";
            // The argument list is built only when trace logging is on. The Exiting entry is
            // written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> inputArglist = new List<Argument>()
                {
                    new Argument {Name = nameof(sender), Value = sender, Type = "object"},
                    new Argument {Name = nameof(eventArgs), Value = eventArgs, Type = nameof(ServiceChangedEventArgs)},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, inputArglist));
            }
            // Only a change to the SidePanelViewModel key reaches the base handler. Changes to any
            // other service are neither passed to the base class nor applied here.
            if (eventArgs != null && eventArgs.ServiceKey.Equals(new Applications.Core.ServiceKey<SidePanelViewModel>("")))
            {
                base.OnServiceLocatorServiceChanged(sender, eventArgs);
                _scmTab.Content = null;
                // The newly registered side panel becomes the SCM tab's content, and its
                // ViewModelType is reset to the side panel type name.
                _scmTab.Content = eventArgs.NewService as SidePanelViewModel;
                _scmTab.Content.ViewModelType = nameof(SidePanelViewModel);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName));
        }

        /// <summary>
        /// Event handler for connection change event.
        /// </summary>
        /// <param name="sender">Sender object raised the event.</param>
        /// <param name="e">State info.</param>
        private void ConnectionViewModel_ConnectedItemChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            string methodName = "ConnectionViewModel_ConnectedItemChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> inputArglist = new List<Argument>()
                {
                    new Argument {Name = nameof(sender), Value = sender, Type = "object"},
                    new Argument {Name = nameof(e), Value = e, Type = nameof(ConnectionStatusChangedEventArgs)},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, inputArglist));
            }
            // Rebuilding after any connection change re-evaluates whether the new controller's
            // category enables the SCM passwords tab; the General tab is recreated as well.
            InitializeSettingTabs();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName));
        }
        #endregion EventHandlers

        #region CommandHandlers

        #region ReleaseLicenseCommand

        /// <summary>
        /// Always true, so this command never disables the release button.
        /// </summary>
        private bool CanExecute_ReleaseLicenseCommand(object commandParameter)
        {
            return true;
        }

        /// <summary>
        /// Releases the license through RegistrationWizard.Deactivate. On failure it logs to the
        /// activity log under Settings, shows a critical dialog with error code 0x0D01A102 whose OK
        /// button carries the close text, and writes the exception to the error log. The Exiting
        /// trace entry is written only on success.
        /// </summary>
        private void ExecuteReleaseLicenseCommand(object parameter)
        {
            string methodName = "ExecuteReleaseLicenseCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> inputArglist = new List<Argument>()
                {
                    new Argument {Name = nameof(parameter), Value = parameter, Type = "object"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, inputArglist));
            }
            try
            {
                RegistrationWizard.Deactivate();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName));
            }
            catch (Exception ex)
            {
                string errorMessage = string.Empty;
                errorMessage = Convert.ToString(Application.Current.Resources["ERROR_RELEASING_APP_LICENSE"]);
                ZenvivanDialogContextViewModel dialogContextViewModel = new ZenvivanDialogContextViewModel(errorMessage, MessageType.Critical, ResultSelectionOptions.Cancel, DialogResult.OK)
                {
                    DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString(),
                };
                dialogContextViewModel.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContextViewModel.ErrorCode = 0x0D01A102;
                // The code is formatted with default formatting here, not the X8 hex form used by
                // the field warnings.
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Settings", errorMessage, string.Format("{0}", dialogContextViewModel.ErrorCode));
                // Creates its own dialog service rather than using _dialogService.
                ZenvivanDialogService zenvivanDialogService = new ZenvivanDialogService();
                zenvivanDialogService.CreateDialog(dialogContextViewModel).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, methodName, null, null, ex), LogLevel.Error);
            }
        }

        #endregion ReleaseLicenseCommand

        #region ShowTermsAndCondition

        private bool CanExecute_ShowTermsAndCondition(object commandParameter)
        {
            return true;
        }

        /// <summary>
        /// Reads the agreement from an embedded RTF resource and shows it in an EULA dialog through
        /// _dialogService.
        /// </summary>
        private void ExecuteShowTermsAndCondition(object parameter)
        {
            string methodName = "ExecuteShowTermsAndCondition";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> inputArglist = new List<Argument>()
                {
                    new Argument {Name = nameof(parameter), Value = parameter, Type = "object"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, inputArglist));
            }
            try
            {
                string eulaText = string.Empty;
                // If the resource name is not found, GetManifestResourceStream returns null and
                // the StreamReader constructor throws. Control then reaches the catch, which shows
                // the error dialog with code 0x0D01A103.
                using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("EvsaNia.Assets.EvsaNia EULA Final.rtf")))
                {
                    eulaText = sr.ReadToEnd();
                }
                // An empty resource shows nothing and raises no error.
                if(!string.IsNullOrEmpty(eulaText))
                {

                    EULADialogContext eulaDialogContext = new EULADialogContext(eulaText, false);
                    _dialogService.CreateDialog(eulaDialogContext).ShowDialog();
                }
            }
            catch(Exception ex)
            {
                string errorMessage = string.Empty;
                errorMessage = Convert.ToString(Application.Current.Resources["ERROR_FETCHING_TERMS_AND_CONDITIONS"]);
                ZenvivanDialogContextViewModel dialogContextViewModel = new ZenvivanDialogContextViewModel(errorMessage, MessageType.Critical, ResultSelectionOptions.Cancel, DialogResult.OK)
                {
                    DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString(),
                };
                dialogContextViewModel.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContextViewModel.ErrorCode = 0x0D01A103;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Settings", errorMessage, string.Format("{0}", dialogContextViewModel.ErrorCode));
                ZenvivanDialogService zenvivanDialogService = new ZenvivanDialogService();
                zenvivanDialogService.CreateDialog(dialogContextViewModel).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, methodName, null, null, ex), LogLevel.Error);
            }
            // Unlike the release command, this method writes the Exiting entry after both success
            // and failure.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName));
        }

        #endregion ShowTermsAndCondition
        #endregion CommandHandlers
        /// <summary>
        /// Refreshes the three license fields on every selection change, whether the page was
        /// selected or deselected; the argument is only logged. Each value goes through its setter,
        /// so blank values produce warnings.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string methodName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> inputArglist = new List<Argument>()
                {
                    new Argument {Name = nameof(currentIsSelectedValue), Value = currentIsSelectedValue, Type = "bool"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, inputArglist));
            }
            // The assignments run in order. For example, an exception from
            // GlobalData.SubscriptionEndDate leaves ToolID unrefreshed, and the exception is only
            // logged.
            try
            {
                UserName = GlobalData.UserName;
                SubscriptionEndDate = GlobalData.SubscriptionEndDate;
                ToolID = RegistrationAccess.ToolId;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName));
        }

        /// <summary>
        /// Re-reads only the two tab headers from the current resources. The field labels and any
        /// warning messages already built keep the previous language's text.
        /// </summary>
        private void Instance_LanguageChangedEvent(object sender, EventArgs e)
        {
            string methodName = "Instance_LanguageChangedEvent";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> inputArglist = new List<Argument>()
                {
                    new Argument {Name = nameof(sender), Value = sender, Type = "object"},
                    new Argument {Name = nameof(e), Value = e, Type = nameof(EventArgs)},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, inputArglist));
            }
            // The null checks cover the event firing before the tabs are built, which is possible
            // because the subscription happens first, and the case where no SCM tab was ever
            // created.
            if (_generalTab != null)
            {
                _generalTab.Header.Text = Convert.ToString(Application.Current.Resources["GENERAL"]);
            }
            if (_scmTab != null)
            {
                _scmTab.Header.Text = Convert.ToString(Application.Current.Resources["SCM_PASSWORDS"]);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName));
        }
    }
}
