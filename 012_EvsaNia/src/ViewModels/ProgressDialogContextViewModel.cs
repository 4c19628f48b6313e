/*
 * Holds the bindable state of a generic progress dialog. This is a maximum, a raw progress value,
 * a separate integer for display, a flag for showing the progress and a flag for the indeterminate
 * mode. Each setter goes through SetPropertyValue. Nothing here derives DisplayProgress from
 * Progress or MaxValue, so callers that update one must update the other themselves.
 */
using Applications.Core;
using System;

namespace EvsaNia.ViewModels
{
    public class ProgressDialogContextViewModel : ZenvivanDialogContextViewModel
    {
        /// <summary>
        /// The defaults are a Cancel-only option set and OK as the default result. The dialog
        /// starts in indeterminate mode until a caller clears IsIndeterminate.
        /// </summary>
        public ProgressDialogContextViewModel(
            string message,
            MessageType messageType = MessageType.None,
            ResultSelectionOptions options = ResultSelectionOptions.Cancel,
            DialogResult defaultResult = DialogResult.OK)
            : base(message, messageType, options, defaultResult)
        {
            IsIndeterminate = true;
            ViewModelType = "ProgressDialogContextViewModel";
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set { SetPropertyValue(ref _maxValue, value, true); }
        }

        public double Progress
        {
            get { return _progress; }
            set { SetPropertyValue(ref _progress, value, true); }
        }

        public int DisplayProgress
        {
            get { return _displayProgress; }
            set { SetPropertyValue(ref _displayProgress, value, true); }
        }

        public bool IsProgressVisible
        {
            get { return _isProgressVisible; }
            set { SetPropertyValue(ref _isProgressVisible, value, true); }
        }

        public bool IsIndeterminate
        {
            get { return _isIndeterminate; }
            set { SetPropertyValue(ref _isIndeterminate, value, true); }
        }

        private double _progress;
        private int _displayProgress;
        private bool _isIndeterminate;
        /// <summary>
        /// Defaults to 100, so Progress set to 45 means 45 percent until MaxValue is changed.
        /// </summary>
        private double _maxValue = 100;
        private bool _isProgressVisible = true;
        
    }
}
