/*
 * Drives the adjustment security domain's password panel: locking it, unlocking it with a
 * password, and disabling its password. The lock/unlock command reads the button text to choose a
 * direction and calls the feature service reached through SidePanelViewModel. It then clears the
 * entered password and copies the new lock status to the side panel and to its domain list item.
 * The disable command resets the password asynchronously behind a busy indicator and reports the
 * result in a dialog. It then rebuilds the panel through CheckEnabledPasswords, which calls
 * IntializeData when the domain has a password enabled. Failures are both shown in a dialog and
 * written to the activity log under "Settings".
 */
using Applications.Core;
using Common;
using Common.Models;
using EvsaNia.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using SecurityDomain = Common.SecurityDomain;
using MsgLogger = Common.MsgLogger;
using Application = System.Windows.Application;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Displays information related to the adjustment security domain.
    /// </summary>
    public class AdjustmentViewModel : MasterDomainViewModel
    {
        /// <summary>
        /// Passed, together with each method's own name, into every log message this class builds.
        /// </summary>
        private string _className = "AdjustmentViewModel";

        #region Constructor

        public AdjustmentViewModel()
        {
            string functionName = "AdjustmentViewModel";
            // Falls back to the literal English text when the resource lookup yields null, since
            // ?. skips ToString on a missing entry.
            DisablePasswordButtonText = Application.Current.Resources["DISABLE_ADJUSTMENT_PASSWORD"]?.ToString() ?? "DISABLE ADJUSTMENT PASSWORD";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", this._className, functionName), LogLevel.VERBOSE);
            // LockUnlock can always run, while DisablePassword is allowed only while
            // IsDisablePasswordBtnEnabled is true, as the two CanExecute methods below return.
            LockUnlockCommand = new RelayCommand(ExecuteLockUnlockCommand, CanExecute_LockUnlockCommand);
            DisablePasswordCommand = new RelayCommand(ExecuteDisablePasswordCommand, CanExecute_DisablePasswordCommand);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", this._className, functionName), LogLevel.VERBOSE);
        }

        private bool CanExecute_LockUnlockCommand(object parameter)
        {
            return true;
        }
        private bool CanExecute_DisablePasswordCommand(object parameter)
        {
            return IsDisablePasswordBtnEnabled;
        }
        private void ExecuteLockUnlockCommand(object parameter)
        {
            string functionName = "ExecuteLockUnlockCommand";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", this._className, functionName), LogLevel.VERBOSE);
            try
            {
                IsUnlockPasswordVisible = false;
                // The button text is the only record of direction: Unlock text means unlock, any
                // other text means lock. It must equal the BUTTON_UNLOCK resource exactly, which
                // IntializeData ensures by assigning it from that same resource.
                if (LockUnlockButtonText == Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]))
                {
                    // If the button says Unlock but the domain is not locked, nothing changes here
                    // and control falls through to the shared password clearing and status refresh
                    // below.
                    if (this.SidePanelViewModel.IsLocked(SecurityDomain.Adjustment))
                    {
                        // ValidatePassword's boolean result alone decides the outcome; on true the
                        // panel switches to the Lock button and the Unlocked status.
                        if (this.SidePanelViewModel.mlsFeatureService.ValidatePassword((int)SecurityDomain.Adjustment, Password))
                        {
                            LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
                            PassWordStatus = Convert.ToString(Application.Current.Resources["UNLOCKED"]);
                        }
                        else
                        {
                            string message = string.Empty;
                            message = Convert.ToString(Application.Current.Resources["INVALIDPASSENTER"]);
                            // Cancel is the default result and its button is relabelled Close
                            // below; the error code is set before logging so the activity log
                            // entry carries it.
                            ZenvivanDialogContextViewModel alertMessageViewModel = new ZenvivanDialogContextViewModel(message, MessageType.Alert, ResultSelectionOptions.CancelOkay, DialogResult.Cancel);
                            alertMessageViewModel.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();

                            alertMessageViewModel.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                            alertMessageViewModel.ErrorCode = (int)MLSErrorCodes.Incorrect_Password_to_Unlock;
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Settings", message, string.Format("{0}", alertMessageViewModel.ErrorCode));

                            ZenvivanDialogService alertService = new ZenvivanDialogService();
                            IDialog enterPasswordDialog = alertService.CreateDialog(alertMessageViewModel);
                            // After the dialog, execution continues to the shared cleanup below,
                            // so a wrong password is still cleared from the input.
                            enterPasswordDialog.ShowDialog();
                        }
                    }
                }
                else
                {
                    // Locking needs no password; the button and status change only if this service
                    // call does not throw.
                    this.SidePanelViewModel.mlsFeatureService.LockSecurityDomain(SecurityDomain.Adjustment);
                    LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
                    PassWordStatus = Convert.ToString(Application.Current.Resources["LOCKED"]);
                }
                // ResetPasswordBox is true only while Password is cleared and is set back to false
                // right after, so it is false again when this block is left.
                this.SidePanelViewModel.ResetPasswordBox = true;

                Password = "";

                this.SidePanelViewModel.ResetPasswordBox = false;
                //Cache the latest adjustment lock status
                this.SidePanelViewModel.AdjustmentDomainStatus = this.SidePanelViewModel.GetLockStatus(SecurityDomain.Adjustment);
                // To sync Side panel View's Group Box header button text with Password SubpanelView button's text.
                this.SidePanelViewModel.SynchronizeViewModelsWithSecuritySettings();
                //Status from the SidePanelViewModel will be updated to DomainListItemViewModel as well.
                this.SidePanelViewModel.Items.FirstOrDefault(x => x.Domain == SecurityDomain.Adjustment).LockStatus = this.SidePanelViewModel.AdjustmentDomainStatus;
            }
            catch (Exception unexpectedException)
            {
                // The cached status still holds its value from before the failed step: a domain
                // that was not locked failed to lock, a locked one failed to unlock (as on Master).
                if (this.SidePanelViewModel.AdjustmentDomainStatus.ToString() != "Lock")
                {
                    // CurrentDomainSelected is formatted into the placeholder of the localized
                    // lock-failure text.
                    string message = string.Empty;
                    message = string.Format(Convert.ToString(Application.Current.Resources["UNKNOWN_ERROR_LOCKING_PASSWORD"]), this.SidePanelViewModel.CurrentDomainSelected);
                    ZenvivanDialogContextViewModel alertMessageViewModel = new ZenvivanDialogContextViewModel(message, MessageType.Alert, ResultSelectionOptions.CancelOkay, DialogResult.Cancel);
                    alertMessageViewModel.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();

                    alertMessageViewModel.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    //Valid error code of less than max uint32 limit should be only used in ErrorCode.
                    alertMessageViewModel.ErrorCode = (int)MLSErrorCodes.Error_Locking_Password;
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Settings", message, string.Format("{0}", alertMessageViewModel.ErrorCode));

                    //Opens up popup informing user the operation has failed
                    ZenvivanDialogService alertService = new ZenvivanDialogService();
                    IDialog enterPasswordDialog = alertService.CreateDialog(alertMessageViewModel);
                    enterPasswordDialog.ShowDialog();

                    //Writing into log file
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", this._className, functionName, null, null, unexpectedException), LogLevel.ERROR);
                }
                else //unlock failed
                {
                    // Unlock-failure counterpart of the branch above, differing only in the
                    // message resource and the error code.
                    string message = string.Empty;
                    message = string.Format(Convert.ToString(Application.Current.Resources["UNKNOWN_ERROR_UNLOCKING_PASSWORD"]), this.SidePanelViewModel.CurrentDomainSelected);
                    ZenvivanDialogContextViewModel alertMessageViewModel = new ZenvivanDialogContextViewModel(message, MessageType.Alert, ResultSelectionOptions.CancelOkay, DialogResult.Cancel);
                    alertMessageViewModel.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();

                    alertMessageViewModel.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    //Valid error code of less than max uint32 limit should be only used in ErrorCode.
                    alertMessageViewModel.ErrorCode = (int)MLSErrorCodes.Error_Unlocking_Password;
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Settings", message, string.Format("{0}", alertMessageViewModel.ErrorCode));

                    //Opens up popup informing user the operation has failed
                    ZenvivanDialogService alertService = new ZenvivanDialogService();
                    IDialog enterPasswordDialog = alertService.CreateDialog(alertMessageViewModel);
                    enterPasswordDialog.ShowDialog();

                    //Writing into log file
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", this._className, functionName, null, null, unexpectedException), LogLevel.ERROR);
                }
            }

            // Reached after success and after a caught exception alike, since the catch does not
            // rethrow.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", this._className, functionName), LogLevel.VERBOSE);
        }

        /// <summary>
        /// Async void because it is a command handler; an exception thrown after the reset await
        /// is not caught here and reaches the dispatcher.
        /// </summary>
        private async void ExecuteDisablePasswordCommand(object parameter)
        {
            string functionName = "ExecuteDisablePasswordCommand";
            // The argument list is built only when verbose logging is enabled, unlike the
            // unconditional Exiting message at the end.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE)) MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", this._className, functionName, new List<Argument>()
                {
                   new Argument() { Name = "parameter", Value = parameter, Type = "object"},
                }), LogLevel.VERBOSE);
            // The busy indicator is shown through the dispatcher before the reset is awaited and
            // is closed in the finally block, so it goes away whether the reset returns or throws.
            TryInvokeActiveDispatcher(new Action(() => { ShowDelayIndicator(Application.Current.Resources["SYSTEM_MSG"].ToString(), Application.Current.Resources["APPLYING_SETTINGS_MSG"].ToString()); }));

            // Stays false if ResetPassword throws, which sends an exception down the same
            // failure-dialog path as a false result.
            bool resetResultAdj = false;
            try
            {
                resetResultAdj = await this.SidePanelViewModel.mlsFeatureService.ResetPassword((int)SecurityDomain.Adjustment);
            }
            catch (Exception unexpectedException)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", this._className, functionName, null, null, unexpectedException), LogLevel.ERROR);
            }
            finally
            {
                TryInvokeActiveDispatcher(new Action(() => { CloseDelayIndicator(); }));
            }

            if (resetResultAdj)
            {
                // Awaited before the success dialog is created, so ShowKeyCycle has completed
                // before the user sees the confirmation.
                await this.SidePanelViewModel.mlsFeatureService.ShowKeyCycle();
                InformationDialogViewModel informationDialog = new InformationDialogViewModel(string.Empty, MessageType.Information, DialogResult.Ok)
                {
                    DialogTitle = Application.Current.Resources["DISABLE_PASSWORD"].ToString(),
                    Message = Application.Current.Resources["PWD_DISABLE_SUCCESS_TITLE"].ToString()
                };
                // Success is logged with a null code argument, whereas every failure path passes
                // its error code.
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Settings", informationDialog.Message ?? string.Empty, null);
                ZenvivanDialogService alertService = new ZenvivanDialogService();
                IDialog enterPasswordDialog = alertService.CreateDialog(informationDialog);
                enterPasswordDialog.ShowDialog();
            }
            else
            {
                string message = string.Empty;
                // The ADJUSTMENT resource fills the domain-name placeholder of the failure text.
                message = string.Format(Convert.ToString(Application.Current.Resources["PWD_FAILED_TO_DISABLE"]), Convert.ToString(Application.Current.Resources["ADJUSTMENT"]));
                ZenvivanDialogContextViewModel alertMessageViewModel = new ZenvivanDialogContextViewModel(message, MessageType.Alert, ResultSelectionOptions.CancelOkay, DialogResult.Cancel);
                alertMessageViewModel.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();

                alertMessageViewModel.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                //Valid error code of less than max uint32 limit should be only used in ErrorCode.
                alertMessageViewModel.ErrorCode = (int)MLSErrorCodes.Error_Disabling_Password;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Settings", message, string.Format("{0}", alertMessageViewModel.ErrorCode));

                //Opens up popup informing user the operation has failed
                ZenvivanDialogService alertService = new ZenvivanDialogService();
                IDialog enterPasswordDialog = alertService.CreateDialog(alertMessageViewModel);
                enterPasswordDialog.ShowDialog();
            }
            // Only a successful reset changes the cached status; on failure it keeps its previous
            // value.
            if (resetResultAdj)
            {
                this.SidePanelViewModel.AdjustmentDomainStatus = LockStatus.PasswordNotSet;
            }
            // Rebuilds the panel from the side panel's IsEnabled check, which takes the
            // no-password branch when the domain is no longer reported as enabled.
            CheckEnabledPasswords();
            this.SidePanelViewModel.SynchronizeViewModelsWithSecuritySettings();
            //Status from the SidePanelViewModel will be updated to DomainListItemViewModel as well.
            this.SidePanelViewModel.Items.FirstOrDefault(x => x.Domain == SecurityDomain.Adjustment).LockStatus = this.SidePanelViewModel.AdjustmentDomainStatus;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", this._className, functionName), LogLevel.VERBOSE);
        }
        /// <summary>
        /// Refreshes the panel for the adjustment domain: with a password enabled it defers to
        /// IntializeData, otherwise it shows NO_PASSWORD_SET and turns the lock/unlock panel off.
        /// </summary>
        public void CheckEnabledPasswords()
        {
            String functionName = "CheckEnabledPasswords";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", this._className, functionName), LogLevel.VERBOSE);
            // The unlock password input is hidden on every refresh, as ExecuteLockUnlockCommand
            // also does at its start.
            IsUnlockPasswordVisible = false;
            if (this.SidePanelViewModel.IsEnabled(SecurityDomain.Adjustment))
            {
                IntializeData();
            }
            else
            {
                PassWordStatus = Convert.ToString(Application.Current.Resources["NO_PASSWORD_SET"]);
                LockUnlockPanelState = false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", this._className, functionName), LogLevel.VERBOSE);
        }

        /// <summary>
        /// Sets the button text from IsLocked first, then derives the status and the password panel
        /// state from that text. For example, a locked domain gives Unlock text, LOCKED status and
        /// a disabled password panel.
        /// </summary>
        private void IntializeData()
        {
            String functionName = "IntializeData";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", this._className, functionName), LogLevel.VERBOSE);
            LockUnlockPanelState = true;
            if (this.SidePanelViewModel.IsLocked(SecurityDomain.Adjustment))
            {
                LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
            }
            else
            {
                LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
            }

            IsPasswordVisible = false;
            // Compares against the same resource just assigned, so this branch mirrors the
            // IsLocked result above.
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

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", this._className, functionName), LogLevel.VERBOSE);
        }
        #endregion
    }
}
