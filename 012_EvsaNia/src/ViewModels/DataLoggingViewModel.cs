/*
 * View model for the data-logging tab. It edits a numeric text value and starts or stops logging
 * to a timestamped CSV file. The up/down commands parse the text as Int16 and write back the value
 * plus or minus one. ProcessDataLoggingCommand takes a boxed bool. True parses the same text as an
 * int and starts logging to a file in the application-data Data folder. False stops logging and
 * clears DataLoggingPath. The constructor creates that folder so it exists before any start.
 */
using Applications.Core;
using FendeDex.Services;
using System;
using System.IO;
using System.Windows.Input;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class DataLoggingViewModel : BaseGalrotecFeatureViewModel
    {
        #region Command Properties
        public ICommand NumericDecreaseButtonCommand { get; set; }
        public ICommand NumericIncreaseButtonCommand { get; set; }
        public ICommand ProcessDataLoggingCommand { get; set; }
        #endregion Command Properties

        #region Private Fields
        private string _className = "DataLoggingViewModel";
        /// <summary>
        /// Pattern allowing one or more digits, slashes or hyphens, exposed for the view's text
        /// validation.
        /// </summary>
        private string textValidationValue = "^[0-9/-]+$";
        /// <summary>
        /// The value starts at 1 and is also the count passed to StartDataLogging.
        /// </summary>
        private string numericDisplayValueText = "1";
        private string dataLoggingPathPath;
        #endregion Private Fields
        #region Constructor
        public DataLoggingViewModel()
        {
            string methodName = "DataLoggingViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, null, null), LogLevel.Trace);
            // Creating the folder here, once per instance, ensures StartDataLogging has an
            // existing directory to write into.
            string folderPath = (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorlalorServiceDiagnostics", "Data"));
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            NumericDecreaseButtonCommand = new RelayCommand(Execute_NumericDecreaseButtonCommand, CanExecute_NumericDecreaseButtonCommand);
            NumericIncreaseButtonCommand = new RelayCommand(Execute_NumericIncreaseButtonCommand, CanExecute_NumericIncreaseButtonCommand);
            ProcessDataLoggingCommand = new RelayCommand(ExecuteProcessDataLoggingCommand, CanExecuteProcessDataLoggingCommand);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, null), LogLevel.Trace);
        }
        #endregion Constructor
        #region Public Properties
        /// <summary>
        /// Represents the text box validation for KeUpCommand
        /// </summary>
        public string TextValidationValue
        {
            get
            {
                return textValidationValue;
            }
            set
            {
                SetPropertyValue<string>(ref textValidationValue, value);
            }
        }

        /// <summary>
        /// Represents the NumericDisplayValueText property
        /// </summary>
        public string NumericDisplayValueText
        {
            get
            {
                return numericDisplayValueText;
            }
            set
            {
                // Trimming means " 5 " is stored as "5". Null is stored unchanged.
                value = value != null ? value.Trim() : value;
                SetPropertyValue<string>(ref numericDisplayValueText, value);
            }
        }
        #endregion Public Properties

        #region NumericUpDown methods
        /// <summary>
        /// Northbound command to decrement the NumericBox value
        /// </summary>
        /// <param name="obj"></param>
        private void Execute_NumericDecreaseButtonCommand(object obj)
        {
            // The text is parsed as Int16 and then adjusted by one. For example, "1" becomes "0",
            // and no lower bound is applied. Text that is not an Int16 is left as it is.
            if (!short.TryParse(NumericDisplayValueText, out short loggingValue))
                return;
            NumericDisplayValueText = (loggingValue - 1).ToString();
        }

        /// <summary>
        /// The CanExecute method to decrement the NumericBox value
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExecute_NumericDecreaseButtonCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// The CanExecute method to increment the NumericBox value
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExecute_NumericIncreaseButtonCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// Northbound command to increment the NumericBox value
        /// </summary>
        /// <param name="obj"></param>
        private void Execute_NumericIncreaseButtonCommand(object obj)
        {
            // Input "5" becomes "6". The addition is done in int, so "32767" becomes "32768",
            // which no longer parses as short, so both buttons then leave the text unchanged.
            if (!short.TryParse(NumericDisplayValueText, out short loggingValue))
                return;
            NumericDisplayValueText = (loggingValue + 1).ToString();
        }
        #endregion NumericUpDown methods
        /// <summary>
        /// Represents the DataLogging path where logs are been saved.
        /// </summary>
        public string DataLoggingPath
        {
            get
            {
                return dataLoggingPathPath;
            }
            set
            {
                SetPropertyValue(ref dataLoggingPathPath, value);
            }
        }

        #region Private Method
        /// <summary>
        /// This method is used to enable ProcessDataLoggingCommand.
        /// </summary>
        /// <param name="startDataLogging"></param>
        /// <returns></returns>
        private bool CanExecuteProcessDataLoggingCommand(object startDataLogging)
        {
            return true;
        }
        /// <summary>
        /// This method will call DataLogging.
        /// </summary>
        /// <param name="startDataLogging"></param>
        private void ExecuteProcessDataLoggingCommand(object startDataLogging)
        {
            string methodName = "ExecuteProcessDataLoggingCommand";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, null, null), LogLevel.Trace);

            // The command parameter must be a boxed bool. True starts logging, and false stops it.
            if ((bool)startDataLogging)
            {
                int loggingValue;
                // Non-numeric text aborts the start with only a trace line, and no file is
                // created.
                if (!int.TryParse(NumericDisplayValueText, out loggingValue))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, null), LogLevel.Trace);
                    return;
                }
                // The name uses a two-digit year, month, day, hour and minute, so two starts in
                // the same minute produce the same file name.
                string datalogfileName = string.Format("SNLIBLog - Signal - {0:yy-MM-dd_HH-mm}.csv", DateTime.Now);
                datalogfileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorlalorServiceDiagnostics", "Data", datalogfileName);
                // datalogfileName is already a rooted path, so Path.Combine returns it unchanged,
                // and DataLoggingPath shows the exact file passed to StartDataLogging.
                DataLoggingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorlalorServiceDiagnostics", "Data", datalogfileName);

                (galrotecService.galrotecFeatureService as DataLoggingService).StartDataLogging(loggingValue, datalogfileName);

            }
            else
            {
                (galrotecService.galrotecFeatureService as DataLoggingService).StopDataLogging();
                // An empty path tells the view that no log file is active.
                DataLoggingPath = string.Empty;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, null), LogLevel.Trace);
        }
        #endregion Private Method
    }
}
