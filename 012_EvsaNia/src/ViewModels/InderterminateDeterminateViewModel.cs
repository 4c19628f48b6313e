/*
 * Backs a borderless progress dialog that can show either an indeterminate or a determinate bar.
 * It also has optional visibility for the numeric value and the cancel button. The OK button is
 * hidden, so the only way to set a result from here is the Cancel command, which sets Cancel.
 * ProgressBarValue is the value the bar shows. The private Progress<int> created in the
 * constructor writes reported values into it, and Progress<T> runs that callback on the context
 * captured at construction.
 */
using Applications.Core;
using Common.Models;
using System;
using System.Windows;

namespace EvsaNia.ViewModels
{
    public class InderterminateDeterminateViewModel : ZenvivanDialogContextViewModel
    {
        private string _className = "InderterminateDeterminateViewModel";
        private System.Progress<int> progress;
        private int progressbarValue;
        /// <summary>
        /// Both visibilities start Collapsed, so the value text and the cancel button stay hidden
        /// until a caller sets them to Visible.
        /// </summary>
        private Visibility progressBarValueVisibility = Visibility.Collapsed;
        private Visibility cancleButtonVisibility = Visibility.Collapsed;
        private bool isIndeterminateProperty;

        /// <summary>
        /// The base always receives MessageType.None, whatever messageType argument is passed; only
        /// message and defaultResult are forwarded.
        /// </summary>
        public InderterminateDeterminateViewModel(string message = "", MessageType messageType = MessageType.None, DialogResult defaultResult = DialogResult.None) : base(message, MessageType.None, ResultSelectionOptions.OkCancel, defaultResult)
        {
            ViewModelType = this.GetType().FullName;
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, ViewModelType));
            CancelCommand = new RelayCommand(Execute_CancelCommand);
            ParameterReadProgress = new RelayCommand(Execute_ParameterReadProgress);
            ProgressBarValue = 0;
            // No window chrome is drawn for this dialog.
            HasWindowChrome = false;
            // Built after ProgressBarValue is set to 0, so the bar starts at zero. Any value later
            // reported through this Progress<int> goes straight into ProgressBarValue.
            progress = new Progress<int>(value =>
            {
                ProgressBarValue = value;
            });
            // OkCancel is passed to the base, but OK is hidden here, which leaves Cancel as the
            // only visible choice.
            OverrideButtonVisibility(DialogResult.OK, false);
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, ViewModelType));
        }

        public System.Windows.Input.ICommand CancelCommand { get; private set; }

        public System.Windows.Input.ICommand ParameterReadProgress { get; private set; }

        public int ProgressBarValue
        {
            get
            {
                return progressbarValue;
            }

            set
            {
                SetPropertyValue(ref progressbarValue, value, true);
            }
        }

        public Visibility ProgressBarValueVisibility
        {
            get
            {
                return progressBarValueVisibility;
            }

            set
            {
                SetPropertyValue(ref progressBarValueVisibility, value, true);
            }
        }

        public Visibility CancleButtonVisibility
        {
            get
            {
                return cancleButtonVisibility;
            }

            set
            {
                SetPropertyValue(ref cancleButtonVisibility, value, true);
            }
        }

        public bool IsIndeterminateProperty
        {
            get
            {
                return isIndeterminateProperty;
            }

            set
            {
                SetPropertyValue(ref isIndeterminateProperty, value, true);
            }
        }

        private void Execute_ParameterReadProgress(object obj)
        {
        }

        private void Execute_CancelCommand(object commandParameter)
        {
            Result = DialogResult.Cancel;
        }
    }
}
