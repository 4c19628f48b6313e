/*
 * Drives the Reset security-domain tab the same way OemViewModel drives the OEM tab: unlock by
 * password, lock, or disable the password. The work goes through SidePanelViewModel's password
 * service, with results kept in SidePanelViewModel.ResetDomainStatus and on the Reset entry of its
 * Items. Unlike the OEM tab, each lock/unlock attempt first hides the unlock password field, and a
 * successful disable is logged under "Settings". Its IntializeData sets only the button caption,
 * leaving the status text as it was.
 */
using Applications.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaNia.Common;
using Common.Models;

using System.Windows;
using Common;

namespace EvsaNia.ViewModels
{
	public class ResetViewModel : MasterDomainViewModel
	{
		// Logging Helper Variables
		private const string _className = "ResetViewModel";
		public ResetViewModel()
		{
			const string functionName = "ResetViewModel";
			// The ?? gives the fixed caption when the resource lookup yields null.
			this.DisablePasswordButtonText = Application.Current.Resources["DISABLE_RESET_PASSWORD"]?.ToString() ?? "DISABLE RESET PASSWORD";
			// Logging Enter
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Entered ", _className, functionName), LogLevel.INFO_LVL);

			LockUnlockCommand = new RelayCommand(ExecuteLockUnlockCommand, CanExecute_LockUnlockCommand);
			DisablePasswordCommand = new RelayCommand(ExecuteDisablePasswordCommand, CanExecute_DisablePasswordCommand);
		
			// Logging Exit
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Exiting ", _className, functionName), LogLevel.INFO_LVL);
		}
		
		private bool CanExecute_DisablePasswordCommand(object parameter)
		{
			// The Disable command follows the inherited IsDisablePasswordBtnEnabled flag.
			// Lock/unlock can always run and chooses its action from the caption.
			return this.IsDisablePasswordBtnEnabled;
		}

		private bool CanExecute_LockUnlockCommand(object parameter)
		{
			return true;
		}

		/// <summary>
		/// async void: the handler returns at the first await, and the dialogs and refresh below
		/// run once ResetPassword completes.
		/// </summary>
		private async void ExecuteDisablePasswordCommand(object parameter)
		{
			// Logging Var
			const string functionName = "ExecuteDisablePasswordCommand";

			// Logging Enter
			if (MsgLogger.Instance.CanLogMsg(LogLevel.INFO_LVL))
			{
				List<Argument> args = new List<Argument>() { new Argument() { Name = "parameter", Value = parameter, Type = "object" } };
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Entered ", _className, functionName, args), LogLevel.INFO_LVL);
			}
			
			// The indicator is requested before the reset and its close straight after, so it is
			// gone before either outcome dialog is built.
			this.TryInvokeActiveDispatcher(()=>ShowDelayIndicator(Application.Current.Resources["SYSTEM_MSG"].ToString(),Application.Current.Resources["APPLYING_SETTINGS_MSG"].ToString()));

			// The Reset domain's int value identifies the domain to the service. The returned bool
			// chooses both the dialog and whether the stored status is cleared.
			bool resetResult = await this.SidePanelViewModel.mlsFeatureService.ResetPassword((int)global::Common.SecurityDomain.Reset);

			this.TryInvokeActiveDispatcher(()=>CloseDelayIndicator());
			if (resetResult)
			{
				await this.SidePanelViewModel.mlsFeatureService.ShowKeyCycle();
				InformationDialogViewModel confirmationDialogViewModel = new InformationDialogViewModel("");
				confirmationDialogViewModel.DialogTitle = Application.Current.Resources["DISABLE_PASSWORD"].ToString();
				confirmationDialogViewModel.Message = Application.Current.Resources["PWD_DISABLE_SUCCESS_TITLE"].ToString();
				// Success goes to the activity log under the "Settings" category, while the
				// failure path below logs under "Workorder" with the error code as detail.
				ApplicationContext.ServiceLocator.GetInstance<Applications.Core.IActivityLogger>().Log<string>("Settings", confirmationDialogViewModel.Message ?? "", null);
				ZenvivanDialogService viewService = new ZenvivanDialogService();
				viewService.CreateDialog(confirmationDialogViewModel).ShowDialog();
			}
			else
			{
				string msg = string.Empty;
				// The placeholder of the failure text is filled with the localised name stored
				// under RESET. A missing resource becomes an empty string through
				// Convert.ToString.
				msg = string.Format(System.Convert.ToString(Application.Current.Resources["PWD_FAILED_TO_DISABLE"]), System.Convert.ToString(Application.Current.Resources["RESET"]));
				ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(msg, MessageType.DANGER, ResultSelectionOptions.Single_Close);
				dialogDataContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
				dialogDataContext.OverrideButtonDisplayText(DialogResult.CLOSE, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
				dialogDataContext.ErrorCode = (int)EvsaNia.Common.ErrorCodes.SecuritySettingOEMPasswordResetFailedOnDomainSelect;
				ApplicationContext.ServiceLocator.GetInstance<Applications.Core.IActivityLogger>().Log<string>("Workorder", msg,
												string.Format("{0}", dialogDataContext.ErrorCode));
				ZenvivanDialogService viewService = new ZenvivanDialogService();
				viewService.CreateDialog(dialogDataContext).ShowDialog();
			}

			// Only a successful reset sets PasswordNotSet; a failed one keeps the previous stored
			// status for the refresh below.
			if (resetResult)
			{
				this.SidePanelViewModel.ResetDomainStatus = LockStatus.PasswordNotSet;
			}
			// This rebuilds the caption and panel state before the other view models are
			// synchronised. The status text is changed here only when the domain is no longer
			// enabled.
			CheckEnabledPasswords();
			this.SidePanelViewModel.SynchronizeViewModelsWithSecuritySettings();
			// Copies the stored Reset status onto the side-panel item whose Domain is Reset.
			this.SidePanelViewModel.Items.FirstOrDefault(x => x.Domain == global::Common.SecurityDomain.Reset).LockStatus = this.SidePanelViewModel.ResetDomainStatus;
			
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Exiting ", _className, functionName), LogLevel.INFO_LVL);
		}

		/// <summary>
		/// Example: the caption is BUTTON_UNLOCK, the domain is locked and the password validates,
		/// so the caption becomes BUTTON_LOCK and the status UNLOCKED. A wrong password leaves both
		/// and shows an error dialog. Any other caption locks the domain with no password check.
		/// </summary>
		private void ExecuteLockUnlockCommand(object parameter)
		{
			// Logging Var
			const string functionName = "ExecuteLockUnlockCommand";

			// Logging Enter
			if (MsgLogger.Instance.CanLogMsg(LogLevel.INFO_LVL))
			{
				List<Argument> args = new List<Argument>() { new Argument() { Name = "parameter", Value = parameter, Type = "object" } };
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Entered ", _className, functionName, args), LogLevel.INFO_LVL);
			}

			try
			{
				// The unlock password field is hidden at the start of every attempt, before either
				// branch runs and whether or not the attempt then succeeds.
				this.IsUnlockPasswordVisible = false;
				// The direction comes from comparing the visible caption with the BUTTON_UNLOCK
				// resource text, so the caption has to match the real lock state.
				if (this.LockUnlockButtonText == Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]))
				{
					// When the caption says unlock but the domain is not locked, nothing happens
					// here apart from the clearing and status refresh that follow.
					if (this.SidePanelViewModel.IsLocked(global::Common.SecurityDomain.Reset))
					{
						// Passing ValidatePassword is the whole unlock step; no separate unlock
						// call follows.
						if (this.SidePanelViewModel.mlsFeatureService.ValidatePassword((int)global::Common.SecurityDomain.Reset, (this.Password)))
						{
							this.LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
							this.PassWordStatus = Convert.ToString(Application.Current.Resources["UNLOCKED"]);
						}
						else
						{
							string msg = string.Empty;
							msg = Convert.ToString(Application.Current.Resources["INVALIDPASSENTER"]);
							ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(msg, MessageType.DANGER, ResultSelectionOptions.Single_Close);
							dialogDataContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
							dialogDataContext.OverrideButtonDisplayText(DialogResult.CLOSE, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
							dialogDataContext.ErrorCode = (int)EvsaNia.Common.ErrorCodes.SecuritySettingOEMPasswordUnlockUnknownError;
							ApplicationContext.ServiceLocator.GetInstance<Applications.Core.IActivityLogger>().Log<string>("Workorder", msg,
															string.Format("{0}", dialogDataContext.ErrorCode));
							ZenvivanDialogService viewService = new ZenvivanDialogService();
							viewService.CreateDialog(dialogDataContext).ShowDialog();
						}
					}
				}
				else
				{
					// If locking throws, the caption and status keep their old values and the
					// catch block chooses its message from the stored status.
					this.SidePanelViewModel.mlsFeatureService.LockSecurityDomain(global::Common.SecurityDomain.Reset);
					this.LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
					this.PassWordStatus = Convert.ToString(Application.Current.Resources["LOCKED"]);
				}

				// ResetPasswordBox is held true only while Password is emptied, then set false
				// again, so the entry is cleared after every attempt that gets this far.
				this.SidePanelViewModel.ResetPasswordBox = true;

				this.Password = "";
				this.SidePanelViewModel.ResetPasswordBox = false;

				// The stored status is re-read from the service, so it is right even when the
				// unlock branch did nothing.
				this.SidePanelViewModel.ResetDomainStatus = this.SidePanelViewModel.GetLockStatus(global::Common.SecurityDomain.Reset);
				this.SidePanelViewModel.SynchronizeViewModelsWithSecuritySettings();
				this.SidePanelViewModel.Items.FirstOrDefault(x => x.Domain == global::Common.SecurityDomain.Reset).LockStatus = this.SidePanelViewModel.ResetDomainStatus;
			}
			catch (Exception exception)
			{
				// Uses the stored status, which still holds the state from before this attempt, to
				// choose the lock or unlock error text (not locked before: the lock failed).
				if (this.SidePanelViewModel.ResetDomainStatus.ToString() != LockStatus.Lock.ToString())
				{
					string msg = string.Empty;
					msg = string.Format(Convert.ToString(Application.Current.Resources["UNKNOWN_ERROR_LOCKING_PASSWORD"]), this.SidePanelViewModel.CurrentDomainSelected);
					ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(msg, MessageType.DANGER, ResultSelectionOptions.Single_Close);
					dialogDataContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
					dialogDataContext.OverrideButtonDisplayText(DialogResult.CLOSE, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
					dialogDataContext.ErrorCode = (int)MLSErrorCodes.Error_Locking_Password;
					ApplicationContext.ServiceLocator.GetInstance<Applications.Core.IActivityLogger>().Log<string>("Workorder", msg,
													string.Format("{0}", dialogDataContext.ErrorCode));
					ZenvivanDialogService viewService = new ZenvivanDialogService();
					viewService.CreateDialog(dialogDataContext).ShowDialog();
					// Leaving the try early skips the password clearing and the side-panel refresh
					// on this path. The exception itself is written only to the message log.
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR_LVL, "Exception occurred ", _className, functionName, null, null, exception), LogLevel.ERROR_LVL);
				}
				else
				{
					string msg = string.Empty;
					msg = string.Format(Convert.ToString(Application.Current.Resources["UNKNOWN_ERROR_UNLOCKING_PASSWORD"]), this.SidePanelViewModel.CurrentDomainSelected);
					ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(msg, MessageType.DANGER, ResultSelectionOptions.Single_Close);
					dialogDataContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
					dialogDataContext.OverrideButtonDisplayText(DialogResult.CLOSE, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
					dialogDataContext.ErrorCode = (int)MLSErrorCodes.Error_Unlocking_Password;
					ApplicationContext.ServiceLocator.GetInstance<Applications.Core.IActivityLogger>().Log<string>("Workorder", msg,
													string.Format("{0}", dialogDataContext.ErrorCode));
					ZenvivanDialogService viewService = new ZenvivanDialogService();
					viewService.CreateDialog(dialogDataContext).ShowDialog();
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR_LVL, "Exception occurred ", _className, functionName, null, null, exception), LogLevel.ERROR_LVL);
				}
			}

			// Logging Exit
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Exiting ", _className, functionName), LogLevel.INFO_LVL);
		}

		/// <summary>
		/// An enabled Reset domain gets its caption from IntializeData. A disabled one shows
		/// NO_PASSWORD_SET and turns the lock/unlock panel off.
		/// </summary>
		private void CheckEnabledPasswords()
		{
			// Logging Var
			const string functionName = "CheckEnabledPasswords";

			// Logging Enter
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Entered ", _className, functionName), LogLevel.INFO_LVL);
			if (this.SidePanelViewModel.IsEnabled(global::Common.SecurityDomain.Reset))
			{
				this.IntializeData();
			}
			else
			{
				PassWordStatus = Convert.ToString(Application.Current.Resources["NO_PASSWORD_SET"]);
				LockUnlockPanelState = false;
			}
			// Logging Exit
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Exiting ", _className, functionName), LogLevel.INFO_LVL);
		}

		private void IntializeData()
		{
			// Logging Var
			const string functionName = "IntializeData";

			// Logging Enter
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Entered ", _className, functionName), LogLevel.INFO_LVL);
			LockUnlockPanelState = true;
			// Only the caption follows IsLocked here: locked gives BUTTON_UNLOCK and unlocked
			// gives BUTTON_LOCK. ExecuteLockUnlockCommand reads this caption to decide its action.
			if (this.SidePanelViewModel.IsLocked(global::Common.SecurityDomain.Reset))
			{
				LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
			}
			else
			{
				LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
			}

			// Logging Exit
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Exiting ", _className, functionName), LogLevel.INFO_LVL);
		}
	}
}
