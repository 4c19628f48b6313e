/*
 * Backs the features-and-parameters tab: it reads a tree of feature and parameter elements from
 * the connected system's "FNP" feature service, binds it to a filtered collection view and sends
 * edited values back with a write. Connection changes, side-panel refresh requests and reflash
 * Cancel events only set _isNewSession; the read itself runs later, when the tab is selected,
 * through the Read command. A read goes Execute_ReReadCommand, the service's ReReadCommand, then
 * RefreshParameters, which builds the tree on a worker thread and rebinds _collectionViewSource. A
 * write ends with another read, and _fnpService, SelectedItem and _isBackgroundReadInProgress are
 * shared by all these paths.
 */
using Applications.Core;
using EltaNia;
using EltaNia.Models;
using EltaNia.Models.Feature;
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services.ECUFlashing.Events;
using Common.Exceptions;
using Common.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using EltaNia.Models.Feature.FNP;
using EvsaNia.Common;

namespace EvsaNia.ViewModels
{
    public class FNPDashBoardViewModel : SystemFeatureViewModel, IObserver<ReflashEvent>
    {
        #region private Member Variables

        /// <summary>
        /// Tag passed as the class name to every trace and error message this class writes, so log
        /// lines can be matched to this view model.
        /// </summary>
        private string _className = "FNPDashBoardViewModel";
        /// <summary>
        /// Source of the connected item, its system and the feature service; resolved once in the
        /// constructor, where the ConnectionChanged subscription is also made on it.
        /// </summary>
        private IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Side panel whose domain-password refresh request marks a new session; the instance can
        /// be swapped later by ServiceLocator_ServiceChanged, which moves the event subscription
        /// with it.
        /// </summary>
        private SidePanelViewModel _mlsViewModel;
        /// <summary>
        /// Dialog service taken from the service locator, or a new local instance when none is
        /// registered, so progress and confirmation dialogs can still be created.
        /// </summary>
        private IDialogService _dialogService;
        /// <summary>
        /// Feature service registered under the key "FNP" on the connected system; looked up again
        /// before every read because the connected system can change, and left null when the system
        /// has none or it is not an FnPService.
        /// </summary>
        private FnPService _fnpService;
        /// <summary>
        /// True only while RefreshParameters builds the tree on its worker thread;
        /// CanExecute_ReReadCommand returns its negation, and both the success path and each catch
        /// in RefreshParameters set it back to false.
        /// </summary>
        private bool _isBackgroundReadInProgress;
        /// <summary>
        /// Pattern of one or more digits, dots, slashes or hyphens; for example "12/03-1.5" matches
        /// and "12a" does not.
        /// </summary>
        private string textValidationValue = "^[0-9./-]+$";
        /// <summary>
        /// Pattern accepting an empty string, a lone minus, or a signed number without leading
        /// zeros and with an optional fraction; for example "-12.5", "0." and "-" match, while
        /// "012" does not.
        /// </summary>
        private string numericTextValidationValue = @"^-?$|^-?(0|[1-9]\d*)(\.\d*)?$";
        /// <summary>
        /// Set by RefreshParameters to true only when the built tree is non-null with at least one
        /// root; CanExecute_ShowAllParametersCommand returns it.
        /// </summary>
        private bool _areFnpElementsAvailable = false;
        /// <summary>
        /// Marks that the next tab selection must read the parameters again; set on connect, on a
        /// side-panel refresh request and on a reflash Cancel, and cleared by OnIsSelectedChanged
        /// right after it starts the read.
        /// </summary>
        private bool _isNewSession;
        private Dictionary<string, object> _adjustedParameters = new Dictionary<string, object>();
        /// <summary>
        /// Parameters the last write could not store, keyed by parameter name; cleared at the start
        /// of each write result and filled again only for a partial success, always through the
        /// dispatcher.
        /// </summary>
        private ObservableDictionary<string, object> _failedToWriteParameters = new ObservableDictionary<string, object>();


        //Added for show full tree structure from first event.
        private bool _isExpanded;
        /// <summary>
        /// Handle of the current reflash-event subscription; it is disposed before a new one is
        /// made and on disconnect, so this view model holds at most one subscription at a time.
        /// </summary>
        private IDisposable _reflashEventUnsubscriber;


        // Added for UI update

        private bool isBlurred;
        /// <summary>
        /// Backing field of FeaturesAndParameters; CheckAndHandleUnsentFnpChanges clears it
        /// directly, which empties the tree without raising a property change for the property.
        /// </summary>
        private IFnPTree fnpElements;
        #endregion

        #region Public Properties
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetPropertyValue(ref _isExpanded, value, true, nameof(IsExpanded), false);
            }
        }

        public bool IsBlurred
        {
            get { return isBlurred; }
            set { SetPropertyValue(ref isBlurred, value, true, "IsBlurred", false); }
        }

        //Added for using across the application
        public IFnPTree FeaturesAndParameters
        {
            get { return fnpElements; }
            set { SetPropertyValue(ref fnpElements, value, true, "FeaturesAndParameters", false); }
        }

        /// <summary>
        /// Title of the connected system, or an empty string when no connection view model or
        /// connected item is available.
        /// </summary>
        public string SelectedSyStem
        {
            get
            {
                string res = string.Empty;
                if (_connectionViewModel != null &&
                 _connectionViewModel.ConnectedItem != null)
                {
                    res = _connectionViewModel.ConnectedItem.System.Title;
                }
                return res;
            }
        }

        private bool _isSerialNumberApplicable;

        /// <summary>
        /// Recomputed on each tab selection change from the controller's system identifiers, and
        /// forced to false on disconnect.
        /// </summary>
        public bool IsSerialNumberApplicable
        {
            get
            {
                return _isSerialNumberApplicable;
            }
            set
            {
                SetPropertyValue(ref _isSerialNumberApplicable, value, true, nameof(IsSerialNumberApplicable), false);
            }
        }
        private string _serialNumber;

        /// <summary>
        /// Only OnIsSelectedChanged sets this, from the "SerialNumber" identifier, or to null when
        /// that identifier is not present.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            private set
            {
                SetPropertyValue(ref _serialNumber, value, true, nameof(SerialNumber), false);
            }
        }

        private IFnPElement _selectedItem;
        /// <summary>
        /// Element chosen in the tree; FilterCollection reads it to decide which roots the right
        /// pane shows, and null means every root is shown.
        /// </summary>
        public IFnPElement SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetPropertyValue(ref _selectedItem, value, notifyOnPropertyChange: true, nameof(SelectedItem));
            }
        }
        /// <summary>
        /// Selection saved when the tab is left and restored, with the filter, when the tab is
        /// selected again.
        /// </summary>
        public IFnPElement persistSelectedItem;

        /// <summary>
        /// Collection view source whose Filter handler is FilterCollection; its Source is set to
        /// the tree after each read and set to null on disconnect.
        /// </summary>
        public CollectionViewSource _collectionViewSource { get; set; }
        
        public string TextValidationValue
        {
            get { return textValidationValue; }
            set { SetPropertyValue(ref textValidationValue, value, true, nameof(TextValidationValue), false); }
        }
        public string NumericTextValidationValue
        {
            get { return numericTextValidationValue; }
            set { SetPropertyValue(ref numericTextValidationValue, value, true, nameof(NumericTextValidationValue), false); }
        }

        private string showHideButtonContent;
        public string ShowHideButtonContent
        {
            get { return showHideButtonContent; }
            set
            {
                SetPropertyValue(ref showHideButtonContent, value, true, nameof(ShowHideButtonContent), false);
            }
        }

        public Dictionary<string, object> AdjustedParameters
        {
            get { return _adjustedParameters; }
            set
            {
                SetPropertyValue(ref _adjustedParameters, value, true, nameof(AdjustedParameters), false);
            }
        }

        /// <summary>
        /// Read-only view of _failedToWriteParameters; the partial-success dialog casts it back to
        /// the observable dictionary it wraps.
        /// </summary>
        public IReadOnlyDictionary<string, object> FailedToWriteParameters
        {
            get { return _failedToWriteParameters; }
        }

        /// <summary>
        /// Work order view model taken from the service locator in the constructor and replaced or
        /// cleared in OnServiceLocatorServiceChanged; it decides whether Send is enabled and
        /// whether a template transfer forces a read.
        /// </summary>
        internal WorkOrderDashboardViewModel WorkOrderVM { get; set; }

        #endregion
        #region public  Commands


        public ICommand ShowAllParametersCommand { get; private set; }
        public ICommand ExpandCollapseTreeCommand { get; private set; }
        public ICommand ReReadCommand { get; private set; }
        public ICommand SendToSCMCommand { get; private set; }
        public ICommand SaveReportCommand { get; private set; }
        public ICommand TreeViewSelectedItemChangedCommand { get; private set; }
        public ICommand ShowHideChildCommand { get; private set; }
        public ICommand WriteFnPParameterCommand { get; private set; }
        /// <summary>
        /// Shares its execute method with ExpandCollapseTreeCommand but has no can-execute check.
        /// </summary>
        public ICommand ToggleExpandCollapseCommand { get; private set; }
        public ICommand CollapseAllCommand { get; private set; }

        #endregion
        /// <summary>
        /// Wires service-locator events, resolves the connection, side-panel, dialog and work-order
        /// services, and creates the commands; the connection event is subscribed last, after every
        /// command exists.
        /// </summary>
        public FNPDashBoardViewModel()
        {
            string functionName = "FNPDashBoardViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Entered ", _className, functionName), LogLevel.TRACE);

            //System connection events are registered here
            ApplicationContext.ServiceLocator.ServiceChanged += ServiceLocator_ServiceChanged;

            //System connection events are registered here
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel result))
            {
                _connectionViewModel = result;
                // The collection view source is created inside the dispatcher call because it is a
                // WPF dependency object tied to the thread that creates it.
                this.TryInvokeActiveDispatcher(() =>
                {
                    _collectionViewSource = new CollectionViewSource();
                    _collectionViewSource.Filter += FilterCollection;

                });
            }
            if (ApplicationContext.ServiceLocator.TryGetInstance<SidePanelViewModel>(out SidePanelViewModel resultMlsVM))
            {
                _mlsViewModel = resultMlsVM;
                // A side-panel refresh request only marks a new session; the read happens on the
                // next tab selection.
                _mlsViewModel.RefreshRequestedOnDomainPasswordUpdate += RefreshFnpOnMlsDomainUpdate;
            }
            //Registered.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out IDialogService registeredDialogService))
            {
                _dialogService = registeredDialogService;
            }
            else
            {
                _dialogService = new ZenvivanDialogService();
            }



            ShowAllParametersCommand
                = new RelayCommand(Execute_ShowAllParametersCommand, CanExecute_ShowAllParametersCommand);

            ReReadCommand
                = new RelayCommand(Execute_ReReadCommand, CanExecute_ReReadCommand);

            SendToSCMCommand = new RelayCommand(Execute_SendToSCMCommand, CanExecute_SendToSCMCommand);

            SaveReportCommand = new RelayCommand(Execute_SaveReportCommand, CanExecute_SaveReportCommand);

            ExpandCollapseTreeCommand = new RelayCommand(Execute_ExpandeCollapseTreeView, CanExecute_ExpandeCollapseTreeView);

            ToggleExpandCollapseCommand = new RelayCommand(Execute_ExpandeCollapseTreeView);

            // Only sets the flag; element IsExpanded values change when ExpandCollapse next copies
            // the flag into the tree.
            CollapseAllCommand = new RelayCommand(_ => IsTreeExpanded = false);

            // Tree selection changes are routed to ReapplyParametersFilter, which updates
            // SelectedItem and re-filters the right pane.
            TreeViewSelectedItemChangedCommand = new RelayCommand(ReapplyParametersFilter);

            ShowHideChildCommand = new RelayCommand(Execute_ShowHideChildCommand, CanExecute_ShowHideChildCommand);

            WriteFnPParameterCommand = new RelayCommand(Execute_SCMValueChanged, CanExecute_SCMValueChanged);


            // Fetched with an empty key, the same key OnServiceLocatorServiceChanged compares
            // against when the service later changes.
            WorkOrderVM = ApplicationContext.ServiceLocator.GetInstance<WorkOrderDashboardViewModel>(string.Empty);

            //Event Subscription for events.
            _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectedItemChanged;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, functionName), LogLevel.TRACE);
        }

        /// <summary>
        /// Reacts to services registered after construction: a reflash-event source replaces any
        /// existing subscription, and a new side panel takes over the refresh-request handler from
        /// the old one.
        /// </summary>
        private void ServiceLocator_ServiceChanged(object sender, ServiceChangedEventArgs e)
        {
            if (e.NewService is IObservable<ReflashEvent> observableFAService)
            {
                if (_reflashEventUnsubscriber != null)
                {
                    // The old subscription is disposed first so events from a replaced source are
                    // not delivered twice.
                    _reflashEventUnsubscriber.Dispose();
                }
                _reflashEventUnsubscriber = observableFAService.Subscribe(this);
                // Returns early so a reflash source is not also checked as a side panel.
                return;
            }
            if (e.NewService is SidePanelViewModel sidepanelVM)
            {
                // When a different side-panel instance arrives, the handler is removed from the
                // old one so its requests no longer mark a new session.
                if (_mlsViewModel != null && _mlsViewModel != sidepanelVM)
                    _mlsViewModel.RefreshRequestedOnDomainPasswordUpdate -= RefreshFnpOnMlsDomainUpdate;
                _mlsViewModel = sidepanelVM;
                _mlsViewModel.RefreshRequestedOnDomainPasswordUpdate += RefreshFnpOnMlsDomainUpdate;
            }
        }
        //This is required here to handle the expand and collapse child elements
        private void Execute_ShowHideChildCommand(object parameter)
        {
            // Any parameter that is not a DataGridRow is ignored; for a row, Visible becomes
            // Collapsed and anything else becomes Visible.
            DataGridRow row = parameter as DataGridRow;
            if (row != null)
            {
                row.DetailsVisibility = row.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// This performs validation for the input fields
        /// This is called whenever a property is set in the UI
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="currentValue"></param>
        /// <param name="proposedValue"></param>
        /// <returns>The validation result</returns>
        protected override Applications.Core.ValidationResult OnValidateProperty(string propertyName, object currentValue, object proposedValue)
        {
            return new Applications.Core.ValidationResult(null, 0);
        }

        private bool CanExecute_SCMValueChanged(object obj)
        {
            return true;
        }

        private void Execute_SCMValueChanged(object parameter)
        {

        }

        private bool CanExecute_ShowHideChildCommand(object obj)
        {
            //Parameter always valid to expand/collapse rows. 
            return true;
        }

        /// <summary>
        /// This will execute when a different Fnp Element is selected from the treeview
        /// selectedItem  will get current selected item.
        /// </summary>
        /// <param name="selectedItem"></param>
        private void ReapplyParametersFilter(object selectedItem)
        {
            // Runs on the dispatcher because setting SelectedItem and refreshing the view touch
            // bound UI objects; only the element branch refreshes the view.
            TryInvokeActiveDispatcher(() =>
            {
                if (selectedItem is IFnPElement fnpElement)
                {
                    SelectedItem = fnpElement;
                    ApplyFilter();
                }
                else
                {
                    SelectedItem = null;
                }
            });
        }

        private void ApplyFilter()
        {
            // Refresh runs FilterCollection again for every item; View is null until a Source has
            // been set, so nothing happens before the first read.
            _collectionViewSource.View?.Refresh();
        }

        /// <summary>
        /// Keeps a root when it is the selected element or has the selected element somewhere below
        /// it; with no selection every item is accepted.
        /// </summary>
        private void FilterCollection(object sender, FilterEventArgs e)
        {
            // Show all items if no selection
            if (SelectedItem == null || e.Item == null)
            {
                e.Accepted = true;
                return;
            }

            // Items come from the IFnPTree set as Source, so each one is an element.
            var element = (IFnPElement)e.Item;

            // Show selected item + its full child hierarchy only
            e.Accepted = element == SelectedItem || ContainsDescendant(element, SelectedItem);
        }

        /// <summary>
        /// Depth-first search under parent, comparing references; parent itself is not counted. For
        /// example, with A over B over C, ContainsDescendant(A, C) is true through B, and
        /// ContainsDescendant(C, C) is false because C has no children.
        /// </summary>
        private bool ContainsDescendant(IFnPElement parent, IFnPElement descendant)
        {
            if (parent.ChildElements == null)
                return false;

            foreach (var child in parent.ChildElements)
            {
                if (child == descendant || ContainsDescendant(child, descendant))
                    return true;
            }

            return false;
        }
        //set the filter data to UI.
        public ICollectionView FnpElementsFiltered
        {
            // A new Source produces a new View instance, which is why the read paths raise a
            // property change for this name after rebinding.
            get { return _collectionViewSource.View; }
        }
        /// <summary>
        /// This is the implementation of the ShowAllParametersCommand
        /// </summary>
        /// <param name="parameter"></param>
        private void Execute_ShowAllParametersCommand(object parameter)
        {
            if (SelectedItem is FnPElement fnp)
            {
                fnp.IsSelected = false;
            }
            SelectedItem = null;

            // OfType skips items that are not the concrete element type, so only those are
            // expanded.
            foreach (var root in FnpElementsFiltered.OfType<FnPElement>())
            {
                ExpandRecursive(root);
            }

            // Invoke moves the refresh to the UI thread; when already on it, the call runs inline.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _collectionViewSource.View?.Refresh();
            });
        }
        /// <summary>
        /// Marks the node and its whole subtree as expanded and unselected in the right pane,
        /// visiting children depth-first.
        /// </summary>
        private void ExpandRecursive(IFnPElement node)
        {
            node.IsExpandedRightPane = true;
            node.IsSelectedRightPane = false;
            List<IFnPElement> children = node.ChildElements;
            if (children?.Count > 0)
            {
                foreach (var child in children)
                {
                    ExpandRecursive(child);
                }
            }
        }
        /// <summary>
        /// This is the condition to be satisfied to execute theShowAllParametersCommand
        /// </summary>
        /// <param name="commandParameter"></param>
        /// <returns></returns>
        private bool CanExecute_ShowAllParametersCommand(object commandParameter)
        {
            // False until a read has returned a non-empty tree.
            return _areFnpElementsAvailable;
        }

        /// <summary>
        /// This is the implementation of the ReReadCommand
        /// </summary>
        /// <param name="parameter"></param>
  
         private async void Execute_ReReadCommand(object parameter)
        {
            // Shows a modal progress dialog while a worker task asks for confirmation when edits
            // exist, re-reads through the service and rebuilds the tree; the task's finally sets
            // the dialog result, which closes the dialog and lets the await continue.
            string functionName = "Execute_ReReadCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument> { new Argument { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Entered ", _className, functionName, arguments), LogLevel.TRACE);
            }

            var dialogContext
            = new ZenvivanDialogContextViewModel(
            message: Application.Current.Resources["READPARAMETERDATA"].ToString(),
            messageType: MessageType.Information,
            options: ResultSelectionOptions.None,
            defaultResult: DialogResult.None)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true
            };

            IDialog dialog = _dialogService.CreateDialog(dialogContext);

            var task = Task.Run(async () =>
            {
                try
                {
                    bool shouldProceed = true;
                    // Check if FnP is non-empty and at least one parameter's OriginalValue is non-empty
                    if (HasNonEmptyOriginalValueInAnyFeature(FeaturesAndParameters))
                    {
                       
                            var confirmDialogContext = new ZenvivanDialogContextViewModel(message: Application.Current.Resources["YESMESSAGE"].ToString(),
                                                                                messageType: MessageType.Information,
                                                                                options: ResultSelectionOptions.Ok_Cancel,
                                                                                defaultResult: DialogResult.NoOperation);
                            IDialog confirmDialog = _dialogService.CreateDialog(confirmDialogContext);
                            confirmDialog.ShowDialog();
                            if (confirmDialog.Result != DialogResult.Ok)
                                shouldProceed = false;
                        }
                    if (shouldProceed)
                    {
                        // The first read of a session comes before RefreshParameters has looked up
                        // the connected system's service.
                        _fnpService = _connectionViewModel.ConnectedItem?.System.SystemService.GetFeatureService("FNP") as FnPService;
                        // The null-conditional calls leave nothing done when no system is
                        // connected; RefreshParameters then finds no service and binds a null
                        // tree.
                        _fnpService?.ReReadCommand();
                        // RefreshParameters catches its own read errors and shows them, so this
                        // catch sees the failures that happen outside it.
                        await RefreshParameters();
                        //collapse the FNP parameters after read of FNP.
                        IsTreeExpanded = false;
                    }
                }

                catch (System.Exception ex)
                {
                    // Any other failure is logged to the activity log with its code and shown in
                    // an error dialog whose Cancel button is labelled as Close.
                    string message = Application.Current.Resources["UNKNOWN_ERROR_IN_PARAMETERS_READING"].ToString();

                    var errorDialogContext = new ZenvivanDialogContextViewModel(
                        message: message,
                        messageType: MessageType.Error,
                        options: ResultSelectionOptions.Cancel,
                        defaultResult: DialogResult.Cancel);
                    errorDialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    errorDialogContext.ErrorCode = (int)ParametersErrorCodes.UNKNOWN_ERROR_IN_LOADING_READ_PARAMETERS;
                    errorDialogContext.DialogTitle = Application.Current.Resources["PARAMETER_READ_FAILED_TITLE"].ToString();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("FnP", message, $"{errorDialogContext.ErrorCode}");
                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                    IDialog errorDialog = dialogService.CreateDialog(errorDialogContext);
                    errorDialog.ShowDialog();
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred unknown exception occurred while loading read parameters.", _className, functionName, null, null, ex), LogLevel.ERROR);
                }
                finally
                {
                    dialogContext.Result = DialogResult.Cancel; //this is to close the dialog, since there will not be any controller msg for failure cases.
                }

                // Final delay
                await Task.Delay(10);
                return true;
            });

            // The progress dialog is shown after the task starts and blocks here until the task's
            // finally sets its result.
            dialog.ShowDialog();
            await task;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, functionName), LogLevel.TRACE);
        }
        //For Identifying there is non empty value in FNP if any exist also will trigger API call for read FNP
        private bool HasNonEmptyOriginalValueInAnyFeature(IFnPTree featuresAndParameters)
        {
            // A null tree has no edits.
            if (featuresAndParameters == null) return false;

            // Any stops at the first root whose subtree holds a cached value.
            return featuresAndParameters.Any(feature =>
                HasNonEmptyOriginalValue(feature));
        }

        private bool HasNonEmptyOriginalValue(IFnPElement feature)
        {
            // An element counts when its cached value under the key "ECMValue" is non-null;
            // otherwise its children are searched depth-first. For example, a root with no cached
            // value and a child cached at 5 gives true.
            var element = feature as FnPElement;

            // Check OriginalValue
            var _originalValue = element.CachedPropertyValues[nameof(element.ECMValue)];
            if (element.CachedPropertyValues[nameof(element.ECMValue)] != null)
            {
                return true;
            }

            // Recursively check child elements
            if (element.ChildElements != null)
            {
                foreach (var child in element.ChildElements)
                {
                    if (HasNonEmptyOriginalValue(child))
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// This is the condition to be satisfied to execute ReReadCommand
        /// </summary>
        /// <param name="commandParameter"></param>
        /// <returns></returns>
        private bool CanExecute_ReReadCommand(object commandParameter)
        {
            // Read is disabled only while RefreshParameters is building the tree.
            return !_isBackgroundReadInProgress;
        }

        /// <summary>
        /// This is the implementation of the SendToSCMCommand
        /// </summary>
        /// <param name="parameter"></param>
        private async void Execute_SendToSCMCommand(object parameter)
        {
            // Writes the adjustments on a worker task behind a modal progress dialog, expands all
            // parameters, reports the outcome in dialogs chosen by the write status, then runs
            // Read so the tree shows the stored values.
            string functionName = "Execute_SendToSCMCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument> { new Argument { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Entered ", _className, functionName, arguments), LogLevel.TRACE);
            }

            var dialogContext
            = new ZenvivanDialogContextViewModel(
            message: Application.Current.Resources["WRITEADJUSTPARAMETER"].ToString(),
            messageType: MessageType.Information,
            options: ResultSelectionOptions.None,
            defaultResult: DialogResult.None)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true
            };

            IDialog dialog = _dialogService.CreateDialog(dialogContext);

            var task = Task.Run(async () =>
            {
                try
                {
                    // The write result carries a status, any failed parameters and a key-cycle
                    // failure flag, which the steps below inspect.
                    FnPWriteAdjustmentResult adjustmentResult = await _fnpService.WriteAdjustments(false);
                    

                    // Show All runs on the dispatcher so the selection is cleared and the tree
                    // expanded before any result dialog appears.
                    await Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        ShowAllParametersCommand.Execute(null);
                    });

                    string title = string.Empty;
                    StringBuilder txtMsg = new StringBuilder();
                    MessageType messageType = MessageType.Information;
                    int? errorCode = null;

                    //clear Failed to write parameters.
                    TryInvokeActiveDispatcher(() => _failedToWriteParameters.Clear());

                    // Each failing status sets a title, a message, the Error type and an error
                    // code; a status not named here falls through to the success message, with no
                    // error code.
                    if (adjustmentResult.Status == WriteAdjustmentStatus.Failure)
                    {
                        title = Application.Current.Resources["PARAMETER_WRITE_FAILED_TITLE"].ToString();
                        txtMsg.Append(Application.Current.Resources["UNKNOWN_ERROR_IN_PARAMETER_WRITE"].ToString());
                        messageType = MessageType.Error;
                        errorCode = (int)ParametersErrorCodes.UNKNOWN_ERROR_IN_PARAMETER_WRITE;
                    }
                    else if (adjustmentResult.Status == WriteAdjustmentStatus.PartialSuccess)
                    {
                        // A partial success first shows values read back that differ from those
                        // written, then the list of parameters that failed.
                        if (IsParameterWriteDifferenceExists())
                        {
                            ShowParameterValueDifferencesDialog(_fnpService?.PostWriteResults);
                        }
                       
                        foreach (var item in adjustmentResult.FailedParameters)
                        {
                            // Each failed parameter is added through the dispatcher, matching the
                            // Clear above.
                            TryInvokeActiveDispatcher(() => _failedToWriteParameters.Add(item.Key, item.Value));
                        }
                        
                        // The failure dialog is shown only when at least one parameter failed.
                        if (FailedToWriteParameters != null && FailedToWriteParameters.Count > 0)
                        {
                            ZenvivanDialogService dialogService = new ZenvivanDialogService();
                            ParametersOperationDialogContext parameterDialogContext =
                            new ParametersOperationDialogContext(string.Empty, null,
                                Application.Current.Resources["FAILED_TO_WRITE_PARAMETERS_DIALOG_TITLE"].ToString(),
                                FailedToWriteParameters as ObservableDictionary<string, object>,
                                Application.Current.Resources["FAILED_TO_WRITE_PARAMETERS_DIALOG_INSTRUCTION"].ToString(),
                                MessageType.Error);
                            parameterDialogContext.ErrorCode = (int)ParametersErrorCodes.PARAMETER_WRITE_PARTIALLY_FAILED;
                            parameterDialogContext.DialogTitle = Application.Current.Resources["PARAMETER_WRITE_FAILED_TITLE"].ToString();
                            IDialog parameterDialog = dialogService.CreateDialog(parameterDialogContext);
                            parameterDialog.ShowDialog();
                        }
                    }
                    else if (adjustmentResult.Status == WriteAdjustmentStatus.NotSupported)
                    {
                        title = Application.Current.Resources["PARAMETER_WRITE_FAILED_TITLE"].ToString();
                        txtMsg.Append(Application.Current.Resources["SCM_WRITE_FAILED_SERVICE_NOT_SUPPORTED"].ToString());
                        messageType = MessageType.Error;
                        errorCode = (int)ParametersErrorCodes.WRITE_OPERATION_NOT_SUPPORTED;
                    }
                    else if (adjustmentResult.Status == WriteAdjustmentStatus.VehicleSpeed)
                    {
                        title = Application.Current.Resources["PARAMETER_WRITE_FAILED_TITLE"].ToString();
                        txtMsg.Append(Application.Current.Resources["FEATURES_PARAMETERS_CANNOT_BE_ADJUSTED_WHILE_SPEED_GREATER_THAN_ZERO"].ToString());
                        messageType = MessageType.Error;
                        errorCode = (int)ParametersErrorCodes.VEHICLE_SPEED_IS_GREATER_THAN_ZERO;
                    }
                    else
                    {
                        messageType = MessageType.Success;
                        title = Application.Current.Resources["SCM_WRITE_SUCCEEDED"].ToString();
                        txtMsg.Append(Application.Current.Resources["ALL_FEATURES_AND_PARAMETERS_WRITTEN_SUCCESSFULLY_TO_SCM"].ToString());
                    }

                    // Built for every status but shown below only when the status is not a partial
                    // success and the success-with-differences case does not apply.
                    ZenvivanDialogContextViewModel resultDialogContext
                    = new ZenvivanDialogContextViewModel(txtMsg.ToString(), messageType,
                    ResultSelectionOptions.Cancel,
                    DialogResult.Cancel) { DialogTitle = title };
                    // Only failing statuses set errorCode, so only they relabel Cancel as Close
                    // and carry an error code.
                    if (errorCode != null)
                    {
                        resultDialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        resultDialogContext.ErrorCode = errorCode.Value;
                    }
                    
                    // Example: Success with two differing values shows only the differences
                    // dialog, without the success dialog or an activity-log entry; Success with
                    // none logs and shows success; Failure, NotSupported and VehicleSpeed log and
                    // show their error; PartialSuccess shows neither here.
                    if (adjustmentResult.Status == WriteAdjustmentStatus.Success && IsParameterWriteDifferenceExists())
                    {
                        ShowParameterValueDifferencesDialog(_fnpService?.PostWriteResults);
                    }
                    else if (adjustmentResult.Status != WriteAdjustmentStatus.PartialSuccess)
                    {
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Fnp", txtMsg.ToString(), $"{resultDialogContext.ErrorCode}");
                        _dialogService.CreateDialog(resultDialogContext).ShowDialog();
                    }

                    // A failed key cycle is reported in its own dialog, in addition to the write
                    // result already shown.
                    if (adjustmentResult.IsKeyCycleOperationFailed)
                    {
                        title = Application.Current.Resources["KEY_CYCLE_FAILED_TITLE"].ToString();
                        string message = Application.Current.Resources["UNKNOWN_ERROR_IN_KEY_CYCLE_OPERATION"].ToString();
                        errorCode = (int)ParametersErrorCodes.UNKNOWN_ERROR_IN_KEY_CYCLE_OPERATION;
                        messageType = MessageType.Error;

                        ZenvivanDialogContextViewModel errorDialogContext
                            = new ZenvivanDialogContextViewModel(message, messageType,
                                ResultSelectionOptions.Cancel,
                                DialogResult.Cancel)
                            {
                                DialogTitle = title,
                                ErrorCode = errorCode.Value
                            };
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("FnP", message, $"{errorCode}");
                        errorDialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        _dialogService.CreateDialog(errorDialogContext).ShowDialog();
                    }

                    // Read runs on the dispatcher; if cached edits remain after the write, its
                    // confirmation prompt appears before the tree is read again.
                    await Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        ReReadCommand.Execute(null);
                    });
                }
                catch (System.Exception ex)
                {
                    // Failures here are only written to the log; no dialog is shown, and the
                    // finally still closes the progress dialog.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, null, null, ex), LogLevel.ERROR);
                }
                finally
                {
                    dialogContext.Result = DialogResult.Cancel; //this is to close the dialog, since there will not be any controller msg for failure cases.
                }

                return true;
            });

            dialog.ShowDialog();
            await task;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, functionName), LogLevel.TRACE);
        }

        private bool IsParameterWriteDifferenceExists()
        {
            // With a null service or null result list the lifted comparison gives false; three
            // results give true.
            return 0 < _fnpService?.PostWriteResults?.Count;
        }

        private void ShowParameterValueDifferencesDialog(List<PostWriteResult> postWriteResult)
        {
            // Nothing is shown for a null or empty list.
            if (postWriteResult != null && postWriteResult.Count > 0)
            {
                ZenvivanDialogService dialogService = new ZenvivanDialogService();


                ParametersPostWriteDialogContext parameterDialogContext =
                    new ParametersPostWriteDialogContext(Application.Current.Resources["PARAMETERS_VALUE_NOT_MATCH_DIALOG_INSTRUCTION"].ToString(),
                    postWriteResult, MessageType.Warning);

                // This warning dialog carries the partial-write error code.
                parameterDialogContext.ErrorCode = (int)ParametersErrorCodes.PARAMETER_WRITE_PARTIALLY_FAILED;
                parameterDialogContext.DialogTitle = Application.Current.Resources["PARAMETERS_VALUE_NOT_MATCH_DIALOG_TITLE"].ToString();
                IDialog parameterDialog = dialogService.CreateDialog(parameterDialogContext);
                parameterDialog.ShowDialog();

            }
        }
        /// <summary>
        /// This is the condition to be satisfied to execute the SendToSCMCommand
        /// </summary>
        /// <param name="commandParameter"></param>
        /// <returns></returns>
        private bool CanExecute_SendToSCMCommand(object commandParameter)
        {
            // If it is Image Connected than Sendtoscm button will be disabled.
            if (WorkOrderVM != null && WorkOrderVM.IsImageConnected)
            {
                return false;
            }
            // Only enable Send Changes to SCM if at least one parameter adjustment has changed
            if (this.FeaturesAndParameters != null)
            {
                // Validation down below using recursive helper methods.
                if (this.FeaturesAndParameters.Any(HasErrorRecursive))
                    return false;
                else
                    return this.FeaturesAndParameters.Any(HasCachedValueRecursive);
            }

            return false;
        }    
        /// <summary>
        /// Looks up a public property named "HasError" on the element's runtime type by reflection;
        /// when the type has none, only the children decide. The search is depth-first and stops at
        /// the first element reporting true.
        /// </summary>
        private bool HasErrorRecursive(IFnPElement element)
        {
            if (element == null)
                return false;

            var hasErrorProperty = element.GetType().GetProperty("HasError");
            if (hasErrorProperty != null)
            {
                var value = (bool?)hasErrorProperty.GetValue(element);
                if (value == true)
                    return true;
            }

            return element.ChildElements?.Any(HasErrorRecursive) == true;
        }

        private bool HasCachedValueRecursive(IFnPElement element)
        {
            if (element == null)
                return false;

            var fnpElement = element as FnPElement;
            // Both a cached value and the dirty flag are required here, while
            // HasNonEmptyOriginalValue looks at the cached value alone.
            if (fnpElement.CachedPropertyValues[nameof(fnpElement.ECMValue)] != null && fnpElement.IsDirty)
                return true;

            return element.ChildElements?.Any(HasCachedValueRecursive) == true;
        }

     
        /// <summary>
        /// After the base handling, tracks the work order view model registered under the empty
        /// key: Added or Updated take the new instance, and any other change type clears it.
        /// </summary>
        protected override void OnServiceLocatorServiceChanged(object sender,
        ServiceChangedEventArgs eventArgs)
        {
            string functionName = "OnServiceLocatorServiceChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>
    {
        new Argument{ Name = "sender", Value = sender, Type = "object" },
        new Argument{ Name = "eventArgs", Value = eventArgs, Type = "ServiceChangedEventArgs" }
    };

                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        LogLevel.TRACE,
                        "Entered ",
                        _className,
                        functionName,
                        arguments),
                    LogLevel.TRACE);
            }

            base.OnServiceLocatorServiceChanged(sender, eventArgs);

            if (eventArgs != null &&
                eventArgs.ServiceKey.Equals(new ServiceKey<WorkOrderDashboardViewModel>(string.Empty)))
            {

                if (eventArgs.ChangeType == ServiceChangeType.Added ||
                    eventArgs.ChangeType == ServiceChangeType.Updated)
                {
                    // The new service is cast directly, so the instance registered under this key
                    // must be a work order view model.
                    WorkOrderVM = (WorkOrderDashboardViewModel)eventArgs.NewService;
                }
                else
                {
                    WorkOrderVM = null;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, functionName), LogLevel.TRACE);
        }
        /// <summary>
        /// This is the implementation of the SaveReportCommand
        /// </summary>
        /// <param name="parameter"></param>
        private void Execute_SaveReportCommand(object parameter)
        {
            string functionName = "Execute_SaveReportCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>
                    {
                        new Argument { Name = "parameter", Value = parameter, Type = "object" }
                    };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.TRACE,
                                            "Entered ",
                                            _className,
                                            functionName,
                                            arguments),
                    LogLevel.TRACE);

            }
            if (FeaturesAndParameters.Count >= 1)

            {
                // Show All clears SelectedItem, so the selection is saved first and given back
                // through the tree-selection command, which also reapplies the filter.
                IFnPElement selectedItem = SelectedItem;//Backing up the selection to revert back after report generation
                Execute_ShowAllParametersCommand(null);
                ReportGenerator generator = new ReportGenerator(Application.Current.Resources["TAB-FEATURESANDPARAMETERS"].ToString());
                generator.GenerateReport("FNPDashBoardViewModel", FeaturesAndParameters);
                if (selectedItem != null)
                {
                    TreeViewSelectedItemChangedCommand.Execute(selectedItem);
                }
            }
            MsgLogger.Instance.WriteLine(
            Conversions.BuildLogMsg(LogLevel.TRACE,
                "Exiting ",
                _className,
                functionName),
            LogLevel.TRACE);
        }

        /// <summary>
        /// This is the condition to be satisfied to execute theSaveReportCommand
        /// </summary>
        /// <param name="commandParameter"></param>
        /// <returns></returns>
        private bool CanExecute_SaveReportCommand(object commandParameter)
        {
            // Added if there is no service then also Save report should get disabled.
            return _connectionViewModel != null && _connectionViewModel.IsConnected;

        }

        /// <summary>
        /// This is the implementation of the ExpandeCollapseTreeView command.
        /// This is to offload the GUI on the click of the node ie Expand / Collapse.
        /// </summary>
        /// <param name="parameter"></param>
        private void Execute_ExpandeCollapseTreeView(object parameter)
        {
            // Copies the current IsTreeExpanded value into every element; this method does not
            // change the flag.
            ExpandCollapse(FeaturesAndParameters);
        }

        public void ExpandCollapse(IFnPTree tree)
        {
            if (tree == null)
                return;

            foreach (var root in tree)
            {
                ExpandCollapseRecursive(root);
            }
        }

        /// <summary>
        /// Sets the element first, then recurses into its children, so a whole subtree ends with
        /// the same expansion state.
        /// </summary>
        private void ExpandCollapseRecursive(IFnPElement element)
        {
            if (element == null)
                return;

            element.IsExpanded = IsTreeExpanded;

            if (element.ChildElements == null)
                return;

            foreach (var child in element.ChildElements)
            {
                ExpandCollapseRecursive(child);
            }
        }
        /// <summary>
        /// This is the conditionto be satisfied to execute the ExpandCollapseCommand
        /// </summary>
        /// <param name="commandParameter"></param>
        /// <returns></returns>
        private bool CanExecute_ExpandeCollapseTreeView(object commandParameter)
        {
            return true;
        }
        /// <summary>
        /// This functions is used to refresh parameters for the FNP controller.
        /// </summary>
        public async Task RefreshParameters()
        {
            // Clears the visible tree, builds a new one from the feature service on a worker
            // thread, then binds it on the UI side; read errors are shown in dialogs and logged
            // instead of being thrown to the caller.
            string functionName = "RefreshParameters";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Entered ", _className, functionName), LogLevel.TRACE);
            try
            {
                //Clear the parameters in UI
                TryInvokeActiveDispatcher(() =>
                {
                    FeaturesAndParameters?.Clear();
                });
                // Disables Read until the build finishes or fails.
                _isBackgroundReadInProgress = true;
                IFnPTree fnpTree = null;
                //Read the new parameters.
                await Task.Run(() =>
                {
                    if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                    {
                        // The service is looked up again because the connected system may have
                        // changed since the last read.
                        _fnpService = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("FNP") as FnPService;
                        if (_fnpService != null)
                        {
                            fnpTree = _fnpService.BuildTree();
                            // Example: a tree with zero roots sets the flag to false, which shows
                            // the empty-parameters error and keeps Show All disabled.
                            _areFnpElementsAvailable = fnpTree != null && 0 < fnpTree.Count;
                            if (!_areFnpElementsAvailable)
                            {
                                string message = Application.Current.Resources["NULL_OR_EMPTY_PARAMETERS_RECEIVED_FROM_CONTROLLER"].ToString();
                                ZenvivanDialogContextViewModel dialogContext
                                    = new ZenvivanDialogContextViewModel(message: message,
                                        messageType: MessageType.Error,
                                        options: ResultSelectionOptions.Cancel,
                                        defaultResult: DialogResult.Cancel);
                                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                                dialogContext.ErrorCode = (int)ParametersErrorCodes.NULL_OR_EMPTY_PARAMETERS_RECEIVED_FROM_CONTROLLER;
                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("FnP", message, $"{dialogContext.ErrorCode}");
                                dialogContext.DialogTitle = Application.Current.Resources["PARAMETER_READ_FAILED_TITLE"].ToString();
                                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                                dialogService.CreateDialog(dialogContext).ShowDialog();
                            }
                        }
                    }
                    return true;
                });
                _isBackgroundReadInProgress = false;
                //Update the new parameters in UI
                TryInvokeActiveDispatcher(() =>
                {
                    // Assigned even when the build gave null or an empty tree, which leaves the
                    // view empty.
                    FeaturesAndParameters = fnpTree;
                    _collectionViewSource.Source = FeaturesAndParameters;
                    NotifyPropertyChanged(nameof(FnpElementsFiltered)); // ✅ force rebind
                });
            }
            catch (DiagnosticException dex)
            {
                // A failed read ends the read as the success path does, so Read is enabled again.
                _isBackgroundReadInProgress = false;
                // The exception's ErrorDesc is used as a resource key for the message text, and
                // its ErrorCode is shown and logged.
                string message = Application.Current.Resources[dex.ErrorDesc].ToString();


                var dialogContext = new ZenvivanDialogContextViewModel(
                message: message,
                messageType: MessageType.Error,
                options: ResultSelectionOptions.Cancel,
                defaultResult: DialogResult.Cancel);
                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = dex.ErrorCode;
                dialogContext.DialogTitle = Application.Current.Resources["PARAMETER_READ_FAILED_TITLE"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("FnP", message, $"{dialogContext.ErrorCode}");
                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                IDialog dialog = dialogService.CreateDialog(dialogContext);
                dialog.ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, null, null, dex), LogLevel.ERROR);
            }
            catch (System.Exception ex)
            {
                // Any other failure also enables Read again and is reported with the generic
                // reading-error code.
                _isBackgroundReadInProgress = false;
                string message = Application.Current.Resources["UNKNOWN_ERROR_IN_PARAMETERS_READING"].ToString();

                var dialogContext = new ZenvivanDialogContextViewModel(
                    message: message,
                    messageType: MessageType.Error,
                    options: ResultSelectionOptions.Cancel,
                    defaultResult: DialogResult.Cancel);
                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = (int)ParametersErrorCodes.UNKNOWN_ERROR_IN_READING_PARAMETERS;
                dialogContext.DialogTitle = Application.Current.Resources["PARAMETER_READ_FAILED_TITLE"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("FnP", message, $"{dialogContext.ErrorCode}");
                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                IDialog dialog = dialogService.CreateDialog(dialogContext);
                dialog.ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, null, null, ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, functionName), LogLevel.TRACE);
        }
        #region Events Handling

        /// <summary>
        /// This method is to handle the connection status change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ConnectionStatusChangedEventArgs"></param>
        private void ConnectionViewModel_ConnectedItemChanged(object sender, ConnectionStatusChangedEventArgs ConnectionStatusChangedEventArgs)
        {
            // A connection with a current item only marks a new session, so the read is deferred
            // to the next tab selection; any other status shuts the service down, empties the tree
            // and view, hides the serial number and drops the reflash subscription.
            string functionName = "ConnectionViewModel_ConnectedItemChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>
                {
                    new Argument {Name="sender", Value=sender, Type="object"},
                    new Argument{Name="e", Value=ConnectionStatusChangedEventArgs, Type="ConnectionStatusChangedEventArgs"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Entered ", _className,
                    functionName, arguments), LogLevel.TRACE);
            }

            if (ConnectionStatusChangedEventArgs != null &&
                ConnectionStatusChangedEventArgs.CurrentStatus == ConnectionStatus.Connected &&
                ConnectionStatusChangedEventArgs.CurrentItem != null)
            {
                _isNewSession = true;
            }
            else
            {
                _isNewSession = false;

                _fnpService?.Shutdown();
                FeaturesAndParameters?.Clear();
                _collectionViewSource.Source = null;
                TryInvokeActiveDispatcher(() => IsSerialNumberApplicable = false);
                _reflashEventUnsubscriber?.Dispose();
                _reflashEventUnsubscriber = null;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, functionName), LogLevel.TRACE);
        }

        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string functionName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>
                {
                    new Argument {Name="currentIsSelectedValue", Value=currentIsSelectedValue, Type="bool"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Entered ", _className,
                    functionName, arguments), LogLevel.TRACE);
            }
            try
            {
                TrySubscribingForReflashEvent();
                TryInvokeActiveDispatcher(() =>
                {
                    // Applicable only when the whole chain down to the system identifiers is
                    // present and holds a "SerialNumber" entry.
                    IsSerialNumberApplicable = _connectionViewModel != null &&
                    _connectionViewModel.ConnectedItem != null &&
                    _connectionViewModel.ConnectedItem.System != null &&
                    _connectionViewModel.ConnectedItem.System.Controller != null &&
                    _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers != null &&
                    _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.ContainsKey("SerialNumber");
                    if (IsSerialNumberApplicable)
                    {
                        _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.TryGetValue("SerialNumber",out object objSerialNumber);
                        // The value is shown only when it is a ParameterValue; any other type
                        // gives null.
                        SerialNumber = (objSerialNumber as ParameterValue)?.Value?.ToString();
                    }
                    else
                    {
                        SerialNumber = null;
                    }
                });
                //On tab selection retain the select item
                if (!currentIsSelectedValue && SelectedItem != null)
                {
                    // Example: leaving the tab with element X selected stores X, and returning to
                    // the tab makes X the selection again and filters the right pane to its root.
                    persistSelectedItem = SelectedItem;
                }
                else if (currentIsSelectedValue && persistSelectedItem != null)
                {
                    SelectedItem = persistSelectedItem;
                    ReapplyParametersFilter(SelectedItem);
                    NotifyPropertyChanged(nameof(SelectedItem));
                }
                // A completed template transfer triggers one read, and the flag is cleared so
                // later selections do not repeat it.
                if (WorkOrderVM.isTemplateTransfered)
                {
                    ReReadCommand.Execute(null);
                    WorkOrderVM.isTemplateTransfered = false;
                }

                base.OnIsSelectedChanged(currentIsSelectedValue);
                // The deferred read for a new session runs once, after the base handling, and the
                // flag is cleared.
                if (_isNewSession)
                {
                    ReReadCommand.Execute(null);
                    _isNewSession = false;
                }
            }
            catch (System.Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className,
                    functionName, null, null, ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, functionName), LogLevel.TRACE);
        }

        /// <summary>
        /// Value that ExpandCollapse copies into every element; set to false after a read and by
        /// CollapseAll.
        /// </summary>
        public bool IsTreeExpanded
        {
            get { return isTreeExpanded; }
            set { SetPropertyValue(ref isTreeExpanded, value, true, "IsTreeExpanded", false); }
        }
        bool isTreeExpanded;

        private void RefreshFnpOnMlsDomainUpdate(object sender, EventArgs e)
        {
            // The next tab selection reads the parameters again.
            _isNewSession = true;
        }

        private void TrySubscribingForReflashEvent()
        {
            // Subscribes only when there is no subscription yet and a reflash source is
            // registered.
            if (_reflashEventUnsubscriber == null && ApplicationContext.ServiceLocator.TryGetInstance<IObservable<ReflashEvent>>(out IObservable<ReflashEvent> observableFAService))
            {
                _reflashEventUnsubscriber = observableFAService.Subscribe(this);
            }
        }

        // in view model it checks FnP non empty or not if non empty then pop up will show
        // Yes -Send FnP to scm button will be enable and trigger 
        //NO - Read FnP button will be enable it then trigger the FnP read 
        public void CheckAndHandleUnsentFnpChanges()
        {
            // When no image is connected and the tree holds edits, asks whether to send them: Ok
            // runs Send, Cancel drops them and rebuilds the tree behind a progress dialog, and any
            // other result leaves the tree as it is.
            string functionName = "CheckAndHandleUnsentFnpChanges";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Entered ", _className, functionName), LogLevel.TRACE);
            //turned into Not connected 
            if (!WorkOrderVM.IsImageConnected)
            {
                //Only open the dialog for the unsent adjustment changes to FNP
                if (HasNonEmptyOriginalValueInAnyFeature(FeaturesAndParameters))
                {                    
                    var dialogContext = new ZenvivanDialogContextViewModel(message: Application.Current.Resources["NOTSENDTOSCM"].ToString(),
                                                                        messageType: MessageType.Information,
                                                                        options: ResultSelectionOptions.Ok_Cancel,
                                                                        defaultResult: DialogResult.NoOperation)
                    {
                        ShowProgress = true,
                        IsProgressIndeterminate = true
                    };
                    IDialog dialog = _dialogService.CreateDialog(dialogContext);
                    dialog.ShowDialog();
                    // Ok sends the changes; Cancel (the "No" of the prompt) drops them and reads
                    // the parameters again below.
                    if (dialogContext.Result == DialogResult.Ok)
                        SendToSCMCommand.Execute(null);
                    else if (dialogContext.Result == DialogResult.Cancel)
                    {
                        //For clearing Rows and UI that can read in DashBoardView Refresh
                        //FnPDashBoardView will read only One time since controller state is connected only One time.
                        TryInvokeActiveDispatcher(() =>
                        {
                            // The tree is emptied through the field so rows disappear before the
                            // new read.
                            fnpElements?.Clear();
                        });
                        dialogContext = new ZenvivanDialogContextViewModel(message: Application.Current.Resources["READPARAMETERDATA"].ToString(),
                                messageType: MessageType.Information,
                                options: ResultSelectionOptions.None,
                                defaultResult: DialogResult.None)
                        {
                            ShowProgress = true,
                            IsProgressIndeterminate = true
                        };
                        dialog = _dialogService.CreateDialog(dialogContext);

                        // The edits are dropped (as the Read command does) before the tree is built again.
                        _fnpService.ReReadCommand();
                        var task = Task.Run(async () =>
                        {
                            try
                            {
                                // The tree is built again on a worker thread; an empty or null
                                // result shows the empty-parameters error but is still bound.
                                IFnPTree fnpTree = _fnpService.BuildTree();
                                if (fnpTree == null || fnpTree.Count < 1)
                                {
                                    string message = Application.Current.Resources["NULL_OR_EMPTY_PARAMETERS_RECEIVED_FROM_CONTROLLER"].ToString();
                                    ZenvivanDialogContextViewModel errorDialogContext
                                        = new ZenvivanDialogContextViewModel(message: message,
                                            messageType: MessageType.Error,
                                            options: ResultSelectionOptions.Cancel,
                                            defaultResult: DialogResult.Cancel);
                                    errorDialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                                    errorDialogContext.ErrorCode = (int)ParametersErrorCodes.NULL_OR_EMPTY_PARAMETERS_RECEIVED_FROM_CONTROLLER;
                                    errorDialogContext.DialogTitle = Application.Current.Resources["PARAMETER_READ_FAILED_TITLE"].ToString();
                                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("FnP", message, $"{errorDialogContext.ErrorCode}");
                                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                                    dialogService.CreateDialog(errorDialogContext).ShowDialog();
                                }
                                //Update the new parameters in UI
                                TryInvokeActiveDispatcher(() =>
                                {
                                    FeaturesAndParameters = fnpTree;
                                    _collectionViewSource.Source = FeaturesAndParameters;
                                    NotifyPropertyChanged(nameof(FnpElementsFiltered));
                                });
                            }
                            catch (DiagnosticException dex)
                            {
                                // The exception's ErrorDesc is used as a resource key for the
                                // message, as in RefreshParameters.
                                string message = Application.Current.Resources[dex.ErrorDesc].ToString();

                                var errorDialogContext = new ZenvivanDialogContextViewModel(
                                message: message,
                                messageType: MessageType.Error,
                                options: ResultSelectionOptions.Cancel,
                                defaultResult: DialogResult.Cancel);
                                errorDialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                                errorDialogContext.ErrorCode = dex.ErrorCode;
                                errorDialogContext.DialogTitle = Application.Current.Resources["PARAMETER_READ_FAILED_TITLE"].ToString();
                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("FnP", message, $"{errorDialogContext.ErrorCode}");
                                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                                IDialog dialog1 = dialogService.CreateDialog(errorDialogContext);
                                dialog1.ShowDialog();
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, null, null, dex), LogLevel.ERROR);
                            }
                            finally
                            {
                                dialogContext.Result = DialogResult.Cancel; //this is to close the dialog, since there will not be any controller msg for failure cases.
                            }

                            // Final delay
                            await Task.Delay(10);
                            return true;
                        });

                        // The progress dialog blocks until the task's finally sets its result; the
                        // task itself is not awaited.
                        dialog.ShowDialog();

                    }
                    // Reset after either answer, but only when the tree held edits.
                    IsBlurred = false;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, functionName), LogLevel.TRACE);
        }
        #endregion

        public void OnNext(ReflashEvent value)
        {
            // Null events and event types other than Cancel are ignored.
            if (value != null)
            {
                //Reload -> Cancel -> Return
                if (value.EventType == ReflashEventType.Cancel)
                {
                    // A cancelled reflash marks a new session so the next tab selection reads the
                    // parameters again.
                    _isNewSession = true;               
                }
            }
        }

        public void OnError(Exception error)
        {
            //No Implimentation needed as of now
        }

        public void OnCompleted()
        {
            //No Implimentation needed as of now
        }
    }
}
