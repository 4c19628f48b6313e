/*
 * Drives the OEM security-domain tab: it unlocks the domain with a typed password, locks it again,
 * or disables its password. Every action goes through the password service held by
 * SidePanelViewModel and shows a dialog on failure. Each action ends by writing the resulting
 * state into SidePanelViewModel.OEMDomainStatus, synchronising the other view models and copying
 * that status onto the OEM entry of the side panel's Items. The lock/unlock direction is read from
 * the current button caption. CheckEnabledPasswords and IntializeData set that caption from the
 * domain's enabled and locked state.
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
	public class OemViewModel : MasterDomainViewModel
	{
		// Logging Helper Variables
		private const string _className = "OemViewModel";

		public OemViewModel()
		{
			const string functionName = "OemViewModel";
			// The null-conditional call plus ?? gives the fixed caption when no resource is found
			// under that key, so construction does not depend on that resource being defined.
			this.DisablePasswordButtonText = Application.Current.Resources["DISABLE_OEM_PASSWORD"]?.ToString() ?? "DISABLE OEM PASSWORD";
			// Logging Enter
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Entered ", _className, functionName), LogLevel.INFO_LVL);

			LockUnlockCommand = new RelayCommand(ExecuteLockUnlockCommand, CanExecute_LockUnlockCommand);
			DisablePasswordCommand = new RelayCommand(ExecuteDisablePasswordCommand, CanExecute_DisablePasswordCommand);

			// Logging Exit
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Exiting ", _className, functionName), LogLevel.INFO_LVL);
		}

		private bool CanExecute_DisablePasswordCommand(object parameter)
		{
			// Disable follows the inherited IsDisablePasswordBtnEnabled flag, while lock/unlock is
			// always executable and decides what to do only when run.
			return this.IsDisablePasswordBtnEnabled;
		}

		private bool CanExecute_LockUnlockCommand(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Being async void, the command handler returns to its caller at the first await, and the
		/// dialogs and state refresh below run after the reset completes.
		/// </summary>
		private async void ExecuteDisablePasswordCommand(object parameter)
		{
			// Logging Var
			const string functionName = "ExecuteDisablePasswordCommand";

			// Logging Enter
			if (MsgLogger.Instance.CanLogMsg(LogLevel.INFO_LVL))
			{
				List<Argument> args = new List<Argument>() { new Argument(){Name = "parameter", Value = parameter, Type = "object"} };
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Entered ", _className, functionName, args), LogLevel.INFO_LVL);
			}
			
			// The busy indicator is requested through the dispatcher before the reset, and its
			// close is requested straight after, ahead of either result dialog.
			this.TryInvokeActiveDispatcher(()=>ShowDelayIndicator(Application.Current.Resources["SYSTEM_MSG"].ToString(),Application.Current.Resources["APPLYING_SETTINGS_MSG"].ToString()));

			// The domain enum is passed as its int value. The bool result picks the dialog below
			// and also decides whether the stored status is cleared afterwards.
			bool resetResult = await this.SidePanelViewModel.mlsFeatureService.ResetPassword((int)global::Common.SecurityDomain.OEM);

			this.TryInvokeActiveDispatcher(()=>CloseDelayIndicator());
			if (resetResult)
			{
				// On success the key cycle is awaited before the confirmation dialog is built. The
				// confirmation text is then written to the activity log under "Workorder" with no
				// detail.
				await this.SidePanelViewModel.mlsFeatureService.ShowKeyCycle();
				InformationDialogViewModel confirmationDialogViewModel = new InformationDialogViewModel("");
				confirmationDialogViewModel.DialogTitle = Application.Current.Resources["DISABLE_PASSWORD"].ToString();
				confirmationDialogViewModel.Message = Application.Current.Resources["PWD_DISABLE_SUCCESS_TITLE"].ToString();
				ApplicationContext.ServiceLocator.GetInstance<Applications.Core.IActivityLogger>().Log<string>("Workorder", confirmationDialogViewModel.Message ?? "", null);
				ZenvivanDialogService viewService = new ZenvivanDialogService();
				viewService.CreateDialog(confirmationDialogViewModel).ShowDialog();
			}
			else
			{
				string msg = string.Empty;
				// The resource text is a format string whose placeholder takes the localised OEM
				// name. Convert.ToString turns a missing resource into an empty string rather than
				// null.
				msg = string.Format(System.Convert.ToString(Application.Current.Resources["PWD_FAILED_TO_DISABLE"]), System.Convert.ToString(Application.Current.Resources["OEM"]));
				ZenvivanDialogContextViewModel dialogDataContext = new ZenvivanDialogContextViewModel(msg, MessageType.DANGER, ResultSelectionOptions.Single_Close);
				dialogDataContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
				dialogDataContext.OverrideButtonDisplayText(DialogResult.CLOSE, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
				dialogDataContext.ErrorCode = (int)EvsaNia.Common.ErrorCodes.SecuritySettingOEMPasswordResetFailedOnDomainSelect;
				ApplicationContext.ServiceLocator.GetInstance<Applications.Core.IActivityLogger>().Log<string>("Workorder", msg,
												string.Format("{0}", dialogDataContext.ErrorCode));
				ZenvivanDialogService viewService = new ZenvivanDialogService();
				viewService.CreateDialog(dialogDataContext).ShowDialog();
			}

			// Only a successful reset marks the stored status PasswordNotSet; after a failure it
			// keeps its earlier value. The refresh steps that follow run in both cases.
			if (resetResult)
			{
				this.SidePanelViewModel.OEMDomainStatus = LockStatus.PasswordNotSet;
			}
			// This runs before SynchronizeViewModelsWithSecuritySettings, so this tab's status
			// text, caption and panel state are rebuilt from the domain's current state first.
			CheckEnabledPasswords();
			this.SidePanelViewModel.SynchronizeViewModelsWithSecuritySettings();
			// Copies the stored OEM status onto the side-panel item whose Domain is OEM, so the
			// list entry matches this tab.
			this.SidePanelViewModel.Items.FirstOrDefault(x => x.Domain == global::Common.SecurityDomain.OEM).LockStatus = this.SidePanelViewModel.OEMDomainStatus;

			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Exiting ", _className, functionName), LogLevel.INFO_LVL);
		}

		/// <summary>
		/// Worked case: the caption equals BUTTON_UNLOCK, the domain is locked and ValidatePassword
		/// accepts the entry, so the caption becomes BUTTON_LOCK and the status UNLOCKED. With a
		/// wrong password the caption stays, an error dialog appears and the entry is still
		/// cleared. Any other caption locks the domain without a password check.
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
				// The caption is the only input that picks the direction, so it must stay paired
				// with the real lock state.
				if (this.LockUnlockButtonText == Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]))
				{
					// If the caption says unlock but the domain is not locked, this branch does
					// nothing and execution goes straight to clearing the entry and re-reading the
					// status.
					if (this.SidePanelViewModel.IsLocked(global::Common.SecurityDomain.OEM))
					{
						// Acceptance by ValidatePassword is the whole unlock step here; no other
						// unlock call is made.
						if (this.SidePanelViewModel.mlsFeatureService.ValidatePassword((int)global::Common.SecurityDomain.OEM, (this.Password)))
						{
							LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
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
					// Locking needs no password. If LockSecurityDomain throws, the caption and
					// status stay unchanged and the catch block reports the error.
					this.SidePanelViewModel.mlsFeatureService.LockSecurityDomain(global::Common.SecurityDomain.OEM);
					this.PassWordStatus = Convert.ToString(Application.Current.Resources["LOCKED"]);
					LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
				}

				// ResetPasswordBox is true only while Password is emptied, so the entry is cleared
				// after each attempt that reaches this point.
				this.SidePanelViewModel.ResetPasswordBox = true;
				this.Password = "";
				this.SidePanelViewModel.ResetPasswordBox = false;
				// The status is re-read from the service rather than inferred from the branch
				// taken, so it is correct even when the unlock branch changed nothing.
				this.SidePanelViewModel.OEMDomainStatus = this.SidePanelViewModel.GetLockStatus(global::Common.SecurityDomain.OEM);
				this.SidePanelViewModel.SynchronizeViewModelsWithSecuritySettings();
				this.SidePanelViewModel.Items.FirstOrDefault(x => x.Domain == global::Common.SecurityDomain.OEM).LockStatus = this.SidePanelViewModel.OEMDomainStatus;
			}
			catch (Exception exception)
			{
				// Chooses the lock or unlock error text from the stored status, which is not
				// refreshed before an exception, so it shows the state from before this attempt
				// (not locked before: the lock failed).
				if (this.SidePanelViewModel.OEMDomainStatus.ToString() != LockStatus.Lock.ToString())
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
					// On this path the entry is not cleared and the side panel is not
					// re-synchronised, because the try block was left early. The exception details
					// go only to the message log.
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
		/// An enabled domain gets its lock/unlock display from IntializeData. Otherwise the status
		/// reads NO_PASSWORD_SET and the lock/unlock panel is turned off.
		/// </summary>
		private void CheckEnabledPasswords()
		{
			// Logging Var
			const string functionName = "CheckEnabledPasswords";

			// Logging Enter
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Entered ", _className, functionName), LogLevel.INFO_LVL);
			if (this.SidePanelViewModel.IsEnabled(global::Common.SecurityDomain.OEM))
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

		/// <summary>
		/// Sets caption and status as a pair from IsLocked: locked gives BUTTON_UNLOCK with LOCKED,
		/// unlocked gives BUTTON_LOCK with UNLOCKED. ExecuteLockUnlockCommand depends on this
		/// pairing, because it reads the caption to choose its action.
		/// </summary>
		private void IntializeData()
		{
			// Logging Var
			const string functionName = "IntializeData";

			// Logging Enter
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Entered ", _className, functionName), LogLevel.INFO_LVL);
			LockUnlockPanelState = true;
			if (this.SidePanelViewModel.IsLocked(global::Common.SecurityDomain.OEM))
			{
				LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_UNLOCK"]);
				this.PassWordStatus = Convert.ToString(Application.Current.Resources["LOCKED"]);
			}
			else
			{
				LockUnlockButtonText = Convert.ToString(Application.Current.Resources["BUTTON_LOCK"]);
				this.PassWordStatus = Convert.ToString(Application.Current.Resources["UNLOCKED"]);
			}

			// Logging Exit
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO_LVL, "Exiting ", _className, functionName), LogLevel.INFO_LVL);
		}

	}

}
