/*
 * Backs the work order dashboard. It lists work orders, their images and their templates from a
 * WorkorderService, which it takes from the connected system or from the offline service when
 * nothing is connected. Its commands create, activate, delete, import, export and convert those
 * records, connect to a stored image as a simulated system, or send a template to the SCM.
 * Initialize loads everything once, gated by _isInitialized; connection changes,
 * HandleWorkOrderMode and successful reflash events clear that flag so the next call reloads.
 * After each change to stored data, Refresh re-reads the service and refills the bound collections
 * through the dispatcher, while the check and uncheck commands keep the selection collections and
 * their companion flags in step by writing backing fields directly. In work order mode, a pending
 * disconnect from a local controller first captures an ECUSoftware image, and CreateImage holds
 * the connection's reset event until that capture ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Globalization;
using EvsaNia.Common;
using EvsaNia.Views;
using VelriVex;
using Applications.Core;
using Applications.Core.ViewModels;
using Applications.Core.Presentation;
using BaseServices.Models;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.Events;
using Common;
using ErrorCodes = global::Common.ErrorCodes;
using Common.Exceptions;
using Common.Models;
using EltaNia.Models;
using EltaNia.Models.Feature;
using EltaNia.Models.Workorder;
using EltaNia.Services;
using CommServices.Services.Comms;
using MetadataServices.Models;


namespace EvsaNia.ViewModels
{
    /// <summary>
    /// The base class supplies SetPropertyValue, NotifyPropertyChanged, TryInvokeActiveDispatcher,
    /// ShowDelayIndicator and the OnIsSelectedChanged hook used throughout. As an
    /// IObserver&lt;ReflashEvent&gt;, the instance subscribes itself to the reflash observable held
    /// by the service locator, and only successful reflash events change its state.
    /// </summary>
    public class WorkOrderDashboardViewModel : SystemFeatureViewModel, IObserver<ReflashEvent>
    {
        /// <summary>
        /// Work order being built in the creation dialog. Execute_CreateWorkOrderDialog fills it
        /// from BuildNewWorkOrderProperties; CreateWorkOrder passes it to the service, and
        /// Execute_CancelWOCreation deletes it by WOID.
        /// </summary>
        private WorkOrder _workOrder;
        /// <summary>
        /// Image being built. Execute_CreateWorkOrderDialog and Execute_AddImageCommand fill it;
        /// CreateImage reads its IType to choose the target work order, and
        /// Execute_CancelImageCreation deletes it.
        /// </summary>
        private WorkOrderImage _workOrderImage;
        /// <summary>
        /// Template being built from an image. Execute_ConvertToTemplate fills it, and
        /// CreateTemplate hands it to the silent connection's service and names it in the success
        /// message.
        /// </summary>
        private WorkOrderTemplate _workOrderImageTemplate;
        /// <summary>
        /// The three list collections are null until Initialize creates new instances. Later code
        /// clears and refills those same instances rather than replacing them, so bindings keep
        /// working without a property notification.
        /// </summary>
        private ObservableCollection<WorkOrder> _workOrders;
        private ObservableCollection<WorkOrderImage> _workOrdersImages;
        private ObservableCollection<WorkOrderTemplate> _workOrdersTemplates;
        /// <summary>
        /// Work order highlighted in the list; its setter reloads WorkOrdersImages. It is separate
        /// from SelectedItems, which holds the checkbox-checked work orders.
        /// </summary>
        private WorkOrder _selectedWorkOrder;
        private WorkOrderImage _selectedImage;
        private WorkOrderTemplate _selectedTemplate;
        /// <summary>
        /// Chosen by GetWorkOrderService. It is fetched again wherever the connection may have
        /// changed, so a reference held elsewhere can go stale after a reconnect.
        /// </summary>
        private WorkorderService _workorderService;
        /// <summary>
        /// Replaced at the start of CreateImage and CreateWorkOrder. The cancel commands cancel
        /// whichever source is current, so a cancel only reaches the operation started last.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Active work order remembered by CreateWorkOrder before a new one is created, so that
        /// Execute_CancelWOCreation can reactivate it after deleting the cancelled one.
        /// </summary>
        private WorkOrder _lastActiveWO;
        /// <summary>
        /// Cleared at the start of each send to the SCM. It becomes true only after a successful
        /// transfer, a finished key cycle and an empty post-write failure list.
        /// </summary>
        public bool isTemplateTransfered;
        /// <summary>
        /// Handle for the reflash subscription. Disposing it stops notifications, and
        /// ServiceLocator_ServiceChanged disposes it before subscribing again.
        /// </summary>
        private IDisposable _reflashEventUnsubscriber;

        /// <summary>
        /// Dialog service for failure messages in several commands. Most other dialogs are shown
        /// through a fresh ZenvivanDialogService created on the spot.
        /// </summary>
        private ZenvivanDialogService _dialogService;

        /// <summary>
        /// Class name passed to every log message built with Conversions.BuildLogMsg.
        /// </summary>
        private string _className = nameof(WorkOrderDashboardViewModel);
        private bool _isSerialNumberApplicable;
        private bool _isControllerConnected;
        private string _serialNumber;
        /// <summary>
        /// IName of the image currently connected as a simulated system, or empty when none is
        /// connected. CanExecute_DeleteSCMImage uses it to block deleting that image.
        /// </summary>
        private string _connectedImageName;
        private double _progress;
        private bool _isSCMTemplateExpanded;
        /// <summary>
        /// The images expander starts open and the templates expander starts closed.
        /// </summary>
        private bool _isSCMImagesExpanded = true;

        /// <summary>
        /// Field initializers read application resources, so Application.Current and these resource
        /// keys must be available when the view model is constructed.
        /// </summary>
        private string _sendToSCMText =
            Application.Current.Resources["SEND_TO_SCM"].ToString().ToUpper();

        private bool _isAnyWorkOrderSelected;
        private bool _isSelectAllChecked;
        private bool _isExportDialogAllImagesChecked;
        private bool _isSCMImageSelected;
        private bool _isExportDialogSCMImageSelected;
        private bool _isSelectTemplateAllChecked;
        private bool _isSCMTemplateSelected;
        /// <summary>
        /// Shown only while an image is connected. Execute_ConnectToImage and DisconnectImage flip
        /// it together with SelectedSystemVisibility, so exactly one of the two panels is visible.
        /// </summary>
        private Visibility _imageConnectedVisibility = Visibility.Collapsed;
        private Visibility _selectedSystemVisibility;
        /// <summary>
        /// Checked templates. The export and delete template commands act on this list, and their
        /// CanExecute needs at least one entry.
        /// </summary>
        private ObservableCollection<WorkOrderTemplate> _selectedSCMTemplates = new ObservableCollection<WorkOrderTemplate>();
        /// <summary>
        /// Checked images in the dashboard. The export dialog offers exactly these images, so the
        /// export selection is always compared against this list.
        /// </summary>
        private ObservableCollection<WorkOrderImage> _selectedSCMImages = new ObservableCollection<WorkOrderImage>();
        /// <summary>
        /// Images checked inside the export dialog; Save As assigns each of them a destination
        /// folder.
        /// </summary>
        private ObservableCollection<WorkOrderImage> _selectedExportImages = new ObservableCollection<WorkOrderImage>();
        private string _exportDialogBtnText = Application.Current.Resources["EXPORT"].ToString().ToUpper();
        internal NewSCMImageView sCMImageView;
        internal NewSCMTemplateView newSCMTemplateView;
        internal NewWorkOrderView workOrderdialog;
        internal WorkOrderDialogShellView dialog;
        /// <summary>
        /// Names the content the shell window shows; Execute_WorkOrderModeCommand sets it to the
        /// WORK_ORDER_MODE resource text.
        /// </summary>
        private string _currentDialog;
        private string _wODialogHeading;
        private string _exportProcessHeader = Application.Current.Resources["EXPORTING"].ToString();


        /// <summary>
        /// Holds the localized status text rather than the raw WOStatus value, so code that tests
        /// for "Active" reads WOStatus from the work order instead.
        /// </summary>
        private string _selectedWOStatus;

        /// <summary>
        /// Computed on every read from the current connection; it returns an empty string when
        /// there is no connected item.
        /// </summary>
        public string SelectedSystem
        {
            get
            {
                string title = string.Empty;
                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                {
                    title = _connectionViewModel.ConnectedItem.System.Title;
                }
                return title;
            }
        }

        /// <summary>
        /// True only when the connected controller's SystemIdentifiers contains a "SerialNumber"
        /// key. Initialize sets it, and a disconnect clears it.
        /// </summary>
        public bool IsSerialNumberApplicable
        {
            get { return _isSerialNumberApplicable; }
            set
            {
                SetPropertyValue(ref _isSerialNumberApplicable, value);
            }
        }

        public bool IsControllerConnected
        {
            get { return _isControllerConnected; }
            set
            {
                SetPropertyValue(ref _isControllerConnected, value);
            }
        }

        /// <summary>
        /// Only Initialize writes this value, taking it from the "SerialNumber" identifier, and it
        /// is null when that identifier is absent.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            private set
            {
                SetPropertyValue(ref _serialNumber, value);
            }
        }

        public string ConnectedImageName
        {
            get { return _connectedImageName; }
            set
            {
                SetPropertyValue(ref _connectedImageName, value);
            }
        }

        public double Progress
        {
            get { return _progress; }
            set
            {
                SetPropertyValue(ref _progress, value);
                // Setting exactly 100 closes the shell window opened by
                // Execute_WorkOrderModeCommand, so that window must exist by then. The comparison
                // on a double is exact, so a value such as 99.5 leaves the window open.
                if (_progress == 100)
                {
                    workOrderDialogShellView.Close();
                    // Resetting to 0 re-enters this setter. Because 0 fails the check, the
                    // recursion stops there and the next operation starts from zero.
                    Progress = 0;
                }
            }
        }

        public bool IsSCMTemplateExpanded
        {
            get { return _isSCMTemplateExpanded; }
            set { SetPropertyValue(ref _isSCMTemplateExpanded, value); }
        }

        public bool IsSCMImagesExpanded
        {
            get { return _isSCMImagesExpanded; }
            set { SetPropertyValue(ref _isSCMImagesExpanded, value); }
        }

        /// <summary>
        /// Gets and sets the work order.
        /// </summary>
        public WorkOrder WorkOrder
        {
            get { return _workOrder; }
            set { SetPropertyValue(ref _workOrder, value); }
        }

        /// <summary>
        /// Gets and sets the work order image.
        /// </summary>
        public WorkOrderImage WorkOrderImage
        {
            get { return _workOrderImage; }
            set { SetPropertyValue(ref _workOrderImage, value); }
        }

        /// <summary>
        /// Gets and sets the WorkOrderImageTemplate.
        /// </summary>
        public WorkOrderTemplate WorkOrderImageTemplate
        {
            get { return _workOrderImageTemplate; }
            set { SetPropertyValue(ref _workOrderImageTemplate, value); }
        }


        public bool IsAnyWorkOrderSelected
        {
            get { return _isAnyWorkOrderSelected; }
            set { SetPropertyValue(ref _isAnyWorkOrderSelected, value); }
        }

        /// <summary>
        /// Reacts only to a real change. The per-image check and uncheck commands write
        /// _isSelectAllChecked directly, so a count-driven flag update does not rerun select-all
        /// and wipe the individual selection.
        /// </summary>
        public bool IsSelectAllChecked
        {
            get { return _isSelectAllChecked; }
            set
            {
                if (_isSelectAllChecked != value)
                {
                    SetPropertyValue(ref _isSelectAllChecked, value);
                    // The checked state is passed for logging only:
                    // Execute_SCMImagesSelectAllCommand reads IsSelectAllChecked itself and
                    // rebuilds SelectedSCMImages from it.
                    SCMImagesSelectAllCommand.Execute(IsSelectAllChecked);
                }
            }
        }

        public bool IsExportDialogAllImagesChecked
        {
            get { return _isExportDialogAllImagesChecked; }
            set
            {
                if (_isExportDialogAllImagesChecked != value)
                {
                    SetPropertyValue(ref _isExportDialogAllImagesChecked, value);
                    // The checked state is passed, so Execute_ExportImageDialogSelectAllCommand sets
                    // every image's IsSelected to match it, and fills the export list only when
                    // checking.
                    ExportImageDialogSelectAllCommand.Execute(IsExportDialogAllImagesChecked);
                }
            }
        }

        public bool IsSCMImageSelected
        {
            get { return _isSCMImageSelected; }
            set { SetPropertyValue(ref _isSCMImageSelected, value); }
        }


        public bool IsExportDialogSCMImageSelected
        {
            get { return _isExportDialogSCMImageSelected; }
            set { SetPropertyValue(ref _isExportDialogSCMImageSelected, value); }
        }

        public string SendToSCMText
        {
            get { return _sendToSCMText; }
            set
            {
                SetPropertyValue(ref _sendToSCMText, value);
            }
        }


        /// <summary>
        /// Same pattern as IsSelectAllChecked: only a real change runs the select-all command, and
        /// the template check commands bypass this setter through the backing field.
        /// </summary>
        public bool IsSelectTemplateAllChecked
        {
            get { return _isSelectTemplateAllChecked; }
            set
            {
                if (_isSelectTemplateAllChecked != value)
                {
                    SetPropertyValue(ref _isSelectTemplateAllChecked, value);
                    // Execute_SCMTemplateSelectAllCommand ignores the argument except for logging,
                    // and rebuilds SelectedSCMTemplates from IsSelectTemplateAllChecked.
                    SCMTemplateSelectAllCommand.Execute(IsSelectTemplateAllChecked);
                }

            }
        }

        public bool IsSCMTemplateSelected
        {
            get { return _isSCMTemplateSelected; }
            set { SetPropertyValue(ref _isSCMTemplateSelected, value); }
        }

        public Visibility ImageConnectedVisibility
        {
            get { return _imageConnectedVisibility; }
            set { SetPropertyValue(ref _imageConnectedVisibility, value); }
        }

        public Visibility SelectedSystemVisibility
        {
            get { return _selectedSystemVisibility; }
            set { SetPropertyValue(ref _selectedSystemVisibility, value); }
        }


        public ICommand ActiveInactiveToggleCommand { get; set; }

        /// <summary>
        /// Gets a command to create a work order dialog.
        /// </summary>
        public ICommand CreateWorkOrderCommand { get; private set; }

        /// <summary>
        /// Gets a command to delete the selected work order.
        /// </summary>
        public ICommand DeleteWorkOrderCommand { get; private set; }

        /// <summary>
        /// Gets a command to connect to an image.
        /// </summary>
        public ICommand ConnectToImageCommand { get; private set; }

        /// <summary>
        /// Gets a command to add an image.
        /// </summary>
        public ICommand AddImageCommand { get; private set; }

        /// <summary>
        /// Gets a command to delete an image.
        /// </summary>
        public ICommand DeleteSCMImageCommand { get; private set; }

        /// <summary>
        /// Gets a command to import an image.
        /// </summary>
        public ICommand ImportImageCommand { get; private set; }

        /// <summary>
        /// Gets a command to export an image.
        /// </summary>
        public ICommand ExportImageCommand { get; private set; }

        /// <summary>
        /// Gets a command to convert an image to a template.
        /// </summary>
        public ICommand ConvertToTemplateCommand { get; private set; }

        /// <summary>
        /// Gets a command to cancel view.
        /// </summary>
        public ICommand CancelViewCommand { get; private set; }

        /// <summary>
        /// Gets a command to delete a template.
        /// </summary>
        public ICommand DeleteSCMTemplateCommand { get; private set; }

        public ICommand ImportTemplateCommand { get; private set; }

        public ICommand ExportTemplateCommand { get; private set; }

        public ICommand SendToSCMCommand { get; private set; }

        public ICommand CancelCommand { get; private set; }
        public ICommand CancelImageCommand { get; private set; }
        public ICommand CheckBoxCheckedCommandCommand { get; private set; }
        public ICommand CheckBoxUnCheckedCommandCommand { get; private set; }
        public ICommand SCMImagesSelectAllCommand { get; private set; }
        public ICommand SCMImagesCheckCommand { get; private set; }
        public ICommand SCMImagesUnCheckCommand { get; private set; }


        public ICommand ExportImagesCheckCommand { get; private set; }
        public ICommand ExportImagesUnCheckCommand { get; private set; }
        public ICommand ExportImageDialogSelectAllCommand { get; private set; }
        public ICommand SaveAsCommand { get; private set; }
        public ICommand ExportBatchImagesCommand { get; private set; }
        public ICommand CancelExportDialogCommand { get; private set; }
        public ICommand WorkOrderModeCommand { get; private set; }

        public ICommand SCMTemplateSelectAllCommand { get; private set; }

        public ICommand SCMTempalteCheckCommand { get; private set; }
        public ICommand SCMTemplateUnCheckCommand { get; private set; }
        private bool _isImageConnected;

        /// <summary>
        /// Returns the backing field. Initialize swaps in a new collection and then raises a
        /// WorkOrders notification so bindings move to it.
        /// </summary>
        public ObservableCollection<WorkOrder> WorkOrders { get { return _workOrders; } }

        public bool IsImageConnected
        {
            get { return _isImageConnected; }
            set { SetPropertyValue(ref _isImageConnected, value); }
        }

        public ObservableCollection<WorkOrderImage> WorkOrdersImages { get { return _workOrdersImages; } }

        public ObservableCollection<WorkOrderTemplate> WorkOrdersTemplates { get { return _workOrdersTemplates; } }

        public ObservableCollection<WorkOrderTemplate> SelectedSCMTemplates { get { return _selectedSCMTemplates; } }

        public string CurrentDialog
        {
            get { return _currentDialog; }
            set { SetPropertyValue(ref _currentDialog, value); }
        }

        public string WODialogHeading
        {
            get { return _wODialogHeading; }
            set { SetPropertyValue(ref _wODialogHeading, value); }
        }

        /// <summary>
        /// Gets or sets the selected work order
        /// </summary>
        public WorkOrder SelectedWorkOrder
        {
            get { return _selectedWorkOrder; }
            set
            {
                // Switching to a different work order drops the image selection. The fields are
                // written without notification here; the block of notifications at the end
                // publishes them once images and selection are settled.
                if (_selectedWorkOrder != value)
                {
                    _selectedSCMImages.Clear();
                    _isSCMImageSelected = false;
                    _isSelectAllChecked = false;
                }

                SetPropertyValue(ref _selectedWorkOrder, value);
                // The raw WOStatus goes through the SelectedWOStatus setter, which maps it to
                // localized text; a null work order gives a null status.
                SelectedWOStatus = _selectedWorkOrder?.WOStatus;
                if (_selectedWorkOrder != null)
                {
                    // Reloads the image list for the new work order; setting the same work order
                    // again reloads it too.
                    GetWorkOrderImages();
                    if (WorkOrdersImages.Count() > 0)
                    {
                        // Writes the field directly so that the SelectedImage setter logic is
                        // skipped; the SelectedImage notification below then publishes the first
                        // image.
                        _selectedImage = WorkOrdersImages[0];
                    }
                }
                else
                {
                    // Without a work order the image list is emptied, which also leaves nothing
                    // for select-all to pick up.
                    WorkOrdersImages.Clear();
                }

                // Raised explicitly because the fields above changed without notification;
                // dependent bindings such as the image list and the select-all box refresh from
                // the final state.
                NotifyPropertyChanged(nameof(SelectedWorkOrder));
                NotifyPropertyChanged(nameof(IsAnyWorkOrderSelected));
                NotifyPropertyChanged(nameof(WorkOrdersImages));
                NotifyPropertyChanged(nameof(SelectedImage));
                NotifyPropertyChanged(nameof(SelectedSCMImages));
                NotifyPropertyChanged(nameof(IsSCMImageSelected));
                NotifyPropertyChanged(nameof(IsSelectAllChecked));
            }
        }

        /// <summary>
        /// Gets and sets the Workorder status.
        /// </summary>
        public string SelectedWOStatus
        {
            get { return _selectedWOStatus; }
            set
            {
                string status;
                // Only the exact raw values "Active" and "Inactive" are translated. For example
                // "Active" becomes the ACTIVE resource text, while any other value, null included,
                // is stored unchanged.
                if (string.Equals(value, "Active"))
                {
                    status = Application.Current.Resources["ACTIVE"]?.ToString();
                }
                else if (string.Equals(value, "Inactive"))
                {
                    status = Application.Current.Resources["INACTIVE"]?.ToString();
                }
                else
                {
                    status = value;
                }

                SetPropertyValue(ref _selectedWOStatus, status);
            }
        }

        /// <summary>
        /// Gets and sets the selected image
        /// </summary>
        public WorkOrderImage SelectedImage
        {
            get { return _selectedImage; }
            set
            {
                if (_selectedImage == null)
                {
                    _selectedImage = _workOrdersImages[0];
                }
                SetPropertyValue(ref _selectedImage, value);
            }
        }

        /// <summary>
        /// Gets and sets the selected template
        /// </summary>
        public WorkOrderTemplate SelectedTemplate
        {
            get { return _selectedTemplate; }
            set
            {
                SetPropertyValue(ref _selectedTemplate, value);
            }
        }
        public ObservableCollection<WorkOrderImage> SelectedSCMImages { get { return _selectedSCMImages; } }
        public ObservableCollection<WorkOrderImage> SelectedExportImages { get { return _selectedExportImages; } }

        public string ExportDialogBtnText
        {
            get { return _exportDialogBtnText; }
            set { SetPropertyValue(ref _exportDialogBtnText, value); }
        }

        /// <summary>
        /// Status flags and texts for the export progress dialog. Execute_ExportBatchImagesCommand
        /// hides both messages before each batch starts.
        /// </summary>
        private bool _exportStatsMessageVisibility;
        private bool _exportFailedMessageVisibility;
        private string _exportStatsMessage;
        private string _exportFailedMessage;
        
        public bool ExportStatsMessageVisibility
        {
            get { return _exportStatsMessageVisibility; }
            set { SetPropertyValue(ref _exportStatsMessageVisibility, value); }
        }
        public bool ExportFailedMessageVisibility
        {
            get { return _exportFailedMessageVisibility; }
            set { SetPropertyValue(ref _exportFailedMessageVisibility, value); }
        }
        public string ExportStatsMessage
        {
            get { return _exportStatsMessage; }
            set { SetPropertyValue(ref _exportStatsMessage, value); }
        }
        public string ExportFailedMessage
        {
            get { return _exportFailedMessage; }
            set { SetPropertyValue(ref _exportFailedMessage, value); }
        }
        public string ExportProcessHeader
        {
            get { return _exportProcessHeader; }
            set { SetPropertyValue(ref _exportProcessHeader, value); }
        }
                
        /// <summary>
        /// Built in Initialize only when a connected item exists, then passed unchanged to
        /// CreateNewImage and CreateNewWorkOrder.
        /// </summary>
        private ImageInputArguments imageInputArguments { get; set; }

        /// <summary>
        /// System captured by Initialize. Refresh queries work orders for this device until the
        /// next Initialize replaces it.
        /// </summary>
        private IVehicleSystem currentDevice { get; set; }

        /// <summary>
        /// Gets the WorkOrder service of the connected system, or the offline one when no system is connected.
        /// </summary>
        private void GetWorkOrderService()
        {
            // The "WORKORDER" feature service comes from the connected system when there is one.
            // The as cast leaves the field null when the service has another type, and Initialize
            // checks for that null before loading.
            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
            {
                _workorderService = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("WORKORDER") as WorkorderService;
            }
            else
            {
                // With no connected item the offline "WORKORDER" service is used, so the dashboard
                // can still list stored records.
                _workorderService = DiagnosticAPIs.Instance.ConnectionService.GetOfflineFeatureService("WORKORDER") as WorkorderService;
            }
        }

        /// <summary>
        /// Gate for Initialize. ConnectionChanged, ConnectionChanging, HandleWorkOrderMode and a
        /// successful reflash clear it, so the next Initialize reloads from the service.
        /// </summary>
        private bool _isInitialized;
        public bool IsInitialized
        {
            get { return _isInitialized; }
            set
            {
                SetPropertyValue(ref _isInitialized, value);
            }
        }

        /// <summary>
        /// Enabled only while at least one template exists; Initialize and Refresh set it from the
        /// template count.
        /// </summary>
        private bool _isTemplateCheckboxEnabled;
        public bool IsTemplateCheckboxEnabled
        {
            get { return _isTemplateCheckboxEnabled; }
            set { SetPropertyValue(ref _isTemplateCheckboxEnabled, value); }
        }

        /// <summary>
        /// Reset event handed over by ConnectionChanging when work order mode captures an image
        /// before disconnecting. CreateImage resets it before the capture and sets it afterwards;
        /// otherwise it is null.
        /// </summary>
        private ManualResetEvent _manualResetEvent = null;

        private bool _isImagesSelectAllCheckboxEnabled;
        /// <summary>
        /// Enabled only while the selected work order has images; Initialize and Refresh set it
        /// from the image count.
        /// </summary>
        public bool IsImagesSelectAllCheckboxEnabled
        {
            get { return _isImagesSelectAllCheckboxEnabled; }
            set { SetPropertyValue(ref _isImagesSelectAllCheckboxEnabled, value); }
        }

        /// <summary>
        /// True while a work order mode dialog is shown. Execute_AddImageCommand reads it to tell
        /// that the request came from that window.
        /// </summary>
        private bool _isWOModeWindowOpen;
        private WorkOrderDialogShellView workOrderDialogShellView;
        /// <summary>
        /// Set by Execute_AddImageCommand when it was called from the work order mode window.
        /// CreateImage consumes it, activating the selected work order first and then clearing the
        /// flag.
        /// </summary>
        private bool _isCallFromWOMode;

        /// <summary>
        /// Image chosen for a simulated connection. Initialize sets the service's IsSimImage from
        /// it when its SystemTypeName is "SIM", and disconnecting the image clears it.
        /// </summary>
        private WorkOrderImage requestedImage { get; set; }

        /// <summary>
        /// Integer values of every WorkorderErrorCodes member, rebuilt in the constructor.
        /// </summary>
        private readonly HashSet<int> _errorCodes = new HashSet<int>();
        
        public WorkOrderDashboardViewModel()
        {
            const string functionName = nameof(WorkOrderDashboardViewModel);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName), LogLevel.INTERNALINFO);

            // The handler is registered before the first lookup, so a reflash observable that is
            // registered later is still picked up.
            ApplicationContext.ServiceLocator.ServiceChanged += ServiceLocator_ServiceChanged;

            // Without a connection view model, Initialize loads nothing and the commands that
            // require a connected item stay disabled.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IConnectionViewModel connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
                _connectionViewModel.ConnectionChanging += ConnectionViewModel_ConnectionChanging;
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectionChanged;
            }
            // A non-Zenvivan dialog service from the locator is ignored, and a private instance is
            // created instead.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IDialogService dialogService) &&
                dialogService is ZenvivanDialogService zenvivanDialogService)
            {
                _dialogService = zenvivanDialogService;
            }
            else
            {
                _dialogService = new ZenvivanDialogService();
            }

            // First token source; CreateImage and CreateWorkOrder replace it for each run.
            _cancellationTokenSource = new CancellationTokenSource();
            ActiveInactiveToggleCommand = new RelayCommand(Execute_ActiveInactive, CanExecute_ActiveInactive);
            CreateWorkOrderCommand = new RelayCommand(Execute_CreateWorkOrderDialog, CanExecute_CreateWorkOrderDialog);
            DeleteWorkOrderCommand = new RelayCommand(Execute_DeleteWorkOrder, CanExecute_DeleteWorkOrder);
            ConnectToImageCommand = new RelayCommand(Execute_ConnectToImage, CanExecute_ConnectToImage);
            AddImageCommand = new RelayCommand(Execute_AddImageCommand, CanExecute_AddImageCommand);
            DeleteSCMImageCommand = new RelayCommand(Execute_DeleteSCMImage, CanExecute_DeleteSCMImage);
            ImportImageCommand = new RelayCommand(Execute_ImportImage, CanExecute_ImportImage);
            ExportImageCommand = new RelayCommand(Execute_ExportImage, CanExecute_ExportImage);
            ConvertToTemplateCommand = new RelayCommand(Execute_ConvertToTemplate, CanExecute_ConvertToTemplate);
            CancelViewCommand = new RelayCommand(Execute_CancelView, CanExecute_CancelView);
            DeleteSCMTemplateCommand = new RelayCommand(Execute_DeleteSCMTemplate, CanExecute_DeleteSCMTemplate);
            ImportTemplateCommand = new RelayCommand(Execute_ImportTemplate, CanExecute_ImportTemplate);
            ExportTemplateCommand = new RelayCommand(Execute_ExportTemplate, CanExecute_ExportTemplate);
            SendToSCMCommand = new RelayCommand(Execute_SendToSCM, CanExecute_SendToSCM);
            CancelCommand = new RelayCommand(Execute_CancelWOCreation, null);
            CancelImageCommand = new RelayCommand(Execute_CancelImageCreation, null);
            CheckBoxCheckedCommandCommand = new RelayCommand(Execute_CheckBoxCheckedCommandCommand, null);
            CheckBoxUnCheckedCommandCommand = new RelayCommand(Execute_CheckBoxUnCheckedCommandCommand, null);
            SCMImagesCheckCommand = new RelayCommand(Execute_SCMImagesCheckCommand, null);
            SCMImagesUnCheckCommand = new RelayCommand(Execute_SCMImagesUnCheckCommand, null);
            ExportImagesCheckCommand = new RelayCommand(Execute_ExportImagesCheckCommand, null);
            ExportImagesUnCheckCommand = new RelayCommand(Execute_ExportImagesUnCheckCommand, null);
            SCMImagesSelectAllCommand = new RelayCommand(Execute_SCMImagesSelectAllCommand, CanExecute_SCMImagesSelectAllCommand);
            ExportImageDialogSelectAllCommand = new RelayCommand(Execute_ExportImageDialogSelectAllCommand, CanExecute_ExportImageDialogSelectAllCommand);
            SaveAsCommand = new RelayCommand(Execute_SaveAsCommand, CanExecute_SaveAsCommand);
            ExportBatchImagesCommand = new RelayCommand(Execute_ExportBatchImagesCommand, CanExecute_ExportBatchImagesCommand);
            // Shares CanExecute_CancelView, which returns true.
            CancelExportDialogCommand = new RelayCommand(Execute_CancelExportDialog, CanExecute_CancelView);
            WorkOrderModeCommand = new RelayCommand(Execute_WorkOrderModeCommand, CanExecute_WorkOrderModeCommand);
            SCMTempalteCheckCommand = new RelayCommand(Execute_SCMTempalteCheckCommand, null);
            SCMTemplateUnCheckCommand = new RelayCommand(Execute_SCMTemplateUnCheckCommand, null);
            SCMTemplateSelectAllCommand = new RelayCommand(Execute_SCMTemplateSelectAllCommand, CanExecute_SCMTemplateSelectAllCommand);
            // Casts each enum member to int, so membership tests work directly on the integer
            // ErrorCode of a DiagnosticException.
            _errorCodes = new HashSet<int>(((WorkorderErrorCodes[])Enum.GetValues(typeof(WorkorderErrorCodes))).Cast<int>());
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);

            // Subscribes last, once the commands exist. When no reflash observable is registered
            // yet, ServiceLocator_ServiceChanged subscribes later.
            TrySubscribingForReflashEvent();
        }

        private void TrySubscribingForReflashEvent()
        {
            // The null check prevents a second subscription and the duplicate OnNext calls it
            // would cause.
            if (_reflashEventUnsubscriber == null &&
                ApplicationContext.ServiceLocator.TryGetInstance(out IObservable<ReflashEvent> reflashEventObservable))
            {
                _reflashEventUnsubscriber = reflashEventObservable.Subscribe(this);
            }
        }

        /// <summary>
        /// Only a service change whose new service is an IObservable&lt;ReflashEvent&gt; matters;
        /// all other service changes are ignored.
        /// </summary>
        private void ServiceLocator_ServiceChanged(object sender, ServiceChangedEventArgs e)
        {
            var reflashEventObservable = e.NewService as IObservable<ReflashEvent>;

            if (reflashEventObservable != null)
            {
                if (_reflashEventUnsubscriber != null)
                {
                    // The old subscription is disposed first so events from both observables are
                    // not handled twice.
                    _reflashEventUnsubscriber.Dispose();
                }
                _reflashEventUnsubscriber = reflashEventObservable.Subscribe(this);
            }
        }

        public void OnNext(ReflashEvent value)
        {
            // Only a Successful reflash resets the gate. The field is written without
            // notification, so the next Initialize reloads the records.
            if (value != null && value.EventType == ReflashEventType.Successful)
            {
                _isInitialized = false;
            }
        }

        /// <summary>
        /// Errors on the reflash stream are ignored and the subscription handle is kept.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        /// <summary>
        /// Completion of the reflash stream is ignored as well; a later service change can still
        /// subscribe again.
        /// </summary>
        public void OnCompleted()
        {
        }

        private void ConnectionViewModel_ConnectionChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            const string functionName = "ConnectionViewModel_ConnectionChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = "sender", Value = sender, Type = "object" },
                    new Argument() { Name = nameof(e), Value = e, Type = nameof(ConnectionStatusChangedEventArgs) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }

            // The serial-number flag is cleared through the dispatcher because this event may
            // arrive off the UI thread.
            if (e != null && e.CurrentStatus == ConnectionStatus.Disconnected)
            {
                TryInvokeActiveDispatcher(() =>
                {
                    IsSerialNumberApplicable = false;
                });
            }
            // Every status change, not only a disconnect, forces the next Initialize to reload.
            IsInitialized = false;
            // Only a Connected status enables the controller-dependent view; Connecting or
            // Disconnected both give false.
            IsControllerConnected = e.CurrentStatus == ConnectionStatus.Connected;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private bool CanExecute_WorkOrderModeCommand(object obj)
        {
            // Requires a connected item whose controller is not Simulated, which excludes
            // connections to a stored image.
            return (_connectionViewModel != null) && (_connectionViewModel.ConnectedItem != null) && (CommType.Simulated != _connectionViewModel.ConnectedItem.System.Controller.CommType);
        }

        private void Execute_WorkOrderModeCommand(object obj)
        {
            const string functionName = nameof(Execute_WorkOrderModeCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            if (CanExecute_WorkOrderModeCommand(obj))
            {
                // A new shell window is created on each run; the Progress setter closes this same
                // instance when progress reaches 100.
                workOrderDialogShellView = new WorkOrderDialogShellView();
                _currentDialog = Application.Current.Resources["WORK_ORDER_MODE"] as string;
                // The window binds straight to this view model, so CurrentDialog and Progress
                // drive its content.
                workOrderDialogShellView.DataContext = this;

                // CurrentDialog was written through its field, so its notification is raised here
                // before the window opens.
                NotifyPropertyChanged(nameof(CurrentDialog));
                _isWOModeWindowOpen = true;
                // ShowDialog blocks here until the shell window closes, for example when Progress
                // reaches 100; the flag is cleared however the window closes, with or without a
                // choice.
                workOrderDialogShellView.ShowDialog();
                _isWOModeWindowOpen = false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private bool CanExecute_SCMTemplateSelectAllCommand(object obj)
        {
            return true;
        }

        private void Execute_SCMTemplateSelectAllCommand(object obj)
        {
            const string functionName = nameof(Execute_SCMTemplateSelectAllCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            // The list is rebuilt from scratch. For example, with three templates, checking gives
            // three entries and IsSCMTemplateSelected true, while unchecking gives none and false.
            _selectedSCMTemplates.Clear();
            if (IsSelectTemplateAllChecked)
            {
                foreach (var item in WorkOrdersTemplates)
                {
                    SelectedSCMTemplates.Add(item);
                }
            }
            IsSCMTemplateSelected = 0 < SelectedSCMTemplates.Count();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }


        private void Execute_SCMTemplateUnCheckCommand(object obj)
        {
            const string functionName = nameof(Execute_SCMTemplateUnCheckCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }

            // Removes one entry. Any remaining count mismatch clears the select-all field
            // directly, so the select-all command does not run; IsSCMTemplateSelected is not
            // updated here.
            _selectedSCMTemplates.Remove((obj) as WorkOrderTemplate);
            if (_selectedSCMTemplates.Count() != WorkOrdersTemplates.Count())
            {
                _isSelectTemplateAllChecked = false;
            }
            NotifyPropertyChanged(nameof(SelectedSCMTemplates));
            NotifyPropertyChanged(nameof(IsSelectTemplateAllChecked));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private void Execute_SCMTempalteCheckCommand(object obj)
        {
            const string functionName = nameof(Execute_SCMTempalteCheckCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            var workOrderTemplate = obj as WorkOrderTemplate;
            // A template is added only once, and only if it belongs to the current template list,
            // so stale objects from before a Refresh are ignored.
            if ((!_selectedSCMTemplates.Contains(workOrderTemplate)) && (workOrderTemplate != null)
                && (WorkOrdersTemplates.Contains(workOrderTemplate)) && (workOrderTemplate != null))
            {
                _selectedSCMTemplates.Add(workOrderTemplate);
            }

            // Select-all follows the counts. With two templates, checking the first gives 1 of 2
            // and false; checking the second gives 2 of 2 and true.
            if (_selectedSCMTemplates.Count() == WorkOrdersTemplates.Count())
            {
                _isSelectTemplateAllChecked = true;
            }
            else
            {
                _isSelectTemplateAllChecked = false;
            }
            NotifyPropertyChanged(nameof(SelectedSCMTemplates));
            NotifyPropertyChanged(nameof(IsSelectTemplateAllChecked));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        /// <summary>
        /// Initialize and populate the collections of work orders, images, and templates
        /// </summary>
        public void Initialize()
        {
            const string functionName = "Initialize";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName), LogLevel.INTERNALINFO);

            // When already initialized, only SelectedItems is cleared.
            if (!_isInitialized)
            {
                // Serial-number state is bound to the UI, so it is set through the dispatcher.
                TryInvokeActiveDispatcher(() =>
                {
                    IsSerialNumberApplicable = _connectionViewModel != null && _connectionViewModel.ConnectedItem != null &&
                    _connectionViewModel.ConnectedItem.System != null && _connectionViewModel.ConnectedItem.System.Controller != null &&
                    _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers != null &&
                    _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.ContainsKey("SerialNumber");

                    if (IsSerialNumberApplicable)
                    {
                        _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.TryGetValue("SerialNumber", out object osn);
                        SerialNumber = (osn as ParameterValue)?.Value?.ToString();
                    }
                    else
                    {
                        SerialNumber = null;
                    }
                });

                // The service is fetched again so it matches the current connection or the offline
                // state.
                GetWorkOrderService();
                // Both the service and the connection view model are needed. If either is missing,
                // IsInitialized stays false and the next call tries again.
                if(_workorderService != null && _connectionViewModel != null)
                {
                    // The service is told whether the requested image is a "SIM" image before
                    // records are read.
                    _workorderService.IsSimImage = (requestedImage!=null && requestedImage.SystemTypeName == nameof(CommType.SIM));
                    var workorderslist = _workorderService.GetWorkOrders(_connectionViewModel.ConnectedItem?.System, true);
                    // New instances replace the old collections; the notifications raised below
                    // rebind the views to them.
                    _workOrders = new ObservableCollection<WorkOrder>();
                    _workOrdersImages = new ObservableCollection<WorkOrderImage>();
                    currentDevice = _connectionViewModel.ConnectedItem?.System;
                    foreach (WorkOrder order in workorderslist)
                    {
                        WorkOrders.Add(order);
                    }

                    var workorderTemplateslist = _workorderService.GetTemplates();
                    _workOrdersTemplates = new ObservableCollection<WorkOrderTemplate>();
                    foreach (WorkOrderTemplate item in workorderTemplateslist)
                    {
                        WorkOrdersTemplates.Add(item);
                        SelectedTemplate = WorkOrdersTemplates[0];
                    }

                    // The template list is a new instance, so its binding is notified before the
                    // first template is selected.
                    NotifyPropertyChanged(nameof(WorkOrdersTemplates));
                    if (WorkOrdersTemplates.Count() > 0)
                    {
                        SelectedTemplate = WorkOrdersTemplates[0];
                        IsTemplateCheckboxEnabled = true;
                    }

                    // Clearing first makes the next assignment a change even when the same work
                    // order object was selected before, so the setter resets the image selection
                    // and reloads images.
                    SelectedWorkOrder = null;
                    if (WorkOrders.Count() > 0)
                    {
                        SelectedWorkOrder = WorkOrders[0];
                    }

                    // Loads the images of the selected work order again; with no work orders the
                    // list is emptied.
                    GetWorkOrderImages();

                    // The first image is selected and image select-all is enabled only when images
                    // exist.
                    if (WorkOrdersImages.Count() > 0)
                    {
                        SelectedImage = WorkOrdersImages[0];
                        IsImagesSelectAllCheckboxEnabled = true;
                    }

                    NotifyPropertyChanged(nameof(WorkOrders));
                    if (_connectionViewModel.ConnectedItem != null)
                    {
                        imageInputArguments = new ImageInputArguments()
                        {
                            CanWrite = _connectionViewModel.ConnectedItem.System.Controller.CommType ==
                                       (EvsaNia.Common.GlobalData.DemoMode ? CommType.Simulator : CommType.Actual),
                            ImageVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3),
                            SystemTag = _connectionViewModel.ConnectedItem.System.Controller.CommType.ToString(),
                            ToolInstance = BitConverter.ToString(
                                    ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>().ToolInstance)
                                .Replace("-", "")
                        };
                    }
                    // Set only on this path, so a missing service leaves the gate open and the
                    // next call retries.
                    IsInitialized = true;
                }
            }
            // Checked work orders are dropped on every call, whether or not a reload happened.
            SelectedItems.Clear();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        public void HandleWorkOrderMode()
        {
            const string functionName = nameof(HandleWorkOrderMode);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName), LogLevel.INTERNALINFO);
            try
            {
                // A missing "WorkOrderMode" preference (a fresh profile) or a non-boolean value
                // counts as off, as in the connection view model.
                EvsaNia.Common.GlobalData.UserPreferences.Preferences.TryGetValue("WorkOrderMode", out var woPrefObject);
                // Forces Initialize to reload, so the mode dialog sees the current records.
                IsInitialized = false;
                // Work order mode applies only when the preference is true and a real,
                // non-Simulated controller is connected and running locally.
                if (bool.TryParse(woPrefObject?.Value, out bool woMode) && woMode && _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && (CommType.Simulated != _connectionViewModel.ConnectedItem.System.Controller.CommType) && (RunLocation.Local == _connectionViewModel.ConnectedItem.CurrentRunLocation))
                {
                    Initialize();
                    // Existing work orders lead to the mode dialog, where one can be picked; with
                    // none, the creation dialog opens instead.
                    if (WorkOrders != null && WorkOrders.Count() > 0)
                    {
                        var zenvivanDialogService = new ZenvivanDialogService();
                        var workorderWindowContext = new WorkorderModeDialogContext(this);
                        var dialog = zenvivanDialogService.CreateDialog(workorderWindowContext);
                        // The flag marks that commands run from the mode dialog, and it is cleared
                        // once the modal dialog returns.
                        _isWOModeWindowOpen = true;
                        dialog.ShowDialog();
                        _isWOModeWindowOpen = false;
                    }
                    else
                    {
                        CreateWorkOrderCommand.Execute(null);
                    }
                }
                // The service is fetched again on every path, whether or not work order mode ran.
                GetWorkOrderService();
            }
            catch (Exception ex)
            {
                // Any failure is logged only, and no dialog is shown.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, null, null, ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private void ConnectionViewModel_ConnectionChanging(object sender,
            ConnectionStatusChangingEventArgs e)

        {
            const string functionName = nameof(ConnectionViewModel_ConnectionChanging);
            // Log enter and exit functions always, log others as necessary
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = "sender", Value = sender, Type = "object" },
                    new Argument() { Name = nameof(e), Value = e, Type = nameof(ConnectionStatusChangingEventArgs) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }

            // Only a proposed disconnect matters; other status changes pass through unchanged.
            if (e.ProposedStatus == ConnectionStatus.Disconnected)
            {
                EvsaNia.Common.GlobalData.UserPreferences.Preferences.TryGetValue("WorkOrderMode", out var woPrefObject);
                // In work order mode, an ECU software image is captured from a real local
                // controller before it disconnects. This does not apply when a stored image is the
                // connection. A missing preference (a fresh profile) counts as off.
                if (bool.TryParse(woPrefObject?.Value, out bool woMode) && woMode && !IsImageConnected && e.CurrentItem?.CurrentRunLocation==RunLocation.Local)
                {
                    // The reset event is kept so CreateImage can hold the disconnect until the
                    // capture ends.
                    _manualResetEvent = e.ConnectionResetEvent;
                    // The capture runs only when the connected system lists the "WORKORDERS"
                    // feature.
                    if (_connectionViewModel.ConnectedItem.System.SystemService.GetSupportedFeatures().Find(x => x.Id == "WORKORDERS") != null)
                    {
                        GetWorkOrderService();
                        // The command opens the image creation dialog for an ECUSoftware image,
                        // which leads to CreateImage.
                        AddImageCommand.Execute(WorkOrderImageType.ECUSoftware);
                    }
                }
                else
                {
                    // Cleared so that a later CreateImage does not touch the reset event of a
                    // disconnect that is not capturing.
                    _manualResetEvent = null;
                }

                // The next Initialize after the disconnect reloads from the new service.
                IsInitialized = false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }


        private bool CanExecute_SaveAsCommand(object obj)
        {
            return true;
        }

        private void Execute_SaveAsCommand(object obj)
        {
            const string functionName = nameof(Execute_SaveAsCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                // The dialog is pre-filled with the first checked image's name; only the folder of
                // the chosen path is used.
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "EIF file(*.adi)|*.adi",
                    Title = Application.Current.Resources["EXPORT_LOCATION"].ToString(),
                    FileName = SelectedExportImages.FirstOrDefault()?.IName ?? string.Empty,
                    DefaultExt = ".adi",
                    AddExtension = false
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    // For example, "D:\exports\img1.adi" gives "D:\exports", and every checked
                    // image gets that folder.
                    string dirPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);

                    foreach (var image in SelectedExportImages)
                    {
                        // The batch export writes each image to the folder named here.
                        DestinationFilePaths[image.IName] = dirPath;
                    }

                    // The dictionary object is the same one, so the change notification is raised
                    // by hand.
                    NotifyPropertyChanged(nameof(DestinationFilePaths));
                }

                // Whether or not a folder was chosen, the export dialog is shown again with the
                // updated state.
                NotifyPropertyChanged(nameof(IsExportDialogSCMImageSelected));
                var zenvivanDialogService1 = new ZenvivanDialogService();
                var exportDialogContext = new ExportImageDialogContext(this, _workorderService);
                zenvivanDialogService1.CreateDialog(exportDialogContext).ShowDialog();
            }
            catch (DiagnosticException ex)
            {
                // A DiagnosticException from the dialogs is shown as a system message with its
                // description.
                var errorFileftpDown = new ErrorDialogViewModel("");
                var zenvivanDialogService2 = new ZenvivanDialogService();
                errorFileftpDown.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                errorFileftpDown.Message = ex.ErrorDesc;
                zenvivanDialogService2.CreateDialog(errorFileftpDown).ShowDialog();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }


        private void Execute_ExportImagesUnCheckCommand(object obj)
        {
            const string functionName = nameof(Execute_ExportImagesUnCheckCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            // The all-checked flag compares against the dashboard's checked images. With three
            // checked there and two here, it becomes false.
            _selectedExportImages.Remove((obj) as WorkOrderImage);
            if (_selectedExportImages.Count() == _selectedSCMImages.Count())
            {
                _isExportDialogAllImagesChecked = true;
            }
            else
            {
                _isExportDialogAllImagesChecked = false;
            }
            // With nothing left checked, the button goes back to the upper-cased export text.
            if(_selectedExportImages==null || _selectedExportImages.Count < 1)
            {
                _exportDialogBtnText = Application.Current.Resources["EXPORT"].ToString().ToUpper();
            }
            // The fields were written directly so the select-all setter does not rerun, so their
            // notifications are raised here.
            NotifyPropertyChanged(nameof(SelectedExportImages));
            NotifyPropertyChanged(nameof(IsExportDialogAllImagesChecked));
            NotifyPropertyChanged(nameof(ExportDialogBtnText));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private void Execute_ExportImagesCheckCommand(object obj)
        {
            const string functionName = nameof(Execute_ExportImagesCheckCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            var workOrderImage = obj as WorkOrderImage;
            // Duplicates are detected by IName rather than by object, so a reloaded copy of an
            // image already in the list is not added twice.
            if (_selectedExportImages.Any(i => i.IName == workOrderImage?.IName) == false
                && workOrderImage != null)
            {
                _selectedExportImages.Add(workOrderImage);
            }

            if (_selectedExportImages.Count() == _selectedSCMImages.Count())
            {
                _isExportDialogAllImagesChecked = true;
            }
            else
            {
                _isExportDialogAllImagesChecked = false;
            }

            // Any checked image switches the button to the Save As text, which is not upper-cased,
            // unlike the export text.
            _exportDialogBtnText = Application.Current.Resources["SAVEAS"].ToString();
            NotifyPropertyChanged(nameof(SelectedExportImages));
            NotifyPropertyChanged(nameof(IsExportDialogAllImagesChecked));
            NotifyPropertyChanged(nameof(ExportDialogBtnText));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private bool CanExecute_ExportImageDialogSelectAllCommand(object obj)
        {
            return true;
        }

        private void Execute_ExportImageDialogSelectAllCommand(object obj)
        {
            const string functionName = nameof(Execute_ExportImageDialogSelectAllCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            // A non-bool or null argument counts as false, which unchecks every image and empties
            // the export list.
            var _importDialogSelectAllChecked = obj as bool?;
            // The export list holds all SCM-selected images when the flag is true, and is empty
            // otherwise.
            _selectedExportImages.Clear();
            foreach (var item in SelectedSCMImages)
            {
                // Each image's IsSelected is set so the dialog's own checkboxes match the
                // select-all state.
                item.IsSelected = _importDialogSelectAllChecked ?? false;
                if (item.IsSelected)
                {
                    _selectedExportImages.Add(item);
                }
            }

            // The export-selected flag mirrors the select-all flag; it is written through the
            // field, so it is notified explicitly.
            _isExportDialogSCMImageSelected = IsExportDialogAllImagesChecked;
            NotifyPropertyChanged(nameof(IsExportDialogSCMImageSelected));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }


        private bool CanExecute_SCMImagesSelectAllCommand(object obj)
        {
            return true;
        }

        private void Execute_SCMImagesSelectAllCommand(object obj)
        {
            const string functionName = nameof(Execute_SCMImagesSelectAllCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            // Rebuilt from scratch. For example, with four images, checking fills all four and
            // IsSCMImageSelected becomes true, while unchecking empties the list and it becomes
            // false.
            _selectedSCMImages.Clear();
            if (IsSelectAllChecked)
            {
                foreach (var item in WorkOrdersImages)
                {
                    SelectedSCMImages.Add(item);
                }
            }
            IsSCMImageSelected = 0 < SelectedSCMImages.Count();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private void Execute_SCMImagesCheckCommand(object obj)
        {
            const string functionName = nameof(Execute_SCMImagesCheckCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            var workOrderImage = obj as WorkOrderImage;
            // An image is added only once, and only if it is in the current image list.
            if ((!_selectedSCMImages.Contains(workOrderImage)) && (workOrderImage != null)
                && (WorkOrdersImages.Contains(workOrderImage)) && (workOrderImage != null))
            {
                _selectedSCMImages.Add(workOrderImage);
            }

            // Select-all follows the counts: 3 of 3 checked sets it, 2 of 3 clears it. It is
            // written to the field so the select-all command does not run.
            if (_selectedSCMImages.Count() == WorkOrdersImages.Count())
            {
                _isSelectAllChecked = true;
            }
            else
            {
                _isSelectAllChecked = false;
            }
            NotifyPropertyChanged(nameof(SelectedSCMImages));
            NotifyPropertyChanged(nameof(IsSelectAllChecked));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private void Execute_SCMImagesUnCheckCommand(object obj)
        {
            const string functionName = nameof(Execute_SCMImagesUnCheckCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            // After the removal, any count mismatch clears select-all; IsSCMImageSelected is left
            // as it was.
            _selectedSCMImages.Remove((obj) as WorkOrderImage);
            if (_selectedSCMImages.Count() != WorkOrdersImages.Count())
            {
                _isSelectAllChecked = false;
            }
            NotifyPropertyChanged(nameof(SelectedSCMImages));
            NotifyPropertyChanged(nameof(IsSelectAllChecked));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private void Execute_CheckBoxCheckedCommandCommand(object obj)
        {
            const string functionName = nameof(Execute_CheckBoxCheckedCommandCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            var workOrder = obj as WorkOrder;
            if (workOrder != null)
            {
                // Non-WorkOrder arguments are ignored, but the flag is still recomputed from the
                // list.
                _selectedItems.Add(workOrder);
            }
            // The delete command is enabled from this flag: one or more checked work orders make
            // it true.
            if (_selectedItems != null && _selectedItems.Count >= 1)
            {
                _isAnyWorkOrderSelected = true;
            }
            else
            {
                _isAnyWorkOrderSelected = false;
            }
            NotifyPropertyChanged(nameof(IsAnyWorkOrderSelected));
            NotifyPropertyChanged(nameof(SelectedItems));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private void Execute_CheckBoxUnCheckedCommandCommand(object obj)
        {
            const string functionName = nameof(Execute_CheckBoxUnCheckedCommandCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            // Removes one occurrence; a null or non-WorkOrder argument leaves the list unchanged.
            _selectedItems.Remove((obj) as WorkOrder);
            if (_selectedItems != null && _selectedItems.Count >= 1)
            {
                _isAnyWorkOrderSelected = true;
            }
            else
            {
                _isAnyWorkOrderSelected = false;
            }
            NotifyPropertyChanged(nameof(IsAnyWorkOrderSelected));
            NotifyPropertyChanged(nameof(SelectedItems));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        public void GetWorkOrderImages()
        {
            const string functionName = nameof(GetWorkOrderImages);
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName),
                LogLevel.INTERNALINFO);

            List<WorkOrderImage> images = null;
            // The service is queried on the calling thread, which may be a worker thread during
            // CreateWorkOrder.
            if (SelectedWorkOrder != null)
            {
                images = _workorderService.GetImages(SelectedWorkOrder);
            }

            // The collection change goes through the dispatcher because bound collections are
            // updated on the UI thread.
            TryInvokeActiveDispatcher(() =>
            {
                WorkOrdersImages.Clear();
                // No selected work order, or a null result, leaves the list empty.
                if (images != null)
                {
                    foreach (var image in images)
                    {
                        WorkOrdersImages.Add(image);
                    }
                }
            });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private async void Execute_SendToSCM(object obj)
        {
            const string functionName = nameof(Execute_SendToSCM);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            // Cleared before the confirmation, so a declined or failed transfer leaves it false.
            isTemplateTransfered = false;
            DecisionDialogViewModel dialogContext = new DecisionDialogViewModel("");
            var dialogService = new ZenvivanDialogService();
            dialogContext.DialogTitle = Application.Current.Resources["TEMPLATE_TRANSFER"].ToString();
            // The confirmation names the selected template; only an OK result continues.
            dialogContext.Message = _selectedTemplate.TName + " " + Application.Current.Resources["CONFIRM_TEMPLATE_TRANSFER"].ToString();

            var selection = dialogService.CreateDialog(dialogContext).ShowDialog();

            if (selection.Equals(DialogResult.OK))
            {
                // A locked transfer skips everything and shows the MLS_LOCKED message with a
                // read-only title.
                if (!_workorderService.IsTransferLocked())
                {
                    ShowDelayIndicator(Application.Current.Resources["SYSTEM_MSG"].ToString(), Application.Current.Resources["TEMPLATE_TRANSFER_PROGRESS"].ToString());
                    // This value stays when the transfer throws, and it matches none of the result
                    // branches below, so only the unknown-error dialog appears.
                    ErrorCodes errorCode = ErrorCodes.TemplateTransfernNotExecuted;
                    List<PostWriteResult> PostWriteResults = new List<PostWriteResult>();
                    try
                    {
                        // The transfer runs on the thread pool while the delay indicator stays up;
                        // the out list is copied into the local variable for the checks below.
                        await System.Threading.Tasks.Task.Run(() =>
                        {
                            errorCode = _workorderService.TransferTemplateToSCM(_selectedTemplate, out PostWriteResults);
                        });

                    }

                    catch (Exception ex)
                    {
                        // Any exception produces the unknown-error dialog, an activity log entry
                        // with its code and an error log entry.
                        var msg = string.Format(Application.Current.Resources["SEND_TO_SCM_UNKNOWN_ERROR"].ToString(), _selectedTemplate.TName);
                        var opFailedDialog = new ZenvivanDialogContextViewModel(msg, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                        opFailedDialog.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        opFailedDialog.ErrorCode = (int)WorkorderErrorCodes.SEND_TO_SCM_UNKNOWN_ERROR;
                        opFailedDialog.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", msg, $"{opFailedDialog.ErrorCode}");
                        dialogService.CreateDialog(opFailedDialog).ShowDialog();
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred unknown exception caught while performing template transfer", _className, functionName, exception: ex), LogLevel.ERROR);

                    }

                    // The indicator is closed on both the success and the exception path.
                    CloseDelayIndicator();
                    if (errorCode == ErrorCodes.Success)
                    {
                        // Result dialogs appear only after ShowKeyCycle reports true; a false
                        // result ends the operation silently.
                        if (await _workorderService.ShowKeyCycle())
                        {
                            // A non-empty list of post-write results means some parameters failed
                            // to write, and they are listed in a failure dialog instead of the
                            // success message.
                            if (PostWriteResults != null && PostWriteResults.Count > 0)
                            {
                                var transferFailedDialogContext = new TemplateTransferFailedDialogContext(Application.Current.Resources["SEND_TO_SCM_PARAMETER_WRITE_FAILED_HEADER"].ToString(), Application.Current.Resources["SEND_TO_SCM_PARAMETER_WRITE_FAILED_FOOTER"].ToString(), PostWriteResults, MessageType.Error);
                                transferFailedDialogContext.ErrorCode = (int)WorkorderErrorCodes.SEND_TO_SCM_PARAMETER_WRITE_FAILED;
                                transferFailedDialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                                dialogService.CreateDialog(transferFailedDialogContext).ShowDialog();
                            }
                            else
                            {

                                var infoDialog = new InformationDialogViewModel("");
                                var zenvivanDialogService = new ZenvivanDialogService();
                                infoDialog.DialogTitle = Application.Current.Resources["TEMPLATE_TRANSFER"].ToString();
                                infoDialog.Message = Application.Current.Resources["TEMPLATE_TRANSFER_SUCCESSFUL"].ToString();
                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", infoDialog.Message ?? "");
                                dialogService.CreateDialog(infoDialog).ShowDialog();
                                // Set only after the success dialog closes.
                                isTemplateTransfered = true;
                            }
                        }
                    }
                    else if (errorCode == ErrorCodes.FailedAsVehicleSpeedDetected)
                    {
                        var msg = Application.Current.Resources["TEMPLATE_TRANSFER_FAILED_AS_VEHICLE_SPEED_DETECTED"].ToString();
                        var opFailedDialog = new ZenvivanDialogContextViewModel(msg, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                        opFailedDialog.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        opFailedDialog.ErrorCode = (int)WorkorderErrorCodes.VEHICLE_SPEED_IS_GREATER_THAN_ZERO;
                        opFailedDialog.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", msg, $"{opFailedDialog.ErrorCode}");
                        dialogService.CreateDialog(opFailedDialog).ShowDialog();
                    }
                    // The error code holds only one value, so at most one of these result branches
                    // runs.
                    if (errorCode == ErrorCodes.TemplateTransfernNotWritable)
                    {
                        var infoDialog = new InformationDialogViewModel("");
                        var zenvivanDialogService = new ZenvivanDialogService();
                        infoDialog.DialogTitle = Application.Current.Resources["TEMPLATE_TRANSFER"].ToString();
                        infoDialog.Message = Application.Current.Resources["TEMPLATE_TRANSFER_NOT_WRITABLE"].ToString();
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", infoDialog.Message ?? "");
                        dialogService.CreateDialog(infoDialog).ShowDialog();
                    }
                }
                else
                {
                    var msg = Application.Current.Resources["MLS_LOCKED_ERROR"].ToString();
                    var opFailedDialog = new ZenvivanDialogContextViewModel(msg, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                    opFailedDialog.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    opFailedDialog.ErrorCode = (int)WorkorderErrorCodes.MLS_LOCKED;
                    opFailedDialog.DialogTitle = Application.Current.Resources["READ_ONLY_MODE"].ToString();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", msg, $"{opFailedDialog.ErrorCode}");
                    dialogService.CreateDialog(opFailedDialog).ShowDialog();
                }

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);

        }


        private bool CanExecute_SendToSCM(object obj)
        {
            // Needs a selected template, a live local connection to a real controller rather than
            // an image, and a service that supports templates.
            return _selectedTemplate != null && _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.IsConnected &&
                !IsImageConnected && (RunLocation.Local == _connectionViewModel.ConnectedItem.CurrentRunLocation) && _workorderService != null && _workorderService.IsTemplateSupported;
        }

        /// <summary>
        /// executes export template
        /// </summary>
        /// <param name="obj">parameter</param>
        private void Execute_ExportTemplate(object obj)
        {
            const string functionName = nameof(Execute_ExportTemplate);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                string extension = ".adt";
                var exportSuccessfulTemplates = new List<string>();
                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Each checked template is written as its TName plus ".adt" in the chosen
                    // folder, for example "C:\out\T1.adt" for template "T1".
                    var outputPath = folderBrowserDialog.SelectedPath;

                    foreach (var item in _selectedSCMTemplates)
                    {
                        try
                        {
                            var file = Path.Combine(outputPath, item.TName + extension);
                            // An existing file raises a Yes/No prompt defaulting to No, and the
                            // file is overwritten only when the result is OK.
                            if (File.Exists(file))
                            {
                                var failureMessage = string.Format(Application.Current.Resources["FILE_ALREADY_EXIST"].ToString(), item.TName);
                                var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.YesNo, DialogResult.No);
                                dialogContext.ErrorCode = (int)WorkorderErrorCodes.EXPORT_TEMPLATE_ALREADY_EXIST;
                                dialogContext.DialogTitle = Application.Current.Resources["EXPORT_FAILED"].ToString();
                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                                if (new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog() == DialogResult.OK)
                                {
                                    // The template's own ToolVersion is passed with it.
                                    if (_workorderService.ExportTemplate(file, item, item.ToolVersion))
                                    {
                                        exportSuccessfulTemplates.Add(item.TName);
                                    }
                                }
                            }
                            else
                            {
                                if (_workorderService.ExportTemplate(file, item, item.ToolVersion))
                                {
                                    exportSuccessfulTemplates.Add(item.TName);
                                }
                            }
                        }
                        catch (DiagnosticException ex)
                        {
                            var failureMessage = ex.ErrorDesc;
                            var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                            dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                            dialogContext.ErrorCode = ex.ErrorCode;
                            dialogContext.DialogTitle = Application.Current.Resources["EXPORT_FAILED"].ToString();
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                            new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred exception while exporting template", _className, functionName, exception: ex), LogLevel.ERROR);

                        }
                    }

                    // The success message lists only the exported names, joined by ", ".
                    if (exportSuccessfulTemplates.Count > 0)
                    {
                        var dialogContext = new InformationDialogViewModel("");
                        var dialogService = new ZenvivanDialogService();
                        dialogContext.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                        var message = Application.Current.Resources["TEMPLATE_EXPORT_SUCCESS"].ToString() + " " + String.Join(", ", exportSuccessfulTemplates);
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", message ?? "");
                        dialogContext.Message = message;
                        dialogService.CreateDialog(dialogContext).ShowDialog();
                    }
                }
            }
            catch (DiagnosticException ex)
            {
                // Failures outside the per-template loop are reported with the currently selected
                // template's name appended.
                var failureMessage = ex.ErrorDesc + SelectedTemplate.TName;
                var dialogContext = new ErrorDialogViewModel("");
                var dialogService = new ZenvivanDialogService();
                dialogContext.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                dialogContext.Message = failureMessage;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage);
                dialogService.CreateDialog(dialogContext).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred exception while exporting template", _className, functionName, exception: ex), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        /// <summary>
        /// call CanExecute_ExportTemplate
        /// </summary>
        /// <param name="obj">parameter</param>
        /// <returns>if selected template greate than 0</returns>
        private bool CanExecute_ExportTemplate(object obj)
        {
            return SelectedSCMTemplates != null && 0 < SelectedSCMTemplates.Count;
        }

        /// <summary>
        /// estecute import template
        /// </summary>
        /// <param name="obj">parameter</param>
        private async void Execute_ImportTemplate(object obj)
        {
            const string functionName = nameof(Execute_ImportTemplate);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                // A set, so each imported name is listed once in the summary.
                var fileNames = new HashSet<string>();
                var fileName = string.Empty;
                Microsoft.Win32.OpenFileDialog dialogOpenFile = new Microsoft.Win32.OpenFileDialog();
                dialogOpenFile.InitialDirectory = "c:\\";
                dialogOpenFile.Filter = "ETF, ADT (.etf,.adt)|*.etf;*.adt";

                dialogOpenFile.FilterIndex = 2;
                dialogOpenFile.RestoreDirectory = true;
                dialogOpenFile.DefaultExt = ".adt";
                dialogOpenFile.AddExtension = false;
                dialogOpenFile.Multiselect = true;

                // Several .etf or .adt files may be chosen, and each is handled on its own.
                if (dialogOpenFile.ShowDialog() == true)
                {
                    string[] templatePathArr = dialogOpenFile.FileNames;

                    foreach (string path in templatePathArr)
                    {
                        Tuple<string, bool> templateResult;

                        fileName = Path.GetFileNameWithoutExtension(path);
                        try
                        {
                            // The check returns the stored name and whether that template already
                            // exists; an existing one needs confirmation before it is overwritten.
                            templateResult = _workorderService.IsExistingTemplate(path);
                            if (templateResult != null && templateResult.Item2)
                            {
                                var failureMessage = string.Format(Application.Current.Resources["OVERRIDE_TEMPLATE"].ToString(), templateResult.Item1);
                                var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.YesNo, DialogResult.No);
                                dialogContext.ErrorCode = (int)WorkorderErrorCodes.OVERRIDE_TEMPLATE;
                                dialogContext.DialogTitle = Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                                if (new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog() != DialogResult.OK)
                                {
                                    // A declined overwrite skips just this file.
                                    continue;
                                }
                            }

                            // The import runs on the thread pool, and the name is added through
                            // the dispatcher.
                            await System.Threading.Tasks.Task.Run(() =>
                            {
                                if (_workorderService.ImportTemplate(path))
                                {
                                    TryInvokeActiveDispatcher(() =>
                                    {
                                        fileNames.Add(templateResult.Item1);
                                    });
                                }
                            });
                        }
                        catch (DiagnosticException ex)
                        {
                            var failureMessage = ex.ErrorDesc;
                            var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                            dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                            dialogContext.ErrorCode = ex.ErrorCode;
                            dialogContext.DialogTitle = Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                            new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred exception while importing template", _className, functionName, exception: ex), LogLevel.ERROR);
                        }
                    }


                    if (fileNames.Count > 0)
                    {
                        ZenvivanDialogService zenvivanDialogService = new ZenvivanDialogService();
                        InformationDialogViewModel info = new InformationDialogViewModel("");
                        info.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                        var message = Application.Current.Resources["TEMPLATE_IMPORTED_SUCCESSFULLY"].ToString() + " " + String.Join(", ", fileNames);
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", message ?? "");
                        info.Message = message;
                        zenvivanDialogService.CreateDialog(info).ShowDialog();
                    }
                }
                // The lists are reloaded even when the file dialog was cancelled.
                Refresh();
            }
            catch (Exception ex)
            {
                // Exceptions other than DiagnosticException are logged only.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        /// <summary>
        /// executes import template
        /// </summary>
        /// <param name="obj">parameter</param>
        /// <returns>always true</returns>
        private bool CanExecute_ImportTemplate(object obj)
        {
            return true;
        }

        private void Execute_DeleteSCMTemplate(object obj)
        {
            const string functionName = nameof(Execute_DeleteSCMTemplate);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }

            try
            {
                var selectedTemplates = (IList<object>)obj;
                // The deletion acts on the checked-template list, whose names are shown in the
                // confirmation.
                List<WorkOrderTemplate> selectedTemplatteList = _selectedSCMTemplates.Cast<WorkOrderTemplate>().ToList();
                var dialogContext = new DecisionDialogViewModel("");
                var dialogService = new ZenvivanDialogService();
                dialogContext.DialogTitle = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Application.Current.Resources["DELETE_TEMPLATE"].ToString().ToLower());
                dialogContext.Message = Application.Current.Resources["CONFIRM_TEMPLATE_DELETION"].ToString() + " " + String.Join(", ", selectedTemplatteList.Select(item => item.TName)) + " ?";
                var selection = dialogService.CreateDialog(dialogContext).ShowDialog();
                if (selection.Equals(DialogResult.OK))
                {
                    // After the deletion the selection is emptied before Refresh, so no removed
                    // template stays checked.
                    _workorderService.DeleteTemplates(selectedTemplatteList);
                    _selectedSCMTemplates.Clear();
                    Refresh();
                    // Clearing select-all reruns the select-all command only when it was checked,
                    // and that run finds an empty list.
                    IsSCMTemplateSelected = false;
                    IsSelectTemplateAllChecked = false;
                    var message = Application.Current.Resources["TEMPLATE_DELETE_SUCCESS"].ToString();
                    var infoDialog = new ZenvivanDialogContextViewModel(message, MessageType.Information, ResultSelectionOptions.OkOnly, DialogResult.None);
                    var dialogService2 = new ZenvivanDialogService();
                    var infoDialog2 = dialogService2.CreateDialog(infoDialog);
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", message ?? "");
                    infoDialog2.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private bool CanExecute_DeleteSCMTemplate(object obj)
        {
            return SelectedSCMTemplates != null && 0 < SelectedSCMTemplates.Count;
        }


        /// <summary>
        /// Creates a template from the selected image by connecting to it as a simulated system.
        /// </summary>
        public async Task CreateTemplate()
        {
            const string functionName = nameof(CreateTemplate);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName), LogLevel.INTERNALINFO);
            bool _isTemplateCreated = false;
            if (_connectionViewModel != null)
            {
                // The image's system entry is found by title; a "SIM" image falls back to matching
                // by product id.
                ConnectibleEntityViewModel connectibleItem = _connectionViewModel.Images.FirstOrDefault(x => x.System.Title == SelectedImage.SystemTypeName)?.Clone() as ConnectibleEntityViewModel;
                // A "SIM" image is matched by the product id its unit reported, the id of the system it
                // was captured from.
                if (connectibleItem == null && SelectedImage.SystemTypeName == "SIM")
                {
                    connectibleItem = _connectionViewModel.Images.FirstOrDefault(x => x.System.Id == SelectedImage.ProductId)?.Clone() as ConnectibleEntityViewModel;
                }

                if (connectibleItem != null)
                {

                    var sys = connectibleItem.System;
                    if (sys != null)
                    {
                        // The simulated controller is pointed at the stored image file before
                        // connecting, so the connection serves that image.
                        var imageFilePath = _workorderService.GetImageFilePath(SelectedImage.IName);
                        sys.Controller.OverrideSimulatorFile = imageFilePath;
                        await _connectionViewModel.Connect(connectibleItem, CommType.Simulated, true);

                        var dialogContext = new ZenvivanDialogContextViewModel(Application.Current.Resources["TEMPLATE_CREATION_PROGRESS"].ToString(), MessageType.None, ResultSelectionOptions.OkCancel, Applications.Core.DialogResult.None)
                        {
                            ShowProgress = true,
                            IsProgressIndeterminate = true
                        };

                        var dialog = new ZenvivanDialogService().CreateDialog(dialogContext);

                        // The active work order is remembered so it can be activated again once
                        // template creation ends.
                        WorkOrder activeWO = WorkOrders.FirstOrDefault(x => x.WOStatus == "Active");
                        WorkorderService _tempWorkorderService = null;
                        // The template is created through the service of the connected item
                        // flagged "IsSilent"; without one, no template is created and no message
                        // appears.
                        foreach (var item in _connectionViewModel.ConnectedItems)
                        {
                            if (item.TryGetAttachedPropertyValue<bool>("IsSilent", out var isSilent) && isSilent)
                            {
                                _tempWorkorderService = item.System.SystemService.GetFeatureService("WORKORDER") as WorkorderService;
                            }
                        }
                        // The task is not awaited. The modal ShowDialog below is what waits, and
                        // the task's finally block sets the progress context's Result to Cancel
                        // when the work ends.
                        Task.Run<bool>(() =>
                        {
                            try
                            {
                                if (_tempWorkorderService != null)
                                {
                                    // The result is written by the task and read after the dialog
                                    // returns.
                                    _isTemplateCreated = _tempWorkorderService.CreateTemplate(WorkOrderImageTemplate, SelectedImage, Assembly.GetExecutingAssembly().GetName().Version.ToString(3));
                                }
                            }
                            catch (DiagnosticException ex)
                            {
                                var failureMessage = ex.ErrorDesc;
                                var failureDialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                                failureDialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                                failureDialogContext.ErrorCode = ex.ErrorCode;
                                failureDialogContext.DialogTitle = Application.Current.Resources["CONVERSION_FAILED"].ToString();
                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{failureDialogContext.ErrorCode}");
                                new ZenvivanDialogService().CreateDialog(failureDialogContext).ShowDialog();
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
                            }
                            finally
                            {
                                if (activeWO != null)
                                {
                                    // The previous active work order is activated again whether
                                    // creation succeeded or threw.
                                    _workorderService.ActivateWorkOrder(activeWO.WOID);

                                }
                                dialogContext.Result = DialogResult.Cancel;
                            }
                            return true;
                        });

                        dialog.ShowDialog();
                        // The simulated connection is dropped once the progress dialog returns.
                        _connectionViewModel.Disconnect(connectibleItem, true);
                        // Make sure image is shown as not connected
                        connectibleItem.IsConnected = false;
                        // In demo mode the controller's CommType is set back to SIM after the
                        // simulated session.
                        if (EvsaNia.Common.GlobalData.DemoMode)
                        {
                            sys.Controller.CommType = CommType.SIM;
                        }

                        // Refresh and the success message follow only a created template.
                        if (_isTemplateCreated)
                        {
                            Refresh();
                            var infoDialog = new InformationDialogViewModel("");
                            var zenvivanDialogService1 = new ZenvivanDialogService();
                            infoDialog.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                            infoDialog.Message = Application.Current.Resources["SCM_TEMPLATE_CREATE_SUCCESS"].ToString() + " " + WorkOrderImageTemplate.TName;
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", infoDialog.Message ?? "");
                            zenvivanDialogService1.CreateDialog(infoDialog).ShowDialog();
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        /// <summary>
        /// Creates a new image for the selected work order.
        /// </summary>
        public async Task CreateImage(IDialog progressDialog)
        {
            const string functionName = nameof(CreateImage);
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName),
                LogLevel.INTERNALINFO);

            EvsaNia.Common.GlobalData.UserPreferences.Preferences.TryGetValue("WorkOrderMode", out var woPrefObject);
            // In work order mode, a held reset event is reset first, so the pending disconnect
            // waits for the capture.
            if (bool.TryParse(woPrefObject?.Value, out bool woMode) && woMode && _manualResetEvent != null)
            {
                _manualResetEvent.Reset();
            }
            try
            {
                bool _isCancelled = false;
                // When called from the work order mode window, the selected work order is
                // activated first.
                if (_isCallFromWOMode)
                {
                    ActiveInactiveToggleCommand.Execute(SelectedWorkOrder);
                    _isCallFromWOMode = false;
                }
                // A fresh source, so a cancel aimed at an earlier run does not stop this one.
                _cancellationTokenSource = new CancellationTokenSource();
                // ECUSoftware captures go into the active work order whatever is selected, and
                // SelectedWorkOrder becomes null when none is active.
                if (_workOrderImage.IType == WorkOrderImageType.ECUSoftware)
                {
                    SelectedWorkOrder = WorkOrders.FirstOrDefault(w => w.WOStatus == "Active");
                }
                await System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // Runs on the thread pool with the cancellation token, so
                        // Execute_CancelImageCreation can stop it.
                        var impFailedParams = _workorderService.CreateNewImage(SelectedWorkOrder, _workOrderImage, imageInputArguments, _cancellationTokenSource.Token);
                        // Parameters that failed to read or failed DTCs are listed instead of the
                        // success message.
                        if (impFailedParams != null && (impFailedParams.FailedToReadParams != null || impFailedParams.FFFailedDTC != null))
                        {
                            CreateImageFailedParamDialogContext createImageFailedParamDialogContext = new CreateImageFailedParamDialogContext(impFailedParams, WorkOrderImage?.IName)
                            {
                                ErrorCode = (int)WorkorderErrorCodes.CREATE_IMAGE_READ_FAILED
                            };
                            var zenvivanDialogService5 = new ZenvivanDialogService();
                            createImageFailedParamDialogContext.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                            zenvivanDialogService5.CreateDialog(createImageFailedParamDialogContext).ShowDialog();
                        }
                        else
                        {
                            var infoDialog = new InformationDialogViewModel("");
                            var zenvivanDialogService6 = new ZenvivanDialogService();
                            infoDialog.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                            infoDialog.Message = Application.Current.Resources["SCM_IMAGE_CREATE_SUCCESS"].ToString() + " " + WorkOrderImage?.IName;
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", infoDialog.Message ?? "");
                            zenvivanDialogService6.CreateDialog(infoDialog).ShowDialog();
                        }

                    }
                    catch (OperationCanceledException ex)
                    {
                        // A cancelled capture is only logged, and the refresh inside the task is
                        // skipped.
                        _isCancelled = true;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
                    }
                    catch (DiagnosticException ex)
                    {
                        var failureMessage = ex.ErrorDesc;
                        var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                        dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        dialogContext.ErrorCode = ex.ErrorCode;
                        dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                        new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
                        // On failure the progress dialog passed in is closed after the error is
                        // shown.
                        progressDialog.Close();
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
                    }
                    catch (Exception ex)
                    {
                        var failureMessage = Application.Current.Resources["UNKNOWN_ERROR_IN_CREATING_IMAGE"].ToString();
                        var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                        dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        dialogContext.ErrorCode = (int)WorkorderErrorCodes.UNKNOWN_ERROR_IN_CREATING_IMAGE;
                        dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                        new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
                        progressDialog.Close();
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
                    }

                    if (!_isCancelled)
                    {
                        // Refresh touches bound collections, so it is marshalled to the UI thread
                        // from the worker.
                        Application.Current.Dispatcher.Invoke(() => {
                            Refresh();
                        });
                    }
                });
                // The lists are refreshed again after the await, cancelled runs included.
                Refresh();
            }
            catch (Exception exe)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: exe), LogLevel.ERROR);
            }

            EvsaNia.Common.GlobalData.UserPreferences.Preferences.TryGetValue("WorkOrderMode", out woPrefObject);
            // The preference is read again here rather than reused, so it reflects its value at
            // the end of the capture; a missing or non-boolean value counts as off.
            if (bool.TryParse(woPrefObject?.Value, out woMode) && woMode && _manualResetEvent != null)
            {
                // Setting the event releases the held disconnect after the capture.
                _manualResetEvent.Set();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);

        }

        /// <summary>
        /// Refresh the workOrder, Image, Template tree
        /// </summary>
        private void Refresh()
        {
            const string functionName = nameof(Refresh);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName), LogLevel.INTERNALINFO);

            // Records are re-initialized and read on the calling thread; only the collection
            // updates are dispatched.
            _workorderService.InitializeRecords(currentDevice, false);
            var workorderslist = _workorderService.GetWorkOrders(currentDevice, false);
            var workorderTemplatelist = _workorderService.GetTemplates();
            TryInvokeActiveDispatcher(() =>
            {
                WorkOrders.Clear();
                foreach (WorkOrder order in workorderslist)
                {
                    WorkOrders.Add(order);
                    SelectedWorkOrder = workorderslist[0];
                }

                // Checked work orders are cleared because the list objects were replaced.
                SelectedItems.Clear();
                IsAnyWorkOrderSelected = false;
                NotifyPropertyChanged(nameof(IsAnyWorkOrderSelected));
                NotifyPropertyChanged(nameof(SelectedItems));
                NotifyPropertyChanged(nameof(WorkOrders));

                // Now, update the template section
                _workOrdersTemplates.Clear();

                foreach (WorkOrderTemplate item in workorderTemplatelist)
                {
                    WorkOrdersTemplates.Add(item);
                }
                NotifyPropertyChanged(nameof(WorkOrdersTemplates));

                // The template checkbox is enabled and the first template selected only when
                // templates exist.
                if (WorkOrdersTemplates.Count() > 0)
                {
                    IsTemplateCheckboxEnabled = true;
                    SelectedTemplate = WorkOrdersTemplates[0];
                }
                else if (WorkOrdersTemplates.Count() == 0)
                {
                    IsTemplateCheckboxEnabled = false;
                }

                // The image checkbox follows the image list of the selected work order.
                if (_workOrdersImages.Count() > 0)
                {
                    SelectedImage = WorkOrdersImages[0];
                    IsImagesSelectAllCheckboxEnabled = true;
                }
                else
                {
                    IsImagesSelectAllCheckboxEnabled = false;
                }
            });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private bool isProcessing;
        public bool IsProcessing
        {
            get { return isProcessing; }
            set { SetPropertyValue(ref isProcessing, value); }
        }

        /// <summary>
        /// Attempts to create a work order
        /// </summary>
        public async Task CreateWorkOrder(IDialog progressDialog)
        {
            const string functionName = nameof(CreateWorkOrder);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName), LogLevel.INTERNALINFO);
            // IsProcessing stays true until the finally block below runs.
            IsProcessing = true;
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            // The current active work order is remembered so a cancel can activate it again.
            _lastActiveWO = WorkOrders.FirstOrDefault(x => x.WOStatus == "Active");
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Returns whether the work order was created and reports any failed reads
                    // through impFailedParams; a false result shows nothing.
                    var isCreated = _workorderService.CreateNewWorkOrder(WorkOrder, WorkOrderImage, imageInputArguments, _cancellationTokenSource.Token, out var impFailedParams);
                    if (isCreated)
                    {
                        if (impFailedParams != null && (impFailedParams.FailedToReadParams != null || impFailedParams.FFFailedDTC != null))
                        {
                            CreateImageFailedParamDialogContext createImageFailedParamDialogContext = new CreateImageFailedParamDialogContext(impFailedParams, WorkOrderImage?.IName)
                            {
                                ErrorCode = (int)WorkorderErrorCodes.CREATE_IMAGE_READ_FAILED
                            };
                            var zenvivanDialogService5 = new ZenvivanDialogService();
                            createImageFailedParamDialogContext.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                            zenvivanDialogService5.CreateDialog(createImageFailedParamDialogContext).ShowDialog();
                        }

                        else
                        {
                            var infoDialog = new InformationDialogViewModel("");
                            var zenvivanDialogService5 = new ZenvivanDialogService();
                            infoDialog.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                            infoDialog.Message = Application.Current.Resources["WORK_ORDER_CREATE_SUCCESS"].ToString() + " " + WorkOrderImage?.IName;
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", infoDialog.Message ?? "");
                            zenvivanDialogService5.CreateDialog(infoDialog).ShowDialog();
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
                }
                catch (Exception ex)
                {
                    var failureMessage = Application.Current.Resources["UNKNOWN_ERROR_IN_CREATING_WORKORDER"].ToString();
                    var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                    dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    dialogContext.ErrorCode = (int)WorkorderErrorCodes.UNKNOWN_ERROR_IN_CREATING_WORKORDER;
                    dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                    _dialogService.CreateDialog(dialogContext).ShowDialog();
                    // Unknown failures close the progress dialog after showing the error.
                    progressDialog.Close();
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
                }
                finally
                {
                    IsProcessing = false;
                }

                // Refresh and the image reload run on the worker; both marshal their collection
                // updates.
                Refresh();
                GetWorkOrderImages();

                // The first image is selected on the UI thread once images exist.
                TryInvokeActiveDispatcher(() =>
                {
                    if (WorkOrdersImages != null && WorkOrdersImages.Count() > 0)
                    {
                        SelectedImage = WorkOrdersImages[0];
                    }
                });
            });
            // One more refresh after the await, back on the caller's context.
            Refresh();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private bool CanExecute_ActiveInactive(object arg)
        {
            // Activation requires a live connected item.
            return _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.IsConnected;
        }

        private void Execute_ActiveInactive(object obj)
        {
            const string functionName = nameof(Execute_ActiveInactive);
            try
            {
                if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
                {
                    var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
                }
                var workOrder = obj as WorkOrder;

                // Activates the work order by id. A null or non-WorkOrder argument throws and
                // leads to the error dialog.
                _workorderService.ActivateWorkOrder(workOrder.WOID);

                // The activated work order is unchecked before the lists reload.
                _selectedItems.Remove(workOrder);
                Refresh();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
            }
            catch (Exception ex)
            {
                var failureMessage = Application.Current.Resources["UNKNOWN_ERROR_IN_CHANGING_WORKORDER_STATUS"].ToString();
                var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = (int)WorkorderErrorCodes.UNKNOWN_ERROR_IN_CHANGING_WORKORDER_STATUS;
                dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                _dialogService.CreateDialog(dialogContext).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }
        }

        private void Execute_DeleteWorkOrder(object obj)
        {
            const string functionName = nameof(Execute_DeleteWorkOrder);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }

            try
            {
                // Nothing happens unless at least one work order is checked.
                if (_selectedItems != null && _selectedItems.Count >= 1)
                {
                    DecisionDialogViewModel dialogContext = new DecisionDialogViewModel("");
                    var dialogService = new ZenvivanDialogService();

                    dialogContext.DialogTitle = CultureInfo.CurrentCulture.TextInfo.ToTitleCase((Application.Current.Resources["DELETE_WORK_ORDER"].ToString().ToLower()));
                    // Names are listed one per line, for example "WO1,\r\nWO2".
                    var message = Application.Current.Resources["CONFIRM_WO_DELETION"].ToString() + " " + "?" + Environment.NewLine + "\r\n" + string.Join(",\r\n", _selectedItems.Select(item => item.WOName));
                    dialogContext.Message = message;

                    if (dialogService.CreateDialog(dialogContext).ShowDialog() == DialogResult.OK)
                    {
                        // A copy of the list is passed, so clearing it afterwards does not affect
                        // the service call.
                        _workorderService.DeleteWorkOrders(_selectedItems.ToList());
                        Refresh();
                        _selectedItems.Clear();
                        var infoMessage = Application.Current.Resources["WORKORDER_DELETE_SUCCESS"].ToString();
                        var infoDialog = new ZenvivanDialogContextViewModel(infoMessage, MessageType.Information, ResultSelectionOptions.OkOnly, DialogResult.None);
                        var dialogService1 = new ZenvivanDialogService();
                        var infoDialog1 = dialogService1.CreateDialog(infoDialog);
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", infoMessage ?? "");
                        infoDialog1.ShowDialog();
                    }
                }
            }
            catch (DiagnosticException ex)
            {
                var deleteErrorDialog = new ErrorDialogViewModel("");
                var dialogService = new ZenvivanDialogService();
                deleteErrorDialog.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                deleteErrorDialog.Message = ex.ErrorDesc;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", deleteErrorDialog.Message);
                dialogService.CreateDialog(deleteErrorDialog).ShowDialog();
            }

            NotifyPropertyChanged(nameof(SelectedItems));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        /// <summary>
        /// Checkbox-checked work orders, distinct from the highlighted SelectedWorkOrder.
        /// </summary>
        public ObservableCollection<WorkOrder> SelectedItems
        {
            get
            {
                 return _selectedItems;
            }
        }
        /// <summary>
        /// Mirrors the base selection state into IsAnyWorkOrderSelected; any exception is
        /// swallowed.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            try
            {
                IsAnyWorkOrderSelected = currentIsSelectedValue;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Readonly, so SelectedItems returns the same instance for the object's lifetime.
        /// </summary>
        private readonly ObservableCollection<WorkOrder> _selectedItems = new ObservableCollection<WorkOrder>();

        private bool CanExecute_DeleteWorkOrder(object obj)
        {
            return SelectedItems != null && 0 < SelectedItems.Count;
        }

        private bool CanExecute_CreateWorkOrderDialog(object obj)
        {
            // A new work order needs a live local connection to a real controller, not to an
            // image.
            return !IsImageConnected && _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.IsConnected &&
                        RunLocation.Local == _connectionViewModel.ConnectedItem.CurrentRunLocation;
        }

        private void Execute_CreateWorkOrderDialog(object parameter)
        {
            const string functionName = nameof(Execute_CreateWorkOrderDialog);
            try
            {
                if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
                {
                    var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(parameter), Value = parameter, Type = "object" }
                };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
                }

                // Clears the mode flag so that a later AddImage is not treated as coming from the
                // mode window.
                if (_isWOModeWindowOpen)
                {
                    _isWOModeWindowOpen = false;
                }
                // The new work order and its first image are prepared before the dialog opens, and
                // the dialog edits them through this view model.
                WorkOrder = _workorderService.BuildNewWorkOrderProperties();
                WorkOrder.ToolVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
                WorkOrderImage = _workorderService.BuildNewImageProperties(WorkOrder);

                var zenvivanDialogService1 = new ZenvivanDialogService();
                var workorderWindowContext = new WorkorderCreationDialogContext(this, _workorderService);
                zenvivanDialogService1.CreateDialog(workorderWindowContext).ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
            }
            catch (Exception ex)
            {
                var failureMessage = Application.Current.Resources["UNKNOWN_ERROR_IN_CREATING_WORKORDER"].ToString();
                var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = (int)WorkorderErrorCodes.UNKNOWN_ERROR_IN_CREATING_WORKORDER;
                dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                _dialogService.CreateDialog(dialogContext).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }
        }

        private void Execute_ConvertToTemplate(object obj)
        {
            const string functionName = nameof(Execute_ConvertToTemplate);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                // Both version fields get the first three parts of the running assembly's version.
                WorkOrderImageTemplate = _workorderService.BuildNewTemplateProperties(SelectedImage);
                WorkOrderImageTemplate.CreatedInVer = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
                WorkOrderImageTemplate.ToolVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
                // The customer comes from the selected work order, or is empty without one.
                WorkOrderImageTemplate.CustomerName = SelectedWorkOrder != null ? SelectedWorkOrder.CustomerName : string.Empty;
                WorkOrderImageTemplate.TOrigin = SelectedImage != null ? SelectedImage.IName : string.Empty; // For image to show in template property popup

                var zenvivanDialogService = new ZenvivanDialogService();
                var workorderTemplateCreationDialogContext = new WorkorderTemplateCreationDialogContext(this);
                zenvivanDialogService.CreateDialog(workorderTemplateCreationDialogContext).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
            }
            catch (Exception ex)
            {
                var failureMessage = string.Format(Application.Current.Resources["FAILED_TO_CREATE_TEMPLATE"].ToString(), SelectedImage.IName);
                var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = (int)WorkorderErrorCodes.FAILED_TO_CREATE_TEMPLATE;
                dialogContext.DialogTitle = Application.Current.Resources["CONVERSION_FAILED"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }
        }

        private bool CanExecute_ConvertToTemplate(object obj)
        {
            // Needs a selected image that allows template creation.
            return SelectedImage != null && SelectedImage.IsTemplateCreationSupported;
        }
        /// <summary>
        /// Maps each image IName to its export folder. Save As fills it, and the batch export
        /// checks that every checked image has an entry.
        /// </summary>
        public Dictionary<string, string> DestinationFilePaths { get { return destinationFilePaths; } set { SetPropertyValue(ref destinationFilePaths, value); } }
        private Dictionary<string, string> destinationFilePaths = new Dictionary<string, string>();
        private bool CanExecute_ExportBatchImagesCommand(object obj)
        {
            return true;
        }

        private void Execute_ExportImage(object obj)
        {
            const string functionName = nameof(Execute_ExportImage);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                string extension = ".adi";
                var exportSuccessfulImages = new List<string>();
                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var outputPath = folderBrowserDialog.SelectedPath;

                    foreach (var item in _selectedSCMImages)
                    {
                        try
                        {
                            // Each image is written as its IName plus ".adi"; existing files need
                            // confirmation, as with templates.
                            var file = Path.Combine(outputPath, item.IName + extension);
                            if (File.Exists(file))
                            {
                                var failureMessage = string.Format(Application.Current.Resources["FILE_ALREADY_EXIST"].ToString(), item.IName);
                                var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.YesNo, DialogResult.No);
                                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                                dialogContext.ErrorCode = (int)WorkorderErrorCodes.EXPORT_IMAGE_ALREADY_EXIST;
                                dialogContext.DialogTitle = Application.Current.Resources["EXPORT_FAILED"].ToString();
                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                                if (new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog() == DialogResult.OK)
                                {
                                    // The running tool version is passed, not the image's own
                                    // version.
                                    if (_workorderService.ExportImage(file, item, Assembly.GetExecutingAssembly().GetName().Version.ToString(3)))
                                    {
                                        exportSuccessfulImages.Add(item.IName);
                                    }
                                }
                            }
                            else
                            {
                                if (_workorderService.ExportImage(file, item, Assembly.GetExecutingAssembly().GetName().Version.ToString(3)))
                                {
                                    exportSuccessfulImages.Add(item.IName);
                                }
                            }
                        }
                        catch (DiagnosticException ex)
                        {
                            var failureMessage = ex.ErrorDesc;
                            var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                            dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                            dialogContext.ErrorCode = ex.ErrorCode;
                            dialogContext.DialogTitle = Application.Current.Resources["EXPORT_FAILED"].ToString();
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                            new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
                        }
                    }

                    // The success message lists only the exported images.
                    if (exportSuccessfulImages.Count > 0)
                    {
                        var dialogContext = new InformationDialogViewModel("");
                        var dialogService = new ZenvivanDialogService();
                        dialogContext.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                        var message = Application.Current.Resources["IMAGE_EXPORT_SUCCESS"].ToString() + " " + String.Join(", ", exportSuccessfulImages);
                        dialogContext.Message = message;
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", message ?? "");
                        dialogService.CreateDialog(dialogContext).ShowDialog();
                    }
                }
            }
            catch (DiagnosticException ex)
            {
                var failureMessage = ex.ErrorDesc;
                var dialogContext = new ErrorDialogViewModel("");
                var dialogService = new ZenvivanDialogService();
                dialogContext.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                dialogContext.Message = failureMessage;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", dialogContext.Message);
                dialogService.CreateDialog(dialogContext).ShowDialog();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        /// <summary>
        /// Progress of the batch export; resetting it through the field raises no notification.
        /// </summary>
        private int progressValue;
        public int ProgressValue { get { return progressValue; } set { SetPropertyValue(ref progressValue, value); } }
        private void Execute_ExportBatchImagesCommand(object obj)
        {
            const string functionName = nameof(Execute_ExportBatchImagesCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                // Images without a destination are named first in the export dialog: its Save As
                // fills DestinationFilePaths, and its Export runs this batch again.
                if (SelectedSCMImages.Any(image => !DestinationFilePaths.ContainsKey(image.IName)))
                {
                    new ZenvivanDialogService().CreateDialog(new ExportImageDialogContext(this, _workorderService)).ShowDialog();
                    return;
                }
                ExportStatsMessageVisibility = false;
                ExportFailedMessageVisibility = false;
                // The header and the progress are reset through their fields before the progress
                // dialog is built.
                _exportProcessHeader = Application.Current.Resources["EXPORTING"].ToString();
                progressValue = 0;
                var zenvivanDialogService = new ZenvivanDialogService();
                var exportingImagesProgressDialogContext = new ExportingImagesProgressDialogContext(this, _workorderService);
                var dialogContext = zenvivanDialogService.CreateDialog(exportingImagesProgressDialogContext);
                // The export starts through the progress context before the modal dialog is shown.
                exportingImagesProgressDialogContext.Execute_ExportBatchImagesCommand(null);
                dialogContext.ShowDialog();
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private bool CanExecute_ExportImage(object obj)
        {
            return SelectedSCMImages != null && 0 < SelectedSCMImages.Count;
        }

        private async void Execute_ImportImage(object obj)
        {
            const string functionName = nameof(Execute_ImportImage);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                var fileNames = new HashSet<string>();
                var fileName = string.Empty;
                Microsoft.Win32.OpenFileDialog dialogOpenFile = new Microsoft.Win32.OpenFileDialog();
                dialogOpenFile.InitialDirectory = "c:\\";
                dialogOpenFile.Filter = "EIF, ADI (.eif,.adi)|*.eif;*.adi";

                dialogOpenFile.FilterIndex = 2;
                dialogOpenFile.RestoreDirectory = true;
                dialogOpenFile.DefaultExt = "adi";
                dialogOpenFile.AddExtension = false;
                dialogOpenFile.Multiselect = true;

                if (dialogOpenFile.ShowDialog() == true)
                {
                    // Each chosen .eif or .adi file is checked and imported in turn.
                    string[] imagePathArr = dialogOpenFile.FileNames;

                    foreach (String path in imagePathArr)
                    {
                        // The existence check runs outside the inner try, so a DiagnosticException
                        // from it reaches the outer catch and is only logged.
                        var imageResult = _workorderService.IsExistingImage(path);

                        if (imageResult != null && imageResult.Item2)
                        {
                            var failureMessage = string.Format(Application.Current.Resources["OVERRIDE_IMAGE"].ToString(), imageResult.Item1);
                            var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.YesNo, DialogResult.No);
                            dialogContext.ErrorCode = (int)WorkorderErrorCodes.OVERRIDE_IMAGE;
                            dialogContext.DialogTitle = Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                            if (new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog() != DialogResult.OK)
                            {
                                // A declined overwrite skips just this file.
                                continue;
                            }
                        }

                        fileName = Path.GetFileNameWithoutExtension(path);
                        try
                        {
                            await System.Threading.Tasks.Task.Run(() =>
                            {
                                // The file name without extension is passed along with the path.
                                if (_workorderService.ImportImage(fileName, path))
                                {
                                    TryInvokeActiveDispatcher(() =>
                                    {
                                        fileNames.Add(imageResult.Item1);
                                    });
                                }
                            });
                        }
                        catch (DiagnosticException ex)
                        {
                            var failureMessage = ex.ErrorDesc;
                            var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                            dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                            dialogContext.ErrorCode = ex.ErrorCode;
                            dialogContext.DialogTitle = Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                            new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
                        }
                    }

                    if (fileNames.Count > 0)
                    {
                        ZenvivanDialogService zenvivanDialogService = new ZenvivanDialogService();
                        InformationDialogViewModel info = new InformationDialogViewModel("");
                        info.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                        info.Message = Application.Current.Resources["IMAGE_IMPORTED_SUCCESSFULLY"].ToString() + " " + String.Join(", ", fileNames);
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", info.Message ?? "");
                        zenvivanDialogService.CreateDialog(info).ShowDialog();
                    }
                }
                // The lists are reloaded even when the dialog was cancelled.
                Refresh();
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private int GetErrorCodeFromDiagnosticsErrorCode(DiagnosticException ex)
        {
            var errorCode = ex.ErrorCode;

            if (_errorCodes != null && _errorCodes.Contains(errorCode) && Enum.TryParse(errorCode.ToString(), out WorkorderErrorCodes workorderErrorCode))
            {
                //we need to update the error code only if there is a matching error code found
                errorCode = (int)workorderErrorCode;
            }

            return errorCode;
        }

        private bool CanExecute_ImportImage(object obj)
        {
            return true;
        }

        private void Execute_DeleteSCMImage(object obj)
        {
            const string functionName = nameof(Execute_DeleteSCMImage);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                var selectedImages = (IList<object>)obj;
                // The checked images are deleted; their names appear in the confirmation.
                List<WorkOrderImage> selectedImageList = _selectedSCMImages.Cast<WorkOrderImage>().ToList();
                var message = Application.Current.Resources["CONFIRM_IMAGE_DELETION_PART1"].ToString() + " " + String.Join(", ", selectedImageList.Select(item => item.IName)) + " ?";
                // When the first checked image is the work order's last, the message adds a second
                // question naming the work order.
                if (_workorderService.IsLastImage(selectedImageList[0]))
                {
                    message = message + Environment.NewLine + "\r\n" + Application.Current.Resources["CONFIRM_IMAGE_DELETION_PART2"].ToString() + " " + _selectedWorkOrder.WOName + " ? ";
                }

                DecisionDialogViewModel dialogContext = new DecisionDialogViewModel("");
                var dialogService = new ZenvivanDialogService();
                dialogContext.DialogTitle = Application.Current.Resources["Delete_Image"].ToString();
                dialogContext.Message = message;
                var selection = dialogService.CreateDialog(dialogContext).ShowDialog();
                if (selection.Equals(DialogResult.OK))
                {
                    // After deleting, the lists are reloaded and the first remaining image is
                    // selected through the field.
                    _workorderService.DeleteImages(selectedImageList, false);
                    Refresh();
                    GetWorkOrderImages();
                    if (WorkOrdersImages.Count() > 0)
                    {
                        _selectedImage = WorkOrdersImages[0];
                    }
                    var infoMessage = Application.Current.Resources["IMAGE_DELETE_SUCCESS"].ToString();
                    var infoDialog = new ZenvivanDialogContextViewModel(infoMessage, MessageType.Information, ResultSelectionOptions.OkOnly, DialogResult.None);
                    var dialogService1 = new ZenvivanDialogService();
                    var infoDialog1 = dialogService1.CreateDialog(infoDialog);
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", infoMessage ?? "");
                    infoDialog1.ShowDialog();
                }
            }
            catch (DiagnosticException ex)
            {
                var failureMessage = ex.ErrorDesc;
                var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = ex.ErrorCode;
                dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
            }

            // Raised on every path, so the selection binding matches the reloaded list.
            NotifyPropertyChanged(nameof(SelectedImage));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private bool CanExecute_DeleteSCMImage(object obj)
        {
            // Deletion needs checked images and is blocked while any of them is the connected
            // image.
            return SelectedSCMImages != null && 0 < SelectedSCMImages.Count && !SelectedSCMImages.Any(image => image.IName == ConnectedImageName);
        }

        private void Execute_AddImageCommand(object obj)
        {
            const string functionName = nameof(Execute_AddImageCommand);
            try
            {

                if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
                {
                    var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
                }

                // A call from the mode window consumes the window flag and records where the call
                // came from for CreateImage.
                _isCallFromWOMode = false;
                if (_isWOModeWindowOpen)
                {
                    _isWOModeWindowOpen = false;
                    _isCallFromWOMode = true;
                }

                if (_isCallFromWOMode && obj != null)
                {
                    // In that case a work order argument becomes the selected work order.
                    SelectedWorkOrder=obj as WorkOrder;
                }
                if (SelectedWorkOrder != null)
                {
                    // Images go to active work orders, except that ECUSoftware captures and
                    // passed-in work orders are also allowed.
                    if ((SelectedWorkOrder.WOStatus == "Active") || ((obj as WorkOrderImageType?) == WorkOrderImageType.ECUSoftware) || (obj as WorkOrder != null))
                    {
                        // The image is prepared for the selected work order, and the dialog edits
                        // it through this view model.
                        WorkOrderImage = _workorderService.BuildNewImageProperties(SelectedWorkOrder);
                        WorkOrderImage.CreatedInVer = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

                        if ((obj as WorkOrderImageType?) == WorkOrderImageType.ECUSoftware)
                        {
                            // ECU captures keep their type. A passed-in work order gets
                            // TELMERIOSoftware.
                            WorkOrderImage.IType = (WorkOrderImageType)obj;
                        }
                        else if (obj as WorkOrder != null)
                        {
                            WorkOrderImage.IType = WorkOrderImageType.TELMERIOSoftware;
                        }

                        var zenvivanDialogService1 = new ZenvivanDialogService();
                        var workorderImageCreationDialogContext = new WorkorderImageCreationDialogContext(this, _workorderService);
                        zenvivanDialogService1.CreateDialog(workorderImageCreationDialogContext).ShowDialog();
                    }
                    else
                    {
                        // An inactive work order gets the ADDING_IMAGE_ON_INACTIVE_WORKORDER_ERROR
                        // dialog.
                        var failureMessage = Application.Current.Resources["ADDING_IMAGE_ON_INACTIVE_WORKORDER_ERROR"].ToString();
                        var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                        dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        dialogContext.ErrorCode = (int)WorkorderErrorCodes.ADDING_IMAGE_ON_INACTIVE_WORKORDER_ERROR;
                        dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                        _dialogService.CreateDialog(dialogContext).ShowDialog();
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
            }
            catch (Exception ex)
            {
                var failureMessage = Application.Current.Resources["UNKNOWN_ERROR_IN_CREATING_IMAGE"].ToString();
                var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = (int)WorkorderErrorCodes.UNKNOWN_ERROR_IN_CREATING_IMAGE;
                dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                _dialogService.CreateDialog(dialogContext).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }
        }

        private bool CanExecute_AddImageCommand(object obj)
        {
            // Needs a selected work order and a live connection to a real controller rather than
            // an image.
            return (_selectedWorkOrder != null
            && _connectionViewModel != null && _connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.IsConnected
            && !IsImageConnected);
        }

        private async void Execute_ConnectToImage(object obj)
        {
            const string functionName = nameof(Execute_ConnectToImage);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                if (_connectionViewModel != null)
                {
                    // The command toggles: with an image connected it disconnects; otherwise it
                    // connects the selected image.
                    if (IsImageConnected)
                    {
                        // Only a Simulated connection counts as an image here; the state is then
                        // reset to no image.
                        if (_connectionViewModel.ConnectedItem != null &&
                            _connectionViewModel.ConnectedItem.System != null &&
                            (CommType.Simulated == _connectionViewModel.ConnectedItem.System.Controller.CommType))
                        {
                            _connectionViewModel.Disconnect(_connectionViewModel.ConnectedItem, false);
                            ConnectedImageName = string.Empty;
                            IsImageConnected = false;
                            ImageConnectedVisibility = Visibility.Collapsed;
                            SelectedSystemVisibility = Visibility.Visible;
                            requestedImage = null;
                        }
                    }
                    else
                    {
                        // The selected image is remembered, since the dialogs below may change the
                        // selection.
                        requestedImage = SelectedImage;
                        bool doConnect = true;

                        // An existing connection is dropped only after the user confirms.
                        if (_connectionViewModel.ConnectedItem != null)
                        {
                            DecisionDialogViewModel dialogContext = new DecisionDialogViewModel("");
                            dialogContext.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                            dialogContext.Message = Application.Current.Resources["CONFIRM_DISCONNECTION"].ToString();
                            var selection = new ZenvivanDialogService().CreateDialog(dialogContext);
                            selection.ShowDialog();
                            if (dialogContext.Result == DialogResult.OK)
                            {
                                EvsaNia.Common.GlobalData.UserPreferences.Preferences.TryGetValue("WorkOrderMode", out var woPrefObject);
                                // In work order mode, an ECUSoftware image is captured before the
                                // disconnect.
                                if (bool.TryParse(woPrefObject?.Value, out bool woMode) && woMode)
                                {
                                    AddImageCommand.Execute(WorkOrderImageType.ECUSoftware);
                                }
                                _connectionViewModel.Disconnect(_connectionViewModel.ConnectedItem, false);
                            }
                            else
                            {
                                // A declined confirmation cancels the connection attempt.
                                doConnect = false;
                            }
                        }

                        if (doConnect	 == true )
                        {
                            ConnectibleEntityViewModel item = _connectionViewModel.Images.FirstOrDefault(x => x.System.Title == requestedImage.SystemTypeName);
                            // SIM images are matched by the product id their unit reported, the id of the
                            // system they were captured from.
                            if(item == null && requestedImage.SystemTypeName=="SIM")
                            {
                                item = _connectionViewModel.Images.FirstOrDefault(x => x.System.Id == requestedImage.ProductId);
                            }
                            if (item != null)
                            {
                                // The simulated controller serves the stored image file.
                                item.System.Controller.OverrideSimulatorFile = _workorderService.GetImageFilePath(requestedImage.IName);
                                ISystemConnectionResult result = await _connectionViewModel.Connect(item, CommType.Simulated, false);
                                // On success the connected item shows the image's IName, and the
                                // image panel replaces the system panel.
                                if (result != null && result.IsSuccess)
                                {
                                    ConnectedImageName = requestedImage.IName;
                                    _connectionViewModel.ConnectedItem.DisplayTitle = requestedImage.IName;
                                    IsImageConnected = true;
                                    ImageConnectedVisibility = Visibility.Visible;
                                    SelectedSystemVisibility = Visibility.Collapsed;
                                    var infoDialog = new InformationDialogViewModel("");
                                    var zenvivanDialogService1 = new ZenvivanDialogService();
                                    infoDialog.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                                    infoDialog.Message = Application.Current.Resources["IMAGE_CONNECTION_SUCCESSFULL"].ToString() + requestedImage.IName;
                                    zenvivanDialogService1.CreateDialog(infoDialog).ShowDialog();
                                }
                                else
                                {
                                    var failureMessage = String.Format(Application.Current.Resources["FAILED_TO_CONNECT_TO_IMAGE"].ToString(), requestedImage.IName);
                                    var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                                    dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                                    dialogContext.ErrorCode = (int)WorkorderErrorCodes.FAILED_TO_CONNECT_TO_IMAGE;
                                    dialogContext.DialogTitle = Application.Current.Resources["CONNECTION_FAILED"].ToString();
                                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                                    _dialogService.CreateDialog(dialogContext).ShowDialog();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported as a failed connection to the requested image.
                var failureMessage = String.Format(Application.Current.Resources["FAILED_TO_CONNECT_TO_IMAGE"].ToString(), requestedImage.IName);
                var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = (int)WorkorderErrorCodes.FAILED_TO_CONNECT_TO_IMAGE;
                dialogContext.DialogTitle = Application.Current.Resources["CONNECTION_FAILED"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                _dialogService.CreateDialog(dialogContext).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred exception while connecting to image. ", _className, functionName, exception: ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        public void DisconnectImage()
        {
            // Same reset as the disconnect branch of Execute_ConnectToImage, for callers outside
            // the command.
            if (_connectionViewModel != null && IsImageConnected && _connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.System != null &&
                       (CommType.Simulated == _connectionViewModel.ConnectedItem.System.Controller.CommType))
            {
                _connectionViewModel.Disconnect(_connectionViewModel.ConnectedItem, false);
                ConnectedImageName = string.Empty;
                IsImageConnected = false;
                ImageConnectedVisibility = Visibility.Collapsed;
                SelectedSystemVisibility = Visibility.Visible;
                requestedImage = null;
            }
        }

        private bool CanExecute_ConnectToImage(object obj)
        {
            // Disabled while the connected item runs remotely; otherwise a selected image is
            // enough.
            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null && RunLocation.Local != _connectionViewModel.ConnectedItem.CurrentRunLocation)
            {
                return false;
            }
            return SelectedImage != null;
        }


        private void Execute_CancelView(object parameter)
        {
            const string functionName = nameof(Execute_CancelView);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(parameter), Value = parameter, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }

            // The parameter is the window to close; other values are ignored.
            Window window = parameter as Window;
            if (window != null)
            {
                window.Close();
                // Closing clears the mode flag so later commands do not treat their call as coming
                // from the mode window.
                if(_isWOModeWindowOpen)
                {
                    _isWOModeWindowOpen = false;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private bool CanExecute_CancelView(object obj)
        {
            return true;
        }

        private void Execute_CancelExportDialog(object parameter)
        {
            // Cancelling the export dialog drops the images checked in it, so it opens again with
            // nothing checked and the plain export text, then closes like the other views.
            _selectedExportImages.Clear();
            _isExportDialogAllImagesChecked = false;
            _exportDialogBtnText = Application.Current.Resources["EXPORT"].ToString().ToUpper();
            NotifyPropertyChanged(nameof(SelectedExportImages));
            NotifyPropertyChanged(nameof(IsExportDialogAllImagesChecked));
            NotifyPropertyChanged(nameof(ExportDialogBtnText));
            Execute_CancelView(parameter);
        }

        private async void Execute_CancelWOCreation(object parameter)
        {
            const string functionName = nameof(Execute_CancelWOCreation);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(parameter), Value = parameter, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                // Signals the running CreateWorkOrder first, then removes its work order.
                _cancellationTokenSource.Cancel();
                if (WorkOrder != null)
                {
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        // The partial work order is deleted from the database on the thread pool.
                        _workorderService.DeleteWorkOrderFromDB(WorkOrder.WOID);
                    });
                    Refresh();

                    // The previously active work order is activated again, and the lists reload.
                    if (_lastActiveWO != null)
                    {
                        await System.Threading.Tasks.Task.Run(() =>
                        {
                            _workorderService.ActivateWorkOrder(_lastActiveWO.WOID);
                        });
                    }
                    Refresh();
                }

                // The progress notification is raised so views can reread it after the cancel.
                NotifyPropertyChanged(nameof(Progress));
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        private async void Execute_CancelImageCreation(object parameter)
        {
            const string functionName = nameof(Execute_CancelImageCreation);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(parameter), Value = parameter, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                // Signals the running CreateImage first, then removes its image.
                _cancellationTokenSource.Cancel();
                if (SelectedWorkOrder != null && WorkOrderImage != null)
                {
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        // Deletes the image being created, passing true where the delete command
                        // passes false.
                        _workorderService.DeleteImages(new List<WorkOrderImage> { WorkOrderImage }, true);
                    });
                    Refresh();
                    // After the refresh, the first work order in the list is activated again.
                    if (WorkOrders.Count > 0)
                    {
                        await System.Threading.Tasks.Task.Run(() =>
                        {
                            _workorderService.ActivateWorkOrder(WorkOrders[0].WOID);
                        });
                    }
                    Refresh();
                }

                NotifyPropertyChanged(nameof(Progress));
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, functionName, exception: ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        public async void ImportExternalImage(string filePath)
        {
            const string functionName = nameof(ImportExternalImage);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(filePath), Value = filePath, Type = "string" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                var fileNames = new List<string>();
                // Imports one file given by path, with the same overwrite prompt as the import
                // command.
                var fileName = Path.GetFileNameWithoutExtension(filePath);
                var imageResult = _workorderService.IsExistingImage(filePath);
                if (imageResult != null && imageResult.Item2)
                {
                    var failureMessage = string.Format(Application.Current.Resources["OVERRIDE_IMAGE"].ToString(), imageResult.Item1);
                    var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.YesNo, DialogResult.No);
                    dialogContext.ErrorCode = (int)WorkorderErrorCodes.OVERRIDE_IMAGE;
                    dialogContext.DialogTitle = Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                    if (new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog() != DialogResult.OK)
                    {
                        // A declined overwrite returns at once, without a refresh.
                        return;
                    }
                }

                try
                {
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        // The import runs on the thread pool, and the name is added through the
                        // dispatcher.
                        if (_workorderService.ImportImage(fileName, filePath))
                        {
                            TryInvokeActiveDispatcher(() =>
                            {
                                fileNames.Add(imageResult.Item1);
                            });
                        }
                    });
                }
                catch (DiagnosticException ex)
                {
                    var failureMessage = ex.ErrorDesc;
                    var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                    dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    dialogContext.ErrorCode = ex.ErrorCode;
                    dialogContext.DialogTitle = Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                    new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred exception while importing image.", _className, functionName, exception: ex), LogLevel.ERROR);
                }

                if (fileNames.Count > 0)
                {
                    ZenvivanDialogService zenvivanDialogService = new ZenvivanDialogService();
                    InformationDialogViewModel info = new InformationDialogViewModel("");
                    info.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                    info.Message = Application.Current.Resources["IMAGE_IMPORTED_SUCCESSFULLY"].ToString() + " " + String.Join(", ", fileNames);
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", info.Message ?? "");
                    zenvivanDialogService.CreateDialog(info).ShowDialog();
                }

                // The lists are reloaded after an import attempt.
                Refresh();
            }
            catch (DiagnosticException ex)
            {
                var failureMessage = ex.ErrorDesc;
                var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                dialogContext.ErrorCode = ex.ErrorCode;
                dialogContext.DialogTitle = Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred exception while importing image.", _className, functionName, exception: ex), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }

        public async void ImportExternalTemplate(string filePath)
        {
            const string functionName = nameof(ImportExternalTemplate);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INTERNALINFO))
            {
                var argumentList = new List<Argument>
                {
                    new Argument { Name = nameof(filePath), Value = filePath, Type = "string" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Entered ", _className, functionName, argumentList), LogLevel.INTERNALINFO);
            }
            try
            {
                var fileNames = new List<string>();
                var fileName = Path.GetFileNameWithoutExtension(filePath);

                // Imports one template file by path; an existing template needs confirmation
                // first.
                var templateResult = _workorderService.IsExistingTemplate(filePath);

                if (templateResult != null && templateResult.Item2)
                {
                    var failureMessage = string.Format(Application.Current.Resources["OVERRIDE_TEMPLATE"].ToString(), templateResult.Item1);
                    var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.YesNo, DialogResult.No);
                    dialogContext.ErrorCode = (int)WorkorderErrorCodes.OVERRIDE_TEMPLATE;
                    dialogContext.DialogTitle = Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                    if (new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog() != DialogResult.OK)
                    {
                        // A declined overwrite returns at once, without a refresh.
                        return;
                    }
                }

                try
                {
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        if (_workorderService.ImportTemplate(filePath))
                        {
                            TryInvokeActiveDispatcher(() =>
                            {
                                fileNames.Add(templateResult.Item1);
                            });
                        }
                    });
                }
                catch (DiagnosticException ex)
                {
                    var failureMessage = ex.ErrorDesc;
                    var dialogContext = new ZenvivanDialogContextViewModel(failureMessage, MessageType.Warning, ResultSelectionOptions.OkOnly, DialogResult.Cancel);
                    dialogContext.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    dialogContext.ErrorCode = ex.ErrorCode;
                    dialogContext.DialogTitle = Application.Current.Resources["IMPORT_FAILED_TITLE"].ToString();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", failureMessage, $"{dialogContext.ErrorCode}");
                    new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred exception while importing template", _className, functionName, exception: ex), LogLevel.ERROR);

                }

                if (fileNames.Count > 0)
                {
                    InformationDialogViewModel info = new InformationDialogViewModel("");
                    var zenvivanDialogService = new ZenvivanDialogService();
                    info.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                    info.Message = Application.Current.Resources["TEMPLATE_IMPORTED_SUCCESSFULLY"].ToString() + " " + String.Join(", ", fileNames);
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", info.Message ?? "");
                    zenvivanDialogService.CreateDialog(info).ShowDialog();
                }

                // The lists are reloaded after an import attempt.
                Refresh();
            }
            catch (DiagnosticException ex)
            {
                var failureMessage = ex.ErrorDesc;
                var dialogContext = new ErrorDialogViewModel("");
                var dialogService = new ZenvivanDialogService();
                dialogContext.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                dialogContext.Message = failureMessage;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log<string>("Workorder", dialogContext.Message);
                dialogService.CreateDialog(dialogContext).ShowDialog();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INTERNALINFO, "Exiting ", _className, functionName), LogLevel.INTERNALINFO);
        }
    }
}
