/*
 * Backs a password panel for the master security domain. Three commands (lock/unlock, disable
 * password, apply a new password) call the security service held by the shared SidePanelViewModel.
 * The handlers then copy the resulting states into that side panel, its domain Items list and this
 * panel's own display properties. PassWordStatus's setter turns the status text into
 * DomainSecurityStatus, so every status change here passes through that one mapping.
 * SidePanelViewModel must be assigned before any command runs, because each handler dereferences
 * it directly. Failures show an error dialog and write an activity-log entry carrying an error
 * code.
 */
using Applications.Core;
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Common.Models;
using EvsaNia.Common;
using CyveVo.Services;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Button text, status text, dialog titles and messages are all read from
    /// Application.Current.Resources. Branch decisions therefore compare displayed strings with
    /// resource values rather than comparing enum values.
    /// </summary>
    public class MasterDomainViewModel : SystemFeatureViewModel
    {
        /// <summary>
        /// Passed to every call-flow and warning log entry, so log lines from this view model can
        /// be told apart.
        /// </summary>
        string _className = "MasterDomainViewModel";

        #region Private Variable

        private string lockUnlockButtonText;
        private string passWordStatus;
        /// <summary>
        /// Starts true, so the new-password panel is usable until CheckEnabledPasswords or a lock
        /// action decides otherwise.
        /// </summary>
        private bool passwordPanelEnabled = true;
        private bool isPasswordVisible;
        private string newPasswordInput;
        private string confirmPasswordInput;
        private string newPassword;
        private string confirmPassword;
        private bool isUnlockPasswordVisible;
        private bool lockUnlockPanelState;
        private string password;
        /// <summary>
        /// Shared side panel that owns the domain statuses, the Items list and the service used by
        /// every handler; it must be set through SidePanelViewModel before any command executes.
        /// </summary>
        SidePanelViewModel sidePanelViewModel;
        /// <summary>
        /// Read once, when the type is first used, from the "Regrex" resource. That resource must
        /// exist at that moment, or ToString on the missing entry throws during type
        /// initialisation. Execute_ApplyCommand matches new passwords against this pattern.
        /// </summary>
        private static string PasswordRegex = Application.Current.Resources["Regrex"].ToString();
        /// <summary>
        /// Set once in the constructor, with a fixed English fallback if the resource lookup
        /// returns null.
        /// </summary>
        private string _disablePasswordButtonText;
        #endregion Private Variable

        #region Public Property
        public string DisablePasswordButtonText
        {
            get
            {
                return _disablePasswordButtonText;
            }

            set
            {
                SetPropertyValue(ref _disablePasswordButtonText, value);
            }
        }

        /// <summary>
        /// Raising change notification on assignment lets bindings follow a side panel that is
        /// swapped in after construction.
        /// </summary>
        public SidePanelViewModel SidePanelViewModel
        {
            get
            {
                return sidePanelViewModel;
            }

            set
            {
                SetPropertyValue(ref sidePanelViewModel, value);
            }
        }

        /// <summary>
        /// Derived state: assigned only from the PassWordStatus setter, which keeps it consistent
        /// with the displayed status text.
        /// </summary>
        private LockStatus domainSecurityStatus;
        public LockStatus DomainSecurityStatus
        {
            get
            {
                return domainSecurityStatus;
            }

            set
            {
                SetPropertyValue(ref domainSecurityStatus, value);
            }
        }

        /// <summary>
        /// False while master is locked, so the new-password inputs can't be used until the domain
        /// is unlocked.
        /// </summary>
        public bool IsPasswordPanelEnabled
        {
            get
            {
                return passwordPanelEnabled;
            }

            set
            {
                SetPropertyValue(ref passwordPanelEnabled, value);
            }
        }

        /// <summary>
        /// Doubles as state: ExecuteLockUnlockCommand and IntializeData branch on whether this
        /// equals the BUTTON_UNLOCK resource text.
        /// </summary>
        public string LockUnlockButtonText
        {
            get
            {
                return lockUnlockButtonText;
            }

            set
            {
                SetPropertyValue(ref lockUnlockButtonText, value);
            }
        }

        public string PassWordStatus
        {
            get
            {
                return passWordStatus;
            }

            // The backing field is stored first, so the comparisons below read the value just
            // assigned.
            set
            {
                SetPropertyValue(ref passWordStatus, value);

                // Matches the new text against three resource strings in order. For example,
                // assigning the UNLOCKED resource text gives LockStatus.UnLock. Any other text,
                // including null or a resource that is missing, falls through to Pending.
                if (PassWordStatus == Convert.ToString(Application.Current.Resources["LOCKED"]))
                {
                    DomainSecurityStatus = LockStatus.Lock;
                }
                else if (PassWordStatus == Convert.ToString(Application.Current.Resources["NO_PASSWORD_SET"]))
                {
                    DomainSecurityStatus = LockStatus.PasswordNotSet;
                }
                else if (PassWordStatus == Convert.ToString(Application.Current.Resources["UNLOCKED"]))
                {
                    DomainSecurityStatus = LockStatus.UnLock;
                }
                else
                {
                    DomainSecurityStatus = LockStatus.Pending;
                }
            }
        }

        public bool IsPasswordVisible
        {
            get
            {
                return isPasswordVisible;
            }

            set
            {
                SetPropertyValue(ref isPasswordVisible, value);
            }
        }

        /// <summary>
        /// Holds the accepted password only after Execute_ApplyCommand has checked the pattern and
        /// confirmed the two inputs match. It is distinct from NewPasswordInput, which is the raw
        /// text being typed.
        /// </summary>
        public string NewPassword
        {
            get
            {
                return newPassword;
            }

            set
            {
                SetPropertyValue(ref newPassword, value);
            }
        }

        public string ConfirmPassword
        {
            get
            {
                return confirmPassword;
            }

            set
            {
                SetPropertyValue(ref confirmPassword, value);
            }
        }

        /// <summary>
        /// Raw input bound to the entry box. CanExecute_ApplyCommand needs both this and
        /// ConfirmPasswordInput to be non-empty, and Execute_ApplyCommand clears both after every
        /// attempt.
        /// </summary>
        public string NewPasswordInput
        {
            get
            {
                return newPasswordInput;
            }

            set
            {
                SetPropertyValue(ref newPasswordInput, value);
            }
        }

        public string ConfirmPasswordInput
        {
            get
            {
                return confirmPasswordInput;
            }

            set
            {
                SetPropertyValue(ref confirmPasswordInput, value);
            }
        }

        public bool IsUnlockPasswordVisible
        {
            get
            {
                return isUnlockPasswordVisible;
            }

            set
            {
                SetPropertyValue(ref isUnlockPasswordVisible, value);
            }
        }

        bool statusPanelPasswordEnable;

        public bool StatusPanelPasswordEnable
        {
            get
            {
                return statusPanelPasswordEnable;
            }

            set
            {
                SetPropertyValue(ref statusPanelPasswordEnable, value);
            }
        }

        /// <summary>
        /// Turned on by IntializeData when master has a password, and off by CheckEnabledPasswords
        /// when none is set.
        /// </summary>
        public bool LockUnlockPanelState
        {
            get
            {
                return lockUnlockPanelState;
            }

            set
            {
                SetPropertyValue(ref lockUnlockPanelState, value);
            }
        }

        /// <summary>
        /// The unlock password typed by the user, sent to ValidatePassword and cleared after every
        /// lock or unlock attempt.
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }

            set
            {
                SetPropertyValue(ref password, value);
            }
        }

        public ICommand LockUnlockCommand { get; set; }
        /// <summary>
        /// Its CanExecute simply mirrors IsDisablePasswordBtnEnabled, so whoever sets that flag
        /// controls whether the button is usable.
        /// </summary>
        public ICommand DisablePasswordCommand { get; set; }
        bool isDisablePasswordBtnEnabled;
        public ICommand ApplyCommand { get; set; }

        public bool IsDisablePasswordBtnEnabled
        {
            get
            {
                return isDisablePasswordBtnEnabled;
            }

            set
            {
                SetPropertyValue(ref isDisablePasswordBtnEnabled, value);
            }
        }

        #endregion Public Property
        public IMLSService mlsFeatureService;
        /// <summary>
        /// Only wires commands and default text. Domain state isn't loaded here, so
        /// SidePanelViewModel must be assigned and CheckEnabledPasswords run before the panel shows
        /// real status.
        /// </summary>
        public MasterDomainViewModel()
        {
            string functionName = "MasterDomainViewModel";
            DisablePasswordButtonText = Application.Current.Resources["DISABLE_MASTER_PASSWORD"]?.ToString() ?? "DISABLE MASTER PASSWORD";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Entered ", _className, functionName), LogLevel.CallFlow);
            // Each RelayCommand pairs a handler with a predicate. Only Apply and Disable have
            // predicates that depend on state; lock/unlock is always allowed.
            LockUnlockCommand = new RelayCommand(ExecuteLockUnlockCommand, CanExecute_LockUnlockCommand);
            DisablePasswordCommand = new RelayCommand(ExecuteDisablePasswordCommand, CanExecute_DisablePasswordCommand);
            ApplyCommand = new RelayCommand(Execute_ApplyCommand, CanExecute_ApplyCommand);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Exiting ", _className, functionName), LogLevel.CallFlow);
        }
        #region Public Methods

        private bool CanExecute_DisablePasswordCommand(object parameter)
        {
            return IsDisablePasswordBtnEnabled;

        }
        private bool CanExecute_LockUnlockCommand(object parameter)
        {
            return true;

        }
        /// <summary>
        /// Enables Apply only when both boxes hold text. For example, "abc" with an empty confirm
        /// box returns false.
        /// </summary>
        private bool CanExecute_ApplyCommand(object parameter)
        {
            if (string.IsNullOrEmpty(NewPasswordInput) || string.IsNullOrEmpty(ConfirmPasswordInput))
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Runs only when master is not locked, and only after the user confirms with Yes. It then
        /// resets the master, adjustment and reset passwords one after another. It records a
        /// PasswordNotSet status for each reset that succeeded, shows an error only when the master
        /// reset fails, and shows one success message if at least one reset succeeded.
        /// </summary>
        [SuppressMessage("Usage", "VSTHRD200:Use \"Async\" suffix for async methods", Justification = "<Pending>")]
        private async void ExecuteDisablePasswordCommand(object parameter)
        {
            string functionName = "ExecuteDisablePasswordCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.CallFlow))
            {
                List<Argument> argList = new List<Argument>();
                argList.Add(new Argument { Name = "parameter", Value = parameter, Type = "object" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Entered ", _className, functionName, argList), LogLevel.CallFlow);
            }
            // A locked master domain skips the whole disable flow; only the exit log is written.
            if (!(sidePanelViewModel.IsLocked(SecurityDomain.Master)))
            {
                DecisionDialogViewModel dialog1 = new DecisionDialogViewModel("", DialogResult.OKButtonClicked);
                dialog1.DialogTitle = Application.Current.Resources["DISABLE_MASTER_PASSWORD_TITLE"].ToString();
                dialog1.Message = Application.Current.Resources["DISABLE_MASTER_WARNING_MSG"].ToString();
                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                // ShowDialog blocks until the dialog closes, so dialog1.Result holds the user's
                // choice by the next line.
                dialogService.CreateDialog(dialog1).ShowDialog();
                if (dialog1.Result == DialogResult.YesButtonClicked)
                {
                    // The busy indicator is shown through the dispatcher because the awaits below
                    // may resume off the UI thread.
                    TryInvokeActiveDispatcher(() => {
                        ShowDelayIndicator(Application.Current.Resources["SYSTEM_MSG"].ToString(), Application.Current.Resources["APPLYING_SETTINGS_MSG"].ToString());
                    });
                    // The three resets are awaited one at a time, and each result is kept
                    // separately. A failure in one does not stop the others from running.
                    bool resetResultMaster = await sidePanelViewModel.mlsFeatureService.ResetPassword(Convert.ToInt16(SecurityDomain.Master));
                    bool resetResultAdj = await sidePanelViewModel.mlsFeatureService.ResetPassword(Convert.ToInt16(SecurityDomain.Adjustment));
                    bool resultReset = await sidePanelViewModel.mlsFeatureService.ResetPassword(Convert.ToInt16(SecurityDomain.Reset));

                    // The indicator is closed before any result dialog, so it never sits on top of
                    // an error or success message.
                    TryInvokeActiveDispatcher(() => {
                        CloseDelayIndicator();
                    });

                    // Only the master reset gets a failure dialog. Failed adjustment or reset
                    // resets just leave their status unchanged.
                    if (!resetResultMaster)
                    {
                        string errorMessage = string.Empty;
                        // The PWD_FAILED_TO_DISABLE resource is a format string whose first
                        // placeholder takes the MASTER resource text.
                        errorMessage = string.Format(Convert.ToString(Application.Current.Resources["PWD_FAILED_TO_DISABLE"]), Convert.ToString(Application.Current.Resources["MASTER"]));

                        ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(errorMessage, MessageType.Error, ResultSelectionOptions.OKCancel, DialogResult.NoButtonClicked);
                        dialogDataContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                        dialogDataContext.OverrideButtonDisplayText(DialogResult.NoButtonClicked, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        dialogDataContext.ErrorCode = (int)MLSErrorCodes.Error_Disabling_Password;

                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Settings", errorMessage, string.Format("{0}", dialogDataContext.ErrorCode));
                        ZenvivanDialogService dialogServiceFailMaster = new ZenvivanDialogService();
                        dialogServiceFailMaster.CreateDialog(dialogDataContext).ShowDialog();
                    }
                    else
                    {
                        // The side panel's status and the matching entry in Items are both
                        // updated, so the status property and the list view agree.
                        sidePanelViewModel.MasterDomainStatus = LockStatus.PasswordNotSet;
                        // Update the status in the Items List
                        DomainListItemViewModel domainItemMaster = sidePanelViewModel.Items.FirstOrDefault(x => x.Domain == SecurityDomain.Master);
                        domainItemMaster.LockStatus =
                          sidePanelViewModel.MasterDomainStatus;
                    }

                    // On success the adjustment domain is marked PasswordNotSet in both the side
                    // panel status and its Items entry, the same as master above.
                    if (resetResultAdj)
                    {
                        sidePanelViewModel.AdjustmentDomainStatus = LockStatus.PasswordNotSet;

                        // Update the status in the Items List
                        DomainListItemViewModel domainItemAdj = sidePanelViewModel.Items.FirstOrDefault(x => x.Domain == SecurityDomain.Adjustment);
                        domainItemAdj.LockStatus =
                            sidePanelViewModel.AdjustmentDomainStatus;
                    }

                    // On success the reset domain is marked PasswordNotSet in both places; failure
                    // leaves its previous status unchanged.
                    if (resultReset)
                    {
                        sidePanelViewModel.ResetDomainStatus = LockStatus.PasswordNotSet;

                        // Update the status in the Items List
                        DomainListItemViewModel domainItemReset = sidePanelViewModel.Items.FirstOrDefault(x => x.Domain == SecurityDomain.Reset);
                        domainItemReset.LockStatus =
                            sidePanelViewModel.ResetDomainStatus;
                    }

                    // All three results are already computed, so this is true when any single
                    // reset succeeded. For example, master false, adjustment true and reset false
                    // still reaches ShowKeyCycle and the success dialog.
                    if (resetResultMaster | resetResultAdj | resultReset)
                    {
                        await sidePanelViewModel.mlsFeatureService.ShowKeyCycle();

                        // string.Format is called with no arguments, so the resource text is used
                        // as it stands unless it contains braces.
                        string successMsg = string.Format(Convert.ToString(Application.Current.Resources["PWD_DISABLE_SUCCESS_TITLE"]));

                        InformationDialogViewModel dialog5 = new InformationDialogViewModel("", MessageType.Information, DialogResult.OKButtonClicked);
                        dialog5.DialogTitle = Application.Current.Resources["DISABLE_PASSWORD"].ToString();
                        dialog5.Message = successMsg;

                        // The success message goes to the activity log with no error code, unlike
                        // the failure paths.
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log<string>("Settings", dialog5.Message ?? "", null);

                        ZenvivanDialogService dialogService1 = new ZenvivanDialogService();
                        dialogService1.CreateDialog(dialog5).ShowDialog();
                    }

                }
                else
                {
                    // Choosing anything but Yes leaves here, before CheckEnabledPasswords and
                    // before the exit log line.
                    return;
                }
                // Re-reads master's state after the resets, so this panel's button text, status
                // and enabled flags match what the service now reports.
                CheckEnabledPasswords();
                // Called after CheckEnabledPasswords, so the side panel synchronises once this
                // panel's state is already updated.
                SidePanelViewModel.SynchronizeViewModelsWithSecuritySettings();
            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Exiting ", _className, functionName), LogLevel.CallFlow);
        }

        /// <summary>
        /// Toggles master between locked and unlocked, choosing the direction from the current
        /// button text. Unlocking needs the typed password to validate. Locking also locks
        /// adjustment and reset when those are enabled. Afterwards the password box is cleared and
        /// the side panel and Items entries are refreshed, even when validation failed.
        /// </summary>
        private void ExecuteLockUnlockCommand(object parameter)
        {
            string functionName = "ExecuteLockUnlockCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.CallFlow))
            {
                List<Argument> argList = new List<Argument>();
                argList.Add(new Argument { Name = "parameter", Value = parameter, Type = "object" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Entered ", _className, functionName, argList), LogLevel.CallFlow);
            }

            try
            {
                // Hides the unlock password on every attempt, whichever branch runs.
                IsUnlockPasswordVisible = false;

                // The button shows "unlock" text while master is locked. So a match here means the
                // user is unlocking, and anything else means locking.
                if (LockUnlockButtonText == Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]))
                {
                    // The domain is checked again with the service before acting, so a button
                    // label that no longer matches the real state causes no action.
                    if (sidePanelViewModel.IsLocked(SecurityDomain.Master) == true)
                    {
                        // Passes 1 and the typed password to the service. Only a true result
                        // unlocks; false shows the incorrect-password dialog and leaves master
                        // locked.
                        if (sidePanelViewModel.mlsFeatureService.ValidatePassword(1, password) != false)
                        {
                            LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
                            PassWordStatus = Convert.ToString(Application.Current.Resources["UNLOCKED"]);
                            IsPasswordPanelEnabled = true;
                        }
                        else
                        {
                            string passwordValidationError = string.Empty;
                            passwordValidationError = Convert.ToString(Application.Current.Resources["INVALIDPASSENTER"]);

                            ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(passwordValidationError, MessageType.Error, ResultSelectionOptions.OKCancel, DialogResult.NoButtonClicked);
                            dialogDataContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                            dialogDataContext.OverrideButtonDisplayText(DialogResult.NoButtonClicked, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                            dialogDataContext.ErrorCode = (int)MLSErrorCodes.Incorrect_Password_to_Unlock;
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Settings", passwordValidationError, string.Format("{0}", dialogDataContext.ErrorCode));
                            ZenvivanDialogService dialogService = new ZenvivanDialogService();
                            dialogService.CreateDialog(dialogDataContext).ShowDialog();
                        }
                    }
                }
                else
                {
                    // Locks only if master is currently unlocked. The dependent domains are locked
                    // after master and only when enabled, so domains without a password keep their
                    // status.
                    if (sidePanelViewModel.IsLocked(SecurityDomain.Master) == false)
                    {
                        sidePanelViewModel.mlsFeatureService.LockSecurityDomain(SecurityDomain.Master);
                        if (sidePanelViewModel.IsEnabled(SecurityDomain.Adjustment))
                        {
                            sidePanelViewModel.mlsFeatureService.LockSecurityDomain(SecurityDomain.Adjustment);
                            sidePanelViewModel.AdjustmentDomainStatus = LockStatus.Lock;
                        }

                        if (sidePanelViewModel.IsEnabled(SecurityDomain.Reset))
                        {
                            sidePanelViewModel.mlsFeatureService.LockSecurityDomain(SecurityDomain.Reset);
                            sidePanelViewModel.ResetDomainStatus = LockStatus.Lock;
                        }

                        // The button flips to "unlock", and the status text becomes LOCKED, which
                        // the PassWordStatus setter maps to LockStatus.Lock.
                        LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
                        PassWordStatus = Convert.ToString(Application.Current.Resources["LOCKED"]);
                        IsPasswordPanelEnabled = false;
                    }
                }

                // ResetPasswordBox is raised only around the assignment that clears Password, so
                // anything watching it sees true exactly while the box is emptied.
                sidePanelViewModel.ResetPasswordBox = true;
                Password = "";
                sidePanelViewModel.ResetPasswordBox = false;
                // MasterDomainStatus is re-read from the service, not taken from this panel's
                // text, so a rejected unlock still reports the true state.
                sidePanelViewModel.MasterDomainStatus = sidePanelViewModel.GetLockStatus(SecurityDomain.Master);

                this.SidePanelViewModel.SynchronizeViewModelsWithSecuritySettings();

                // Copies the three side-panel statuses into their Items entries, so the domain
                // list shows the outcome of this action.
                DomainListItemViewModel domainItemMaster = sidePanelViewModel.Items.FirstOrDefault(x => x.Domain == SecurityDomain.Master);
                domainItemMaster.LockStatus = sidePanelViewModel.MasterDomainStatus;

                DomainListItemViewModel domainItemAdj = sidePanelViewModel.Items.FirstOrDefault(x => x.Domain == SecurityDomain.Adjustment);
                domainItemAdj.LockStatus = sidePanelViewModel.AdjustmentDomainStatus;

                DomainListItemViewModel domainItemReset = sidePanelViewModel.Items.FirstOrDefault(x => x.Domain == SecurityDomain.Reset);
                domainItemReset.LockStatus = sidePanelViewModel.ResetDomainStatus;
            }
            catch (Exception e)
            {
                // The error text is chosen by comparing the enum's name with "Lock". A master
                // still locked means the unlock attempt failed; any other status means the lock
                // attempt failed.
                if (sidePanelViewModel.MasterDomainStatus.ToString() == "Lock")
                {
                    string lockmsg = string.Empty;
                    lockmsg = string.Format(Convert.ToString(Application.Current.Resources["UNKNOWN_ERROR_UNLOCKING_PASSWORD"]), sidePanelViewModel.CurrentDomainSelected);

                    ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(lockmsg, MessageType.Error, ResultSelectionOptions.OKCancel, DialogResult.NoButtonClicked);
                    dialogDataContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                    dialogDataContext.OverrideButtonDisplayText(DialogResult.NoButtonClicked, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    dialogDataContext.ErrorCode = (int)MLSErrorCodes.Error_Unlocking_Password;

                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Settings", lockmsg, string.Format("{0}", dialogDataContext.ErrorCode));
                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                    dialogService.CreateDialog(dialogDataContext).ShowDialog();
                    // The exception itself goes only to the warning log; the user sees just the
                    // resource message and its error code.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warn, "Exception occurred ",_className, functionName, null, null, e), LogLevel.Warn);
                }
                else
                {
                    string unLockedMsg = string.Empty;
                    unLockedMsg = string.Format(Convert.ToString(Application.Current.Resources["UNKNOWN_ERROR_LOCKING_PASSWORD"]), sidePanelViewModel.CurrentDomainSelected);

                    ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(unLockedMsg, MessageType.Error, ResultSelectionOptions.OKCancel, DialogResult.NoButtonClicked);
                    dialogDataContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                    dialogDataContext.OverrideButtonDisplayText(DialogResult.NoButtonClicked, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    dialogDataContext.ErrorCode = (int)MLSErrorCodes.Error_Locking_Password;

                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Settings", unLockedMsg, string.Format("{0}", dialogDataContext.ErrorCode));
                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                    dialogService.CreateDialog(dialogDataContext).ShowDialog();
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warn, "Exception occurred ", _className, functionName, null, null, e), LogLevel.Warn);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Exiting ", _className, functionName), LogLevel.CallFlow);
        }

        /// <summary>
        /// Checks the typed password in a fixed order: both boxes filled, the PasswordRegex pattern
        /// matched, neither of two rejected literals used, and the confirmation equal. When every
        /// check passes the value is copied into NewPassword and the domains are marked pending.
        /// Every other outcome shows a dialog with its own error code. Both input boxes are emptied
        /// after every attempt.
        /// </summary>
        private void Execute_ApplyCommand(object parameter)
        {
            string functionName = "Execute_ApplyCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.CallFlow))
            {
                List<Argument> argList = new List<Argument>();
                argList.Add(new Argument { Name = "parameter", Value = parameter, Type = "object" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Entered ", _className, functionName, argList), LogLevel.CallFlow);
            }

            try
            {
                bool ispasswordValidationSucceeded = false;
                if (!(string.IsNullOrEmpty(NewPasswordInput)) && !(string.IsNullOrEmpty(ConfirmPasswordInput)))
                {
                    // A pattern mismatch and a rejected literal both end in the same
                    // invalid-password dialog below.
                    if (Regex.IsMatch(NewPasswordInput, PasswordRegex))
                    {
                        // These two exact strings are refused even when they satisfy the pattern.
                        if (NewPasswordInput == "123456" || NewPasswordInput == "000000")
                        {
                            ispasswordValidationSucceeded = false;
                        }
                        else
                        {
                            ispasswordValidationSucceeded = true;
                        }
                    }
                    else
                    {
                        ispasswordValidationSucceeded = false;
                    }

                    if (ispasswordValidationSucceeded)
                    {
                        // The comparison is ordinal and case-sensitive, so "Abc123" and "abc123"
                        // count as a mismatch.
                        if (NewPasswordInput.Equals(ConfirmPasswordInput))
                        {
                            // The accepted value is copied before the inputs are cleared. Clearing
                            // the inputs also makes CanExecute_ApplyCommand false again.
                            NewPassword = NewPasswordInput;
                            ConfirmPassword = ConfirmPasswordInput;

                            NewPasswordInput = string.Empty;
                            ConfirmPasswordInput = string.Empty;

                            // A successful apply only records the new password and moves the
                            // domains to pending; this method makes no service call of its own.
                            sidePanelViewModel.UpdateDomainStatusToPending();
                        }
                        else
                        {
                            string newconfirmMsg = string.Empty;
                            newconfirmMsg = Convert.ToString(Application.Current.Resources["MLS_NEW_CONFIRM_PASSWORD"]);

                            ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(newconfirmMsg, MessageType.Error, ResultSelectionOptions.OKCancel, DialogResult.NoButtonClicked);
                            dialogDataContext.DialogTitle = Application.Current.Resources["PWD_MISMATCH_ERR"].ToString();
                            dialogDataContext.OverrideButtonDisplayText(DialogResult.NoButtonClicked, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                            dialogDataContext.ErrorCode = (int)MLSErrorCodes.Password_Mismatch;
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Settings", newconfirmMsg, string.Format("{0}", dialogDataContext.ErrorCode));
                            ZenvivanDialogService dialogService = new ZenvivanDialogService();
                            dialogService.CreateDialog(dialogDataContext).ShowDialog();

                            NewPasswordInput = string.Empty;
                            ConfirmPasswordInput = string.Empty;
                        }
                    }
                    else
                    {
                        // The pattern failure and the rejected-literal failure share this branch
                        // and its Invalid_Password_Pattern error code.
                        ispasswordValidationSucceeded = false;
                        string unLockedMsg = string.Empty;
                        unLockedMsg = Convert.ToString(Application.Current.Resources["MLS_INVALID_PASSWORD_MSG"]);

                        ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(unLockedMsg, MessageType.Error, ResultSelectionOptions.OKCancel, DialogResult.NoButtonClicked);
                        dialogDataContext.DialogTitle = Application.Current.Resources["INVALIDPASS"].ToString();
                        dialogDataContext.OverrideButtonDisplayText(DialogResult.NoButtonClicked, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        dialogDataContext.ErrorCode = (int)MLSErrorCodes.Invalid_Password_Pattern;
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Settings", unLockedMsg, string.Format("{0}", dialogDataContext.ErrorCode));
                        ZenvivanDialogService dialogService = new ZenvivanDialogService();
                        dialogService.CreateDialog(dialogDataContext).ShowDialog();

                        NewPasswordInput = string.Empty;
                        ConfirmPasswordInput = string.Empty;
                    }
                }
                else if (!(string.IsNullOrEmpty(NewPasswordInput)) && string.IsNullOrEmpty(ConfirmPasswordInput))
                {
                    // Only one of the two boxes holds text, which is reported as a mismatch with
                    // the Password_Mismatch code.
                    string newconfirmMsg = string.Empty;
                    newconfirmMsg = Convert.ToString(Application.Current.Resources["MLS_NEW_CONFIRM_PASSWORD"]);

                    ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(newconfirmMsg, MessageType.Error, ResultSelectionOptions.OKCancel, DialogResult.NoButtonClicked);
                    dialogDataContext.DialogTitle = Application.Current.Resources["PWD_MISMATCH_ERR"].ToString();
                    dialogDataContext.OverrideButtonDisplayText(DialogResult.NoButtonClicked, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    dialogDataContext.ErrorCode = (int)MLSErrorCodes.Password_Mismatch;
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Settings", newconfirmMsg, string.Format("{0}", dialogDataContext.ErrorCode));
                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                    dialogService.CreateDialog(dialogDataContext).ShowDialog();

                    NewPasswordInput = string.Empty;
                    ConfirmPasswordInput = string.Empty;
                }
                else if (string.IsNullOrEmpty(NewPasswordInput) && !(string.IsNullOrEmpty(ConfirmPasswordInput)))
                {
                    // This is the mirror case of the one above: only the confirm box holds text,
                    // and it gets the same mismatch dialog and code.
                    string newconfirmMsg = string.Empty;
                    newconfirmMsg = Convert.ToString(Application.Current.Resources["MLS_NEW_CONFIRM_PASSWORD"]);

                    ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(newconfirmMsg, MessageType.Error, ResultSelectionOptions.OKCancel, DialogResult.NoButtonClicked);
                    dialogDataContext.DialogTitle = Application.Current.Resources["PWD_MISMATCH_ERR"].ToString();
                    dialogDataContext.OverrideButtonDisplayText(DialogResult.NoButtonClicked, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    dialogDataContext.ErrorCode = (int)MLSErrorCodes.Password_Mismatch;
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Settings", newconfirmMsg, string.Format("{0}", dialogDataContext.ErrorCode));
                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                    dialogService.CreateDialog(dialogDataContext).ShowDialog();

                    NewPasswordInput = string.Empty;
                    ConfirmPasswordInput = string.Empty;
                }

                // Runs after every non-throwing path, including rejected input, so the side panel
                // is resynchronised after each Apply.
                this.SidePanelViewModel.SynchronizeViewModelsWithSecuritySettings();

            }
            catch (Exception e)
            {
                // The APPLYING_PASSWORD_FAILURE_ERROR resource is a format string that receives
                // the side panel's currently selected domain.
                string apStr = string.Empty;
                apStr = string.Format(Convert.ToString(Application.Current.Resources["APPLYING_PASSWORD_FAILURE_ERROR"]), sidePanelViewModel.CurrentDomainSelected);

                ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(apStr, MessageType.Error, ResultSelectionOptions.OKCancel, DialogResult.NoButtonClicked);
                dialogDataContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                dialogDataContext.OverrideButtonDisplayText(DialogResult.NoButtonClicked, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogDataContext.ErrorCode = (int)MLSErrorCodes.Error_Applying_Password;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Settings", apStr, string.Format("{0}", dialogDataContext.ErrorCode));
                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                dialogService.CreateDialog(dialogDataContext).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warn, "Exception occurred ",_className, functionName, null, null, e), LogLevel.Warn);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Exiting ", _className, functionName), LogLevel.CallFlow);

        }

        /// <summary>
        /// Sets this panel's state from whether master has a password at all. With a password,
        /// IntializeData picks locked or unlocked. Without one, the status shows NO_PASSWORD_SET,
        /// the new-password panel is enabled and the lock/unlock panel is disabled.
        /// </summary>
        private void CheckEnabledPasswords()
        {
            string functionName = "CheckEnabledPasswords";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Entered ", _className, functionName), LogLevel.CallFlow);


            // Hides the unlock password whatever the outcome, matching what
            // ExecuteLockUnlockCommand does on each attempt.
            IsUnlockPasswordVisible = false;

            if (sidePanelViewModel.IsEnabled(SecurityDomain.Master))
            {
                IntializeData();
            }
            else
            {
                PassWordStatus = Convert.ToString(Application.Current.Resources["NO_PASSWORD_SET"]);
                IsPasswordPanelEnabled = true;
                LockUnlockPanelState = false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Exiting ", _className, functionName), LogLevel.CallFlow);
        }

        /// <summary>
        /// Sets the button text from the service's lock state and then derives the status from that
        /// text. For example, a locked master gives "unlock" button text, LOCKED status (so
        /// DomainSecurityStatus becomes Lock) and a disabled new-password panel.
        /// </summary>
        private void IntializeData()
        {
            string functionName = "IntializeData";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Entered ", _className, functionName), LogLevel.CallFlow);
            LockUnlockPanelState = true;// enabling lock/unlock button
            // The service, not any cached field, decides the button label.
            if (sidePanelViewModel.IsLocked(SecurityDomain.Master))
            {
                LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
            }
            else
            {
                LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
            }

            IsPasswordVisible = false;

            // Branching on the text just set keeps the button, the status text and the panel's
            // enabled flag in step with each other.
            if (LockUnlockButtonText == Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]))
            {
                PassWordStatus = Convert.ToString(Application.Current.Resources["LOCKED"]);
                IsPasswordPanelEnabled = false;
            }
            else
            {
                PassWordStatus = Convert.ToString(Application.Current.Resources["UNLOCKED"]);
                IsPasswordPanelEnabled = true;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CallFlow, "Exiting ", _className, functionName), LogLevel.CallFlow);

        }
        #endregion Public Methods
    }
}
