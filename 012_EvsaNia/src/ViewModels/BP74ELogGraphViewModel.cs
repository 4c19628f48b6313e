/*
 * Backs a logging panel for a BP74E network by forwarding user actions to an
 * IBP74ELogGraphService. The constructor wires the start/stop and open-logs commands and fills the
 * sample-rate list from the service, so the service is needed before anything else runs. Starting
 * or stopping passes the command parameter and the network's text form to the service and stores
 * the returned flag in IsLogging. Opening logs stores the service's returned string in
 * LoggingFileName. Both commands can always execute.
 */
using Applications.Core;
using System.Windows.Input;
using BraviMex.Services.Feature;
using System.Collections.Generic;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class BP74ELogGraphViewModel : DisplayElementViewModel
    {
        #region Fields

        private string _loggingFileName;
        private string _loggingFrequencyItem;
        private bool _isLogging;

        #endregion

        #region Public Properties

        public ICommand StartStopLoggingCommand { get; private set; }
        public ICommand OpenLogsCommand { get; private set; }
        public string LoggingFileName
        {
            get { return _loggingFileName; }
            set { SetPropertyValue(ref _loggingFileName, value, true, nameof(LoggingFileName)); }
        }
        /// <summary>
        /// Set in the constructor. Both commands and the sample-rate fetch go through it.
        /// </summary>
        private IBP74ELogGraphService FeatureService { get; set; }
        public string LoggingFrequencyItem
        {
            get { return _loggingFrequencyItem; }
            set { SetPropertyValue(ref _loggingFrequencyItem, value, true, nameof(LoggingFrequencyItem)); }
        }
        private List<string> _loggingFrequencyListItems;

        public List<string> LoggingFrequencyListItems
        {
            get { return _loggingFrequencyListItems; }
            set { SetPropertyValue(ref _loggingFrequencyListItems, value, true, nameof(LoggingFrequencyListItems)); }
        }

        public bool IsLogging
        {
            get { return _isLogging; }
            set { SetPropertyValue(ref _isLogging, value, true, nameof(IsLogging)); }
        }
        /// <summary>
        /// Only its ToString result is used, and it is passed to the service when logging starts or
        /// stops.
        /// </summary>
        private BP74ENetwork _network { get; set; }

        private string _className = nameof(BP74ELogGraphViewModel);

        #endregion

        #region Constructors

        public BP74ELogGraphViewModel(IBP74ELogGraphService featureService, BP74ENetwork network)
        {
            ViewModelType = nameof(BP74ELogGraphViewModel);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, ViewModelType, null, null, null), LogLevel.Debug);

            StartStopLoggingCommand = new RelayCommand(Execute_StartStopLoggingCommand, CanExecute_StartStopLoggingCommand);
            OpenLogsCommand = new RelayCommand(ExecuteOpenLogsCommand, CanExecute_OpenLogsCommand);
            FeatureService = featureService;
            // FeatureService has to be assigned before this call, which uses it. The network is
            // not needed for the fetch, so it is set afterwards.
            FetchSampleRateList();
            _network = network;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, ViewModelType, null, null, null), LogLevel.Debug);
        }

        #endregion Constructors

        private void Execute_StartStopLoggingCommand(object parameter)
        {
            string commandName = nameof(Execute_StartStopLoggingCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> entryArguments = new List<Argument>() { new Argument() { Name = nameof(parameter), Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, commandName, entryArguments, null, null), LogLevel.Debug);
            }
            // The parameter must be a string or null, because the direct cast throws for any other
            // type, and _network must be non-null for ToString. IsLogging takes whatever the
            // service returns rather than being toggled here, so the view follows the service's
            // state.
            IsLogging = FeatureService.StartStopLogging((string)parameter, _network.ToString());

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, commandName, null, null, null), LogLevel.Debug);
        }

        /// <summary>
        /// Always true, so this view model never disables the button, whether logging is running or
        /// not.
        /// </summary>
        private bool CanExecute_StartStopLoggingCommand(object commandParameter)
        {
            return true;
        }

        private void ExecuteOpenLogsCommand(object parameter)
        {
            string commandName = nameof(ExecuteOpenLogsCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> entryArguments = new List<Argument>() { new Argument() { Name = nameof(parameter), Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, commandName, entryArguments, null, null), LogLevel.Debug);
            }
            // LoggingFileName takes the service's return value, so opening the folder also updates
            // the file name shown.
            LoggingFileName = FeatureService.OpenLogFolder();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, commandName, null, null, null), LogLevel.Debug);
        }


        private bool CanExecute_OpenLogsCommand(object commandParameter)
        {
            return true;
        }

        private void FetchSampleRateList()
        {
            string commandName = nameof(FetchSampleRateList);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, commandName, null, null, null), LogLevel.Debug);

            // Assigned through the property setter rather than the field, so it goes through the
            // same SetPropertyValue path as any later change.
            LoggingFrequencyListItems = FeatureService.GetSampleRateList();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, commandName, null, null, null), LogLevel.Debug);
        }
    }
}
