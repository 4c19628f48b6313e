/*
 * Drives a logging panel's start and stop buttons and the name of a chosen log file through
 * bindable properties. The constructor shows Start and collapses Stop and the file name; the start
 * command swaps the buttons so only Stop shows, and the stop command swaps them back and collapses
 * the file name again. The open-logs command shows a file dialog and stores the picked path in
 * LoggingFile. All three commands are always executable, and each logs its entry and exit at
 * FullDebug.
 */
using Common;
using Common.Models;
using System.Windows.Forms;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class LogGraphViewModel:Applications.Core.ObservableObject
    {
        private string _className = "LogGraphViewModel";

        public ICommand StartLoggingCommand { set; get; }
        public ICommand StopLoggingCommand { set; get; }
        public ICommand OpenLogsCommand { set; get; }

        private string _LoggingFreq;
        /// <summary>
        /// Text shown before any file is picked; it is replaced only when the open-logs dialog
        /// returns true.
        /// </summary>
        private string _LoggingFile = "No File Selected.";
        private System.Windows.Visibility fileNameVisibility;
        /// <summary>
        /// This field is public, so writing it directly skips the StartButtonVisibility setter and
        /// raises no change notification; assign through the property.
        /// </summary>
        public System.Windows.Visibility startButtonVisibility;
        private System.Windows.Visibility stopButtonVisibility;

        /// <summary>
        /// Raises LoggingFreq only when the new string differs, so setting the same value again
        /// fires no notification.
        /// </summary>
        public string LoggingFreq
        {
            get
            { 
                return _LoggingFreq;
            }
            set
            {
                if (_LoggingFreq!=value)
                {
                    _LoggingFreq = value;
                    NotifyPropertyChanged("LoggingFreq");
                }
            }
        }

        /// <summary>
        /// Unlike LoggingFreq, this setter notifies on every assignment, even when the new path
        /// equals the old one.
        /// </summary>
        public string LoggingFile
        {
            get
            {
                return _LoggingFile;
            }
            set
            {
                _LoggingFile = value;
                NotifyPropertyChanged("LoggingFile");
            }
        }

        public System.Windows.Visibility FileNameVisibility
        {
            set
            {
                SetPropertyValue(ref fileNameVisibility, value, "FileNameVisibility");
            }

            get
            {
                return fileNameVisibility;
            }
        }


        public System.Windows.Visibility StartButtonVisibility
        {
            set
            {
                SetPropertyValue(ref startButtonVisibility, value, "StartButtonVisibility");
            }

            get
            {
                return startButtonVisibility;
            }
        }
        public System.Windows.Visibility StopButtonVisibility
        {
            set
            {
                SetPropertyValue(ref stopButtonVisibility, value, "StopButtonVisibility");
            }

            get
            {
                return stopButtonVisibility;
            }
        }
        public LogGraphViewModel()
        {
            //Start the logger
            string mName = "LogGraphViewModel";
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName), Applications.Core.LogLevel.FullDebug);

            StartLoggingCommand = new Applications.Core.RelayCommand(ExecuteStartLoggingCommand, CanExecute_StartLoggingCommand);
            StopLoggingCommand = new Applications.Core.RelayCommand(ExecuteStopLoggingCommand, CanExecute_StopLoggingCommand);
            OpenLogsCommand = new Applications.Core.RelayCommand(ExecuteOpenLogsCommand, CanExecute_OpenLogsCommand);
            // Initial state: only the Start button is visible; FileNameVisibility and
            // StopButtonVisibility return here on stop.
            FileNameVisibility = System.Windows.Visibility.Collapsed;
            StopButtonVisibility=System.Windows.Visibility.Collapsed;
            StartButtonVisibility = System.Windows.Visibility.Visible;
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);
        }

        /// <summary>
        /// Changes only the two button visibilities, so exactly one of Start and Stop is visible
        /// afterwards; LoggingFile and FileNameVisibility are left as they are.
        /// </summary>
        void ExecuteStartLoggingCommand(object parameter)
        {
            //Start the logger
            string mName = "ExecuteStartLoggingCommand";
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName), Applications.Core.LogLevel.FullDebug);

            StopButtonVisibility = System.Windows.Visibility.Visible;
            StartButtonVisibility = System.Windows.Visibility.Collapsed;
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);
        }
        bool CanExecute_StartLoggingCommand(object commandParameter)
        {
            return true;
        }

        /// <summary>
        /// Returns the panel to its constructed state: Stop and the file name collapsed, Start
        /// visible.
        /// </summary>
        void ExecuteStopLoggingCommand(object parameter)
        {
            //Start the logger
            string mName = "ExecuteStopLoggingCommand";
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName), Applications.Core.LogLevel.FullDebug);

            FileNameVisibility = System.Windows.Visibility.Collapsed;
            StopButtonVisibility = System.Windows.Visibility.Collapsed;
            StartButtonVisibility = System.Windows.Visibility.Visible;
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);
        }
        bool CanExecute_StopLoggingCommand(object commandParameter)
        {
            return true;
        }

        void ExecuteOpenLogsCommand(object parameter)
        {
            //Start the logger
            string mName = "ExecuteOpenLogsCommand";
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName), Applications.Core.LogLevel.FullDebug);

            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // Any extension is allowed. ShowDialog returns bool?, so comparing with true treats
            // both false from a cancel and null as no selection, and LoggingFile keeps its
            // previous value.
            openFileDialog.Filter = "All files (*.*)|*.*";

            if (openFileDialog.ShowDialog() == true)
                LoggingFile = openFileDialog.FileName;
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);
        }

        bool CanExecute_OpenLogsCommand(object commandParameter)
        {
            return true;
        }
    }
}
