using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Class for create work order mode selection dialog
    /// </summary>
    public class WorkorderModeDialogContext : ZenvivanDialogContextViewModel
    {
        private ICommand _selectCommandExternal;
        private ICommand _newCommandExternal;
        private ObservableCollection<WorkOrder> _workorders;
        private readonly IConnectionViewModel _connectionViewModel;
        private WorkOrder _selectedWorkOrder;

        /// <summary>
        /// Gets select command
        /// </summary>
        public ICommand SelectCommand { get; private set; }

        /// <summary>
        /// Gets new command
        /// </summary>
        public ICommand NewCommand { get; private set; }

        /// <summary>
        /// Gets or sets work orders collection
        /// </summary>
        public ObservableCollection<WorkOrder> WorkOrders
        {
            get => _workorders;
            set
            {
                SetPropertyValue(ref _workorders, value, notifyOnPropertyChange: true);
            }
        }

        /// <summary>
        /// Gets or sets select work order
        /// </summary>
        public WorkOrder SelectedWorkOrder
        {
            get => _selectedWorkOrder;
            set
            {
                SetPropertyValue(ref _selectedWorkOrder, value);
            }
        }

        private WorkOrderDashboardViewModel _workorderDashboardViewModel { get; set; }
        private string _className = "WorkorderModeDialogContext";
        /// <summary>
        /// These field initializers run before the constructor body and read
        /// Application.Current.Resources, so the class can only be created while the WPF
        /// application and its resources exist.
        /// </summary>
        private string _newButtonDisplayText = Application.Current.Resources["NEW"].ToString();
        private string _selectButtonDisplayText = Application.Current.Resources["SELECT"].ToString();
        /// <summary>
        /// Initializes a new instance of the <see cref="WorkorderModeDialogContext" /> class.
        /// </summary>
        /// <param name="WorkOrderDashboardVM">Work order dashboard view model object</param>
        public WorkorderModeDialogContext(ViewModel WorkOrderDashboardVM = null)
            : base(string.Empty, MessageType.Query, ResultSelectionOptions.CancelOnly, DialogResult.Cancel)
        {
            ViewModelType = "WorkorderModeDialogContext";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Entered ", _className, ViewModelType, null, null, null), LogLevel.VerboseLevel);

            // The cast and the property reads that follow throw if no dashboard view model is
            // passed, despite the optional parameter.
            _workorderDashboardViewModel = (WorkOrderDashboardViewModel)WorkOrderDashboardVM;
            // NEW and SELECT forward to the dashboard's commands, so this dialog only chooses a
            // mode and leaves the work to the dashboard.
            _newCommandExternal = _workorderDashboardViewModel.CreateWorkOrderCommand;
            _selectCommandExternal = _workorderDashboardViewModel.AddImageCommand;
            // The commands bind to the virtual OnCanExecute methods directly, so the private
            // CanExecute wrappers are not used by them.
            SelectCommand = new RelayCommand(new Action<object>(Execute_SelectCommand), new Predicate<object>(OnCanExecute_SelectCommand));
            NewCommand = new RelayCommand(new Action<object>(Execute_NewCommand), new Predicate<object>(OnCanExecute_NewCommand));
            WorkOrders = _workorderDashboardViewModel.WorkOrders;
            HasWindowChrome = false;
            SetDialogTitle("WORK_ORDER_MODE");
            WindowSize = new Size(600, 320);
            // Without a connection view model the dialog cannot close itself when the connection
            // drops.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out var connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectionChanged;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, ViewModelType, null, null, null), LogLevel.VerboseLevel);
        }

        /// <summary>
        /// Cancel work order
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">ConnectionStatusChangedEventArgs</param>
        private void ConnectionViewModel_ConnectionChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            // Any status other than Connected closes the dialog as cancelled.
            if (e.CurrentStatus != ConnectionStatus.Connected)
            {
                OnExecute_CancelCommand(sender);
            }
        }

        /// <summary>
        /// Queries if the cancel command can be invoked.
        /// </summary>
        /// <param name="commandParameter">CANCEL button is clicked</param>
        /// <returns>
        /// True if away to invoke command instances is supported; whereas False if not.
        /// </returns>
        protected override bool OnCanExecute_CancelCommand(object commandParameter)
        {
            return base.OnCanExecute_CancelCommand(commandParameter);
        }

        /// <summary>
        /// Queries if the select command can be invoked.
        /// </summary>
        /// <param name="commandParameter">SELECT button is clicked</param>
        /// <returns>
        /// True if away to invoke command instances is supported; whereas False if not.
        /// </returns>
        protected virtual bool OnCanExecute_SelectCommand(object commandParameter)
        {
            // SELECT is always enabled, so it can run while no work order is selected and pass
            // null to the dashboard command.
            return true;
        }

        /// <summary>
        /// Queries if the select command can be invoked.
        /// </summary>
        /// <param name="commandParameter">SELECT button is clicked</param>
        /// <returns>
        /// True if away to invoke command instances is supported; whereas False if not.
        /// </returns>
        private bool CanExecute_SelectCommand(object commandParameter)
        {
            return OnCanExecute_SelectCommand(commandParameter);
        }

        /// <summary>
        /// Invoked when we should execute the select command.
        /// </summary>
        /// <param name="commandParameter">SELECT button is clicked</param>
        protected virtual void OnExecute_SelectCommand(object commandParameter)
        {
            const string membername = "OnExecute_SelectCommand";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Entered ", _className, membername, null, null, null), LogLevel.VerboseLevel);

            try
            {
                // Result is OK whether or not the external command exists or throws; the catch and
                // finally set it again, so SELECT always ends as OK.
                Result = DialogResult.OK;
                if (_selectCommandExternal != null)
                {
                    // The selected work order is passed, not the command parameter, so a binding
                    // has to keep SelectedWorkOrder current.
                    _selectCommandExternal.Execute(SelectedWorkOrder);
                }
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ErrorLevel, "Exception occurred ", _className, membername, null, null, exception), LogLevel.ErrorLevel);
                Result = DialogResult.OK;
            }
            finally
            {
                Result = DialogResult.OK;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, membername, null, null, null), LogLevel.VerboseLevel);
        }

        /// <summary>
        /// Invoked when we should execute the select command.
        /// </summary>
        /// <param name="commandParameter">SELECT button is clicked</param>
        private void Execute_SelectCommand(object commandParameter)
        {
            OnExecute_SelectCommand(commandParameter);
        }

        /// <summary>
        /// Queries if the new command can be invoked.
        /// </summary>
        /// <param name="commandParameter">NEW button is clicked</param>
        /// <returns>
        /// True if away to invoke command instances is supported; whereas False if not.
        /// </returns>
        protected virtual bool OnCanExecute_NewCommand(object commandParameter)
        {
            return true;
        }

        /// <summary>
        /// Queries if the new command can be invoked.
        /// </summary>
        /// <param name="commandParameter">NEW button is clicked</param>
        /// <returns>
        /// True if away to invoke command instances is supported; whereas False if not.
        /// </returns>
        private bool CanExecute_NewCommand(object commandParameter)
        {
            return OnCanExecute_NewCommand(commandParameter);
        }

        /// <summary>
        /// Invoked when we should execute the new command.
        /// </summary>
        /// <param name="commandParameter">NEW button is clicked</param>
        protected virtual void OnExecute_NewCommand(object commandParameter)
        {
            const string membername = "OnExecute_NewCommand";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Entered ", _className, membername, null, null, null), LogLevel.VerboseLevel);
            try
            {
                // Result is OK before the external command runs, so an exception from it is only
                // logged and the dialog still reports OK.
                Result = DialogResult.OK;
                if (_newCommandExternal != null)
                {
                    // Unlike SELECT, NEW forwards the raw command parameter.
                    _newCommandExternal.Execute(commandParameter);
                }
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ErrorLevel, "Exception occurred ", _className, membername, null, null, exception), LogLevel.ErrorLevel);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VerboseLevel, "Exiting ", _className, membername, null, null, null), LogLevel.VerboseLevel);
        }

        /// <summary>
        /// Invoked when we should execute the new command.
        /// </summary>
        /// <param name="commandParameter">NEW button is clicked</param>
        private void Execute_NewCommand(object commandParameter)
        {
            OnExecute_NewCommand(commandParameter);
        }

        /// <summary>
        /// Gets buttonDisplayText for New Display button of WorkorderModeDialogContext.
        /// </summary>
        /// <value>
        ///  The string based on the current Culture
        /// </value>
        public string NEWButtonDisplayText
        {
            get =>  _newButtonDisplayText;
            // The setters are private and never called here, so the texts stay as read from the
            // resources at construction and do not follow later culture changes.
            private set => SetPropertyValue(ref _newButtonDisplayText, value, notifyOnPropertyChange: true);
        }

        /// <summary>
        /// Gets buttonDisplayText for select Display button of WorkorderModeDialogContext.
        /// </summary>
        /// <value>
        ///  The string based on the current Culture
        /// </value>
        public string SELECTButtonDisplayText
        {
            get => _selectButtonDisplayText;
            private set => SetPropertyValue(ref _selectButtonDisplayText, value, notifyOnPropertyChange: true);
        }

        /// <summary>
        /// Sets the title of the dialog.
        /// </summary>
        /// <param name="resourceName"></param>
        private void SetDialogTitle(string resourceName)
        {
            try
            {
                DialogTitle = Application.Current.Resources[resourceName] as string;
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ErrorLevel, "Exception occurred ", _className, "SetDialogTitle", null, null, exception), LogLevel.ErrorLevel);
            }
        }
    }
}
