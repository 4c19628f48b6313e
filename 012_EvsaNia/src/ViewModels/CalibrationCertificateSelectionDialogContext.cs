/*
 * Wraps a certificate-selection view model as a dialog context. The constructor copies the view
 * model's grid DataView, its select-all state and two of its commands. The context's own checkbox
 * command forwards each execution to the captured checkbox command. The OK button runs the
 * captured confirm command and then the base handler, and it is enabled only while the view model
 * reports ConfirmBtnIsEnable. The dialog title and the confirm button text come from application
 * resources, with literal fallbacks when a key is missing or not a string.
 */
using Applications.Core;
using Applications.Core.ViewModels;
using EltaNia.Services.ECUCalibration.Models;
using Common;
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using Common.Models;

namespace EvsaNia.ViewModels
{
    internal class CalibrationCertificateSelectionDialogContext : ZenvivanDialogContextViewModel
    {
        #region property

        /// <summary>
        /// Kept so the OK button can read ConfirmBtnIsEnable and the select-all setter can reach
        /// the view model's command. It stays null when the constructor gets null, which keeps OK
        /// disabled.
        /// </summary>
        private CalibrationCertificateSelectionDialogViewModel _calibrationCertificateSelectionDialogViewModel { get; }

        /// <summary>
        /// Bound by the view. Every execution goes through
        /// OnExecute_Checkbox_CertSelectionChangedCommand to the external command captured in the
        /// constructor.
        /// </summary>
        public ICommand Checkbox_CertificateSelectionChangedCommand { get; private set; }

        /// <summary>
        /// These hold the command references read once at construction. If the view model later
        /// replaces its commands, this context still calls the old ones.
        /// </summary>
        private ICommand _checkbox_CertificateSelectionChangedCommandExternal = null;
        private ICommand _confirmCommandExternal = null;

        private DataView _gridViewCertificationsList;
        public DataView GridViewCertificationsList
        {
            get => _gridViewCertificationsList;
            // The view model's own DataView object is assigned here, so row and checkbox edits
            // made through the grid are seen by both sides.
            set => SetPropertyValue(ref _gridViewCertificationsList, value, true, nameof(GridViewCertificationsList));
        }

        private bool _selectAllCheckBoxIsChecked;

        public bool SelectAllCheckBoxIsChecked
        {
            get => _selectAllCheckBoxIsChecked;
            set
            {
                try
                {
                    // Setting the same value again does nothing, so the view model's command runs
                    // only on a real change. For example, copying false over the default false in
                    // the constructor makes no call.
                    if (_selectAllCheckBoxIsChecked != value )
                    {
                        SetPropertyValue(ref _selectAllCheckBoxIsChecked, value, true, nameof(SelectAllCheckBoxIsChecked));
                        // The new bool is passed as the command parameter. The null-conditionals
                        // skip the call when there is no view model or no command.
                        _calibrationCertificateSelectionDialogViewModel?.Checkbox_CertificateSelectionCheckedChanged?.Execute(SelectAllCheckBoxIsChecked);
                    }
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred while setting SelectAllCheckBoxIsChecked property.", this._className, string.Empty, exception: ex));
                }
            }
        }

        #endregion property

        private string _className = nameof(CalibrationCertificateSelectionDialogContext);

        public CalibrationCertificateSelectionDialogContext(CalibrationCertificateSelectionDialogViewModel calibrationCertificateSelectionDialogViewModel) : base(string.Empty, MessageType.Default, ResultSelectionOptions.OK, DialogResult.Cancel)
        {
            ViewModelType = nameof(CalibrationCertificateSelectionDialogContext);
            
            if (calibrationCertificateSelectionDialogViewModel != null)
            {
                // The view model is stored before SelectAllCheckBoxIsChecked is copied. A copied
                // true value then reaches the setter with the view model present, and its
                // select-all command runs once during construction.
                _calibrationCertificateSelectionDialogViewModel = calibrationCertificateSelectionDialogViewModel;
                this.GridViewCertificationsList = calibrationCertificateSelectionDialogViewModel.GridViewCertificationsList;
                SelectAllCheckBoxIsChecked = calibrationCertificateSelectionDialogViewModel.SelectAllCheckBoxIsChecked;
                _checkbox_CertificateSelectionChangedCommandExternal = calibrationCertificateSelectionDialogViewModel.Checkbox_CertificateSelectionChangedCommand;
                _confirmCommandExternal = calibrationCertificateSelectionDialogViewModel.ConfirmCommand;
            }
            
            // The can-execute handler always returns true, so the checkbox command is always
            // enabled.
            Checkbox_CertificateSelectionChangedCommand = new RelayCommand(Execute_Checkbox_CertSelectionChangedCommand, OnCanExecute_Checkbox_CertSelectionChangedCommand);

            this.DialogTitle = "Certification Codes";

            try
            {
                // The `as string ?? "CONFIRM"` pattern covers a missing or non-string resource.
                // Other failures in this block land in the catch, which keeps the literal title.
                string confirmText = Application.Current.Resources["CONFIRM"] as string ?? "CONFIRM";

                this. OverrideButtonDisplayText(DialogResult.OK, confirmText);

                DialogTitle = Application.Current.Resources["LABEL_DIAG_TITLE_CERTIFICATION"] as string ?? "Certification Codes";

            }
            catch (Exception ex)
            {
                this.DialogTitle = "Certification Codes";
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred while initializing new instance of CalibrationCertificateSelectionDialogContext class", this._className, nameof(CalibrationCertificateSelectionDialogContext), exception: ex));
            }

            this.WindowSize = new Size(800, 400);
        }

        /// <summary>
        /// OK is allowed only when a view model was supplied and it currently reports
        /// ConfirmBtnIsEnable.
        /// </summary>
        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            return this._calibrationCertificateSelectionDialogViewModel != null && this._calibrationCertificateSelectionDialogViewModel.ConfirmBtnIsEnable;
        }

        protected override void OnExecute_OKCommand(object commandParameter)
        {
            try
            {
                // The external confirm command runs before the base OK handler, so the view model
                // acts on the selection first.
                if (_confirmCommandExternal != null)
                {
                    _confirmCommandExternal.Execute(commandParameter);
                }

                base.OnExecute_OKCommand(commandParameter);

            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred ", this._className, nameof(OnExecute_OKCommand), exception: ex));
                // If the confirm command or the base handler throws, the error is logged and
                // Result is still set to OK.
                this.Result = DialogResult.OK;
            }
        }


        #region Command: Checkbox_CertSelectionChangedCommand


        private void Execute_Checkbox_CertSelectionChangedCommand(object commandParameter)
        {
            OnExecute_Checkbox_CertSelectionChangedCommand(commandParameter);
        }

        protected virtual bool OnCanExecute_Checkbox_CertSelectionChangedCommand(object commandParameter)
        {
            return true;
        }

        private bool CanExecute_Checkbox_CertSelectionChangedCommand(object commandParameter)
        {
            return OnCanExecute_Checkbox_CertSelectionChangedCommand(commandParameter);
        }

        protected virtual void OnExecute_Checkbox_CertSelectionChangedCommand(object commandParameter)
        {
            string methodName = nameof(OnExecute_Checkbox_CertSelectionChangedCommand);
            // The argument list is built only when Debug logging is enabled, which avoids the
            // allocation otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var parameterList = new System.Collections.Generic.List<Argument> { new Argument { Name = nameof(commandParameter), Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", this._className, methodName, parameterList));
            }

            try
            {
                // Any exception from the external command is logged and swallowed, so the Exiting
                // log line is still written.
                if (_checkbox_CertificateSelectionChangedCommandExternal != null)
                {
                    _checkbox_CertificateSelectionChangedCommandExternal.Execute(commandParameter);
                }

            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred ", this._className, methodName, exception: ex));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", this._className, methodName));
        }

        #endregion Command: Checkbox_CertSelectionChangedCommand
    }
}
