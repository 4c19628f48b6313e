/*
 * Drives a dashboard side panel that lists four security domains (Master, Adjustment, Reset, OEM)
 * as tabs, shows one domain's password view model at a time, and applies new passwords through an
 * MLS feature service. The constructor resolves the connection and dialog services, builds the
 * four domain view models and the tab list, then computes lock statuses and panel states. A tab
 * switch passes through OnActiveItemChanging, which validates the new and confirm passwords typed
 * on the tab being left and marks that domain Pending when they are valid; OnActiveItemChanged, or
 * ExecuteSelectDomainCommand, then swaps ContentVM and resynchronizes every panel. GetLockStatus
 * derives each status from live state and ranks an unsaved new password above the service's locked
 * and enabled lists. The two save commands send typed passwords, for one domain or for all four,
 * to the service on a background task while a progress dialog is shown. They then report the
 * outcome and refresh statuses and panels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Applications.Core;
using EvsaNia.Common;
using CyveVo.Services;
using EltaNia.Services.MLS;
using System.Windows;
using System.Windows.Input;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// View model for the side pane on the dashboard
    /// </summary>
    public class SidePanelViewModel : ContainerViewModel<DomainListItemViewModel>
    {
        #region public constructor

        /// <summary>
        /// Intializes a new instance of the <see cref="SidePanelViewModel"/> class.
        /// </summary>
        public SidePanelViewModel()
        {
            // MethodName only tags the log lines. Every logging method in this class follows the
            // same pattern, writing an Entered line on arrival and an Exiting line before it
            // returns.
            string MethodName = "SidePanelViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName), LogLevel.Info);
            IConnectionViewModel connectionViewModel;
            // The empty key asks the locator for the default registration. If no connection view
            // model is registered, or it has no connected item, mlsFeatureService stays null and
            // no update handler is attached.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out connectionViewModel, ""))
            {
                this._connectionViewModel = connectionViewModel;

                // ConnectedItem is checked before its System chain is read, so a panel built while
                // nothing is connected skips the feature lookup entirely.
                if (this._connectionViewModel != null && this._connectionViewModel.ConnectedItem != null)
                {
                    // The feature service is looked up by the key "MLS" and converted with as, so
                    // a service of any other type leaves mlsFeatureService null instead of
                    // throwing. The status queries IsLocked, IsEnabled, IsDisabled and IsValid
                    // read through this field, and so do both save commands.
                    this.mlsFeatureService = this._connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("MLS") as CyveVo.Services.IMLSService;
                    if (this.mlsFeatureService != null)
                    {
                        // Domain state changes reported by the service reach
                        // MLSDomainUpdateHandler, which raises them again as
                        // RefreshRequestedOnDomainPasswordUpdate for listeners of this panel.
                        this.mlsFeatureService.MLSDomainStateUpdated += new EventHandler<EltaNia.Services.MLS.MLSDomainUpdatedEventArg>(this.MLSDomainUpdateHandler);
                    }
                }
            }

            IDialogService _idialogService;
            // A registered dialog service is used if there is one; otherwise a new
            // ZenvivanDialogService is created. Both save commands repeat this lookup if the field
            // is null when they run.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out _idialogService, ""))
            {
                _dialogService = _idialogService;
            }
            else
            {
                _dialogService = new ZenvivanDialogService();
            }
            // Unlike the two lookups above, this one uses GetInstance and has no fallback branch,
            // so the settings dashboard view model is taken exactly as the locator provides it.
            this.SettingsDashboardViewModel = Applications.Core.ApplicationContext.ServiceLocator.GetInstance<SettingsDashboardViewModel>(string.Empty);
            // The collection must exist before RefreshSupportedAndEnabledPasswordDomainList runs
            // below, because that method and UpdateItemsLockStatusFromDomainCollection both search
            // it. It starts empty, so the first refresh adds one entry for each domain the service
            // reports as enabled.
            this.DomainListWithLockStatus = new ObservableCollection<DomainLockStatus>();
            // The handler is attached before any entry is added, so OnDomainPasswordChanged sees
            // every Add made by the refresh and by UpdateDomainStatusToPending. Changing
            // LockStatus on an existing entry is not a collection change and does not reach it.
            this.DomainListWithLockStatus.CollectionChanged += this.OnDomainPasswordChanged;
            // Each of the four domain view models gets a ViewModelType tag and then a
            // back-reference to this panel. The Adjustment, Reset and OEM instances are stored in
            // properties typed MasterDomainViewModel, and the tab-switch code casts ContentVM to
            // that type, so all four must be assignable to it.
            this.MasterVM = new MasterDomainViewModel()
            {
                ViewModelType = "MasterDomainViewModel"
            };
            // The back-reference is set after the object initializer, once the instance exists.
            // The other three view models follow the same two steps.
            this.MasterVM.SidePanelViewModel = this;

            this.AdjustmentVM = new AdjustmentViewModel()
            {
                ViewModelType = "AdjustmentViewModel"
            };
            this.AdjustmentVM.SidePanelViewModel = this;

            this.ResetVM = new ResetViewModel()
            {
                ViewModelType = "ResetViewModel"
            };
            this.ResetVM.SidePanelViewModel = this;
            this.OemVM = new OemViewModel()
            {
                ViewModelType = "OemViewModel"
            };
            this.OemVM.SidePanelViewModel = this;
            // The Master view model is shown first. This matches the Master tab that
            // InitializeTabs makes active and the Master value given to CurrentDomainSelected
            // below.
            this.ContentVM = this.MasterVM;
            // Both save commands are enabled by the same rule: at least one of the four domains
            // has a non-empty NewPassword. SelectDomainCommand can always execute.
            this.SaveChangesCommand = new RelayCommand(this.ExecuteSaveChangesCommand, this.CanExecute_SaveChangesCommand);
            this.SaveAllChangesCommand = new RelayCommand(this.ExecuteSaveAllChangesCommand, this.CanExecute_SaveAllChangesCommand);
            this.SelectDomainCommand = new RelayCommand(this.ExecuteSelectDomainCommand, this.CanExecute_SelectDomainCommand);
            // InitializeTabs needs the four domain view models to exist already. Building each tab
            // calls GetLockStatus, which reads their NewPassword and queries mlsFeatureService
            // through IsLocked.
            this.InitializeTabs();

            // None means "nothing to validate". With this value,
            // ValidatePreviouslySelectedDomainPasswordString returns true without reading any
            // input; a tab change first sets it to the tab being left.
            this.PreviousDomainSelected = SecurityDomain.None;
            // Set explicitly after InitializeTabs. This value decides which domain's message and
            // password-panel flags the synchronization below writes, and which entry
            // UpdateDomainStatusToPending marks.
            this.CurrentDomainSelected = SecurityDomain.Master;
            // Fills DomainListWithLockStatus and the four status properties for each domain the
            // service reports as enabled. It also refreshes the tab items' LockStatus along the
            // way.
            RefreshSupportedAndEnabledPasswordDomainList();
            // Sets the status texts, lock/unlock button texts and panel enablement on all four
            // domain view models from live service queries.
            SynchronizeViewModelsWithSecuritySettings();

            // Registration is the last step, after all state is built, so a later lookup of
            // SidePanelViewModel in the locator returns this fully initialised instance.
            ApplicationContext.ServiceLocator.Register<SidePanelViewModel>(this);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        #endregion public constructor

        #region public property

        /// <summary>
        /// Event raise on refresh of domain collection and reflects list after updation
        /// </summary>
        public event EventHandler RefreshRequestedOnDomainPasswordUpdate = (o, e) => { };
        /// <summary>
        /// This function raises the refresh event when the MLS service reports a domain state update
        /// </summary>
        ///
        /// <param name="sender">
        /// This is an object notifies the changes in the MLSService
        /// </param>
        ///
        /// <param name="e">
        /// This is an arguments passed along with the event handler
        /// </param>
        private void MLSDomainUpdateHandler(object sender, EventArgs e)
        {
            // The event starts with an empty delegate, so invoking it never meets a null
            // invocation list. It is raised inside TryInvokeActiveDispatcher rather than directly
            // on the thread that raised the service event, and the MLS event arguments are passed
            // through unchanged.
            TryInvokeActiveDispatcher(() => RefreshRequestedOnDomainPasswordUpdate(this, e));
        }
        /// <summary>
        /// Gets or sets the security domain for which the password panel is displayed
        /// </summary>
        public SecurityDomain CurrentDomainSelected
        {
            get
            {
                return currentDomainSelected;
            }

            set
            {
                // Written by tab changes and by ExecuteSelectDomainCommand. It decides which
                // domain ExecuteSaveChangesCommand saves, which entry UpdateDomainStatusToPending
                // marks Pending, and which domain's message and password-panel flags the
                // synchronization methods apply.
                SetPropertyValue(ref currentDomainSelected,
                                   value, true);
            }
        }

        /// <summary>
        /// Gets or sets the security domain of last selected view panel
        /// </summary>
        public SecurityDomain PreviousDomainSelected
        {
            get
            {
                return previousDomainSelected;
            }

            set
            {
                // Several methods assign the backing field previousDomainSelected directly, so
                // those writes bypass this setter and its SetPropertyValue call. The value chooses
                // whose inputs validation reads and whose Password
                // GetStatusDetailsOfLastSelectedDomain clears.
                SetPropertyValue(ref previousDomainSelected,
                                   value, true);
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether Message Panel for a specific domain is displayed or not
        /// </summary>
        public bool DisplayMessagePanel
        {
            get
            {
                return displayMessagePanel;
            }

            set
            {
                // Set to true by the Adjustment and Reset synchronization when Master is locked.
                // Only the Master and OEM synchronization set it back to false, and only while
                // their own domain is the current one.
                SetPropertyValue(ref displayMessagePanel,
                                   value, true);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to reset the password box or not
        /// </summary>
        public bool ResetPasswordBox
        {
            get
            {
                return resetPasswordBox;
            }

            set
            {
                SetPropertyValue(ref resetPasswordBox,
                                   value, true);
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether Message Panel for a specific domain is displayed or not
        /// </summary>
        public bool DisplayTopMessagePanel
        {
            get
            {
                return displayTopMessagePanel;
            }

            set
            {
                // Synchronization sets this to true on the Adjustment or Reset tab when Master has
                // no enabled password, and to false on those tabs otherwise. It is always false on
                // the Master and OEM tabs.
                SetPropertyValue(ref displayTopMessagePanel,
                                   value, true);
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether Password Panel for a specific domain is displayed or not
        /// </summary>
        public bool IsPasswordSettingsPanelEnabled
        {
            get
            {
                return passwordSettingsPanelEnabled;
            }

            set
            {
                // A single flag shared by all four domains. Master synchronization writes it on
                // every call, while the Adjustment, Reset and OEM blocks write it only when their
                // domain is current. Because those blocks run after Master, the current domain's
                // result is the value that remains.
                SetPropertyValue(ref passwordSettingsPanelEnabled,
                                   value, true);
            }
        }

        /// <summary>
        /// Gets or sets the settings dashboard view model.
        /// </summary>
        /// <value>The settings dashboard view model.</value>
        public SettingsDashboardViewModel SettingsDashboardViewModel
        {
            get
            {
                return settingsDashboardViewModel;
            }

            set
            {
                SetPropertyValue(ref settingsDashboardViewModel,
                                   value, true);
            }
        }

        /// <summary>
        /// Gets the view model corresponding to master
        /// </summary>
        public MasterDomainViewModel MasterVM
        {
            // Assigned once in the constructor and never replaced in this class. The same instance
            // therefore keeps its typed passwords across tab switches until a save, the exit
            // prompt or a validation branch clears them.
            get;
            private set;
        }

        /// <summary>
        /// Gets the view model corresponding to adjustment
        /// </summary>
        public MasterDomainViewModel AdjustmentVM
        {
            // Holds an AdjustmentViewModel through the MasterDomainViewModel type, so code here
            // reaches only members declared on that type.
            get;
            private set;
        }

        /// <summary>
        /// Gets the view model corresponding to reset
        /// </summary>
        public MasterDomainViewModel ResetVM
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the view model corresponding to oem
        /// </summary>
        public MasterDomainViewModel OemVM
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds whichever of the four domain view models the panel shows. It is typed object, but
        /// tab changes and validation cast it to MasterDomainViewModel, so only those instances may
        /// be stored here.
        /// </summary>
        public object ContentVM
        {
            get { return contentVM; }
            set
            {
                // Assigning the instance that is already shown skips SetPropertyValue. This
                // happens, for example, when InitializeTabs activates the Master tab after the
                // constructor has already shown MasterVM.
                if (contentVM != value)
                {
                    SetPropertyValue(ref contentVM, value, true);
                }
            }
        }

        /// <summary>
        ///  Contains the collection of domains along with their corresponding lock status
        /// </summary>
        public ObservableCollection<DomainLockStatus> DomainListWithLockStatus;

        /// <summary>
        ///  Gets or sets command for Changing Domain Tabs
        /// </summary>
        public ICommand SelectDomainCommand { get; private set; }

        /// <summary>
        /// Gets or sets SaveChangesCommand for save changes
        /// </summary>
        public ICommand SaveChangesCommand { get; private set; }

        /// <summary>
        /// Gets or sets command for save all changes
        /// </summary>
        public ICommand SaveAllChangesCommand { get; private set; }

        /// <summary>
        /// Gets or sets the status of master domain.
        /// It can have any of the three states, namely PasswordNotSet, Lock or UnLock
        /// </summary>
        public LockStatus MasterDomainStatus
        {
            get
            {
                return masterDomainStatus;
            }

            set
            {
                // Written only by SetDomainStatus, from a DomainLockStatus entry. Besides the
                // three states listed above, it can hold Pending, which GetLockStatus returns
                // while a new password has been typed but not saved. It stays PasswordNotSet until
                // the first refresh or Pending update reaches Master.
                SetPropertyValue(ref masterDomainStatus,
                                   value, true);
            }
        }

        /// <summary>
        /// Gets or sets the status of adjustment domain.
        /// It can have any of the three states, namely PasswordNotSet, Lock or UnLock
        /// </summary>
        public LockStatus AdjustmentDomainStatus
        {
            get
            {
                return adjustmentDomainStatus;
            }

            set
            {
                // Follows the same rules as MasterDomainStatus: it is set only by SetDomainStatus
                // and stays PasswordNotSet until a refresh finds Adjustment enabled or a Pending
                // mark is applied to it.
                SetPropertyValue(ref adjustmentDomainStatus,
                                   value, true);
            }
        }

        /// <summary>
        /// Gets or sets the status of reset domain.
        /// It can have any of the three states, namely PasswordNotSet, Lock or UnLock
        /// </summary>
        public LockStatus ResetDomainStatus
        {
            get
            {
                return resetDomainStatus;
            }

            set
            {
                // Updated the same way as the Master and Adjustment statuses. A domain missing
                // from the service's enabled list keeps its previous value after a refresh.
                SetPropertyValue(ref resetDomainStatus,
                                   value, true);
            }
        }

        /// <summary>
        /// Gets or sets the status of oem domain.
        /// It can have any of the three states, namely PasswordNotSet, Lock or UnLock
        /// </summary>
        public LockStatus OEMDomainStatus
        {
            get
            {
                return oemDomainStatus;
            }

            set
            {
                // SetDomainStatus maps SecurityDomain.OEM to this property. Entries for any domain
                // outside the four are ignored there.
                SetPropertyValue(ref oemDomainStatus,
                                   value, true);
            }
        }

        /// <summary>
        /// Null when no connection view model or connected item was available at construction. The
        /// status queries read the enabled and locked domain lists from it, and the save commands
        /// call SetUserPassword and ShowKeyCycle on it.
        /// </summary>
        public IMLSService mlsFeatureService;

        #endregion public property

        #region private methods
        /// <summary>
        /// Handling change event of domain collection and property changed functions implementation according to this and notifying the controls to get updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDomainPasswordChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            string MethodName = "OnDomainPasswordChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
                {
                    new Argument { Name = "sender", Value =  sender, Type = "object" },
                    new Argument { Name = "e", Value =  e, Type = "NotifyCollectionChangedEventArgs" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            // For an Add, NewItems carries the added entries and OldItems is null; a Remove is the
            // reverse, a Replace fills both, and a Reset leaves both null. Each loop therefore
            // runs only for the matching kind of change.
            if (e.NewItems != null)
            {
                // The loop variable casts each item to DomainLockStatus, which is the collection's
                // element type.
                foreach (DomainLockStatus item in e.NewItems)
                {
                    switch (item.SecurityDomain)
                    {
                        case SecurityDomain.Master:
                            break;
                        case SecurityDomain.OEM:
                            break;
                        case SecurityDomain.Adjustment:
                            break;
                        case SecurityDomain.Reset:
                            break;
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (DomainLockStatus item in e.OldItems)
                {
                    switch (item.SecurityDomain)
                    {
                        case SecurityDomain.Master:
                            break;
                        case SecurityDomain.OEM:
                            break;
                        case SecurityDomain.Adjustment:
                            break;
                        case SecurityDomain.Reset:
                            break;
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// Fills the list of domain tabs and selects the master domain
        /// </summary>
        private void InitializeTabs()
        {
            // Clearing first means the list always ends with exactly four tabs, in the order
            // Master, Adjustment, Reset, OEM.
            Items.Clear();
            // The tab label comes from the application resources by key. A missing key returns
            // null from the ResourceDictionary indexer, and the ?. and ?? pair then falls back to
            // the literal. The initial lock status is computed here through GetLockStatus, which
            // queries the service.
            Items.Add(new DomainListItemViewModel(SecurityDomain.Master, Application.Current.Resources["MASTER"]?.ToString() ?? "Master", GetLockStatus(SecurityDomain.Master)));
            Items.Add(new DomainListItemViewModel(SecurityDomain.Adjustment, Application.Current.Resources["ADJUSTMENT"]?.ToString() ?? "Adjustment", GetLockStatus(SecurityDomain.Adjustment)));
            Items.Add(new DomainListItemViewModel(SecurityDomain.Reset, Application.Current.Resources["RESET"]?.ToString() ?? "Reset", GetLockStatus(SecurityDomain.Reset)));
            Items.Add(new DomainListItemViewModel(SecurityDomain.OEM, Application.Current.Resources["OEM"]?.ToString() ?? "OEM", GetLockStatus(SecurityDomain.OEM)));
            // Setting ActiveItem here goes through the container's change hooks. No domain is
            // selected yet at this point, so validation reads no input and passes.
            ActiveItem = Items.FirstOrDefault(x => x.Domain == SecurityDomain.Master);
        }
        #endregion private methods

        #region private property

        private SecurityDomain currentDomainSelected;
        private string _className = "SidePanelViewModel";
        private IConnectionViewModel _connectionViewModel;
        private LockStatus masterDomainStatus = LockStatus.PasswordNotSet;
        private LockStatus adjustmentDomainStatus = LockStatus.PasswordNotSet;
        private LockStatus resetDomainStatus = LockStatus.PasswordNotSet;
        private LockStatus oemDomainStatus = LockStatus.PasswordNotSet;
        private bool _onSelectionChangedDone = false;
        private SecurityDomain previousDomainSelected;
        private bool displayMessagePanel = false;
        private bool resetPasswordBox = false;
        private bool displayTopMessagePanel = false;
        private bool passwordSettingsPanelEnabled = false;
        private SettingsDashboardViewModel settingsDashboardViewModel;
        private object contentVM;
        private IDialog _currentDialog;
        private IDialogService _dialogService;

        #endregion private property
        #region protected methods

        /// <summary>
        /// Validation when tab is changing
        /// </summary>
        /// <param name="current">This is the ViewModel of currently selected Tab</param>
        /// <param name="proposed">This is the ViewModel of tab that is being selected</param>
        /// <returns>Validation result object</returns>
        protected override ValidationResult OnActiveItemChanging(ICollectionItemViewModel current, ICollectionItemViewModel proposed)
        {
            // The input checked is the one on the tab being left. Returning a non-null message
            // refuses the tab switch and keeps the user on the tab with bad input.
            previousDomainSelected = this.currentDomainSelected;
            // ValidatePreviouslySelectedDomainPasswordString shows its own error dialog before it
            // returns false, so the message text returned here is not what the user sees from this
            // method. When both fields are filled and valid, that call has already marked the
            // domain being left as Pending.
            if (!ValidatePreviouslySelectedDomainPasswordString())
            {
                return new ValidationResult("Selection cancelled due to invalid or mismatched password input.");
            }
            // This success result also covers both fields being empty and the None start value;
            // neither case marks anything Pending.
            return new ValidationResult(null);
        }

        /// <summary>
        /// This function is called when the user selects the security option from the settings
        /// </summary>
        /// <param name="currentIsSelectedValue">True if the security tab is currently selected</param>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string MethodName = "OnIsSelectedChanged";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
            {
                new Argument { Name = "currentIsSelectedValue", Value =  currentIsSelectedValue, Type = "bool" },
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }

            // The base handling runs first, before any pending-password prompt.
            base.OnIsSelectedChanged(currentIsSelectedValue);

            // The private flag _onSelectionChangedDone is set once and never cleared in this
            // class, so the pending-password prompt appears only on the first deselection for this
            // instance. Example: leaving with a typed password shows the prompt; coming back,
            // typing again and leaving shows no prompt.
            if (!_onSelectionChangedDone && !currentIsSelectedValue)
            {
                HandlePendingPasswordChangesOnExit();
                _onSelectionChangedDone = true;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// Once the ActiveItem is changed this is executed. Use this function to control behaviour
        /// </summary>
        /// <param name="current">This is the ViewModel of newly selected Tab</param>
        protected override void OnActiveItemChanged(ICollectionItemViewModel current)
        {
            // The outgoing domain is recorded before CurrentDomainSelected changes.
            // GetStatusDetailsOfLastSelectedDomain at the end then clears the Password of the tab
            // just left, not the new one.
            previousDomainSelected = CurrentDomainSelected;
            DomainListItemViewModel _activeItem = ActiveItem;
            if (_activeItem != null && _activeItem is DomainListItemViewModel)
            {
                // Any Domain other than the four listed leaves CurrentDomainSelected and ContentVM
                // unchanged. The input resets below then act on whatever view model is already
                // shown.
                switch (_activeItem.Domain)
                {
                    case SecurityDomain.Master:
                        CurrentDomainSelected = SecurityDomain.Master;
                        this.ContentVM = this.MasterVM;
                        break;
                    case SecurityDomain.Adjustment:
                        CurrentDomainSelected = SecurityDomain.Adjustment;
                        this.ContentVM = this.AdjustmentVM;
                        break;
                    case SecurityDomain.Reset:
                        CurrentDomainSelected = SecurityDomain.Reset;
                        this.ContentVM = this.ResetVM;
                        break;
                    case SecurityDomain.OEM:
                        CurrentDomainSelected = SecurityDomain.OEM;
                        this.ContentVM = this.OemVM;
                        break;
                }

                ((MasterDomainViewModel)this.ContentVM).IsUnlockPasswordVisible = false;
                ((MasterDomainViewModel)this.ContentVM).IsPasswordVisible = false;
                ((MasterDomainViewModel)this.ContentVM).NewPasswordInput = string.Empty;
                ((MasterDomainViewModel)this.ContentVM).ConfirmPasswordInput = string.Empty;

                // Resynchronizes all four domain view models, because the message and
                // password-panel flags depend on the new CurrentDomainSelected.
                SynchronizeViewModelsWithSecuritySettings();

                // Runs after synchronization and clears only the Password of the domain in
                // previousDomainSelected.
                GetStatusDetailsOfLastSelectedDomain();
            }
        }
        #endregion protected methods

        #region public methods

        /// <summary>
        /// Handle if there are any pending password changes that were not submitted after switching to another settings options
        /// </summary>
        internal void HandlePendingPasswordChangesOnExit()
        {
            string MethodName = "HandlePendingPasswordChangesOnExit";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName), LogLevel.Info);
            }
            // Each status is computed live. GetLockStatus tests hasPendingPassword first, so
            // Pending here means exactly that the domain's NewPassword is non-empty, whatever the
            // service reports.
            LockStatus masterDomainStatusLocal = GetLockStatus(SecurityDomain.Master);
            LockStatus adjustmentDomainStatusLocal = GetLockStatus(SecurityDomain.Adjustment);
            LockStatus resetDomainStatusLocal = GetLockStatus(SecurityDomain.Reset);
            LockStatus oemDomainStatusLocal = GetLockStatus(SecurityDomain.OEM);

            if (masterDomainStatusLocal == LockStatus.Pending ||
                adjustmentDomainStatusLocal == LockStatus.Pending ||
                resetDomainStatusLocal == LockStatus.Pending ||
                oemDomainStatusLocal == LockStatus.Pending)
            {
                // The prompt is built from a DecisionDialogViewModel with an empty initial
                // message; the title and message are then set from resources. It is shown through
                // a new ZenvivanDialogService rather than the _dialogService field.
                DecisionDialogViewModel dialogContext = new DecisionDialogViewModel(Convert.ToString(""), DialogResult.None);
                ZenvivanDialogService dialogSevice = new ZenvivanDialogService();
                String promptMessage = System.Convert.ToString(Application.Current.Resources["PENDING_CLOSURE_WARNING"]);
                dialogContext.DialogTitle = Application.Current.Resources["APPLY_PENDING_PWD"].ToString();
                dialogContext.Message = promptMessage;
               
                // Only an explicit Yes saves. Execute is called directly, skipping CanExecute,
                // which would agree here: at least one NewPassword is non-empty, the same test
                // CanExecute_SaveAllChangesCommand applies. Any other result discards the typed
                // passwords below.
                if (dialogSevice.CreateDialog(dialogContext).ShowDialog() == DialogResult.Yes)
                {
                    SaveAllChangesCommand.Execute(null);
                }
                else
                {
                    // Only NewPassword and ConfirmPassword are cleared. This is done for all four
                    // domains, including those with nothing typed.
                    TryInvokeActiveDispatcher(() =>
                    {
                        //Resetting Unsaved Password Fields
                        MasterVM.NewPassword = String.Empty;
                        MasterVM.ConfirmPassword = String.Empty;
                        AdjustmentVM.NewPassword = String.Empty;
                        AdjustmentVM.ConfirmPassword = String.Empty;
                        ResetVM.NewPassword = String.Empty;
                        ResetVM.ConfirmPassword = String.Empty;
                        OemVM.NewPassword = String.Empty;
                        OemVM.ConfirmPassword = String.Empty;
                    });
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// Refresh the list of currently enabled password levels
        /// </summary>
        private void RefreshSupportedAndEnabledPasswordDomainList()
        {
            string MethodName = "RefreshSupportedAndEnabledPasswordDomainList";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName), LogLevel.Info);

            //supported domains
            var enabledDomains = mlsFeatureService.ReadEnabledPassword();
            // Only domains in the service's enabled list are visited. A domain absent from that
            // list keeps any entry it already has, such as a Pending one, and its status property
            // is not rewritten here. Example: an enabled list of Master and OEM updates those two
            // and leaves Adjustment and Reset as they were.
            foreach (SecurityDomain domain in enabledDomains)
            {
                // A fresh entry is built on every pass. It is added only when no entry for the
                // domain exists; otherwise only its status is copied onto the existing entry.
                DomainLockStatus domainDetail = new DomainLockStatus();
                domainDetail.SecurityDomain = domain;
                domainDetail.LockStatus = GetLockStatus(domain);
                // The status property is set from the computed status first, for example Pending
                // when the user has typed a new password.
                SetDomainStatus(domainDetail);
                // Runs once per enabled domain, before this domain's entry is added or updated.
                // Each run recomputes the status of every tab that already has an entry, so a
                // newly added entry's tab is refreshed only on a later pass or a later refresh.
                UpdateItemsLockStatusFromDomainCollection();

                try
                {
                    int index = -1;
                    // FirstOrDefault yields null when no entry has this domain. IndexOf(null) then
                    // returns -1 as long as the collection holds no null entry, which sends
                    // control to the Add branch.
                    index = this.DomainListWithLockStatus.IndexOf(this.DomainListWithLockStatus.FirstOrDefault(x => x.SecurityDomain == domain));
                    if (index >= 0)
                    {
                        // An existing entry takes the status GetLockStatus computed, as a
                        // first-time entry does.
                        this.DomainListWithLockStatus[index].LockStatus = domainDetail.LockStatus;
                    }
                    else
                    {
                        // Adding raises CollectionChanged, which reaches OnDomainPasswordChanged.
                        // Updating an existing entry's status in the branch above does not.
                        this.DomainListWithLockStatus.Add(domainDetail);
                    }
                }
                catch (Exception)
                {
                    this.DomainListWithLockStatus.IndexOf(this.DomainListWithLockStatus.First(x => x.SecurityDomain == domain));
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// Function to update the status from Domain collection
        /// </summary>
        private void UpdateItemsLockStatusFromDomainCollection()
        {
            // A tab is refreshed only if its domain already has an entry in
            // DomainListWithLockStatus. It then takes a fresh GetLockStatus result rather than the
            // entry's stored status; tabs without an entry keep the status they had.
            foreach (var item in Items)
            {
                if (this.DomainListWithLockStatus.FirstOrDefault(x => x.SecurityDomain == item.Domain) != null)
                {
                    item.LockStatus = GetLockStatus(item.Domain);
                }
            }
        }
        /// <summary>
        /// Get the status of the SecurityDomain.
        /// </summary>
        /// <param name="domainEnum">The type of security domain.</param>
        /// <returns>Returns the status of the SecurityDomain.</returns>
        /// 

        public LockStatus GetLockStatus(SecurityDomain domainEnum)
        {
            string MethodName = "GetLockStatus";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
            {
                new Argument { Name = "domainEnum", Value =  domainEnum, Type = "enum" },
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            // The checks run in a fixed order. An unsaved NewPassword gives Pending, even on a
            // locked domain; a locked domain gives Lock; a domain not in the enabled list gives
            // PasswordNotSet; anything else gives UnLock. Example: Adjustment enabled, not locked
            // and nothing typed gives UnLock, and the same domain with a typed new password gives
            // Pending.
            if (hasPendingPassword(domainEnum))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName, null, new ReturnValue { Type = "enum", Value = LockStatus.Pending }), LogLevel.Info);
                return LockStatus.Pending;
            }

            // IsLocked is tested before IsDisabled, so a domain that is both locked and missing
            // from the enabled list reports Lock. If the enabled-list query throws, IsDisabled
            // logs the error and returns false, and the result is UnLock.
            if (this.IsLocked(domainEnum))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName, null, new ReturnValue { Type = "enum", Value = LockStatus.Lock }), LogLevel.Info);
                return LockStatus.Lock;
            }
            else if (this.IsDisabled(domainEnum))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName, null, new ReturnValue { Type = "enum", Value = LockStatus.PasswordNotSet }), LogLevel.Info);
                return LockStatus.PasswordNotSet;
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName, null, new ReturnValue { Type = "enum", Value = LockStatus.UnLock }), LogLevel.Info);
                return LockStatus.UnLock;
            }
        }
        /// <summary>
        /// Returns whether the passwordLevel is enabled or not.
        /// </summary>
        /// <param name="passwordType">The password level.</param>
        /// <returns>
        ///  Returns whether the passwordLevel is enabled or not.
        /// </returns>
        /// 

        public bool IsEnabled(SecurityDomain passwordType)
        {
            string MethodName = "IsEnabled";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
            {
                new Argument { Name = "passwordType", Value =  passwordType, Type = "enum" },
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            // Starts false, so an exception from the service, logged below, makes the domain count
            // as not enabled.
            bool returnVal = false;

            try
            {
                var enabledPasswordDomains = mlsFeatureService.ReadEnabledPassword();
                // Membership in the service's enabled list is the whole test; pending input and
                // lock state are not considered.
                if (enabledPasswordDomains.Contains(passwordType))
                {
                    returnVal = true;
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred ", _className, MethodName, null, null, e), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName, null, new ReturnValue { Type = "bool", Value = returnVal }), LogLevel.Info);
            return returnVal;
        }

        /// <summary>
        /// Returns whether the password level is valid or not.
        /// </summary>
        /// <param name="passwordType">The password level.</param>
        /// <returns>
        /// Returns whether the password level is valid or not.
        /// </returns>
        public bool IsValid(SecurityDomain passwordType)
        {
            string MethodName = "IsValid";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
            {
                new Argument { Name = "passwordType", Value =  passwordType, Type = "enum" },
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            // Starts false. An exception from either service query is logged and leaves it false
            // even if a new password is typed, because both queries run before hasPendingPassword
            // is reached.
            bool returnVal = false;
            try
            {
                var enabledPasswords = mlsFeatureService.ReadEnabledPassword();
                var lockedDomains = mlsFeatureService.GetLockedToolSecurityDomains();
                // True when the domain is enabled and not locked, or when a new password is typed
                // but not saved. Example: Master enabled and locked gives false, the same Master
                // with NewPassword set gives true, and Master not enabled with nothing typed gives
                // false.
                if ((enabledPasswords.Contains(passwordType) && !lockedDomains.Contains(passwordType)) || hasPendingPassword(passwordType))
                {
                    returnVal = true;
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred ", _className, MethodName, null, null, e), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName, null, new ReturnValue { Type = "bool", Value = returnVal }), LogLevel.Info);
            return returnVal;
        }


        /// <summary>
        /// Checks if the domain passed in contains a new password that hasn't been submitted
        /// </summary>
        /// <param name="domain">The target domain use to check for a pending password.</param>
        /// <returns>
        /// Returns if there is a pending password or not.
        /// </returns>
        public bool hasPendingPassword(SecurityDomain domain)
        {
            string MethodName = "hasPendingPassword";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
                {
                    new Argument { Name = "domain", Value = domain, Type = "enum" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            // Defaults to false, so any domain outside the four cases, such as Tool or None, never
            // has a pending password.
            bool returnVal = false;

            // Only NewPassword is tested, so a ConfirmPassword typed on its own does not count as
            // pending. Null and empty both count as nothing typed.
            switch (domain)
            {
                case SecurityDomain.Master:
                    if (!string.IsNullOrEmpty(this.MasterVM.NewPassword))
                    {
                        returnVal = true;
                    }
                    break;
                case SecurityDomain.Adjustment:
                    if (!string.IsNullOrEmpty(this.AdjustmentVM.NewPassword))
                    {
                        returnVal = true;
                    }
                    break;
                case SecurityDomain.Reset:
                    if (!string.IsNullOrEmpty(this.ResetVM.NewPassword))
                    {
                        returnVal = true;
                    }
                    break;
                case SecurityDomain.OEM:
                    if (!string.IsNullOrEmpty(this.OemVM.NewPassword))
                    {
                        returnVal = true;
                    }
                    break;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName, null, new ReturnValue { Type = "bool", Value = returnVal }), LogLevel.Info);
            return returnVal;
        }

        /// <summary>
        /// Returns whether the password level is disabled or not.
        /// </summary>
        /// <param name="passwordType">The password level.</param>
        /// <returns>
        /// Returns whether the password level is disabled or not.
        /// </returns>
        public bool IsDisabled(SecurityDomain passwordType)
        {
            string MethodName = "IsDisabled";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
            {
                new Argument { Name = "passwordType", Value =  passwordType, Type = "enum" },
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            // Starts false. If the service throws, the domain is reported neither as disabled here
            // nor as enabled by IsEnabled, because both methods return false in that case.
            bool returnVal = false;
            try
            {
                var enabledPasswordDomains = mlsFeatureService.ReadEnabledPassword();
                // Disabled means missing from the enabled list, the opposite of IsEnabled whenever
                // the query succeeds. GetLockStatus turns this into PasswordNotSet.
                if (!enabledPasswordDomains.Contains(passwordType))
                {
                    returnVal = true;
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred ", _className, MethodName, null, null, e), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName, null, new ReturnValue { Type = "bool", Value = returnVal }), LogLevel.Info);
            return returnVal;
        }

        /// <summary>
        /// Returns the access to password level.
        /// </summary>
        /// <param name="passwordType">The password level.</param>
        /// <returns>
        ///  Returns whether there is any access to password
        /// </returns>
        public bool AccessTo(SecurityDomain passwordType)
        {
            string MethodName = "AccessTo";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
            {
                new Argument { Name = "passwordType", Value =  passwordType, Type = "enum" },
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            // Stays false for any domain without a case, such as Undefined. This is the value the
            // Tool case receives from its AccessTo(SecurityDomain.Undefined) call.
            bool returnVal = false;
            try
            {
                // Access chains toward Master. Master needs no password or a valid one; Adjustment
                // needs its own validity or Master access; Reset needs its own validity or
                // Adjustment access; OEM and Tool need their own validity, or being disabled
                // together with Adjustment access. Each step recurses only toward Master, so the
                // chain ends within three levels.
                switch (passwordType)
                {
                    case SecurityDomain.Master:
                        if (this.IsDisabled(SecurityDomain.Master) || this.IsValid(SecurityDomain.Master))
                        {
                            returnVal = true;
                        }
                        break;
                    case SecurityDomain.Adjustment:
                        // Example: Master enabled and locked with nothing typed makes
                        // AccessTo(Master) false. If Adjustment is also locked,
                        // AccessTo(Adjustment) is false, but an enabled, unlocked Adjustment makes
                        // it true on its own.
                        if (this.IsValid(SecurityDomain.Adjustment) || this.AccessTo(SecurityDomain.Master))
                        {
                            returnVal = true;
                        }
                        break;
                    case SecurityDomain.Reset:
                        if (this.IsValid(SecurityDomain.Reset) || this.AccessTo(SecurityDomain.Adjustment))
                        {
                            returnVal = true;
                        }
                        break;
                    case SecurityDomain.OEM:
                        // While OEM has a password enabled, it cannot gain access through
                        // Adjustment; only its own validity counts. Example: OEM enabled and
                        // locked, Adjustment unlocked: IsValid(OEM) is false and IsDisabled(OEM)
                        // is false, so the result is false.
                        if (this.IsValid(SecurityDomain.OEM) || (this.IsDisabled(SecurityDomain.OEM) && this.AccessTo(SecurityDomain.Adjustment)))
                        {
                            returnVal = true;
                        }
                        break;
                    case SecurityDomain.Tool:
                        // AccessTo(SecurityDomain.Undefined) reaches the default branch and
                        // returns false. Tool is therefore decided by its own validity, or by
                        // being disabled together with Adjustment access.
                        if (this.AccessTo(SecurityDomain.Undefined) || this.IsValid(SecurityDomain.Tool) || (this.IsDisabled(SecurityDomain.Tool) && this.AccessTo(SecurityDomain.Adjustment)))
                        {
                            returnVal = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred ", _className, MethodName, null, null, exception), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName, null, new ReturnValue { Type = "bool", Value = returnVal }), LogLevel.Info);
            return returnVal;
        }

        /// <summary>
        /// Returns whether the password level is locked or not.
        /// </summary>
        /// <param name="password">The password level.</param>
        /// <returns>
        /// Returns whether the password level is locked or not.
        /// </returns>
        public bool IsLocked(SecurityDomain password)
        {
            string MethodName = "IsLocked";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
            {
                new Argument { Name = "password", Value =  password, Type = "enum" },
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            bool returnVal = false;

            // A domain is locked exactly when the service lists it among the locked domains. There
            // is no try/catch here, so a service exception propagates to the caller; GetLockStatus
            // and the synchronization methods do not catch it either.
            returnVal = this.mlsFeatureService.GetLockedToolSecurityDomains().Contains(password);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName, null, new ReturnValue { Type = "bool", Value = returnVal }), LogLevel.Info);
            return returnVal;
        }

        /// <summary>
        /// To check whether the select domain command can be executed
        /// </summary>
        /// <param name="parameter">The parameter will be used to determine the selected domain</param>
        /// <returns>Whether the CanExecute.</returns>
        public bool CanExecute_SelectDomainCommand(object parameter)
        {
            // Always true, so selecting a domain is never blocked. ExecuteSelectDomainCommand
            // itself ignores a null parameter.
            return true;
        }

        /// <summary>
        /// To check whether the Save changes command can be executed or not
        /// </summary>
        /// <param name="parameter">parameter</param>
        /// <returns>Whether the CanExecute.</returns>
        public bool CanExecute_SaveChangesCommand(object parameter)
        {
            // Enabled while any of the four domains has a non-empty NewPassword, not only the
            // domain being shown. ConfirmPassword is not considered.
            if (!string.IsNullOrEmpty(this.MasterVM.NewPassword) || !string.IsNullOrEmpty(this.AdjustmentVM.NewPassword) || !string.IsNullOrEmpty(this.ResetVM.NewPassword) || !string.IsNullOrEmpty(this.OemVM.NewPassword))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// To check whether Save All changes command can be executed or not
        /// </summary>
        /// <param name="parameter">parameter</param>
        /// <returns>Whether the CanExecute.</returns>
        public bool CanExecute_SaveAllChangesCommand(object parameter)
        {
            // Uses the same test as CanExecute_SaveChangesCommand.
            // HandlePendingPasswordChangesOnExit applies an equivalent Pending check before it
            // calls this command's Execute.
            if (!string.IsNullOrEmpty(this.MasterVM.NewPassword) || !string.IsNullOrEmpty(this.AdjustmentVM.NewPassword) || !string.IsNullOrEmpty(this.ResetVM.NewPassword) || !string.IsNullOrEmpty(this.OemVM.NewPassword))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Retrieving password  details from
        /// domain view model using previously selected domain
        /// </summary>
        private void GetNewConfirmPasswordDetailsOfLastSelectedDomain(ref string NewPassword, ref string ConfirmPAssword)
        {
            // Both outputs are reset to empty first. A previousDomainSelected outside the four
            // cases, such as None, therefore yields two empty strings, which validation treats as
            // nothing to check.
            NewPassword = "";
            ConfirmPAssword = "";
            switch (previousDomainSelected)
            {
                case SecurityDomain.Master:
                    NewPassword = this.MasterVM.NewPassword;
                    ConfirmPAssword = this.MasterVM.ConfirmPassword;
                    break;
                case SecurityDomain.Adjustment:
                    NewPassword = this.AdjustmentVM.NewPassword;
                    ConfirmPAssword = this.AdjustmentVM.ConfirmPassword;
                    break;
                case SecurityDomain.Reset:
                    NewPassword = this.ResetVM.NewPassword;
                    ConfirmPAssword = this.ResetVM.ConfirmPassword;
                    break;
                case SecurityDomain.OEM:
                    NewPassword = this.OemVM.NewPassword;
                    ConfirmPAssword = this.OemVM.ConfirmPassword;
                    break;
            }
        }

        /// <summary>
        /// To execute select domain command
        /// </summary>
        /// <param name="parameter">The parameter will be used to determine the selected domain</param>
        private void ExecuteSelectDomainCommand(object parameter)
        {
            string MethodName = "ExecuteSelectDomainCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
            {
                new Argument { Name = "parameter", Value =  parameter, Type = "object" },
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            // A null parameter does nothing except log. A non-null value that is not a
            // SecurityDomain still updates previousDomainSelected and runs the resets and
            // synchronization below against the current content.
            if (parameter != null)
            {

                // No password validation runs on this path, unlike a switch through ActiveItem,
                // which passes through OnActiveItemChanging first. The left domain's NewPassword
                // and ConfirmPassword stay as they were.
                previousDomainSelected = CurrentDomainSelected;
                if (parameter is SecurityDomain)
                {
                    switch ((SecurityDomain)parameter)
                    {
                        case SecurityDomain.Master:
                            CurrentDomainSelected = SecurityDomain.Master;
                            this.ContentVM = this.MasterVM;
                            break;
                        case SecurityDomain.Adjustment:
                            CurrentDomainSelected = SecurityDomain.Adjustment;
                            this.ContentVM = this.AdjustmentVM;
                            break;
                        case SecurityDomain.Reset:
                            CurrentDomainSelected = SecurityDomain.Reset;
                            this.ContentVM = this.ResetVM;
                            break;
                        case SecurityDomain.OEM:
                            CurrentDomainSelected = SecurityDomain.OEM;
                            this.ContentVM = this.OemVM;
                            break;
                    }
                }

                ((MasterDomainViewModel)this.ContentVM).IsUnlockPasswordVisible = false;
                ((MasterDomainViewModel)this.ContentVM).IsPasswordVisible = false;
                ((MasterDomainViewModel)this.ContentVM).NewPasswordInput = string.Empty;
                ((MasterDomainViewModel)this.ContentVM).ConfirmPasswordInput = string.Empty;

                // The steps after the switch mirror OnActiveItemChanged: clear the shown view
                // model's visibility flags and input fields, resynchronize every domain, then
                // clear the left domain's Password.
                SynchronizeViewModelsWithSecuritySettings();

                GetStatusDetailsOfLastSelectedDomain();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// This function sets the status of the last selected password to empty
        /// </summary>
        private void GetStatusDetailsOfLastSelectedDomain()
        {
            string MethodName = "GetStatusDetailsOfLastSelectedDomain";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName), LogLevel.Info);
            // Only the Password of the domain in previousDomainSelected is cleared; its
            // NewPassword and ConfirmPassword are untouched. For None, or any value outside the
            // four cases, nothing is cleared.
            switch (previousDomainSelected)
            {
                case SecurityDomain.Master:
                    this.MasterVM.Password = "";
                    break;
                case SecurityDomain.Adjustment:
                    this.AdjustmentVM.Password = "";
                    break;
                case SecurityDomain.Reset:
                    this.ResetVM.Password = "";
                    break;
                case SecurityDomain.OEM:
                    this.OemVM.Password = "";
                    break;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// This function validates the password string for a previously selected domain
        /// </summary>
        /// <returns>Returns a boolean based on when the password string is valid or not</returns>
        private bool ValidatePreviouslySelectedDomainPasswordString()
        {
            string NewPassword = "";
            string ConfirmPAssword = "";
            string MethodName = "ValidatePreviouslySelectedDomainPasswordString";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName), LogLevel.Info);
            // The inputs come from previousDomainSelected, so every caller sets that field first.
            // The tab change sets it to the domain being left, and both save commands set it to
            // the current domain.
            GetNewConfirmPasswordDetailsOfLastSelectedDomain(ref NewPassword, ref ConfirmPAssword);
            bool returnVal = false;
            try
            {
                if (previousDomainSelected != SecurityDomain.None)
                {
                    // Starts false and becomes true only when the format, lowercase and
                    // blocked-value checks below all pass.
                    var alphaNumericPasswordValidation = false;

                    // The format checks run only when both fields hold text. Exactly one filled
                    // field is handled by the mismatch branch further down, and two empty fields
                    // pass.
                    if (!string.IsNullOrEmpty(NewPassword) && !string.IsNullOrEmpty(ConfirmPAssword))
                    {
                        // Example: "AB12CD" is six characters, all letters or digits, with no
                        // lowercase, so it passes. "ab12cd" fails on lowercase, "AB12-D" on the
                        // hyphen and "AB12C" on length. char.IsLetterOrDigit and char.IsLower
                        // follow Unicode categories, so non-ASCII letters are tested the same way.
                        bool isValidPasswordFormat = NewPassword.All(char.IsLetterOrDigit) && NewPassword.Length == 6;
                        bool hasLowercase = NewPassword.Any(char.IsLower);

                        if (isValidPasswordFormat)
                        {
                            // The two exact values "000000" and "123456" are refused even though
                            // their format is correct. Any lowercase letter is refused as well.
                            if (NewPassword.Equals("000000") || NewPassword.Equals("123456") || hasLowercase)
                            {
                                alphaNumericPasswordValidation = false;
                            }
                            else
                            {
                                alphaNumericPasswordValidation = true;
                            }
                        }
                        else
                        {
                            alphaNumericPasswordValidation = false;
                        }

                        if (alphaNumericPasswordValidation)
                        {
                            // string.Equals is ordinal and case-sensitive, so the confirmation
                            // must match character for character. Only a match marks the domain
                            // Pending and returns true.
                            if (NewPassword.Equals(ConfirmPAssword))
                            {
                                // UpdateDomainStatusToPending marks currentDomainSelected, not
                                // previousDomainSelected. Every caller sets previousDomainSelected
                                // from the current domain just before calling here, so both name
                                // the same domain.
                                UpdateDomainStatusToPending();
                                returnVal = true;
                            }
                            else
                            {
                                // On a mismatch an error dialog is shown and returnVal stays
                                // false. Unlike the one-field branch below, both typed values are
                                // kept.
                                string ErrorMessage = string.Empty;
                                ErrorMessage = System.Convert.ToString(Application.Current.Resources["MLS_NEW_CONFIRM_PASSWORD"]);
                                ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(ErrorMessage, MessageType.Error, ResultSelectionOptions.OverrideClose, DialogResult.Cancel);
                                dialogContext.DialogTitle = Application.Current.Resources["PWD_MISMATCH_ERR"].ToString();
                                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                                dialogContext.ErrorCode = (int)MLSErrorCodes.Password_Mismatch;
                                // The activity logger records the category "Settings", the message
                                // shown and the numeric error code. Each error branch in this
                                // method logs the same way.
                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Settings", ErrorMessage, $"{dialogContext.ErrorCode}");
                                ZenvivanDialogService dialogSevice = new ZenvivanDialogService();
                                dialogSevice.CreateDialog(dialogContext).ShowDialog();
                            }
                        }
                        else
                        {
                            // A format failure shows the invalid-password dialog with the
                            // Invalid_Password_Pattern code. returnVal stays false and the typed
                            // values are kept.
                            alphaNumericPasswordValidation = false;
                            string ErrorMessage = string.Empty;
                            ErrorMessage = System.Convert.ToString(Application.Current.Resources["MLS_INVALID_PASSWORD_MSG"]);
                            ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(ErrorMessage, MessageType.Error, ResultSelectionOptions.OverrideClose, DialogResult.Cancel);
                            dialogContext.DialogTitle = Application.Current.Resources["INVALIDPASS"].ToString();
                            dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                            dialogContext.ErrorCode = (int)MLSErrorCodes.Invalid_Password_Pattern;
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Settings", ErrorMessage, $"{dialogContext.ErrorCode}");
                            ZenvivanDialogService dialogSevice = new ZenvivanDialogService();
                            dialogSevice.CreateDialog(dialogContext).ShowDialog();
                        }
                    }
                    else if ((!string.IsNullOrEmpty(NewPassword) && string.IsNullOrEmpty(ConfirmPAssword)) ||
                        string.IsNullOrEmpty(NewPassword) && !string.IsNullOrEmpty(ConfirmPAssword))
                    {
                        // Exactly one of the two fields holds text. The mismatch dialog is shown,
                        // then both fields are cleared on contentVM. During a tab change that is
                        // still the view model of the tab being left, because only
                        // OnActiveItemChanged replaces it.
                        string ErrorMessage = string.Empty;
                        ErrorMessage = System.Convert.ToString(Application.Current.Resources["MLS_NEW_CONFIRM_PASSWORD"]);
                        ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(ErrorMessage, MessageType.Error, ResultSelectionOptions.OverrideClose, DialogResult.Cancel);
                        dialogContext.DialogTitle = Application.Current.Resources["PWD_MISMATCH_ERR"].ToString();
                        dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        dialogContext.ErrorCode = (int)MLSErrorCodes.Password_Mismatch;
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Settings", ErrorMessage, $"{dialogContext.ErrorCode}");
                        ZenvivanDialogService dialogSevice = new ZenvivanDialogService();
                        dialogSevice.CreateDialog(dialogContext).ShowDialog();
                        ((MasterDomainViewModel)this.contentVM).NewPassword = string.Empty;
                        ((MasterDomainViewModel)this.contentVM).ConfirmPassword = string.Empty;
                    }
                    else
                    {
                        // Both fields are empty, so there is nothing to validate for this domain
                        // and the check passes without marking anything Pending.
                        returnVal = true;
                    }
                }
                else
                {
                    returnVal = true;
                }
            }
            catch (Exception e)
            {
                // returnVal is set to true only after UpdateDomainStatusToPending returns, so an
                // exception anywhere in the checks, dialogs or status update yields false.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred ",  _className, MethodName, null, null, e), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName, null, new ReturnValue { Type = "bool", Value = returnVal }), LogLevel.Info);
            return returnVal;
        }

        /// <summary>
        /// To execute save changes command
        /// </summary>
        /// <param name="parameter">parameter</param>
        private async void ExecuteSaveChangesCommand(object parameter)
        {
            string MethodName = "ExecuteSaveChangesCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
            {
                new Argument { Name = "parameter", Value =  parameter, Type = "object" },
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            // Points validation at the domain being shown; only that domain's input is validated
            // here.
            previousDomainSelected = this.currentDomainSelected;
            if (ValidatePreviouslySelectedDomainPasswordString())
            {
                // successCount and failedDomains are written by the background task below and read
                // only after await dialogTask has completed.
                int successCount = 0;
                List<SecurityDomain> failedDomains = new List<SecurityDomain>();
                // With no typed password at all, the save work is skipped and successCount stays
                // 0, which leads to the information dialog further down.
                if (!string.IsNullOrEmpty(this.MasterVM.NewPassword) || !string.IsNullOrEmpty(this.AdjustmentVM.NewPassword) || !string.IsNullOrEmpty(this.ResetVM.NewPassword) || !string.IsNullOrEmpty(this.OemVM.NewPassword))
                {
                    string PromptMessage = Application.Current.Resources["APPLYING_SETTINGS_MSG"].ToString();
                    ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(PromptMessage, MessageType.Information, ResultSelectionOptions.None, DialogResult.None);
                    // An indeterminate progress dialog is built with no selectable result. Its
                    // Result is set in the task's finally block when the save work ends, whether
                    // it succeeds or throws.
                    dialogContext.ShowProgress = true;
                    dialogContext.IsProgressIndeterminate = true;
                    // Repeats the constructor's lookup when _dialogService is null: a registered
                    // IDialogService first, otherwise a new ZenvivanDialogService.
                    if (_dialogService == null)
                    {
                        IDialogService _idialogService;
                        if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out _idialogService, ""))
                        {
                            _dialogService = _idialogService;
                        }
                        else
                        {
                            _dialogService = new ZenvivanDialogService();
                        }
                    }
                    // The dialog object is created before the work starts. Task.Run then performs
                    // the service calls off the calling thread, and dialog.ShowDialog is called
                    // only after the task has been started.
                    var dialog = _dialogService.CreateDialog(dialogContext);
                    var dialogTask = System.Threading.Tasks.Task.Run(async () =>
                    {
                        try
                        {
                            // Only the domain being shown is saved. If its NewPassword is empty,
                            // no service call is made and neither counter changes, so successCount
                            // stays 0.
                            switch (this.currentDomainSelected)
                            {
                                case SecurityDomain.Master:
                                    if(!string.IsNullOrEmpty(this.MasterVM.NewPassword))
                                    {
                                        // SetUserPassword receives the domain as its integer enum
                                        // value, together with the typed NewPassword. Its awaited
                                        // boolean result decides between adding the domain to
                                        // failedDomains and incrementing successCount.
                                        var value = await this.mlsFeatureService.SetUserPassword((int)SecurityDomain.Master, this.MasterVM.NewPassword);
                                        if (value == false)
                                        {
                                            failedDomains.Add(SecurityDomain.Master);
                                        }
                                        else
                                        {
                                            successCount++;
                                        }
                                        // The typed fields are cleared whether the service
                                        // reported success or failure. The clearing goes through
                                        // TryInvokeActiveDispatcher because this code runs inside
                                        // Task.Run.
                                        this.TryInvokeActiveDispatcher(() =>
                                        {
                                            //Resetting Unsaved Password Fields
                                            this.MasterVM.NewPassword = String.Empty;
                                            this.MasterVM.ConfirmPassword = String.Empty;
                                        });
                                    }
                                    break;
                                case SecurityDomain.Adjustment:
                                    if (!string.IsNullOrEmpty(this.AdjustmentVM.NewPassword))
                                    {
                                        var value = await this.mlsFeatureService.SetUserPassword((int)SecurityDomain.Adjustment, this.AdjustmentVM.NewPassword);
                                        if (value == false)
                                        {
                                            failedDomains.Add(SecurityDomain.Adjustment);
                                        }
                                        else
                                        {
                                            successCount++;
                                        }
                                        this.TryInvokeActiveDispatcher(() =>
                                        {
                                            //Resetting Unsaved Password Fields
                                            this.AdjustmentVM.NewPassword = String.Empty;
                                            this.AdjustmentVM.ConfirmPassword = String.Empty;
                                        });
                                    }
                                    break;
                                case SecurityDomain.OEM:
                                    if (!string.IsNullOrEmpty(this.OemVM.NewPassword))
                                    {
                                        var value = await this.mlsFeatureService.SetUserPassword((int)SecurityDomain.OEM, this.OemVM.NewPassword);
                                        if (value == false)
                                        {
                                            failedDomains.Add(SecurityDomain.OEM);
                                        }
                                        else
                                        {
                                            successCount++;
                                        }
                                        this.TryInvokeActiveDispatcher(() =>
                                        {
                                            //Resetting Unsaved Password Fields
                                            this.OemVM.NewPassword = String.Empty;
                                            this.OemVM.ConfirmPassword = String.Empty;
                                        });
                                    }
                                    break;
                                case SecurityDomain.Reset:
                                    if (!string.IsNullOrEmpty(this.ResetVM.NewPassword))
                                    {
                                        var value = await this.mlsFeatureService.SetUserPassword((int)SecurityDomain.Reset, this.ResetVM.NewPassword);
                                        if (value == false)
                                        {
                                            failedDomains.Add(SecurityDomain.Reset);
                                        }
                                        else
                                        {
                                            successCount++;
                                        }
                                        this.TryInvokeActiveDispatcher(() =>
                                        {
                                            //Resetting Unsaved Password Fields
                                            this.ResetVM.NewPassword = String.Empty;
                                            this.ResetVM.ConfirmPassword = String.Empty;
                                        });
                                    }
                                    break;
                            }
                        }
                        finally
                        {
                            // Runs both on success and on an exception, so the progress dialog's
                            // Result is always set to Cancel when the work ends.
                            dialogContext.Result = DialogResult.Cancel;
                        }
                        return true;
                    });
                    dialog.ShowDialog();
                    // Awaiting the task after ShowDialog makes any exception thrown inside it
                    // propagate here, and ensures the counters are final before they are read.
                    await dialogTask;
                }
                // At most one domain is saved here, so successCount is 0 or 1. ShowKeyCycle is
                // awaited only after a successful save, before the result dialog.
                if (successCount > 0)
                {
                    await this.mlsFeatureService.ShowKeyCycle();
                    if (failedDomains.Count <= 0)
                    {
                        InformationDialogViewModel informationDialog = new InformationDialogViewModel(Convert.ToString(""), MessageType.Information, DialogResult.None);
                        informationDialog.DialogTitle = Application.Current.Resources["PWD_CHANGE_SUCCESS_TITLE"].ToString();
                        informationDialog.Message = Application.Current.Resources["PWD_CHANGE_SUCCESS"].ToString();
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Settings", informationDialog.Message);
                        ZenvivanDialogService dialogSevice = new ZenvivanDialogService();
                        dialogSevice.CreateDialog(informationDialog).ShowDialog();
                    }
                    else
                    {
                        // The failure text is the header resource, then each failed domain's enum
                        // name on its own line, then a blank line and the support resource.
                        // Example: failures for Reset and OEM give the header, Reset, OEM, a blank
                        // line, then the support text.
                        string errMsg = System.Convert.ToString(Application.Current.Resources["ONE_OR_MORE_PWD_FAILED_TO_SET"]);
                        errMsg = errMsg + System.Environment.NewLine;
                        foreach (var domain in failedDomains)
                        {
                            errMsg = errMsg + domain.ToString();
                            errMsg = errMsg + System.Environment.NewLine;
                        }
                        errMsg = errMsg + System.Environment.NewLine;
                        errMsg = errMsg + System.Convert.ToString(Application.Current.Resources["PLEASE_CONTACT_SUPPORT"]);
                        ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(errMsg, MessageType.Error, ResultSelectionOptions.OverrideClose, DialogResult.Cancel);
                        dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                        dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        dialogContext.ErrorCode = (int)MLSErrorCodes.Error_Saving_One_Or_More_Passwords;
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Settings", errMsg, $"{dialogContext.ErrorCode}");
                        ZenvivanDialogService dialogSevice = new ZenvivanDialogService();
                        dialogSevice.CreateDialog(dialogContext).ShowDialog();
                    }
                }
                else
                {
                    // Reached when no save succeeded, either because the service call returned
                    // false or because no password was sent. The message comes from
                    // FUNC_NOT_SUPPORTED_BY_SCM under the success title resource.
                    InformationDialogViewModel informationDialog = new InformationDialogViewModel(Convert.ToString(""), MessageType.Information, DialogResult.None);
                    informationDialog.DialogTitle = Application.Current.Resources["PWD_CHANGE_SUCCESS_TITLE"].ToString();
                    informationDialog.Message = Application.Current.Resources["FUNC_NOT_SUPPORTED_BY_SCM"].ToString();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Settings", informationDialog.Message);
                    ZenvivanDialogService dialogSevice = new ZenvivanDialogService();
                    dialogSevice.CreateDialog(informationDialog).ShowDialog();
                }
                // After any save outcome, the status entries and then all panel states are
                // recomputed from the service.
                RefreshSupportedAndEnabledPasswordDomainList();
                SynchronizeViewModelsWithSecuritySettings();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// To execute save all changes command
        /// </summary>
        /// <param name="parameter">parameter</param>
        private async void ExecuteSaveAllChangesCommand(object parameter)
        {
            string MethodName = "ExecuteSaveAllChangesCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
            {
                new Argument { Name = "parameter", Value =  parameter, Type = "object" },
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            // Only the current domain's input is validated before saving; passwords typed on other
            // tabs are sent as they stand.
            previousDomainSelected = this.currentDomainSelected;
            if (ValidatePreviouslySelectedDomainPasswordString())
            {
                int successCount = 0;
                List<SecurityDomain> failedDomains = new List<SecurityDomain>();
                if (!string.IsNullOrEmpty(this.MasterVM.NewPassword) || !string.IsNullOrEmpty(this.AdjustmentVM.NewPassword) || !string.IsNullOrEmpty(this.ResetVM.NewPassword) || !string.IsNullOrEmpty(this.OemVM.NewPassword))
                {
                    string PromptMessage = Application.Current.Resources["APPLYING_SETTINGS_MSG"].ToString();
                    ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(PromptMessage, MessageType.Information, ResultSelectionOptions.None, DialogResult.None);
                    dialogContext.ShowProgress = true;
                    dialogContext.IsProgressIndeterminate = true;
                    if (_dialogService == null)
                    {
                        IDialogService _idialogService;
                        if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out _idialogService, ""))
                        {
                            _dialogService = _idialogService;
                        }
                        else
                        {
                            _dialogService = new ZenvivanDialogService();
                        }
                    }
                    var dialog = _dialogService.CreateDialog(dialogContext);
                    // The four domains are saved one after another in the fixed order Master,
                    // Adjustment, Reset, OEM. A failure is recorded and does not stop the later
                    // domains.
                    var dialogTask = System.Threading.Tasks.Task.Run(async () =>
                    {
                        try
                        {
                            // Each domain is sent only if its NewPassword is non-empty at the
                            // moment the task reaches it.
                            if (!string.IsNullOrEmpty(this.MasterVM.NewPassword))
                            {
                                var value = await this.mlsFeatureService.SetUserPassword((int)SecurityDomain.Master, this.MasterVM.NewPassword);
                                if (value == false)
                                {
                                    failedDomains.Add(SecurityDomain.Master);
                                }
                                else
                                {
                                    successCount++;
                                }
                                // Clearing goes through TryInvokeActiveDispatcher because this
                                // runs inside Task.Run. It happens after the awaited call,
                                // whatever its result.
                                this.TryInvokeActiveDispatcher(() =>
                                {
                                    //Resetting Unsaved Password Fields
                                    this.MasterVM.NewPassword = String.Empty;
                                    this.MasterVM.ConfirmPassword = String.Empty;
                                });
                            }

                            if (!string.IsNullOrEmpty(this.AdjustmentVM.NewPassword))
                            {
                                var value = await this.mlsFeatureService.SetUserPassword((int)SecurityDomain.Adjustment, this.AdjustmentVM.NewPassword);
                                if (value == false)
                                {
                                    failedDomains.Add(SecurityDomain.Adjustment);
                                }
                                else
                                {
                                    successCount++;
                                }
                                this.TryInvokeActiveDispatcher(() =>
                                {
                                    //Resetting Unsaved Password Fields
                                    this.AdjustmentVM.NewPassword = String.Empty;
                                    this.AdjustmentVM.ConfirmPassword = String.Empty;
                                });
                            }

                            if (!string.IsNullOrEmpty(this.ResetVM.NewPassword))
                            {
                                var value = await this.mlsFeatureService.SetUserPassword((int)SecurityDomain.Reset, this.ResetVM.NewPassword);
                                if (value == false)
                                {
                                    failedDomains.Add(SecurityDomain.Reset);
                                }
                                else
                                {
                                    successCount++;
                                }
                                this.TryInvokeActiveDispatcher(() =>
                                {
                                    //Resetting Unsaved Password Fields
                                    this.ResetVM.NewPassword = String.Empty;
                                    this.ResetVM.ConfirmPassword = String.Empty;
                                });
                            }

                            if (!string.IsNullOrEmpty(this.OemVM.NewPassword))
                            {
                                var value = await this.mlsFeatureService.SetUserPassword((int)SecurityDomain.OEM, this.OemVM.NewPassword);
                                if (value == false)
                                {
                                    failedDomains.Add(SecurityDomain.OEM);
                                }
                                else
                                {
                                    successCount++;
                                }
                                this.TryInvokeActiveDispatcher(() =>
                                {
                                    //Resetting Unsaved Password Fields
                                    this.OemVM.NewPassword = String.Empty;
                                    this.OemVM.ConfirmPassword = String.Empty;
                                });
                            }

                        }
                        finally
                        {
                            // Sets the progress dialog's result whether the sequence finished or
                            // threw.
                            dialogContext.Result = DialogResult.Cancel;
                        }
                        return true;
                    });
                    dialog.ShowDialog();
                    // Awaiting after ShowDialog makes any task exception propagate here, and
                    // leaves successCount and failedDomains final before they are read.
                    await dialogTask;
                }
                // Example: Master saved, Adjustment failed, Reset and OEM empty gives successCount
                // 1 and failedDomains [Adjustment], so ShowKeyCycle is awaited and the failure
                // dialog lists Adjustment. If every attempt fails, successCount is 0 and the
                // information dialog below is shown instead.
                if (successCount > 0)
                {
                    await this.mlsFeatureService.ShowKeyCycle();
                    if (failedDomains.Count <= 0)
                    {
                        InformationDialogViewModel informationDialog = new InformationDialogViewModel(Convert.ToString(""), MessageType.Information, DialogResult.None);
                        informationDialog.DialogTitle = Application.Current.Resources["PWD_CHANGE_SUCCESS_TITLE"].ToString();
                        informationDialog.Message = Application.Current.Resources["PWD_CHANGE_SUCCESS"].ToString();
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Settings", informationDialog.Message);
                        ZenvivanDialogService dialogSevice = new ZenvivanDialogService();
                        dialogSevice.CreateDialog(informationDialog).ShowDialog();
                    }
                    else
                    {
                        // The text is the header, one failed domain name per line, a blank line,
                        // then the support text. The error code Error_Saving_One_Or_More_Passwords
                        // is logged with it.
                        string errMsg = System.Convert.ToString(Application.Current.Resources["ONE_OR_MORE_PWD_FAILED_TO_SET"]);
                        errMsg = errMsg + System.Environment.NewLine;
                        foreach (var domain in failedDomains)
                        {
                            errMsg = errMsg + domain.ToString();
                            errMsg = errMsg + System.Environment.NewLine;
                        }
                        errMsg = errMsg + System.Environment.NewLine;
                        errMsg = errMsg + System.Convert.ToString(Application.Current.Resources["PLEASE_CONTACT_SUPPORT"]);
                        ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(errMsg, MessageType.Error, ResultSelectionOptions.OverrideClose, DialogResult.Cancel);
                        dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                        dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        dialogContext.ErrorCode = (int)MLSErrorCodes.Error_Saving_One_Or_More_Passwords;
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Settings", errMsg, $"{dialogContext.ErrorCode}");
                        ZenvivanDialogService dialogSevice = new ZenvivanDialogService();
                        dialogSevice.CreateDialog(dialogContext).ShowDialog();
                    }
                }
                else
                {
                    // Shown when nothing was saved successfully, either because every call
                    // returned false or because no domain had a typed password.
                    InformationDialogViewModel informationDialog = new InformationDialogViewModel(Convert.ToString(""), MessageType.Information, DialogResult.None);
                    informationDialog.DialogTitle = Application.Current.Resources["PWD_CHANGE_SUCCESS_TITLE"].ToString();
                    informationDialog.Message = Application.Current.Resources["FUNC_NOT_SUPPORTED_BY_SCM"].ToString();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("Settings", informationDialog.Message);
                    ZenvivanDialogService dialogSevice = new ZenvivanDialogService();
                    dialogSevice.CreateDialog(informationDialog).ShowDialog();
                }
                // Statuses and panel states are rebuilt from the service once the save attempt is
                // over.
                RefreshSupportedAndEnabledPasswordDomainList();
                SynchronizeViewModelsWithSecuritySettings();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// The function sets the status of SecurityDomain.
        /// </summary>
        /// <param name="domainLockStatus">The SecurityDomain that is to be set</param>
        private void SetDomainStatus(DomainLockStatus domainLockStatus)
        {
            string MethodName = "SetDomainStatus";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> Arguments = new List<Argument>
            {
                new Argument { Name = "domainLockStatus", Value =  domainLockStatus, Type = "DomainLockStatus" },
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName, Arguments), LogLevel.Info);
            }
            // Copies the entry's status into the matching one of the four status properties. Any
            // other domain is ignored, so an entry for Tool or None changes nothing.
            switch (domainLockStatus.SecurityDomain)
            {
                case SecurityDomain.Master:
                    this.MasterDomainStatus = domainLockStatus.LockStatus;
                    break;
                case SecurityDomain.Adjustment:
                    this.AdjustmentDomainStatus = domainLockStatus.LockStatus;
                    break;
                case SecurityDomain.Reset:
                    this.ResetDomainStatus = domainLockStatus.LockStatus;
                    break;
                case SecurityDomain.OEM:
                    this.OEMDomainStatus = domainLockStatus.LockStatus;
                    break;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// This function updates domain collection status to pending
        /// </summary>
        public void UpdateDomainStatusToPending()
        {
            string MethodName = "UpdateDomainStatusToPending";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName), LogLevel.Info);
            // The new entry targets currentDomainSelected and is used only when no entry for that
            // domain exists yet.
            DomainLockStatus data = new DomainLockStatus();
            data.SecurityDomain = this.currentDomainSelected;
            data.LockStatus = LockStatus.Pending;
            int index = -1;
            // IndexOf over FirstOrDefault finds the existing entry's position, or -1 when none
            // exists. An existing entry is changed in place, which raises no CollectionChanged; a
            // missing one is appended, which does.
            index = this.DomainListWithLockStatus.IndexOf(this.DomainListWithLockStatus.FirstOrDefault(x => x.SecurityDomain == this.currentDomainSelected));
            if (index >= 0)
            {
                this.DomainListWithLockStatus[index].LockStatus = LockStatus.Pending;
            }
            else
            {
                this.DomainListWithLockStatus.Add(data);
            }

            // Every entry, not only the changed one, is copied into the four status properties, so
            // each property again matches its entry.
            foreach (var item in this.DomainListWithLockStatus)
            {
                this.SetDomainStatus(item);
            }

            // The tab items are then recomputed from live GetLockStatus calls. For the domain just
            // validated this yields Pending, because its NewPassword is non-empty.
            UpdateItemsLockStatusFromDomainCollection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// Sets the Master view model's lock button, status text and panel flags from live service
        /// state. Unlike the Adjustment, Reset and OEM blocks, its password-panel flags are written
        /// on every call, whatever domain is current.
        /// </summary>
        public void SynchronizeMasterDomainViewModelsWithSecuritySettings()
        {
            string MethodName = "SynchronizeMasterDomainViewModelsWithSecuritySettings";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName), LogLevel.Info);

            // Defaults are set first: lock/unlock panel on, button text BUTTON_LOCK, status-panel
            // password entry off. The branches below override them.
            this.MasterVM.LockUnlockPanelState = true;
            this.MasterVM.LockUnlockButtonText = System.Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
            this.MasterVM.StatusPanelPasswordEnable = false;
            // Computed once and reused by both branches below; Pending means Master's NewPassword
            // is non-empty.
            LockStatus lockStatus = this.GetLockStatus(SecurityDomain.Master);

            // With a Master password enabled, the panel shows LOCKED, with the unlock button text
            // and the status password entry, or else UNLOCKED. A pending new password replaces
            // either text with PENDING.
            if (!this.IsDisabled(SecurityDomain.Master))
            {
                this.MasterVM.LockUnlockPanelState = true;
                ((ViewModel)this.MasterVM).IsEnabled = true;
                if (this.IsLocked(SecurityDomain.Master))
                {
                    this.MasterVM.LockUnlockButtonText = System.Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
                    this.MasterVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["LOCKED"]);
                    this.MasterVM.StatusPanelPasswordEnable = true;
                    this.MasterVM.IsDisablePasswordBtnEnabled = false;
                }
                else
                {
                    this.MasterVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["UNLOCKED"]);
                }
                if (lockStatus == LockStatus.Pending)
                {
                    this.MasterVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["PENDING"]);
                }
            }
            else
            {
                // With no Master password, lock/unlock is unavailable and the text is PENDING if a
                // new password is typed, otherwise NO_PASSWORD_SET. Example: Master missing from
                // the enabled list with nothing typed gives panel state false and the text
                // NO_PASSWORD_SET.
                this.MasterVM.LockUnlockPanelState = false;
                if (lockStatus == LockStatus.Pending)
                {
                    this.MasterVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["PENDING"]);
                }
                else
                {
                    this.MasterVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["NO_PASSWORD_SET"]);
                }

            }
            // Master shows neither message panel. The flags are cleared only when Master is the
            // current domain.
            if (CurrentDomainSelected == SecurityDomain.Master)
            {
                DisplayMessagePanel = false;
                DisplayTopMessagePanel = false;
            }
            // AccessTo(Master) is true when Master has no password or a valid one, so the panel is
            // enabled in either case. The disable-password button is further limited to a Master
            // that has a password enabled.
            if (this.AccessTo(SecurityDomain.Master))
            {
                this.MasterVM.IsPasswordPanelEnabled = true;
                this.IsPasswordSettingsPanelEnabled = true;
                this.MasterVM.IsDisablePasswordBtnEnabled = true;
                if (this.IsDisabled(SecurityDomain.Master))
                {
                    this.MasterVM.IsDisablePasswordBtnEnabled = false;
                }
            }
            else
            {
                this.MasterVM.IsPasswordPanelEnabled = false;
                this.IsPasswordSettingsPanelEnabled = false;
                this.MasterVM.IsDisablePasswordBtnEnabled = false;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// Follows the Master pattern for Adjustment, but the lock/unlock panel state starts off,
        /// and the message and password-panel flags are written only while Adjustment is the
        /// current domain.
        /// </summary>
        public void SynchronizeAdjustmentViewModelsWithSecuritySettings()
        {
            string MethodName = "SynchronizeAdjustmentViewModelsWithSecuritySettings";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName), LogLevel.Info);

            AdjustmentVM.LockUnlockButtonText = System.Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
            AdjustmentVM.StatusPanelPasswordEnable = false;
            AdjustmentVM.LockUnlockPanelState = false;
            // Pending here means Adjustment's NewPassword is non-empty. It overrides the LOCKED or
            // UNLOCKED text set below.
            LockStatus lockStatus = this.GetLockStatus(SecurityDomain.Adjustment);

            if (!this.IsDisabled(SecurityDomain.Adjustment))
            {
                AdjustmentVM.LockUnlockPanelState = true;
                ((ViewModel)AdjustmentVM).IsEnabled = true;
                if (this.IsLocked(SecurityDomain.Adjustment))
                {
                    AdjustmentVM.LockUnlockButtonText = System.Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
                    AdjustmentVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["LOCKED"]);
                    AdjustmentVM.StatusPanelPasswordEnable = true;
                    AdjustmentVM.IsDisablePasswordBtnEnabled = false;
                }
                else
                {
                    AdjustmentVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["UNLOCKED"]);
                    AdjustmentVM.IsDisablePasswordBtnEnabled = true;
                }

                if (lockStatus == LockStatus.Pending)
                {
                    AdjustmentVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["PENDING"]);
                }
            }
            else
            {
                AdjustmentVM.LockUnlockPanelState = false;
                if (lockStatus == LockStatus.Pending)
                {
                    AdjustmentVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["PENDING"]);
                }
                else
                {
                    AdjustmentVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["NO_PASSWORD_SET"]);
                }
            }

            // The flags below apply only to the Adjustment tab while it is shown, so they are left
            // alone when another domain is current.
            if (CurrentDomainSelected == SecurityDomain.Adjustment)
            {
                // The top message appears when Master has no enabled password, and the lower
                // message when Master is locked. The lower one is not cleared in this block.
                if (this.IsDisabled(SecurityDomain.Master) && CurrentDomainSelected == SecurityDomain.Adjustment)
                {
                    DisplayTopMessagePanel = true;
                }
                else
                {
                    DisplayTopMessagePanel = false;
                }

                if (this.IsLocked(SecurityDomain.Master) && CurrentDomainSelected == SecurityDomain.Adjustment)
                {
                    DisplayMessagePanel = true;
                }

                // Needs both access to Adjustment and a valid Master. Example: Master not enabled
                // with nothing typed makes AccessTo(Adjustment) true through Master, but
                // IsValid(Master) is false, so the panel stays disabled while the top message is
                // shown.
                if (this.AccessTo(SecurityDomain.Adjustment) && this.IsValid(SecurityDomain.Master))
                {
                    AdjustmentVM.IsPasswordPanelEnabled = true;
                    IsPasswordSettingsPanelEnabled = true;
                    AdjustmentVM.IsDisablePasswordBtnEnabled = true;
                    if (this.IsDisabled(SecurityDomain.Adjustment))
                    {
                        AdjustmentVM.IsDisablePasswordBtnEnabled = false;
                    }
                }
                else
                {
                    AdjustmentVM.IsPasswordPanelEnabled = false;
                    IsPasswordSettingsPanelEnabled = false;
                    AdjustmentVM.IsDisablePasswordBtnEnabled = false;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// Reset follows the Adjustment pattern, with Master's state driving the message panels.
        /// </summary>
        public void SynchronizeResettViewModelsWithSecuritySettings()
        {
            string MethodName = "SynchronizeResettViewModelsWithSecuritySettings";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName), LogLevel.Info);

            ResetVM.LockUnlockButtonText = System.Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
            ResetVM.StatusPanelPasswordEnable = false;
            ResetVM.LockUnlockPanelState = false;
            LockStatus lockStatus = this.GetLockStatus(SecurityDomain.Reset);

            if (!this.IsDisabled(SecurityDomain.Reset))
            {
                ResetVM.LockUnlockPanelState = true;
                ((ViewModel)ResetVM).IsEnabled = true;
                if (this.IsLocked(SecurityDomain.Reset))
                {
                    ResetVM.LockUnlockButtonText = System.Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
                    ResetVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["LOCKED"]);
                    ResetVM.StatusPanelPasswordEnable = true;
                    ResetVM.IsDisablePasswordBtnEnabled = false;
                }
                else
                {
                    ResetVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["UNLOCKED"]);
                    ResetVM.IsDisablePasswordBtnEnabled = true;
                }

                if (lockStatus == LockStatus.Pending)
                {
                    ResetVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["PENDING"]);
                }
            }
            else
            {
                ResetVM.LockUnlockPanelState = false;
                if (lockStatus == LockStatus.Pending)
                {
                    ResetVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["PENDING"]);
                }
                else
                {
                    ResetVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["NO_PASSWORD_SET"]);
                }
            }
            // The Reset password panel is switched off on every call and turned back on only in
            // the block below, when Reset is current and access allows it.
            ResetVM.IsPasswordPanelEnabled = false;

            if (CurrentDomainSelected == SecurityDomain.Reset)
            {
                if (this.IsDisabled(SecurityDomain.Master) && CurrentDomainSelected == SecurityDomain.Reset)
                {
                    DisplayTopMessagePanel = true;
                }
                else
                {
                    DisplayTopMessagePanel = false;
                }

                if (this.IsLocked(SecurityDomain.Master) && CurrentDomainSelected == SecurityDomain.Reset)
                {
                    DisplayMessagePanel = true;
                }

                // Example: Master enabled and unlocked makes IsValid(Master) true and
                // AccessTo(Reset) true through the chain, so the panel and the disable button are
                // enabled. The button is switched off again if Reset itself has no password.
                if (this.AccessTo(SecurityDomain.Reset) && this.IsValid(SecurityDomain.Master))
                {
                    ResetVM.IsPasswordPanelEnabled = true;
                    IsPasswordSettingsPanelEnabled = true;
                    ResetVM.IsDisablePasswordBtnEnabled = true;
                    if (this.IsDisabled(SecurityDomain.Reset))
                    {
                        ResetVM.IsDisablePasswordBtnEnabled = false;
                    }
                }
                else
                {
                    ResetVM.IsPasswordPanelEnabled = false;
                    IsPasswordSettingsPanelEnabled = false;
                    ResetVM.IsDisablePasswordBtnEnabled = false;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }

        /// <summary>
        /// This function initialized the properties of all the domain panels
        /// </summary>
        public void SynchronizeViewModelsWithSecuritySettings()
        {
            string MethodName = "SynchronizeViewModelsWithSecuritySettings";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Entered ", _className, MethodName), LogLevel.Info);

            // Master, Adjustment and Reset are synchronized in that order, and OEM is handled
            // inline afterward. The shared IsPasswordSettingsPanelEnabled therefore ends with the
            // current domain's result.
            SynchronizeMasterDomainViewModelsWithSecuritySettings();
            SynchronizeAdjustmentViewModelsWithSecuritySettings();
            SynchronizeResettViewModelsWithSecuritySettings();

            // OEM resets its button text and status-panel entry first. The same enabled, locked
            // and pending rules as the other domains then set its panel state and status text.
            OemVM.LockUnlockButtonText = System.Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
            OemVM.StatusPanelPasswordEnable = false;
            LockStatus lockStatus = this.GetLockStatus(SecurityDomain.OEM);
            if (!this.IsDisabled(SecurityDomain.OEM))
            {
                OemVM.LockUnlockPanelState = true;
                ((ViewModel)OemVM).IsEnabled = true;
                if (this.IsLocked(SecurityDomain.OEM))
                {
                    OemVM.LockUnlockButtonText = System.Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
                    OemVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["LOCKED"]);
                    OemVM.StatusPanelPasswordEnable = true;
                    OemVM.IsDisablePasswordBtnEnabled = false;
                }
                else
                {
                    OemVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["UNLOCKED"]);
                    OemVM.IsDisablePasswordBtnEnabled = true;
                }

                if (lockStatus == LockStatus.Pending)
                {
                    OemVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["PENDING"]);
                }
            }
            else
            {
                OemVM.LockUnlockPanelState = false;
                if (lockStatus == LockStatus.Pending)
                {
                    OemVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["PENDING"]);
                }
                else
                {
                    OemVM.PassWordStatus = System.Convert.ToString(Application.Current.Resources["NO_PASSWORD_SET"]);
                }
            }
            // As for Reset, the OEM password panel is switched off on every call and turned back
            // on below only when OEM is current.
            OemVM.IsPasswordPanelEnabled = false;

            if (CurrentDomainSelected == SecurityDomain.OEM)
            {
                if (CurrentDomainSelected == SecurityDomain.OEM)
                {
                    DisplayTopMessagePanel = false;
                    DisplayMessagePanel = false;
                }

                // OEM's panel is enabled when its own password is valid, or when OEM has no
                // password and Master is accessible. Example: Master unlocked and OEM not enabled:
                // IsValid(OEM) is false, but AccessTo(Master) and IsDisabled(OEM) are true, so the
                // panel is enabled with the disable button off.
                if (this.IsValid(SecurityDomain.OEM) || (this.AccessTo(SecurityDomain.Master) && this.IsDisabled(SecurityDomain.OEM)))
                {
                    OemVM.IsPasswordPanelEnabled = true;
                    this.IsPasswordSettingsPanelEnabled = true;
                    OemVM.IsDisablePasswordBtnEnabled = true;
                    if (this.IsDisabled(SecurityDomain.OEM))
                    {
                        OemVM.IsDisablePasswordBtnEnabled = false;
                    }
                }
                else
                {
                    OemVM.IsPasswordPanelEnabled = false;
                    IsPasswordSettingsPanelEnabled = false;
                    OemVM.IsDisablePasswordBtnEnabled = false;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Exiting ", _className, MethodName), LogLevel.Info);
        }
        #endregion public methods
    }
}
