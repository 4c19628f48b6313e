/*
 * Backs a dialog shown when component detection fails. It holds the expected component name and
 * the one that was actually detected, for display. The base is given the retry, view-logs and
 * close option set. This class adds Retry and Close commands, which only set the dialog Result to
 * Retry or Cancel. Both names are written through the base SetPropertyValue helper.
 */
using Applications.Core;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class DetectionFailureViewModel : ZenvivanDialogContextViewModel
    {
        private string _className = "DetectionFailureViewModel";

        private string componentName;

        private string detectedComponentName;

        /// <summary>
        /// The caller's message, message type and default result are passed through. The option set
        /// is always fixed to RetyrViewLogsClose.
        /// </summary>
        public DetectionFailureViewModel(string message = "", MessageType messageType = MessageType.None, DialogResult defaultResult = DialogResult.None) : base(message, messageType, ResultSelectionOptions.RetyrViewLogsClose, defaultResult)
        {
            ViewModelType = this.GetType().FullName;
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entered ", _className, ViewModelType));
            RetryCommand = new RelayCommand(Execute_RetryCommand);
            CloseCommand = new RelayCommand(Execute_CloseCommand);
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting ", _className, ViewModelType));
        }

        public System.Windows.Input.ICommand RetryCommand { get; private set; }
       
        public System.Windows.Input.ICommand CloseCommand { get; private set; }

        public string ComponentName
        {
            get
            {
                return componentName;
            }

            set
            {
                SetPropertyValue(ref componentName, value, true);
            }
        }

        public string DetectedComponentName
        {
            get
            {
                return detectedComponentName;
            }

            set
            {
                SetPropertyValue(ref detectedComponentName, value, true);
            }
        }

        private void Execute_RetryCommand(object commandParameter)
        {
            Result = DialogResult.Retry;
        }

        /// <summary>
        /// Closing is reported as Cancel, not as a separate close result, so callers must test for
        /// Cancel.
        /// </summary>
        private void Execute_CloseCommand(object commandParameter)
        {
            Result = DialogResult.Cancel;
        }
    }
}
