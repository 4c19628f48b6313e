/*
 * Reads audit-trail records from the feature service of the currently connected system and exposes
 * them as a bindable collection, along with commands to refresh the list, expand or collapse a
 * row's details, and save a report. The constructor resolves the connection view model from the
 * service locator, subscribes to its connection events, wires the three commands and performs a
 * first read. GetAuditTrailData is the one load path shared by the constructor,
 * RefreshOnTabChanged and the refresh command. It replaces AuditData and sets HasAuditRecords and
 * IsLastReadSuccess, which together decide whether saving is enabled. A disconnect shuts the
 * service down and clears the loaded data, and AuditTrailData wraps each record with the icon text
 * shown on its row.
 */
using Applications.Core;
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Exceptions;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Threading;
using EvsaNia.Common;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Zenvivan view model for dashboard
    /// </summary>
    public class AuditTrailDashboardViewModel : ViewModel
    {

        /// <summary>
        /// Source of the connected system; GetAuditTrailData reads the audit service from its
        /// ConnectedItem, and its ConnectionChanged event drives the clearing on disconnect.
        /// </summary>
        private IConnectionViewModel _connectionViewModel = null;
        /// <summary>
        /// Service kept from the last read that found one, so a disconnect can shut it down through
        /// its FeatureService base; it is not reset afterwards.
        /// </summary>
        private AuditTrailService _auditTrailService = null;
        /// <summary>
        /// Written by the SelectedSyStem setter, but the getter never returns this field.
        /// </summary>
        public String _selectedSyStem;
        private bool _hasAuditRecords;

        /// <summary>
        /// True only after a read that returned at least one record; reset to false at the start of
        /// each read made while connected.
        /// </summary>
        public bool HasAuditRecords
        {
            get { return _hasAuditRecords; }
            set { SetPropertyValue(ref _hasAuditRecords, value); }
        }
        public string SelectedSyStem
        {
            // Computed from the connection on every read: the connected system's title, or an
            // empty string when there is no connection.
            get
            {
                string retVal = string.Empty;
                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                {
                    retVal = _connectionViewModel.ConnectedItem.System.Title;
                }
                return retVal;
            }
            set { SetPropertyValue(ref _selectedSyStem, value); }
        }

        /// <summary>
        /// Replaced as a whole on each successful read, set to null when the service returns no
        /// list, and cleared in place on disconnect.
        /// </summary>
        private ObservableCollection<AuditTrailData> auditdata;
        public ObservableCollection<AuditTrailData> AuditData
        {
            get { return auditdata; }
            set
            {
                SetPropertyValue(ref auditdata, value);
            }
        }

        /// <summary>
        /// Recomputed at the start of every GetAuditTrailData call, whether or not a connection
        /// exists.
        /// </summary>
        private Visibility toolFamilyColumnVisibility;
        public Visibility ToolFamilyColumnVisibility
        {
            get { return toolFamilyColumnVisibility; }
            set
            {
                SetPropertyValue(ref toolFamilyColumnVisibility, value);
            }
        }

        private ObservableCollection<AuditTrailCode> auditTrailCodes;
        public ObservableCollection<AuditTrailCode> AuditTrailCodes
        {
            get { return auditTrailCodes; }
            set
            {
                SetPropertyValue(ref auditTrailCodes, value);
            }
        }

        /// <summary>
        /// Raw records last returned by the service; the rows in AuditData are built from them.
        /// </summary>
        private IList<AuditTrailItem> auditTrailItems
        {
            get; set;
        }
        /// <summary>
        /// Bound selection; the show/hide command updates this item's icon text, whichever row was
        /// toggled.
        /// </summary>
        private AuditTrailData selectedAuditItem;

        public AuditTrailData SelectedAuditItem
        {
            get { return selectedAuditItem; }
            set
            {
                SetPropertyValue(ref selectedAuditItem, value);
            }
        }
        public ICommand AuditTrailChildItemShowHideCommand
        {
            get;
            set;
        }

        public ICommand RefreshCommand
        {
            get;
            set;
        }
        public ICommand SaveCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Set to false at the start of a connected read and true as soon as the service returns a
        /// non-null list, before the rows are built; CanExecute_SaveView requires it.
        /// </summary>
        private bool _islastReadSuccess = false;
        public bool IsLastReadSuccess
        {
            get { return _islastReadSuccess; }
            set { SetPropertyValue(ref _islastReadSuccess, value); }
        }

        /// <summary>
        /// Class name written into every log entry by this class.
        /// </summary>
        string _className = "AuditTrailDashboardViewModel";

        /// <summary>
        /// Constructor for AuditTrailDashboardViewModel
        /// </summary>
        public AuditTrailDashboardViewModel()
        {
            string functionName = "AuditTrailDashboardViewModel";
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, null, null, null), LogLevel.Verbose);

            IConnectionViewModel _connViewModel;
            // The ConnectionChanged subscription on the following statement requires an
            // IConnectionViewModel to be registered before this view model is created.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out _connViewModel))
            {
                _connectionViewModel = _connViewModel;
            }
            _connectionViewModel.ConnectionChanged += this.ConnectionViewModel_ConnectedItemChanged;

            AuditTrailChildItemShowHideCommand = new RelayCommand(new Action<object>(Execute_AuditTrailChildItemShowHideCommand), new Predicate<object>(CanExecute_AuditTrailChildItemShowHideCommand));
            RefreshCommand = new RelayCommand(new Action<object>(Execute_RefreshView), new Predicate<object>(CanExecute_RefreshView));
            SaveCommand = new RelayCommand(new Action<object>(Execute_SaveView), new Predicate<object>(CanExecute_SaveView));
            // The first load happens during construction, so a view model created while connected
            // is populated at once; if no connection exists, only the column visibility is set.
            GetAuditTrailData();

            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, functionName, null, null, null), LogLevel.Verbose);
        }

        /// <summary>
        /// Event Name : ConnectionViewModel_ConnectedItemChanged
        /// Event Description
        /// Controls the business operations happens on Connection changed.
        /// </summary>
        private void ConnectionViewModel_ConnectedItemChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            string functionName = "ConnectionViewModel_ConnectedItemChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> Args = new List<Argument>
                {
                    new Argument { Name ="sender", Value = sender, Type = "object"},
                    new Argument { Name ="e", Value = e, Type = nameof(ConnectionStatusChangedEventArgs)}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, Args, null, null), LogLevel.Verbose);
            }

            // Only a status other than Connected is acted on, and null arguments are ignored; a
            // reconnect loads nothing here, so data returns on the next refresh or tab change.
            if (e != null && e.CurrentStatus != ConnectionStatus.Connected)
            {
                ((FeatureService)_auditTrailService)?.Shutdown();
                AuditData?.Clear();
                auditTrailItems?.Clear();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, functionName, null, null, null), LogLevel.Verbose);


        }

        /// <summary>
        /// Reloads synchronously on the caller's thread, with no progress dialog, unlike the
        /// refresh command.
        /// </summary>
        public void RefreshOnTabChanged()
        {
            GetAuditTrailData();
        }

        /// <summary>
        /// Event Name : GetAuditTrailData
        /// Event Description
        /// Initialization for Connected Dashboard WPF View.
        /// </summary>
        private void GetAuditTrailData()
        {
            // The tool family column is shown only for the "GTIS5_LORNETIA" system; any other system,
            // or no connection, collapses it. This is evaluated on every read, so it follows the
            // currently connected system.
            if(_connectionViewModel != null && _connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.System.Id.Equals("GTIS5_LORNETIA"))
            {
                ToolFamilyColumnVisibility = System.Windows.Visibility.Visible;
            }
            else
            {
                ToolFamilyColumnVisibility = System.Windows.Visibility.Collapsed;
            }
            // The entry log is written after the visibility update, so that step is not covered by
            // the try block below.
            string functionName = "GetAuditTrailData";
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, null, null, null), LogLevel.Verbose);
            try
            {
                // Without a connection nothing is loaded and the flags and AuditData keep the
                // values from the previous read.
                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                {
                    HasAuditRecords = false;
                    IsLastReadSuccess = false;
                    // A non-null service of another type makes the cast throw
                    // InvalidCastException, which the general catch reports as an unknown error; a
                    // null result passes the cast.
                    AuditTrailService audit = (AuditTrailService)_connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("AUDITTRAIL");
                    // When the system has no audit service, both flags stay false and AuditData
                    // keeps its previous contents.
                    if (audit != null)
                    {
                        this._auditTrailService = audit;
                        this.auditTrailItems = audit.getAuditTrailItems();
                        // A null list counts as a failed read and leaves AuditData null, while an
                        // empty list counts as a success with an empty collection.
                        if (this.auditTrailItems == null)
                        {
                            this.IsLastReadSuccess = false;
                            this.AuditData = null;
                            return;
                        }
                        this.IsLastReadSuccess = true;
                        // A fresh collection is assigned first, so the view is told of the
                        // replacement; the rows are then added to it.
                        AuditData = new ObservableCollection<AuditTrailData>();
                        // Invoke runs the adds on the UI thread and blocks until they finish, so
                        // the count below sees every row; for example, three records give Count 3
                        // and HasAuditRecords becomes true.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            foreach (AuditTrailItem auditItem in auditTrailItems)
                            {
                                AuditData.Add(new AuditTrailData(auditItem));
                            }
                        });
                        HasAuditRecords = AuditData != null && AuditData.Count > 0;
                    }
                }
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, functionName, null, null, null), LogLevel.Verbose);

            }
            catch (DiagnosticException ex)
            {
                String errorMessage = String.Empty;
                errorMessage = Application.Current.Resources["AUDITTRAIL_PARSING_ERROR"].ToString();
                ZenvivanDialogContextViewModel contxt = new ZenvivanDialogContextViewModel(errorMessage, MessageType.OKCancel, ResultSelectionOptions.Ok, DialogResult.Ok);
                contxt.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                contxt.OverrideButtonDisplayText(DialogResult.Ok, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                contxt.ErrorCode = (int)CommonEventErrorCodes.ParsingErrorAuditTrail;
                Applications.Core.ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("AuditTrail", errorMessage, string.Format("{0}", contxt.ErrorCode));
                ZenvivanDialogService dialogService2 = new ZenvivanDialogService();
                Application.Current.Dispatcher.Invoke(() => dialogService2.CreateDialog(contxt).ShowDialog());
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, functionName, null, null, ex), LogLevel.Error);
            }
            catch (Exception ex)
            {
                String errorMessage = String.Empty;
                errorMessage = Application.Current.Resources["AUDITTRAIL_UNKNOWN_ERROR"].ToString();
                ZenvivanDialogContextViewModel contxt = new ZenvivanDialogContextViewModel(errorMessage, MessageType.OKCancel, ResultSelectionOptions.Ok, DialogResult.Ok);
                contxt.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                contxt.OverrideButtonDisplayText(DialogResult.Ok, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                contxt.ErrorCode = (int)CommonEventErrorCodes.UnknownErrorReadingAuditTrail;
                Applications.Core.ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log("AuditTrail", errorMessage, string.Format("{0}", contxt.ErrorCode));
                ZenvivanDialogService dialogService2 = new ZenvivanDialogService();
                Application.Current.Dispatcher.Invoke(() => dialogService2.CreateDialog(contxt).ShowDialog());
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, functionName, null, null, ex), LogLevel.Error);
            }
        }

        private void Execute_AuditTrailChildItemShowHideCommand(object parameter)
        {
            string functionName = "Execute_AuditTrailChildItemShowHideCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> Args = new List<Argument>
                {
                    new Argument { Name ="parameter", Value = parameter, Type = "object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, Args, null, null), LogLevel.Verbose);
            }

            // Any parameter other than a DataGridRow is only logged.
            if (parameter is DataGridRow)
            {
                DataGridRow row = (DataGridRow)parameter;
                if (SelectedAuditItem != null)
                {
                    // The icon text is chosen from the row's state before the toggle: a row whose
                    // details are visible gets the "TreeViewCollpase" resource and is then
                    // collapsed; otherwise it gets "TreeViewExpand" and is expanded.
                    if (row.DetailsVisibility == Visibility.Visible)
                    {
                        SelectedAuditItem.ShowHideButtonContent = System.Convert.ToString(App.Current.Resources["UI.TextElement.FontIcons.CmiMobile.TreeViewCollpase"]);
                    }
                    else
                    {
                        SelectedAuditItem.ShowHideButtonContent = System.Convert.ToString(App.Current.Resources["UI.TextElement.FontIcons.CmiMobile.TreeViewExpand"]);
                    }
                }
                row.DetailsVisibility = (row.DetailsVisibility == Visibility.Visible) ? Visibility.Collapsed : Visibility.Visible;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, functionName, null, null, null), LogLevel.Verbose);


        }

        /// <summary>
        /// Always enabled.
        /// </summary>
        private bool CanExecute_AuditTrailChildItemShowHideCommand(object commandParameter)
        {
            return true;
        }

        private async void Execute_RefreshView(object obj)
        {
            string functionName = "Execute_RefreshView";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> Args = new List<Argument>
                {
                    new Argument { Name ="obj", Value = obj, Type = "object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, Args, null, null), LogLevel.Verbose);
            }
            // Modal, indeterminate progress dialog with no buttons, shown while the read runs.
            ZenvivanDialogService dialogService = new ZenvivanDialogService();
            ZenvivanDialogContextViewModel contxt = new ZenvivanDialogContextViewModel(App.Current.Resources["READAUDITDATA"].ToString(), MessageType.Default, ResultSelectionOptions.Default, DialogResult.None)
            { ShowProgress = true, IsProgressIndeterminate = true };
            contxt.DialogTitle = App.Current.Resources["SYSTEM_MSG"].ToString();
            IDialog dialog = dialogService.CreateDialog(contxt);

            // The read runs as a task started through Task.Factory.StartNew; anything escaping
            // GetAuditTrailData's own handlers is logged here, and the finally block closes the
            // dialog whether or not the read failed.
            Task<bool> taskRead = Task.Factory.StartNew<bool>(() =>
            {
                try
                {
                    GetAuditTrailData();
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, functionName, null, null, ex), LogLevel.Error);
                }
                finally
                {
                    //To Close the Waiting Dialog
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => contxt.Result = DialogResult.Ok), DispatcherPriority.ApplicationIdle);
                }
                return true;
            });
            // ShowDialog blocks this method but keeps the dispatcher running, which lets the
            // row-adding Invoke and the queued close run while the dialog is open.
            dialog.ShowDialog();
            // Awaited only after the dialog closes; the task always returns true and its result is
            // not used.
            await taskRead;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, functionName, null, null, null), LogLevel.Verbose);
        }

        private bool CanExecute_RefreshView(object obj)
        {
            return true;
        }

        private void Execute_SaveView(object parameter)
        {
            String functionName = "Execute_SaveView";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> Args = new List<Argument>
                {
                    new Argument { Name ="parameter", Value = parameter, Type = "object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, functionName, Args, null, null), LogLevel.Verbose);
            }
            // The report name comes from the "AUDITTRAILEPORT" resource; the parameter is cast to
            // DataGrid, so any other type throws InvalidCastException.
            ReportGenerator generateReport = new ReportGenerator(Application.Current.Resources["AUDITTRAILEPORT"].ToString());
            generateReport.GenerateReport("AuditTrailDashboardViewModel", (DataGrid)parameter);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, functionName, null, null, null), LogLevel.Verbose);
        }

        private bool CanExecute_SaveView(object obj)
        {
            // Enabled only when connected and the last read succeeded with at least one row; for
            // example, a successful read that returned an empty list gives Any() false, so saving
            // stays disabled.
            return _connectionViewModel != null && _connectionViewModel.IsConnected && (AuditData != null && AuditData.Any() && IsLastReadSuccess);
        }
    }

    /// <summary>
    /// Row wrapper pairing one audit record with the icon text for its show/hide button, changed by
    /// the dashboard's show/hide command.
    /// </summary>
    public class AuditTrailData : ObservableObject
    {
        /// <summary>
        /// Read from application resources when each row is constructed, so every new row starts
        /// with the "TreeViewCollpase" text and requires App.Current to be available.
        /// </summary>
        private string showHideButtonContent = System.Convert.ToString(App.Current.Resources["UI.TextElement.FontIcons.CmiMobile.TreeViewCollpase"]);
        public string ShowHideButtonContent
        {
            get
            {
                return showHideButtonContent;
            }
            set
            {
                SetPropertyValue(ref showHideButtonContent, value);
            }
        }

        private AuditTrailItem data;
        public AuditTrailItem Data
        {
            get { return data; }
            set
            {
                SetPropertyValue(ref data, value);
            }
        }

        /// <summary>
        /// Stores the record through the Data property, which raises a change notification.
        /// </summary>
        public AuditTrailData(AuditTrailItem item)
        {
            this.Data = item;
        }
    }
}
