using System;
using EvsaNia.Views;
using EltaNia.Models;
using EltaNia.Services;
using EltaNia.Services.ECUCalibration;
using Applications.Core;
using System.Collections.Generic;
using BaseServices.Services.ECUCalibration.Models;
using CommServices.Services.VCIs;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Common.Models;
using global::Common;
using EvsaNia.Models;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Diagnostics;
using BaseServices.Models;
using EltaNia.Services.ECUCalibration.Models;
using BaseServices.Services.ECUCalibration;
using CommServices.Services.Comms;
using System.Windows.Threading;
using EvsaNia.Common;

namespace EvsaNia.ViewModels
{
    public class CalibrationSelectionPanelViewModel : SystemFeatureViewModel
    {
        #region Private Members
        /// <summary>
        /// Class name written into every debug and error log entry this view model produces, so
        /// entries from this panel can be told apart from those of other classes.
        /// </summary>
        private string _className = "CalibrationSelectionPanelViewModel";
        /// <summary>
        /// Turns true the first time the panel becomes selected and the calibration service has
        /// been read from the main window view model. Later selections skip that lookup; connection
        /// changes and finished reflashes refresh the service on their own.
        /// </summary>
        bool _isInitialized;
        /// <summary>
        /// Collapsed until ShowMessage makes it visible; CheckTextChanged collapses it again once
        /// the typed code differs from the last searched one.
        /// </summary>
        private Visibility _notificationPanelVisibility = Visibility.Collapsed;
        private Visibility _successMsgIconVisibility = Visibility.Collapsed;
        /// <summary>
        /// Button caption read from the application's resource dictionary when the object is built.
        /// The `as string` cast yields null when the key is absent or holds something other than a
        /// string.
        /// </summary>
        private string _findOnlineBtn = Application.Current.Resources["FIND_ONLINE"] as string;
        private string _labelErrorMessage = "";
        private string _labelHeader = Application.Current.Resources["LABEL_HEADER"] as string;
        /// <summary>
        /// Root "This PC" node rebuilt by every LoadLocalFiles call. Drive nodes are hung under it,
        /// and its Data is set to _calibrationRecords, so selecting the root lists the drives in
        /// the grid.
        /// </summary>
        CalibrationTreeNode _rootNode;
        /// <summary>
        /// Pattern of one or more ASCII letters or digits, exposed for binding through
        /// NameTextValidationValue. Nothing in this class tests text against it; SearchCalibration
        /// applies its own length rule instead.
        /// </summary>
        private string _nameTextValidationValue = @"^[a-zA-Z0-9]+$";
        /// <summary>
        /// Base code and revision of the last online hit, taken from AvailableRevisionCode split at
        /// dots: "ABC1234.05" gives "ABC1234" and "05". Both empty means there is no usable search
        /// result, which the save and install commands answer by asking the user to search first.
        /// </summary>
        private string _lastSearchedAndAvailableBaseSCMCode = string.Empty;
        private string _lastSearchedAndAvailableRevision = string.Empty;
        private bool _searchBtnEnable = true;
        /// <summary>
        /// Starting colours. ShowMessage replaces the label colour with orange for warnings and
        /// errors or green for success; the button brushes are only exposed for binding.
        /// </summary>
        private SolidColorBrush _searchBtnForeground = Brushes.White;
        private SolidColorBrush _labelErrorMessageForeGround = Brushes.White;
        private SolidColorBrush _saveBtnForeground = Brushes.Black;
        private SolidColorBrush _installBtnForeground = Brushes.Black;
        /// <summary>
        /// Aggregate of drive records. LoadLocalFiles replaces it after every load, copies the
        /// loaded production records into it, and assigns it as the root node's Data.
        /// </summary>
        private EltaNia.Services.CalibrationRecords _calibrationRecords;
        /// <summary>
        /// Flat list filled by PopulateTreeview: each time a child node is attached, its parent
        /// node is appended here, so a parent appears once per child. LoadLocalFiles unsubscribes
        /// and clears it, and SelectLocalCalibrationAndInstall searches it for drive nodes by
        /// header.
        /// </summary>
        private ObservableCollection<CalibrationTreeNode> _calibrationTreeViewNodes = new ObservableCollection<CalibrationTreeNode>();
        private CalibrationTreeNode _searchingDriveNode;
        /// <summary>
        /// Dialog service used for load failures and for a blocked TELMERIO install. It is taken
        /// from the service locator when one is registered, otherwise created here, so it is not
        /// null after construction.
        /// </summary>
        private ZenvivanDialogService _dialogService;
        /// <summary>
        /// Connection view model, or null when none is registered. Each connection-dependent check
        /// in this class tests it for null before use, and a null value is treated like having no
        /// connected item.
        /// </summary>
        private IConnectionViewModel _connectionViewModel;
        private Visibility _labelErrorMessageVisibility;

        /// <summary>
        /// Written as a field by the view switches and announced afterwards; true while the online
        /// search view is shown and false after a tree node is selected.
        /// </summary>
        private bool _findOnlineBtnIsChecked;

        /// <summary>
        /// Trimmed SCM code typed by the user. SearchCalibration and the download messages read
        /// this field directly rather than through the property.
        /// </summary>
        private string _textBoxSCMCode;
        /// <summary>
        /// Save and Install states are mostly written as fields by the search, download and
        /// text-change code and announced afterwards with NotifyPropertyChanged, so bound buttons
        /// update once per operation.
        /// </summary>
        private bool _saveBtnEnable;
        private bool _installBtnEnable;
        private ObservableCollection<CalibrationTreeNode> _calibrationTreeView;
        private DataTable _dataGridTable;
        /// <summary>
        /// Table bound to the grid. It is replaced rather than edited in place whenever a node,
        /// filter or error is shown; the model behind each row is found through _rowExtraInfoMap,
        /// not by row position.
        /// </summary>
        private DataTable _gridViewLocalCalFiles;
        private ObservableCollection<ContextMenuItem> _contextMenuItems;

        private DataRowView _selectedRow;
        /// <summary>
        /// CurrentView holds a localized view name and DisplayView the object presented; both are
        /// switched together by the SelectedNode setter and ExecuteFindOnlineCommand.
        /// </summary>
        private string _currentView;
        private object _displayView;
        private bool _isSendToSCMEnabled;
        /// <summary>
        /// Maps a row key from CreateKey (all cell texts joined by "_") to the model the row stands
        /// for. AddNodeDataToGridAsync resets it; two rows with identical cell texts share one key,
        /// and the later row's model replaces the earlier one.
        /// </summary>
        internal Dictionary<string, ICalSelectionDataOM> _rowExtraInfoMap;
        /// <summary>
        /// SCM code of the last search that returned a result. CheckTextChanged compares the text
        /// box against it to decide whether the shown result and button states still apply.
        /// </summary>
        private string _searchedText;
        /// <summary>
        /// Grid row index, where -1 stands for no row.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Model behind the current grid row or tree node. Context-menu actions, the compatibility
        /// check and the transfer all read it, each casting it to the concrete record type it
        /// needs.
        /// </summary>
        private ICalSelectionDataOM _selectedCalSelectionRecord;
        /// <summary>
        /// Both database services stay null until the ZenvivanSpeedEcuCalibrationService setter
        /// runs with a non-null service; code that uses them depends on that having happened.
        /// </summary>
        private IZenvivanCalPreferenceDBService _zenvivanCalPreferenceDBService;
        private ISpeedECUCalibrationLocalDBService _speedECUCalibrationLocalDBService;
        /// <summary>
        /// Set only through the ZenvivanSpeedEcuCalibrationService property, so the two database
        /// services above are resolved from whichever service was assigned last.
        /// </summary>
        private ZenvivanSpeedEcuCalibrationService _zenvivanSpeedEcuCalibrationService;
        /// <summary>
        /// Resolved just before each transfer by GetReflashUIViewModel, so it is null until the
        /// first install attempt reaches TransferCalibration.
        /// </summary>
        internal ReflashViewModel _reflashUIViewModel;
        private CalibrationMainWindowViewModel _calibrationMainWindowViewModel;
        private CalibrationTreeNode selectedNode;
        /// <summary>
        /// Raised by TransferCalibration right before the flash information is handed to the
        /// reflash view model, after extraction and the TELMERIO image rule have passed.
        /// </summary>
        public event EventHandler InstallButtonExecuted;
        /// <summary>
        /// Computed once, when the type is first used: the configured base directory combined with
        /// "CalibrationWorkspace" and "Production" through Path.Combine.
        /// </summary>
        public static readonly string CalWorkspaceRootDIR_SPEED = Path.Combine(ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>(string.Empty).BaseDir, "CalibrationWorkspace", "Production");
        /// <summary>
        /// Commands are created once in the constructor; the private setters keep bindings from
        /// replacing them afterwards.
        /// </summary>
        public ICommand FindOnlineCommand { get; private set; }

        public ICommand SearchBtnCommand { get; private set; }

        public ICommand SaveBtnCommand { get; private set; }

        public ICommand InstallBtnCommand { get; private set; }

        public ICommand RefreshCommand { get; private set; }
        public ICommand TreeViewKeyUpCommand { get; private set; }

        public ICommand GridViewLocalCalFiles_MouseClickCommand { get; private set; }
        public ICommand ContextMenuCommand { get; private set; }

        #endregion Private Members

        #region Cummons Properties

        /// <summary>
        /// gets or sets the label error message visibility
        /// </summary>
        public Visibility LabelErrorMessageVisibility
        {
            get => _labelErrorMessageVisibility;
            // The third argument of SetPropertyValue turns on change notification, as the named
            // argument in SelectedIndex shows; the setters in this class rely on it to update
            // their bindings.
            set => SetPropertyValue(ref _labelErrorMessageVisibility, value, true);
        }

        /// <summary>
        /// gets or sets the visibility of the notification panel
        /// </summary>
        public Visibility NotificationPanelVisibility
        {
            get => _notificationPanelVisibility;
            set => SetPropertyValue(ref _notificationPanelVisibility, value, true);
        }

        /// <summary>
        /// gets or sets the success message icon visibility
        /// </summary>
        public Visibility SuccessMsgIconVisibility
        {
            get => _successMsgIconVisibility;
            set => SetPropertyValue(ref _successMsgIconVisibility, value, true);
        }

        #endregion Cummons Properties

        /// <summary>
        /// gets or sets the find online button
        /// </summary>
        public string FindOnlineBtn
        {
            get => _findOnlineBtn;
            set => SetPropertyValue(ref _findOnlineBtn, value, true);
        }

        /// <summary>
        /// gets or sets the find online button is checked or not
        /// </summary>
        public bool FindOnlineBtnIsChecked
        {
            get => _findOnlineBtnIsChecked;
            set => SetPropertyValue(ref _findOnlineBtnIsChecked, value, true
                );
        }

        /// <summary>
        /// gets or sets the label error message
        /// </summary>
        public string LabelErrorMessage
        {
            get => _labelErrorMessage;
            set => SetPropertyValue(ref _labelErrorMessage, value, true);
        }

        /// <summary>
        /// gets or sets the label header
        /// </summary>
        public string LabelHeader
        {
            get => _labelHeader;
            set => SetPropertyValue(ref _labelHeader, value, true);
        }

        /// <summary>
        /// gets or sets the scm code
        /// </summary>
        public string TextBoxSCMCode
        {
            get => _textBoxSCMCode;
            set
            {
                // The comparison runs before trimming, so text that differs only by surrounding
                // spaces still gets through and is stored trimmed; a null value stays null because
                // of the null-conditional Trim.
                if (_textBoxSCMCode != value)
                {
                    value = value?.Trim();
                    SetPropertyValue(ref _textBoxSCMCode, value, true);
                    // Runs after every accepted change, so Save, Install and the message panels
                    // are re-checked against the last searched code as the user types.
                    CheckTextChanged();
                }
            }
        }

        public string NameTextValidationValue
        {
            get => _nameTextValidationValue;
            set => SetPropertyValue(ref _nameTextValidationValue, value, true);
        }
        /// <summary>
        /// gets or sets the save button enabled
        /// </summary>
        public bool SaveBtnEnable
        {
            get => _saveBtnEnable;
            set => SetPropertyValue(ref _saveBtnEnable, value, true);
        }

        /// <summary>
        /// gets or sets the install button enable
        /// </summary>
        public bool InstallBtnEnable
        {
            get => _installBtnEnable;
            set => SetPropertyValue(ref _installBtnEnable, value, true
                );
        }

        /// <summary>
        /// gets or sets the search button enable
        /// </summary>
        public bool SearchBtnEnable
        {
            get => _searchBtnEnable;
            set => SetPropertyValue(ref _searchBtnEnable, value, true);
        }

        /// <summary>
        /// gets or sets the search button foreground
        /// </summary>
        public SolidColorBrush SearchBtnForeground
        {
            get => _searchBtnForeground;
            set => SetPropertyValue(ref _searchBtnForeground, value, true);
        }

        /// <summary>
        /// gets or sets the label error message foreground
        /// </summary>
        public SolidColorBrush LabelErrorMessageForeGround
        {
            get => _labelErrorMessageForeGround;
            set => SetPropertyValue(ref _labelErrorMessageForeGround,
                          value, true);
        }

        /// <summary>
        /// gets or sets the save button foreground
        /// </summary>
        public SolidColorBrush SaveBtnForeground
        {
            get => _saveBtnForeground;
            set => SetPropertyValue(ref _saveBtnForeground, value, true
                );
        }

        /// <summary>
        /// gets or sets the install button foreground
        /// </summary>
        public SolidColorBrush InstallBtnForeground
        {
            get => _installBtnForeground;
            set => SetPropertyValue(ref _installBtnForeground, value, true
                );
        }

        /// <summary>
        /// gets or sets the calibration tree view
        /// </summary>
        public ObservableCollection<CalibrationTreeNode> CalibrationTreeView
        {
            get => _calibrationTreeView;
            set
            {
                if (_calibrationTreeView != value)
                {
                    SetPropertyValue(ref _calibrationTreeView, value, true);
                }
            }
        }

        /// <summary>
        /// Flat list of parent nodes built alongside the tree; see the backing field for how
        /// entries repeat.
        /// </summary>
        public ObservableCollection<CalibrationTreeNode> CalibrationTreeViewNodes
        {
            get => _calibrationTreeViewNodes;
            set => SetPropertyValue(ref _calibrationTreeViewNodes, value,
                    true);
        }
        
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                // Assigning any index other than -1, even an unchanged one, runs the same handler
                // as a grid click: the row's model becomes the selected record, the context menu
                // is rebuilt for its type and its item states are set.
                SetPropertyValue(ref _selectedIndex, value, notifyOnPropertyChange: true);
                if(_selectedIndex != -1)
                {
                    ExecuteGridViewLocalCalFiles_MouseClickCommand(_selectedIndex);
                }
               
            }
        }

        /// <summary>
        /// gets or sets the data grid table
        /// </summary>
        public DataTable DataGridTable
        {
            get => _dataGridTable;
            set => SetPropertyValue(ref _dataGridTable, value, true);
        }

        /// <summary>
        /// gets or sets the grid view local cal files
        /// </summary>
        public DataTable GridViewLocalCalFiles
        {
            get => _gridViewLocalCalFiles;
            set => SetPropertyValue(ref _gridViewLocalCalFiles, value, true);
        }

        /// <summary>
        /// gets or sets the context menu item
        /// </summary>
        public ObservableCollection<ContextMenuItem> ContextMenuItems
        {
            get => _contextMenuItems;
            set => SetPropertyValue(ref _contextMenuItems, value, true);
        }

        public DataRowView SelectedRow
        {
            get => _selectedRow;
            set => SetPropertyValue(ref _selectedRow, value, true);
        }

        /// <summary>
        /// gets or sets the current view
        /// </summary>
        public string CurrentView
        {
            get => _currentView;
            set => SetPropertyValue(ref _currentView, value, true);
        }

        /// <summary>
        /// gets or sets the display view
        /// </summary>
        public object DisplayView
        {
            get => _displayView;
            set
            {
                // Clearing the field first means the first SetPropertyValue sees a change from
                // null to the incoming object even when that same object is assigned again, so the
                // bound content is refreshed rather than skipped.
                _displayView = null;
                SetPropertyValue(ref _displayView, value, true);
                _displayView = value;
                SetPropertyValue(ref _displayView, value, true);
            }
        }

        /// <summary>
        /// gets or sets the is send scm enabled
        /// </summary>
        public bool IsSendToSCMEnabled
        {
            get => _isSendToSCMEnabled;
            // Only ContextMenu_Popup turns this on, for an available selection row while a
            // connected item exists; row clicks with -1, tree clicks, the online view and a null
            // selected record turn it off.
            private set => SetPropertyValue(ref _isSendToSCMEnabled, value, true);
        }

        /// <summary>
        /// gets or sets the selected cal selection record
        /// </summary>
        public ICalSelectionDataOM SelectedCalSelectionRecord
        {
            get => _selectedCalSelectionRecord;
            set
            {
                // Clearing the record also disables sending, but setting a record does not enable
                // it; that decision is left to ContextMenu_Popup.
                SetPropertyValue(ref _selectedCalSelectionRecord, value, true);
                if (_selectedCalSelectionRecord == null)
                {
                    IsSendToSCMEnabled = false;

                }
            }
        }

        internal ZenvivanSpeedEcuCalibrationService ZenvivanSpeedEcuCalibrationService
        {
            get => _zenvivanSpeedEcuCalibrationService;
            set
            {
                // A null service is stored as given, but the two database services keep whatever
                // they were resolved to before.
                _zenvivanSpeedEcuCalibrationService = value;
                if (value != null)
                {
                    // Both sub-services are looked up by fixed identifiers. The `as` casts leave a
                    // field null when the returned service does not implement the expected
                    // interface, and later calls on that field then fail.
                    _zenvivanCalPreferenceDBService = _zenvivanSpeedEcuCalibrationService.GetEcuCustomCalibrationService(new Guid("{05DCB1D5-505A-4D23-A189-C1EB3A30B924}")) as IZenvivanCalPreferenceDBService;
                    _speedECUCalibrationLocalDBService = _zenvivanSpeedEcuCalibrationService.GetEcuCustomCalibrationService(new Guid("{485D7859-D283-4FA8-A11A-220B68B19CC9}")) as ISpeedECUCalibrationLocalDBService;
                }
            }
        }
        /// <summary>
        /// Wires the panel to application services and commands. The connection handler is attached
        /// only when a connection view model is registered; the calibration service itself is not
        /// read here but on first selection or on a connection change.
        /// </summary>
        public CalibrationSelectionPanelViewModel()
        {
            string functionName = "CalibrationSelectionPanelViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                "Entered ", _className, functionName), LogLevel.Debug);
            IConnectionViewModel connViewModel;
            if (ApplicationContext.ServiceLocator.TryGetInstance(out connViewModel))
            {
                _connectionViewModel = connViewModel;
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectionChanged;
            }
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IDialogService dialogService))
            {
                _dialogService = (ZenvivanDialogService)dialogService;
            }
            else
            {
                _dialogService = new ZenvivanDialogService();
            }
           
            // Looked up once and reused by OnIsSelectedChanged, OnReflashFinished, the
            // error-mnemonic lookups and TransferCalibration for the run location conversion.
            _calibrationMainWindowViewModel = ApplicationContext.ServiceLocator.GetInstance<CalibrationMainWindowViewModel>(string.Empty);
            // An empty table gives the grid a non-null source before the first load replaces it.
            _gridViewLocalCalFiles = new DataTable();
            FindOnlineCommand = new RelayCommand(ExecuteFindOnlineCommand,
                CanExecute_FindOnlineCommand);
            SearchBtnCommand = new RelayCommand(ExecuteSearchBtnCommand,
                CanExecute_SearchBtnCommand);
            SaveBtnCommand = new RelayCommand(ExecuteSaveBtnCommand,
                CanExecute_SaveBtnCommand);
            InstallBtnCommand = new RelayCommand(ExecuteInstallBtnCommand,
                CanExecute_InstallBtnCommand);
            RefreshCommand = new RelayCommand(ExecuteRefreshCommand,
                CanExecute_RefreshCommand);
            NodeSelectedCommand = new RelayCommand(ExecuteOnNodeSelected);
            MouseRightButtonDownCommand = new RelayCommand(ExecuteMouseRightButtonDownCommand);
            MouseLeftButtonDownCommand = new RelayCommand(ExecuteMouseLeftButtonDownCommand);
            ContextMenuCommand = new RelayCommand(ExecuteContextMenuCommand);
            GridViewLocalCalFiles_MouseClickCommand = new RelayCommand(ExecuteGridViewLocalCalFiles_MouseClickCommand);
            TreeViewKeyUpCommand = new RelayCommand(ExecuteTreeViewKeyUpCommand);
            ((App)App.Instance).LanguageChangedEvent += Instance_LanguageChangedEvent;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                "Exiting ", _className, functionName), LogLevel.Debug);

        }

        /// <summary>
        /// Handles the application's language switch: the tree and grid are rebuilt so
        /// resource-based headers, placeholder texts and column names are read again in the new
        /// language.
        /// </summary>
        private void Instance_LanguageChangedEvent(object sender, EventArgs e)
        {
            string functionName = "Instance_LanguageChangedEvent";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = [new Argument { Name = "sender", Value = sender, Type = "object" },
                                                new Argument { Name = "e", Value = e, Type = "EventArgs" }];
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            // Not awaited: the reload starts here and anything after its first await finishes
            // after this handler returns. Passing false skips the busy indicator and leaves the
            // root unselected, so the current view is kept.
            LoadLocalFiles(false);
            // Clearing the code through the property runs CheckTextChanged, which hides a search
            // result that was worded in the previous language.
            TextBoxSCMCode = string.Empty;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                           "Exiting ", _className, functionName), LogLevel.Debug);
        }

        private void ConnectionViewModel_ConnectionChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            string functionName = nameof(ConnectionViewModel_ConnectionChanged);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                                                {
                                                    new Argument{ Name = "sender",
                                                        Value = sender, Type = "object" },
                                                        new Argument{ Name = "e",
                                                        Value = e, Type = "ConnectionStatusChangedEventArgs" }
                                                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            // The local variable shadows the field and fetches the main window view model from the
            // locator again on every connection change.
            CalibrationMainWindowViewModel _calibrationMainWindowViewModel = ApplicationContext.ServiceLocator.GetInstance<CalibrationMainWindowViewModel>(string.Empty);
            // Goes through the property setter so both database services are re-resolved from the
            // calibration service that is active after the connection change.
            ZenvivanSpeedEcuCalibrationService = (ZenvivanSpeedEcuCalibrationService)_calibrationMainWindowViewModel.EcuCalibrationService;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
               "Exiting ", _className, functionName), LogLevel.Debug);
           
        }

        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string functionName = nameof(OnIsSelectedChanged);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "currentIsSelectedValue",
                        Value = currentIsSelectedValue, Type = "bool" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                // Only the first selection resolves the service. If that lookup throws,
                // _isInitialized stays false and the next selection tries again; the exception is
                // logged by the catch below.
                if (!(this._isInitialized) && currentIsSelectedValue)
                {
                    ZenvivanSpeedEcuCalibrationService = _calibrationMainWindowViewModel.EcuCalibrationService as ZenvivanSpeedEcuCalibrationService;
                    _isInitialized = true;
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
              "Exception occurred ", _className, functionName, exception: e), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                          "Exiting ", _className, functionName), LogLevel.Debug);
        }
        private void ExecuteTreeViewKeyUpCommand(object obj)
        {
          
        }



        /// <summary>
        /// Rebuilds ContextMenuItems for the type of the given model. Items carry no command
        /// identity of their own: ExecuteContextMenuCommand and ContextMenu_Popup recognise them by
        /// comparing Header with the same resource strings used here, so a header key change has to
        /// be made in all three places.
        /// </summary>
        private void GetContextMenu(ICalSelectionDataOM? calSelectionDataOM)
        {
            string functionName = nameof(GetContextMenu);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "calSelectionDataOM",
                        Value = calSelectionDataOM, Type = "ICalSelectionDataOM" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            // A fresh empty collection is assigned first, so a null model or an unlisted type ends
            // with an empty menu rather than the previous one; the dispatcher Clear then acts on
            // that new collection.
            ContextMenuItems = new ObservableCollection<ContextMenuItem>();

            TryInvokeActiveDispatcher(() =>
            {
                ContextMenuItems.Clear();
            });
            if (calSelectionDataOM != null)
            {
                switch (calSelectionDataOM.Type)
                {
                    // Drive row: the checkable set-as-default-drive item and a refresh item.
                    case CalSelectionDataOMType.CalibrationRecord:
                        ContextMenuItems = new ObservableCollection<ContextMenuItem>
                    {
                        new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_3"] as string, MenuItemIsCheckable = true },
                        new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_4"] as string }
                    };
                        break;

                    // Tree levels above the selection table offer certificate selection only,
                    // which reloads the selection table of the related part number.
                    case CalSelectionDataOMType.CalibrationGroup:
                    case CalSelectionDataOMType.CalibrationDetails:
                    case CalSelectionDataOMType.CalibrationPartNumberDetails:
                        ContextMenuItems = new ObservableCollection<ContextMenuItem>
                    {
                        new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_8"] as string }
                    };
                        break;

                    case CalSelectionDataOMType.CalibrationSelectionRecordError:

                        // The filtered flag is true when the source table had rows that the active
                        // or available filters removed. Only then are the filter toggles and the
                        // other record actions offered, so the user can switch a filter off again.
                        bool isFilterApplied = (calSelectionDataOM as CalibrationSelectionRecordError).IsFilterApplied;
                        if (isFilterApplied)
                        {
                            ContextMenuItems = new ObservableCollection<ContextMenuItem>
                        {
                            new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_0"] as string },
                            new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_5"] as string },
                            new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_6"] as string, MenuItemIsCheckable = true },
                            new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_7"] as string, MenuItemIsCheckable = true },
                            new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_8"] as string },
                            new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_9"] as string }                          
                        };
                        }
                        else
                        {
                            ContextMenuItems = new ObservableCollection<ContextMenuItem>
                        {
                            new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_8"] as string }
                        };
                        }
                        break;

                    // Full menu for a real calibration row: send to SCM, replacement lookup, the
                    // two checkable filter toggles, certificate selection and history.
                    case CalSelectionDataOMType.CalibrationSelectionRecord:
                        ContextMenuItems = new ObservableCollection<ContextMenuItem>
                    {
                        new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_0"] as string },
                        new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_5"] as string },
                        new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_6"] as string, MenuItemIsCheckable = true },
                        new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_7"] as string, MenuItemIsCheckable = true },
                        new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_8"] as string },
                        new ContextMenuItem { Header = Application.Current.Resources["CAL_GRID_CONTEXT_MENU_9"] as string }
                    };
                        break;



                    default:
                        break;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName), LogLevel.Debug);
        }
        /// <summary>
        /// Runs the action of a clicked context-menu item, chosen by comparing its Header with
        /// localized resource strings. Each branch reads _selectedCalSelectionRecord or the
        /// selected grid row, which the preceding row click or right click set.
        /// </summary>
        private async void ExecuteContextMenuCommand(object obj)
        {
            string functionName = nameof(ExecuteContextMenuCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "obj", Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            if (obj is ContextMenuItem selectedItem)
            {
                // String == compares text by value, so a branch matches only when the header
                // equals the resource value exactly, including case.
                if (selectedItem.Header == (Application.Current.Resources["CAL_GRID_CONTEXT_MENU_0"] as string))
                {
                    // The menu item is passed as sender and isCompatibilityChecked stays false, so
                    // the transfer runs its own connection, USB, pre-programming, confirmation and
                    // compatibility checks.
                    await TransferSelectedCalibrationToSCM(obj);
                }
                else if (selectedItem.Header == Application.Current.Resources["CAL_GRID_CONTEXT_MENU_3"] as string)
                {
                    // When the selected record is not a drive record, the drive name is taken from
                    // the selected tree node's model instead; that second cast expects the node's
                    // model to be a drive record.
                    string driveName = (_selectedCalSelectionRecord as EltaNia.Services.CalibrationRecord)?.DriveName;
                    if (driveName == null)
                    {
                        SelectCalSelectionRecord(SelectedNode.Data);
                        driveName = (_selectedCalSelectionRecord as EltaNia.Services.CalibrationRecord).DriveName;
                    }


                    // Insert-or-update of the "DefaultDrive" preference, keyed by name.
                    // ContextMenu_Popup later compares the stored value with a drive's name to
                    // tick this item.
                    if (_zenvivanCalPreferenceDBService.HasCalPreferences("DefaultDrive"))
                    {
                        //Update Record
                        _zenvivanCalPreferenceDBService.UpdateCalPreference("DefaultDrive", driveName);

                    }
                    else
                    {
                        //Add Record
                        _zenvivanCalPreferenceDBService.AddCalPreferenceRecord(new Tuple<string, string>("DefaultDrive", driveName));
                    }
                    // nameof yields the plain member name, so these notifications are raised on
                    // this view model under the item's property names, not on the menu item
                    // itself.
                    NotifyPropertyChanged(nameof(selectedItem.MenuItemIsChecked));

                    NotifyPropertyChanged(nameof(selectedItem.MenuItemIsCheckable));
                    NotifyPropertyChanged("MenuItem");
                    NotifyPropertyChanged(nameof(GridViewLocalCalFiles));
                }

                // Context Menu->Refresh
                else if (selectedItem.Header == Application.Current.Resources["CAL_GRID_CONTEXT_MENU_4"] as string)
                {
                    //Clear existing Grid View data with any previous load.
                    TryInvokeActiveDispatcher(() =>
                    {
                        // Rows and columns are cleared first so the grid shows nothing stale while
                        // the reload with its busy indicator runs.
                        GridViewLocalCalFiles?.Rows.Clear();
                        GridViewLocalCalFiles?.Columns.Clear();
                    });
                    await LoadLocalFiles();
                }

                // Context Menu-> Get Replacement Calibration
                else if (selectedItem.Header == Application.Current.Resources["CAL_GRID_CONTEXT_MENU_5"] as string)
                {
                    // Only rows marked as replaced go further. The local database supplies the
                    // base code of the replacing calibration, and the first grid row whose first
                    // cell starts with it is offered: a base code "ABC1234" matches a row
                    // "ABC1234.03".
                    if ((GetExtraInfo(SelectedRow.Row) as EltaNia.Services.CalibrationSelectionTableRecord).IsCalibrationReplaced)
                    {
                        string CurrentSCMCode = (GetExtraInfo(SelectedRow.Row) as EltaNia.Services.CalibrationSelectionTableRecord).RecordItems["SCM_CODE"];
                        string previousBaseSCMCode = _speedECUCalibrationLocalDBService.GetReplacementCalibrationCode(GetExtraInfo(SelectedRow.Row) as EltaNia.Services.CalibrationSelectionTableRecord);
                        string dialogMessage = String.Empty;
                        int replacementIndex = -1;
                        // Only the first column is searched, by its name.
                        string scmColumnName = GridViewLocalCalFiles.Columns[0].ColumnName;
                        foreach (DataRow row in GridViewLocalCalFiles.Rows)
                        {
                            if (row[scmColumnName].ToString().ToString().StartsWith(previousBaseSCMCode))
                            {
                                dialogMessage = string.Format(Application.Current.Resources["REPLACEMENT_CAL_DLG_MSG"].ToString(), CurrentSCMCode, row[scmColumnName].ToString());
                                // Rows.IndexOf gives the row's position in the current table, the
                                // index form that SelectedIndex expects.
                                replacementIndex = GridViewLocalCalFiles.Rows.IndexOf(row);
                                break;
                            }
                        }

                        // Created with an empty message; title and message are filled in only when
                        // a matching row was found.
                        DecisionDialogViewModel contxt = new DecisionDialogViewModel("", DialogResult.None);
                        ZenvivanDialogService dialogService = new ZenvivanDialogService();

                        // A match sets the message and the index together, so either one still at
                        // its starting value means no replacement row is loaded in the grid.
                        if (dialogMessage != string.Empty && replacementIndex != -1)
                        {
                            //If there is a decision message then prompt the users to navigate to the replacement code
                            contxt.DialogTitle = Application.Current.Resources["REPLACEMENT_CAL_DLG_TITLE"].ToString();
                            contxt.Message = dialogMessage;
                            if (dialogService.CreateDialog(contxt).ShowDialog() == DialogResult.Yes)
                            {
                                // Through the setter, so the grid moves to the replacement row
                                // and it is selected as a click would select it.
                                SelectedIndex = replacementIndex;

                            }
                        }
                        else //Notify the error message that the replacement cal is not available in the Speed Import directory, or "Error while reading the directory"
                        {
                            // Shown when no loaded row starts with the replacement code; the same
                            // text is also written to the activity log under "Calibration".
                            dialogMessage = string.Format(Application.Current.Resources["ERROR_WHILE_READING_REP_CAL"].ToString(), CurrentSCMCode);
                            ErrorDialogViewModel context = new ErrorDialogViewModel("", MessageType.Information, DialogResult.None);
                            context.DialogTitle = Application.Current.Resources["IMPORT_CAL_FILE_DLG_TITLE"].ToString();
                            context.Message = dialogMessage;
                            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", dialogMessage);
                            dialogService.CreateDialog(context).ShowDialog();
                        }
                    }
                }


                // Context Menu-> segregate Active Calibration
                else if (selectedItem.Header == Application.Current.Resources["CAL_GRID_CONTEXT_MENU_6"] as string)
                {
                   
                    // bool.ToString gives "True" or "False", which LoadCalSelectionRecords and
                    // ContextMenu_Popup compare case-insensitively with "True".
                    string updatedValue = selectedItem.MenuItemIsChecked.ToString();
                    // Before fetching again , we need to clear the already loaded list
                    TryInvokeActiveDispatcher(() =>
                    {
                        GridViewLocalCalFiles?.Rows.Clear();
                        GridViewLocalCalFiles?.Columns.Clear();
                    });

                    // The preference is updated or inserted before the reload, because
                    // LoadCalSelectionRecords reads it back to decide which rows to skip.
                    if (_zenvivanCalPreferenceDBService.HasCalPreferences("ShowActiveCalibrationsOnly"))
                    {
                        _zenvivanCalPreferenceDBService.UpdateCalPreference("ShowActiveCalibrationsOnly", updatedValue);
                    }
                    else
                    {
                        _zenvivanCalPreferenceDBService.AddCalPreferenceRecord(new Tuple<string, string>("ShowActiveCalibrationsOnly", updatedValue));
                    }
                    // Rows are loaded only while at least one certificate is stored; with none, a
                    // single error row without the filtered flag takes their place.
                    List<string> selectedCertCodes = _zenvivanCalPreferenceDBService.GetSelectedCertifications();

                    if (selectedCertCodes != null && selectedCertCodes.Count > 0)
                    {
                        LoadCalSelectionRecords(GetCalibrationPartNumberDetails(_selectedCalSelectionRecord), selectedCertCodes);
                    }
                    else
                    {
                        // GetCalibrationPartNumberDetails turns the selected row's model into its
                        // part number through ParentTag, so the same part number's table is
                        // reloaded with the new filter.
                        AddCalSelectionErrorRecordToGrid(new ECUCalibrationError(20, -1), GetCalibrationPartNumberDetails(_selectedCalSelectionRecord), false);
                    }
                }


                // Context Menu-> segregate Compatible Calibration
                else if (selectedItem.Header == Application.Current.Resources["CAL_GRID_CONTEXT_MENU_7"] as string)
                {
                  
                    // Same flow as the active-only toggle, applied to the available-only
                    // preference.
                    string updatedValue = selectedItem.MenuItemIsChecked.ToString();
                    // Before fetching again , we need to clear the already loaded list
                    TryInvokeActiveDispatcher(() =>
                    {
                        GridViewLocalCalFiles?.Rows.Clear();
                        GridViewLocalCalFiles?.Columns.Clear();
                    });
                    if (_zenvivanCalPreferenceDBService.HasCalPreferences("ShowAvailableCalibrationsOnly"))
                    {
                        _zenvivanCalPreferenceDBService.UpdateCalPreference("ShowAvailableCalibrationsOnly", updatedValue);
                    }
                    else
                    {
                        _zenvivanCalPreferenceDBService.AddCalPreferenceRecord(new Tuple<string, string>("ShowAvailableCalibrationsOnly", updatedValue));
                    }
            
                    List<string> selectedCertCodes = _zenvivanCalPreferenceDBService.GetSelectedCertifications();

                    if (selectedCertCodes != null && selectedCertCodes.Count > 0)
                    {
                        LoadCalSelectionRecords(GetCalibrationPartNumberDetails(_selectedCalSelectionRecord), selectedCertCodes);
                    }
                    else
                    {
                        AddCalSelectionErrorRecordToGrid(new ECUCalibrationError(20, -1), GetCalibrationPartNumberDetails(_selectedCalSelectionRecord), false);

                    }
                    NotifyPropertyChanged(nameof(selectedItem.MenuItemIsChecked));
                }

                // Calibration Certificate Selection
                else if (selectedItem.Header == Application.Current.Resources["CAL_GRID_CONTEXT_MENU_8"] as string)
                {
                   

                    // Certificates are read before the dialog to pre-select them and read again
                    // afterwards, so the reload uses what the store holds once the dialog has
                    // closed.
                    List<string> selectedCertifications = _zenvivanCalPreferenceDBService.GetSelectedCertifications();

                    CalibrationCertificateSelectionDialogViewModel context = new CalibrationCertificateSelectionDialogViewModel(
                       GetCalibrationPartNumberDetails(_selectedCalSelectionRecord),
                       selectedCertifications, ZenvivanSpeedEcuCalibrationService);
                    // The dialog's content is loaded before the dialog is created and shown.
                    context.ExecuteCalibrationCertificateSelectionDialogLoadCommand();

                    ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                    CalibrationCertificateSelectionDialogContext calDialogContext = new CalibrationCertificateSelectionDialogContext(context);
                    var dialogResult = _dialogService.CreateDialog(calDialogContext).ShowDialog();

                    selectedCertifications = _zenvivanCalPreferenceDBService.GetSelectedCertifications();

                    // Loads the table when the user confirmed with OK or when certificates are
                    // stored anyway; a dismissed dialog with nothing stored leaves the single
                    // error row.
                    if ((dialogResult == DialogResult.OK) ||
                        (selectedCertifications != null && selectedCertifications.Count > 0))
                    {
                        LoadCalSelectionRecords(GetCalibrationPartNumberDetails(_selectedCalSelectionRecord), selectedCertifications);
                        
                    }
                    else
                    {
                        AddCalSelectionErrorRecordToGrid(new ECUCalibrationError(20, -1), GetCalibrationPartNumberDetails(_selectedCalSelectionRecord), false);
                    }
                }

                else if (selectedItem.Header == Application.Current.Resources["CAL_GRID_CONTEXT_MENU_9"] as string)
                {
                    // Modal history dialog owned by the main window. The selected record has to be
                    // a selection-table row, since its SCM_CODE item is read directly for the
                    // dialog.
                    CalibrationHistoryDialogView _calibrationHistoryDialogView = new CalibrationHistoryDialogView();
                    _calibrationHistoryDialogView.Owner = Application.Current.MainWindow;
                    CalibrationHistoryDialogViewModel context = new CalibrationHistoryDialogViewModel(
                     GetCalibrationPartNumberDetails(_selectedCalSelectionRecord),
                     (_selectedCalSelectionRecord as EltaNia.Services.CalibrationSelectionTableRecord).RecordItems["SCM_CODE"], ZenvivanSpeedEcuCalibrationService);

                    _calibrationHistoryDialogView.DataContext = context;
                    _calibrationHistoryDialogView.ShowDialog();
                }

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
           "Exiting ", _className, functionName), LogLevel.Debug);
        }

        /// <summary>
        /// Handles a grid row click with the row index boxed in obj. A valid index selects the
        /// row's model, rebuilds the context menu for its type and sets the item states; -1 empties
        /// the menu and disables sending; null only disables sending.
        /// </summary>
        private void ExecuteGridViewLocalCalFiles_MouseClickCommand(object obj)
        {
            string functionName = "ExecuteGridViewLocalCalFiles_MouseClickCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "obj", Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            if (obj != null)
            {
                int selectedRowIndex = (int)obj;
                if (selectedRowIndex != -1)
                {
                    // GetExtraInfo finds the model by the row's cell texts; an unmapped row yields
                    // null, which disables sending through the SelectedCalSelectionRecord setter
                    // and leaves an empty menu.
                    SelectCalSelectionRecord(GetExtraInfo(_gridViewLocalCalFiles.Rows[selectedRowIndex]) as ICalSelectionDataOM);
                    GetContextMenu(_selectedCalSelectionRecord);
                    ContextMenu_Popup(selectedRowIndex);
                }

                else
                {
                    // Writing the field skips the setter's notification; the NotifyPropertyChanged
                    // after this block covers both branches.
                    _contextMenuItems = null;
                    IsSendToSCMEnabled = false;
                }
                NotifyPropertyChanged(nameof(ContextMenuItems));

            }
            else
            {
                IsSendToSCMEnabled = false;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName), LogLevel.Debug);

        }

        private bool CanExecute_RefreshCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// The returned task is not awaited; the reload shows and closes its own busy indicator.
        /// </summary>
        private void ExecuteRefreshCommand(object obj)
        {
            LoadLocalFiles();
        }

        private bool CanExecute_SearchBtnCommand(object obj)
        {
            // Search stays disabled while the text box is null or empty; SearchCalibration applies
            // the stricter minimum-length rule.
            return !(string.IsNullOrEmpty(_textBoxSCMCode));
        }
        private async void ExecuteSearchBtnCommand(object obj)
        {
            string functionName = "ExecuteSearchBtnCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "obj", Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }

            // Fields are written directly and announced after the search, so the bound controls
            // update once with the final state; SearchCalibration may set the same fields again
            // before that.
            _labelErrorMessageVisibility = Visibility.Collapsed;
            _lastSearchedAndAvailableBaseSCMCode = string.Empty;
            _lastSearchedAndAvailableRevision = string.Empty;
            _saveBtnEnable = false;
            _installBtnEnable = false;
            await SearchCalibration();
            NotifyPropertyChanged(nameof(LabelErrorMessageVisibility));
            NotifyPropertyChanged(nameof(SaveBtnEnable));
            NotifyPropertyChanged(nameof(InstallBtnEnable));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                          "Exiting ", _className, functionName), LogLevel.Debug);
        }

        private bool CanExecute_SaveBtnCommand(object obj)
        {
            return true;
        }
        private async void ExecuteSaveBtnCommand(object obj)
        {
            // The returned flag is discarded; DownloadAndSaveCalFile shows its own success or
            // error message.
            await DownloadAndSaveCalFile();

        }
        private bool CanExecute_InstallBtnCommand(object obj)
        {
            return true;
        }
        private bool CanExecute_FindOnlineCommand(object obj)
        {
            return true;
        }
        /// <summary>
        /// Switches the panel to the online search view and clears every tree selection, so no node
        /// appears selected while that view is shown.
        /// </summary>
        private void ExecuteFindOnlineCommand(object obj)
        {
            string functionName = "ExecuteFindOnlineCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "obj", Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }


            _currentView = Application.Current.Resources["FIND_ONLINE"] as string;
            // Setting the view to null and announcing it, then back to this, makes the content
            // presenter rebuild even though the same object returns.
            _displayView = null;
            NotifyPropertyChanged(nameof(DisplayView));
            _displayView = this;
            // Field write; the notification is raised at the end together with the others.
            _findOnlineBtnIsChecked = true;
            // Sending is turned off on leaving the grid view.
            IsSendToSCMEnabled = false;
            if (CalibrationTreeView != null)
            {
                foreach (CalibrationTreeNode node in CalibrationTreeView)
                {
                    if (node != null)
                    {
                        if (node.IsSelected)
                        {
                            node.IsSelected = false;
                        }
                        DeselectAllChildren(node);
                    }
                }
            }

            NotifyPropertyChanged(nameof(CalibrationTreeView));
            NotifyPropertyChanged(nameof(DisplayView));
            NotifyPropertyChanged(nameof(CurrentView));
            NotifyPropertyChanged(nameof(FindOnlineBtnIsChecked));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                          "Exiting ", _className, functionName), LogLevel.Debug);
        }

        /// <summary>
        /// Depth-first clear of IsSelected on a node and all its descendants; the children are
        /// iterated through a copied list, and a node without a child collection ends the branch.
        /// </summary>
        private void DeselectAllChildren(CalibrationTreeNode node)
        {
            node.IsSelected = false;
            ObservableCollection<CalibrationTreeNode> children = node.Children;
            if (children is null) { return; }
            children.ToList().ForEach(childNode => DeselectAllChildren(childNode));

        }

        /// <summary>
        /// Hides earlier search results once the typed code no longer equals the last searched
        /// code: Save and Install are disabled and both message areas collapse. Typing the searched
        /// code back does not restore them, since nothing here sets them again; the notifications
        /// are raised in either case.
        /// </summary>
        private void CheckTextChanged()
        {
            string functionName = "CheckTextChanged";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                          "Exiting ", _className, functionName), LogLevel.Debug);
            if (_textBoxSCMCode != _searchedText)
            {
                _saveBtnEnable = false;
                _installBtnEnable = false;
                _labelErrorMessageVisibility = Visibility.Collapsed;
                _notificationPanelVisibility = Visibility.Collapsed;
            }
            NotifyPropertyChanged(nameof(SaveBtnEnable));
            NotifyPropertyChanged(nameof(InstallBtnEnable));
            NotifyPropertyChanged(nameof(LabelErrorMessage));
            NotifyPropertyChanged(nameof(LabelErrorMessageVisibility));
            NotifyPropertyChanged(nameof(NotificationPanelVisibility));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                          "Exiting ", _className, functionName), LogLevel.Debug);

        }
        /// <summary>
        /// Rebuilds the This PC tree from the production records in the local database. It
        /// optionally clears the code and shows the busy indicator, empties the grid and tree,
        /// builds a fresh root, fills it with PopulateTreeview, then attaches the root to the tree.
        /// A failure shows an error dialog, but the root is still attached afterwards with whatever
        /// records were loaded.
        /// </summary>
        public async Task LoadLocalFiles(bool showDelayIndicator = true)
        {
            string functionName = nameof(LoadLocalFiles);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "showDelayIndicator", Value = showDelayIndicator, Type = "bool" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            // Stays null when the local database service is not set yet or the load throws; the
            // code after the try checks for that before copying records.
            List<ICalSelectionDataOM> productionCalibrationRecords = null;
            try
            {
                // Only the visible load clears the code and shows the indicator; quiet reloads
                // leave the search panel as it is.
                if (showDelayIndicator)
                {
                    TryInvokeActiveDispatcher(() =>
                   {
                       // Clearing the code goes through the property, so earlier search messages
                       // are hidden as well.
                       TextBoxSCMCode = string.Empty;
                       ShowDelayIndicator(Application.Current.Resources["SYSTEM_MSG"].ToString(),
                           Application.Current.Resources["LOADLOCALCALS"].ToString());
                   });
                }

                // A new collection is assigned first, so the Clear below acts on this empty one;
                // the previous tree content is dropped by the replacement itself.
                CalibrationTreeView = new ObservableCollection<CalibrationTreeNode>();
                TryInvokeActiveDispatcher(() =>
                {

                    if (GridViewLocalCalFiles != null)
                    {
                        GridViewLocalCalFiles.Rows.Clear();
                        GridViewLocalCalFiles.Columns.Clear();
                        GridViewLocalCalFiles.Clear();
                    }

                    if (CalibrationTreeView != null)
                    {
                        CalibrationTreeView.Clear();
                    }

                    if (CalibrationTreeViewNodes != null)
                    {

                        // Expansion handlers are detached before the nodes are dropped, so an old
                        // node cannot call OnNodeExpanded after the reload.
                        foreach (CalibrationTreeNode node in CalibrationTreeViewNodes)
                        {
                            UnSubscribeNodeCallbacks(node);
                        }
                        CalibrationTreeViewNodes.Clear();
                    }


                });
                _rootNode = new CalibrationTreeNode()
                {
                    Header = Application.Current.Resources["THIS_PC"] as string,
                    Tag = new List<EltaNia.Services.ICalSelectionDataOM>()
                };
                // Without a database service the record list stays null and the root gets the
                // no-calibrations placeholder.
                if (_speedECUCalibrationLocalDBService != null)
                {
                    productionCalibrationRecords =
                        await _speedECUCalibrationLocalDBService.LoadProductionCalibrations();
                }
                // With no records the root gets one placeholder node whose Data is null; the
                // click, expand and right-click handlers ignore nodes without Data.
                if (productionCalibrationRecords != null && productionCalibrationRecords.Count > 0)
                {
                    foreach (ICalSelectionDataOM selectionRecords in productionCalibrationRecords)
                    {
                        PopulateTreeview(selectionRecords, _rootNode);
                    }

                }
                else
                {
                    _rootNode.Children.Add(
                        new CalibrationTreeNode(
                            Application.Current.Resources["NO_CALIBRATIONS_FOUND"].ToString(),
                            null
                            ));

                }
                TryInvokeActiveDispatcher(() =>
                {

                    CloseDelayIndicator();
                });
            }
            catch (Exception ex)
            {
                // Any exception from the load ends up here, including the one PopulateTreeview
                // throws for an unknown model type; the message is shown, written to the activity
                // log with its error code and logged.
                var message = Application.Current.Resources["CALIBRATIONS_NOT_FOUND"].ToString();
                var context = new ZenvivanDialogContextViewModel(message, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                context.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                context.ErrorCode = (int)ZenvivanCalibrationErrorCodes.CALIBRATIONS_NOT_FOUND;
                context.DialogTitle = Application.Current.Resources["CALIBRATIONS_NOT_FOUND_TITLE"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", message, $"{context.ErrorCode}");
                _dialogService.CreateDialog(context).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
              "Exception occurred ", _className, functionName, exception: ex), LogLevel.Error);

            }
            // Rebuilt outside the try, so even after a failure the root gets a record list,
            // possibly empty, as its Data.
            _calibrationRecords = new EltaNia.Services.CalibrationRecords();

            // Records are copied only when the load returned a list.
            if (productionCalibrationRecords != null)
            {
                _calibrationRecords.CalibrationRecordList.AddRange(productionCalibrationRecords);
            }

            TryInvokeActiveDispatcher(() =>
            {
                // Root Data makes the grid list the drives when the root is clicked;
                // SubscribeNodeCallbacks lets expanding the root fill the grid in the same way.
                _rootNode.Data = _calibrationRecords;
                SubscribeNodeCallbacks(_rootNode);
                CalibrationTreeView.Add(_rootNode);
                // Only a visible load selects the root, which also switches the panel to the This
                // PC view through the SelectedNode setter; quiet reloads leave the current
                // selection and view alone.
                if (showDelayIndicator)
                {
                    SelectedNode = _rootNode;
                }
            });

            NotifyPropertyChanged(nameof(GridViewLocalCalFiles));
            // Closing is repeated after the try so the indicator also closes when the try threw
            // before reaching its own close call.
            TryInvokeActiveDispatcher(() =>
            {
                CloseDelayIndicator();
            });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                          "Exiting ", _className, functionName), LogLevel.Debug);
        }
        private async Task LoadNetworkDrives()
        {
            string functionName = nameof(LoadNetworkDrives);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Entered ", _className, functionName), LogLevel.Debug);
            if (_rootNode.IsLoading || _rootNode.IsLoaded)
            {
                return;
            }

            TryInvokeActiveDispatcher(() =>
            {
                _rootNode.IsLoading = true;
            });
           
            try
            {
                await _speedECUCalibrationLocalDBService.LoadNetworkDrives(OnDriveScanStarted,
                                                                       OnDriveProcessed);

                TryInvokeActiveDispatcher(() =>
                 {
                     if (_calibrationRecords.CalibrationRecordList.Count > 0)
                     {
                         _rootNode.Data = _calibrationRecords;
                     }
                 });
                NotifyPropertyChanged(nameof(GridViewLocalCalFiles));
            }
            catch (Exception ex)
            {
                var message = Application.Current.Resources["CALIBRATIONS_NOT_FOUND"].ToString();
                var context = new ZenvivanDialogContextViewModel(message, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                context.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                context.ErrorCode = (int)ZenvivanCalibrationErrorCodes.CALIBRATIONS_NOT_FOUND;
                context.DialogTitle = Application.Current.Resources["CALIBRATIONS_NOT_FOUND_TITLE"].ToString();
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", message, $"{context.ErrorCode}");
                _dialogService.CreateDialog(context).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
              "Exception occurred ", _className, functionName, exception: ex), LogLevel.Error);
            }
            finally
            {
                TryInvokeActiveDispatcher(() =>
                {
                    _rootNode.IsLoading = false;
                    _rootNode.IsLoaded = true;
                });
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName), LogLevel.Debug);
        }
        private void OnDriveScanStarted()
        {
            TryInvokeActiveDispatcher(() =>
            {
                if (_searchingDriveNode != null)
                    _rootNode.Children.Remove(_searchingDriveNode);

                _searchingDriveNode = new PlaceholderCalibrationTreeNode(Application.Current.Resources["LOADING_DRIVE"].ToString(),
                                                            null) { IsLoading = true };
                _rootNode.Children.Add(_searchingDriveNode);
            });

        }
        private void OnDriveProcessed(EltaNia.Services.CalibrationRecord? calibrationRecord)
        {
            TryInvokeActiveDispatcher(() =>
            {
                if (_searchingDriveNode != null)
                    _rootNode.Children.Remove(_searchingDriveNode);


                _searchingDriveNode = null;
                if (calibrationRecord != null)
                {
                    _calibrationRecords.CalibrationRecordList.Add(calibrationRecord);

                    var driveNode = new CalibrationTreeNode(
                        calibrationRecord.DriveName, calibrationRecord);
                    driveNode.Children.Add(new PlaceholderCalibrationTreeNode(string.Empty, null)
                    { });
                    _rootNode.Children.Add(driveNode);
                    SubscribeNodeCallbacks(driveNode);
                }
            });
        }

        private async Task LoadDriveCalibrationData(EltaNia.Services.CalibrationRecord calibrationRecord)
        {
            string functionName = nameof(LoadDriveCalibrationData);
             if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "calibrationRecord", Value = calibrationRecord, Type = "CalibrationRecord" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            var driveNode = _rootNode.Children.FirstOrDefault(n =>
                                                         n.Header == calibrationRecord.DriveName);

            CalibrationTreeNode? loadingNode = null;
            DriveInfo? drive = DriveInfo.GetDrives().FirstOrDefault(d => calibrationRecord.DriveName.Contains(d.RootDirectory.Name));

            if(drive == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                 "Exiting drive is null", _className, functionName), LogLevel.Error); 

                return;
            }                                            
           

            if (driveNode.IsLoading || driveNode.IsLoaded)
            {
                return;
            }

            TryInvokeActiveDispatcher(() =>
            {
                driveNode.IsLoading = true;
                loadingNode = new PlaceholderCalibrationTreeNode(Application.Current.Resources["LOADING_CALIBRATIONS"].ToString(), null) { IsLoading = true };
                if (driveNode != null)
                {
                    driveNode.Children.Clear();
                    driveNode.Children.Add(loadingNode);
                }
            });

            try
            {
                TryInvokeActiveDispatcher(() =>
                {
                    calibrationRecord.CalibrationReleases.Clear();
                });

                await _speedECUCalibrationLocalDBService.LoadCalibrationDataForDrive(calibrationRecord, drive);

                if (driveNode != null)
                {
                    TryInvokeActiveDispatcher(() =>
                    {
                        driveNode.Children.Clear();
                        foreach (ICalSelectionDataOM model in calibrationRecord.CalibrationReleases)
                        {
                            PopulateTreeview(model, driveNode);
                        }
                    });

                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
              "Exception occurred while loading drive calibration data for " + drive?.Name + ex.Message, _className, functionName, exception: ex), LogLevel.Error);
            }
            finally
            {
                TryInvokeActiveDispatcher(() =>
                {
                    if (driveNode != null)
                    {
                        driveNode.IsLoading = false;
                        driveNode.IsLoaded = true;
                    }

                    if (loadingNode != null)
                    {
                        driveNode.Children.Remove(loadingNode);
                    }
                });

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                          "Exiting ", _className, functionName), LogLevel.Debug);

        }

        /// <summary>
        /// Routes through the property so that a null model also disables sending.
        /// </summary>
        internal void SelectCalSelectionRecord(ICalSelectionDataOM calSelectionDataOM)
        {
            string functionName = nameof(SelectCalSelectionRecord);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "calSelectionDataOM", Value = calSelectionDataOM, Type = "ICalSelectionDataOM" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            SelectedCalSelectionRecord = calSelectionDataOM;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                          "Exiting ", _className, functionName), LogLevel.Debug);
        }
        /// <summary>
        /// Installs a calibration already present on disk. The tree is reloaded, the drive node
        /// named in the availability result is located, and among its part number nodes those whose
        /// folder matches the file's directory and whose table lists the exact code and revision
        /// are tried in turn. Connection and confirmation are checked once; each candidate row then
        /// gets a compatibility check, and the first that passes is transferred without repeating
        /// those checks.
        /// </summary>
        public async Task SelectLocalCalibrationAndInstall(object sender,
             ZenvivanLocalCalAvailabilityCheckResultDataOM? localCalibrationAvailabilityResult)
        {
            string functionName = nameof(SelectLocalCalibrationAndInstall);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "sender", Value = sender, Type = "object" },
                    new Argument{ Name = "localCalibrationAvailabilityResult",
                        Value = localCalibrationAvailabilityResult,
                            Type = "ZenvivanCalibrationUpdateCheckResultDataOM" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            try
            {
                // Awaited so the tree and CalibrationTreeViewNodes are rebuilt before they are
                // searched.
                await LoadLocalFiles();

                var tempCalibrationTreeView = this.CalibrationTreeViewNodes;
                bool canProceed = false;
                bool canProceedChecked = false;
                int driveNodeCount = 0;
                // Drive nodes are matched by header text. A drive node is listed once per release
                // attached under it, so the same node can appear more than once; a drive with no
                // releases is not listed.
                List<CalibrationTreeNode> filteredDriveNodes = tempCalibrationTreeView
                                                                .Where(node => node.Header
                                                                .Equals(localCalibrationAvailabilityResult.DriveName)).ToList();
                foreach (var driveNode in filteredDriveNodes)
                {
                    // Worked example: AvailableAtPath "D:\cal\P1\ABC1234.bin" with FileRevision
                    // "05" gives partSCMCode "ABC1234" (the last path segment up to its first
                    // dot), calibrationFullPath "D:\cal\P1" and fullSCMCode "ABC1234.05".
                    string partSCMCode = localCalibrationAvailabilityResult.AvailableAtPath.Split('\\').Last().Split('.')[0];
                    int slashIndex = localCalibrationAvailabilityResult.AvailableAtPath.LastIndexOf("\\");
                    string calibrationFullPath = localCalibrationAvailabilityResult.AvailableAtPath.Substring(0, slashIndex);
                    string fullSCMCode = partSCMCode + "." + localCalibrationAvailabilityResult.FileRevision;
                    driveNodeCount++;
                    //Get all the part numbers, that matches the path.Some SCM code may have multiple part numbers.
                    //If there is no column, compatibility check does not work.

                    bool isCalibrationTransferred = false;
                    // Exact, case-sensitive match of each part number's CalibrationFolderPath
                    // against the file's directory, searched through every level below the drive
                    // node.
                    List<CalibrationTreeNode> matchingChildNodes = FindMatchingPartNumberNodes(driveNode, calibrationFullPath);
                    // Each candidate is loaded into the grid to see whether its table contains
                    // fullSCMCode; the grid ends up showing the last candidate examined.
                    List<CalibrationTreeNode> filteredNodes = await GetFilteredNodes(matchingChildNodes, fullSCMCode);
                    
                    int filteredNodeCount = 0;
                    foreach (CalibrationTreeNode? partNumberNode in filteredNodes)
                    {
                        filteredNodeCount++;
                        // Each kept node is shown again, because GetFilteredNodes left the grid on
                        // whichever node it examined last.
                        TryInvokeActiveDispatcher(() =>
                        {
                            GridViewLocalCalFiles.Rows.Clear();
                            GridViewLocalCalFiles.Columns.Clear();
                            SelectedNode = partNumberNode;
                        });

                        // Fills the grid; for a part number this loads the selection table using
                        // the stored certificates and filter preferences.
                        await AddNodeDataToGridAsync(partNumberNode, partNumberNode.Data);


                        bool isFetchedCalMatched = false;
                        if (GridViewLocalCalFiles.Rows[0] != null)
                        {
                            // The first row tells a real selection table apart from the single
                            // error row shown when nothing could be loaded.
                            if (GetExtraInfo(GridViewLocalCalFiles.Rows[0]) is ICalSelectionDataOM { Type: CalSelectionDataOMType.CalibrationSelectionRecord })
                            {
                                //Select matching row(if matches , need to break)
                                foreach (DataRow rw in GridViewLocalCalFiles.Rows)
                                {
                                    // First cell compared with the full code, such as
                                    // "ABC1234.05"; the row's model becomes the selected record
                                    // that the checks below read.
                                    if (rw[0].ToString() == fullSCMCode)
                                    {
                                        SelectCalSelectionRecord(GetExtraInfo(rw) as ICalSelectionDataOM);

                                        //Check for compatibility and call Transfer method
                                        //If compatiblility check fails for last selected SCM Code, show/ask for Confirmation Dialog (MessageResult = MessageResult.ErrorContinue)
                                        
                                        bool IsLastNode = ((filteredNodeCount == filteredNodes.Count) && (driveNodeCount == filteredDriveNodes.Count));
                                        // Connection, USB, pre-programming and confirmation are
                                        // checked once per call, on the first matching row; a
                                        // refusal breaks out of the row, node and drive loops.
                                        if (!canProceedChecked)
                                        {
                                            canProceed = CanProceedForCalibrationTransfer();
                                            canProceedChecked = true;
                                        }
                                        if (!canProceed)
                                            break;
                                        // IsLastNode is true only for the last candidate on the
                                        // last drive. Earlier candidates fail compatibility
                                        // without a dialog and the loop moves on; only the last
                                        // one shows the failure dialog that can let the user
                                        // continue.
                                        if (IsCompatibleCalibration(IsLastNode))
                                        {
                                            isFetchedCalMatched = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        //Install the cal , if only compatibility returns true. If fails, next iteration continues
                        if (isFetchedCalMatched && canProceed)
                        {
                            // Passing true skips the gates inside
                            // TransferSelectedCalibrationToSCM, as they already ran above.
                            await TransferSelectedCalibrationToSCM(sender, true);
                            isCalibrationTransferred = true;
                            break;
                        }
                        if (!canProceed)
                        {
                            break;
                        }

                    }

                    // Leaves the drive loop after a transfer or a refusal; otherwise the next
                    // matching drive node is tried.
                    if (isCalibrationTransferred || !canProceed)
                        break;
                }

            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                    "Exception occurred Error in SelectLocalCalibrationAndInstall(). Error:" + e.Message,
                    _className, functionName, exception: e), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                     "Exiting ", _className, functionName), LogLevel.Debug);
        }

        /// <summary>
        /// Get Filtered nodes which contains the fulll SCM codes
        /// </summary>
        /// <param name="calibrationTreeNodes"> Nodes which contains the SCM code base + partial SCM code</param>
        /// <param name="scmCode">Full SCM code</param>
        /// <returns></returns>
        private async Task<List<CalibrationTreeNode>> GetFilteredNodes(List<CalibrationTreeNode> calibrationTreeNodes, string scmCode)
        {
            // Each node becomes the SelectedNode and is loaded into the grid; it is kept when some
            // row's first cell equals scmCode, once per such row. The SelectedNode setter also
            // switches the panel view for every node examined.
            List<CalibrationTreeNode> filteredNodes = new List<CalibrationTreeNode>();
            foreach (CalibrationTreeNode partNumberNode in calibrationTreeNodes)
            {
                TryInvokeActiveDispatcher(() =>
                {
                    GridViewLocalCalFiles.Rows.Clear();
                    GridViewLocalCalFiles.Columns.Clear();

                });
                SelectedNode = partNumberNode;
                //Add the Cal Selection Data to Grid by taking the CalDataOM type and build the grid
                await AddNodeDataToGridAsync(partNumberNode, partNumberNode.Data);
                if (GridViewLocalCalFiles.Rows[0] != null)
                {

                    {
                        if (GetExtraInfo(GridViewLocalCalFiles.Rows[0]) is ICalSelectionDataOM { Type: CalSelectionDataOMType.CalibrationSelectionRecord })
                        {
                            //Select matching row(if matches , need to break)
                            foreach (DataRow row in GridViewLocalCalFiles.Rows)
                            {
                                if (row[0].ToString() == scmCode)
                                {
                                   // selectedNode is the backing field just set through
                                   // SelectedNode, i.e. the node loaded in this iteration.
                                   filteredNodes.Add(selectedNode as CalibrationTreeNode);
                                }
                            }
                        }
                    }
                }
            }
            return filteredNodes;
        }

        // Check for compatibility
        //If compatiblility check fails for last selected SCM Code, show/ask for Confirmation Dialog (MessageResult = MessageResult.ErrorContinue)
        private bool IsCompatibleCalibration(bool isLastNode)
        {
            string functionName = "IsCompatibleCalibration";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "isLastNode", Value = isLastNode, Type = "bool" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            // Result starts false. It turns true on a passing check, or on a failing one only when
            // the user chooses Yes on the last candidate. Any exception, including a failed cast
            // of the record or of the check result, leaves it false.
            bool result = false;
            try
            {
                string hwPNKey = "HardwarePartNumber";
                string swPNKey = "SoftwarePartNumber";
                // Requires a selection-table record whose ParentTag is its part number details.
                var calSelectionTableRecord = _selectedCalSelectionRecord as EltaNia.Services.CalibrationSelectionTableRecord;
                CalibrationPartNumberDetails partNumberDetails = calSelectionTableRecord.ParentTag as global::EltaNia.Services.CalibrationPartNumberDetails;
                // Parameters sent to the check: the software part number when the row has one, the
                // hardware part number, ProductID, folder path, and the SCM code before its first
                // dot, so "ABC1234.05" becomes "ABC1234".
                var calibrationParameters = new Dictionary<string, string>();
                // Software part number
                if (calSelectionTableRecord.RecordItems.ContainsKey(swPNKey))
                    calibrationParameters.Add(swPNKey, calSelectionTableRecord.RecordItems[swPNKey].Trim());

                // Hardware part number
                calibrationParameters.Add(hwPNKey, partNumberDetails.PartNumber.Trim());

                // ProductID
                calibrationParameters.Add("ProductID", partNumberDetails.ProductID);

                // Calibration Folder Path
                calibrationParameters.Add("CalibrationPath", partNumberDetails.CalibrationFolderPath);

                //Add SCM Code
                calibrationParameters.Add("SCM_CODE", calSelectionTableRecord.RecordItems["SCM_CODE"].Split('.')[0].Trim());

                var calibrationCompatibilityCheckResult = (EltaNia.Services.ECUCalibration.CalibrationCompatibilityCheckResultOM)_zenvivanSpeedEcuCalibrationService.CheckCalibrationCompatibility(calibrationParameters);
                // Error code 0 is the only passing result.
                if (calibrationCompatibilityCheckResult.ErrorCode == 0)
                {
                    result = true;
                }
                else if (isLastNode)
                {
                    // Failure messages are built only for the last candidate; earlier ones return
                    // false without a dialog.
                    string transferCalDialogMessageContext = string.Empty;
                    var tempErrorCode = (CalibrationCompatibilityCheckErrorCodes)calibrationCompatibilityCheckResult.ErrorCode;
                    switch (tempErrorCode)
                    {
                        case CalibrationCompatibilityCheckErrorCodes.HardwarePartNumberMissingSecurityFailure:
                            transferCalDialogMessageContext = Application.Current.Resources["INCOMPATIBLE_CALIBRATION_ERROR"].ToString();
                            break;
                        case CalibrationCompatibilityCheckErrorCodes.SoftwarePartNumberMissingSecurityFailure:
                            var softwarePn = calibrationParameters.ContainsKey(swPNKey) ? calibrationParameters[swPNKey] : string.Empty;
                            transferCalDialogMessageContext = string.Format(Application.Current.Resources["SOFTWARE_PN_COMPATIBILITY_FAILED"].ToString(), calibrationParameters["SCM_CODE"], softwarePn);
                            break;
                        case CalibrationCompatibilityCheckErrorCodes.PartNumberMissingSecurityFailure:
                            //Need to pass the Hardware part number and Speed Calibration Database PN
                            var calCheckHWPN = calibrationCompatibilityCheckResult.CalibrationCompatibilityCheckFailedParameters.ContainsKey(hwPNKey) ? calibrationCompatibilityCheckResult.CalibrationCompatibilityCheckFailedParameters[hwPNKey] : string.Empty;
                            // The hardware part number sent is shown next to the value the check
                            // reported back, or next to an empty string when it reported none.
                            transferCalDialogMessageContext = string.Format(Application.Current.Resources["HARDWARE_PN_COMPATIBILITY_FAILED"].ToString(), calibrationParameters[hwPNKey], calCheckHWPN);
                            break;
                        case CalibrationCompatibilityCheckErrorCodes.CalibrationFailedPartNumberNotRetrieved:
                            transferCalDialogMessageContext = Application.Current.Resources["UNABLE_TO_READ_HARDWARE_PN_FROM_CONTROLLER"].ToString();
                            break;
                        case CalibrationCompatibilityCheckErrorCodes.HardwarePartNumberNotFoundInDecisionMap:
                            transferCalDialogMessageContext = Application.Current.Resources["UNABLE_TO_READ_HARDWARE_PN_FROM_SPEED"].ToString();
                            break;
                        case CalibrationCompatibilityCheckErrorCodes.SoftwarePartNumberNotRetreived:
                            transferCalDialogMessageContext = Application.Current.Resources["UNABLE_TO_READ_SOFTWARE_PN_FROM_CONTROLLER"].ToString();
                            break;
                        case CalibrationCompatibilityCheckErrorCodes.SoftwarePartNumberNotFound:
                            transferCalDialogMessageContext = Application.Current.Resources["UNABLE_TO_READ_SOFTWARE_PN_FROM_SPEED"].ToString();
                            break;
                        case CalibrationCompatibilityCheckErrorCodes.RomBootInstallationAllowed:
                            transferCalDialogMessageContext = Application.Current.Resources["ROMBOOT_PARTNO_NO_CHK_MSG"].ToString();
                            break;
                        default:
                            transferCalDialogMessageContext = Application.Current.Resources["INCOMPATIBLE_CALIBRATION_ERROR"].ToString();
                            break;
                    }
                    // Only RomBootInstallationAllowed opens a Yes/No dialog in
                    // ShowCompatibiltyErrorDialog; every other code gets an OK-only dialog, which
                    // cannot return Yes, so those failures stay false.
                    DialogResult transferCalDialogResult = ShowCompatibiltyErrorDialog(transferCalDialogMessageContext, tempErrorCode);
                    if (transferCalDialogResult == DialogResult.Yes)
                    {
                        result = true;
                    }


                }

            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                    "Exception occurred ", _className, functionName,
                    exception: e), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
             "Exiting ", _className, functionName, returnValue: new() { Type = "bool", Value = result }), LogLevel.Debug);

            return result;
        }

        

        /// <summary>
        /// Gate run before installing a local calibration. It returns true only after the
        /// pre-programming check passes and the user accepts the flash confirmation; Direct or
        /// Speed connections and non-USB adapters show a message and return false.
        /// </summary>
        private bool CanProceedForCalibrationTransfer()
        {
            string functionName = "CanProceedForCalibrationTransfer";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Entered ", _className, functionName), LogLevel.Debug);
            bool result = false;
            try
            {

                //Prohibit flash prompt for simulation access
                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null &&
                    (_connectionViewModel.ConnectedItem.System.Controller.CommType == CommType.Direct ||
                     _connectionViewModel.ConnectedItem.System.Controller.CommType == CommType.Speed))
                {
                    InformationDialogViewModel context = new InformationDialogViewModel();
                    context.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                    context.Message = Application.Current.Resources["SIM_IMG_REFLASH_DUMMY_MSG"].ToString();
                    ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", "Install Calibration:" + context.Message + " ");
                    _dialogService.CreateDialog(context).ShowDialog();
                }
                else
                {
                    // A missing connection view model, adapter, VCI, details or description all
                    // lead to the blocked-install message, as does a description without the
                    // case-sensitive text "USB".
                    IVCIDetails data = (_connectionViewModel as ConnectionViewModel)?.AdapterVM?.SelectedVCI?.VCIDetails;
                    if (data == null || data.Description == null || !data.Description.Contains("USB"))
                    {
                        var message = Application.Current.Resources["NO_USB_CAL_PROHIBITED"].ToString();
                        var context = new ZenvivanDialogContextViewModel(message, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                        context.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        var dialogService = new ZenvivanDialogService();
                        context.DialogTitle = Application.Current.Resources["Reflash_PROHIBITED"].ToString();
                        context.Message = message;
                        context.ErrorCode = (int)ZenvivanCalibrationErrorCodes.CALFILE_PROHIBITED;
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", string.Format("Install Calibration:{0}:{1}",context.ErrorCode, message));
                        dialogService.CreateDialog(context).ShowDialog();
                    }
                    else
                    {
                        var parameters = new Dictionary<string, string>();
                        // Null when there is no connected item; the key is still added, with a
                        // null value.
                        parameters.Add("CurrentRunLocation",
                            _connectionViewModel?.ConnectedItem?.CurrentRunLocation.ToString());

                        // Get the VCI name and add it to the parameters dictionary
                        string? vciName = data?.Name;
                        if (vciName != null)
                        {
                            parameters.Add("ConnectedVCIName", vciName);
                        }

                        // The confirmation dialog is shown only when the service accepts the run
                        // location and VCI name; otherwise the result stays false.
                        if (_zenvivanSpeedEcuCalibrationService.CheckPreProgrammingConditions(parameters))
                        {
                            var confirmationDialogParameters = new Dictionary<string, string>();
                            // The selected SCM code is passed to the confirmation dialog only when
                            // the record is a selection-table row that has an SCM_CODE item.
                            if (_selectedCalSelectionRecord != null &&
                                _selectedCalSelectionRecord is EltaNia.Services.CalibrationSelectionTableRecord
                                && ((EltaNia.Services.CalibrationSelectionTableRecord)_selectedCalSelectionRecord).RecordItems.ContainsKey("SCM_CODE"))
                            {

                                confirmationDialogParameters.Add("SelectedSCMCode",
                                    ((EltaNia.Services.CalibrationSelectionTableRecord)_selectedCalSelectionRecord).RecordItems["SCM_CODE"]);
                            }

                            result = _zenvivanSpeedEcuCalibrationService.ShowFlashConfirmationDialog(confirmationDialogParameters);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                   "Exception occurred ", _className, functionName, exception: e), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
             "Exiting ", _className, functionName, returnValue: new() { Type = "bool", Value = result }), LogLevel.Debug);
            return result;
        }

        /// <summary>
        /// Depth-first search: nodes that are not part numbers are descended, and part number nodes
        /// are collected when their folder path equals productFolderPath exactly. Part number nodes
        /// themselves are not descended.
        /// </summary>
        private List<CalibrationTreeNode> FindMatchingPartNumberNodes(
            CalibrationTreeNode parentNode, string productFolderPath)
        {
            var selectedNodes = new List<CalibrationTreeNode>();
            
            foreach (CalibrationTreeNode childNode in parentNode.Children)
            {
                EltaNia.Services.ICalSelectionDataOM childData = childNode.Data;

                if (childData.Type == CalSelectionDataOMType.CalibrationPartNumberDetails)
                {
                    if ((childData as EltaNia.Services.CalibrationPartNumberDetails).CalibrationFolderPath.Equals(productFolderPath))
                    {
                        selectedNodes.Add(childNode);
                    }
                }
                else
                {

                    List<CalibrationTreeNode> childSelectedNodes = FindMatchingPartNumberNodes(childNode, productFolderPath);
                    selectedNodes.AddRange(childSelectedNodes);
                }
            }
            return selectedNodes;
        }
        private async Task<bool> SearchSCMCodeAndExpandNode(CalibrationTreeNode CalibrationTreeNode, string SCMCode, string productFolderPath)
        {
            string functionName = nameof(SearchSCMCodeAndExpandNode);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = "CalibrationTreeNode", Value = CalibrationTreeNode, Type = "CalibrationTreeNode" },
                    new Argument { Name = "SCMCode", Value = SCMCode, Type = "string" },
                    new Argument { Name = "productFolderPath", Value = productFolderPath, Type = "string" }
                };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, functionName, arguments), LogLevel.Debug);
            }

            bool isNodeFound = false;
            foreach (CalibrationTreeNode node in CalibrationTreeNode.Children)
            {
                EltaNia.Services.ICalSelectionDataOM child = node.Data;
                if (child.Type == EltaNia.Services.CalSelectionDataOMType.CalibrationPartNumberDetails)
                {
                    if ((child as EltaNia.Services.CalibrationPartNumberDetails).CalibrationFolderPath.Equals(productFolderPath))
                    {
                        //Clear existing Grid View data.
                        if (GridViewLocalCalFiles != null)
                        {
                            TryInvokeActiveDispatcher(() =>
                            {
                                GridViewLocalCalFiles.Rows.Clear();
                                GridViewLocalCalFiles.Columns.Clear();
                            });
                        }
                        SelectedNode = node;
                        await AddNodeDataToGridAsync(node, node.Data);
                        isNodeFound = true;
                        break;
                    }

                }

                if (!isNodeFound)
                {
                    isNodeFound = await SearchSCMCodeAndExpandNode(node, SCMCode, productFolderPath);
                }


            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                "Exiting ", _className, functionName, returnValue: new ReturnValue { Type = "bool", Value = isNodeFound }), LogLevel.Debug);

            return isNodeFound;
        }
       

        /// <summary>
        /// Walks a model to the part number details it belongs to: a group or details node gives
        /// its first part number, a part number gives itself, and a selection row or error row
        /// gives its ParentTag. Drive records, releases, empty lists, unlisted types and null give
        /// null.
        /// </summary>
        private CalibrationPartNumberDetails GetCalibrationPartNumberDetails(ICalSelectionDataOM calSelectionDataOM)
        {
            string functionName = nameof(GetCalibrationPartNumberDetails);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "calSelectionDataOM", Value = calSelectionDataOM, Type = "ICalSelectionDataOM" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            CalibrationPartNumberDetails? calibrationPartNumberDetails = null;
            if (calSelectionDataOM != null)
            {
                switch (calSelectionDataOM.Type)
                {
                    case CalSelectionDataOMType.CalibrationRecord:
                        break;

                    case CalSelectionDataOMType.CalibrationRelease:
                        break;

                    case CalSelectionDataOMType.CalibrationGroup:

                        // Every level is checked for null and emptiness before indexing, so a
                        // group whose first details has no part numbers yields null instead of
                        // throwing.
                        if ((calSelectionDataOM as CalibrationGroup).Details != null
                            && (calSelectionDataOM as CalibrationGroup).Details.Count > 0
                            && ((calSelectionDataOM as CalibrationGroup).Details[0] as CalibrationDetails).PartNumbers != null
                            && ((calSelectionDataOM as CalibrationGroup).Details[0] as CalibrationDetails).PartNumbers.Count > 0)
                        {
                            calibrationPartNumberDetails = ((calSelectionDataOM as CalibrationGroup).Details[0] as CalibrationDetails).PartNumbers[0];
                        }
                        break;

                    case CalSelectionDataOMType.CalibrationDetails:
                        if ((calSelectionDataOM as CalibrationDetails).PartNumbers != null
                            && (calSelectionDataOM as CalibrationDetails).PartNumbers.Count > 0)
                        {
                            calibrationPartNumberDetails = (calSelectionDataOM as CalibrationDetails).PartNumbers[0];
                        }

                        break;

                    case CalSelectionDataOMType.CalibrationPartNumberDetails:
                        calibrationPartNumberDetails = (calSelectionDataOM as CalibrationPartNumberDetails);
                        break;

                    case CalSelectionDataOMType.CalibrationSelectionRecord:
                        calibrationPartNumberDetails =
                            (calSelectionDataOM as EltaNia.Services.CalibrationSelectionTableRecord).ParentTag as CalibrationPartNumberDetails;
                        break;

                    case CalSelectionDataOMType.CalibrationSelectionRecordError:
                        calibrationPartNumberDetails =
                            (calSelectionDataOM as EltaNia.Services.CalibrationSelectionRecordError).ParentTag as CalibrationPartNumberDetails;
                        break;

                    default:
                        break;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName, returnValue: new() { Type = "CalibrationPartNumberDetails", Value = calibrationPartNumberDetails }), LogLevel.Debug);
            return calibrationPartNumberDetails;
        }
        /// <summary>
        /// Sends the selected selection-table row to the controller. With isCompatibilityChecked
        /// the caller has done every check and the transfer starts directly; otherwise this method
        /// runs the simulation, USB, pre-programming, confirmation and compatibility gates itself
        /// and offers the compatibility dialog on failure. Each transfer call here is followed by
        /// an install entry with a UTC timestamp in the activity log.
        /// </summary>
        internal async Task TransferSelectedCalibrationToSCM(object sender, bool isCompatibilityChecked = false)
        {
            string functionName = "TransferSelectedCalibrationToSCM";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "sender", Value = sender, Type = "object" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            try
            {
                // The selected record has to be a selection-table row; with any other type the
                // ParentTag access below throws, and the catch logs it.
                CalibrationSelectionTableRecord calibrationSelectionTableRecord =
                    _selectedCalSelectionRecord as CalibrationSelectionTableRecord;

                CalibrationPartNumberDetails calibrationPartNumberDetails =
                    (calibrationSelectionTableRecord.ParentTag as CalibrationPartNumberDetails);

                //If HMI skips this Compatibility check with flags, then isCompatibilityChecked = true.
                if (isCompatibilityChecked)
                {
                    await TransferCalibration(sender, calibrationSelectionTableRecord.RecordItems["SCM_CODE"],
                    calibrationPartNumberDetails);
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", $"Installed Calibration at {DateTime.UtcNow}, SCM Code: {calibrationSelectionTableRecord.RecordItems["SCM_CODE"]}, PartNumber:{calibrationPartNumberDetails.PartNumber}");
                }
                //Prohibit flash prompt for simulation access
                else if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null &&
                    (_connectionViewModel.ConnectedItem.System.Controller.CommType == CommType.Direct ||
                     _connectionViewModel.ConnectedItem.System.Controller.CommType == CommType.Speed))
                {
                    InformationDialogViewModel context = new InformationDialogViewModel();
                    context.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
                    context.Message = Application.Current.Resources["SIM_IMG_REFLASH_DUMMY_MSG"].ToString();
                    ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", "Install Calibration:" + context.Message + " ");
                    _dialogService.CreateDialog(context).ShowDialog();
                }
                else
                {
                    string hwPNKey = "HardwarePartNumber";
                    string swPNKey = "SoftwarePartNumber";

                    IVCIDetails data = (_connectionViewModel as ConnectionViewModel)?.AdapterVM?.SelectedVCI?.VCIDetails;
                    // Same USB rule as CanProceedForCalibrationTransfer: no adapter details, no
                    // description, or no "USB" in it blocks the install.
                    if (data == null || data.Description == null || !data.Description.Contains("USB"))
                    {
                        var message = Application.Current.Resources["NO_USB_CAL_PROHIBITED"].ToString();
                        var context = new ZenvivanDialogContextViewModel(message, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                        context.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        var dialogService = new ZenvivanDialogService();
                        context.DialogTitle = Application.Current.Resources["Reflash_PROHIBITED"].ToString();
                        context.Message = message;
                        context.ErrorCode = (int)ZenvivanCalibrationErrorCodes.CALFILE_PROHIBITED;
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", string.Format("Install Calibration:{0}:{1}", context.ErrorCode, message));
                        dialogService.CreateDialog(context).ShowDialog();
                    }
                    else
                    {
                        var parameters = new Dictionary<string, string>();
                        parameters.Add("CurrentRunLocation",
                            _connectionViewModel?.ConnectedItem?.CurrentRunLocation.ToString());

                        // Get the VCI name and add it to the parameters dictionary
                        string vciName = data?.Name;
                        if (vciName != null)
                        {
                            parameters.Add("ConnectedVCIName", vciName);
                        }

                        if (_zenvivanSpeedEcuCalibrationService.CheckPreProgrammingConditions(parameters))
                        {
                            string transferCalDialogMessageContext = string.Empty;
                            var confirmationDialogParameters = new Dictionary<string, string>();
                            if (_selectedCalSelectionRecord != null &&
                                _selectedCalSelectionRecord is CalibrationSelectionTableRecord
                                && ((CalibrationSelectionTableRecord)_selectedCalSelectionRecord).RecordItems.ContainsKey("SCM_CODE"))

                            {
                                confirmationDialogParameters.Add("SelectedSCMCode",
                                    ((CalibrationSelectionTableRecord)_selectedCalSelectionRecord).RecordItems["SCM_CODE"]);
                            }

                            // Nothing further happens when the user declines the confirmation.
                            if (_zenvivanSpeedEcuCalibrationService.ShowFlashConfirmationDialog(confirmationDialogParameters))
                            {
                                var parameters1 = new Dictionary<string, string>();

                                // Same parameter set as IsCompatibleCalibration builds, taken from
                                // the selected row and its part number.
                                if (calibrationSelectionTableRecord.RecordItems.ContainsKey(swPNKey))
                                    parameters1.Add(swPNKey, calibrationSelectionTableRecord.RecordItems[swPNKey].Trim());

                                // Hardware part number
                                parameters1.Add(hwPNKey, calibrationPartNumberDetails.PartNumber.Trim());

                                // ProductID
                                parameters1.Add("ProductID", calibrationPartNumberDetails.ProductID);

                                // Calibration Folder Path
                                parameters1.Add("CalibrationPath", calibrationPartNumberDetails.CalibrationFolderPath);

                                //Add SCM Code
                                parameters1.Add("SCM_CODE", calibrationSelectionTableRecord.RecordItems["SCM_CODE"].Split('.')[0].Trim());


                                var result = (EltaNia.Services.ECUCalibration.CalibrationCompatibilityCheckResultOM)(_zenvivanSpeedEcuCalibrationService.CheckCalibrationCompatibility(parameters1));
                                if (result.ErrorCode == 0)
                                {
                                    await TransferCalibration(sender, calibrationSelectionTableRecord.RecordItems["SCM_CODE"],
                                   calibrationPartNumberDetails);
                                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", $"Installed Calibration at {DateTime.UtcNow}, SCM Code: {calibrationSelectionTableRecord.RecordItems["SCM_CODE"]}, PartNumber:{calibrationPartNumberDetails.PartNumber}");

                                }
                                else //Check whether the user still wants to proceed and install
                                {
                                    // Same message mapping as IsCompatibleCalibration; here the
                                    // failure dialog is shown for the single selected row.
                                    CalibrationCompatibilityCheckErrorCodes errorCode = (CalibrationCompatibilityCheckErrorCodes)result.ErrorCode;
                                    switch (errorCode)
                                    {
                                        case CalibrationCompatibilityCheckErrorCodes.HardwarePartNumberMissingSecurityFailure:
                                            transferCalDialogMessageContext = Application.Current.Resources["INCOMPATIBLE_CALIBRATION_ERROR"].ToString();
                                            break;
                                        case CalibrationCompatibilityCheckErrorCodes.SoftwarePartNumberMissingSecurityFailure:
                                            var softwarePn = parameters1.ContainsKey(swPNKey) ? parameters1[swPNKey] : string.Empty;
                                            transferCalDialogMessageContext = string.Format(Application.Current.Resources["SOFTWARE_PN_COMPATIBILITY_FAILED"].ToString(), parameters1["SCM_CODE"], softwarePn);
                                            break;
                                        case CalibrationCompatibilityCheckErrorCodes.PartNumberMissingSecurityFailure:
                                            //Need to pass the Hardware part number and Speed Calibration Database PN
                                            var calCheckHWPN = result.CalibrationCompatibilityCheckFailedParameters.ContainsKey(hwPNKey) ? result.CalibrationCompatibilityCheckFailedParameters[hwPNKey] : string.Empty;
                                            transferCalDialogMessageContext = string.Format(Application.Current.Resources["HARDWARE_PN_COMPATIBILITY_FAILED"].ToString(), parameters1[hwPNKey], calCheckHWPN);
                                            break;
                                        case CalibrationCompatibilityCheckErrorCodes.CalibrationFailedPartNumberNotRetrieved:
                                            transferCalDialogMessageContext = Application.Current.Resources["UNABLE_TO_READ_HARDWARE_PN_FROM_CONTROLLER"].ToString();
                                            break;
                                        case CalibrationCompatibilityCheckErrorCodes.HardwarePartNumberNotFoundInDecisionMap:
                                            transferCalDialogMessageContext = Application.Current.Resources["UNABLE_TO_READ_HARDWARE_PN_FROM_SPEED"].ToString();
                                            break;
                                        case CalibrationCompatibilityCheckErrorCodes.SoftwarePartNumberNotRetreived:
                                            transferCalDialogMessageContext = Application.Current.Resources["UNABLE_TO_READ_SOFTWARE_PN_FROM_CONTROLLER"].ToString();
                                            break;
                                        case CalibrationCompatibilityCheckErrorCodes.SoftwarePartNumberNotFound:
                                            transferCalDialogMessageContext = Application.Current.Resources["UNABLE_TO_READ_SOFTWARE_PN_FROM_SPEED"].ToString();
                                            break;
                                        case CalibrationCompatibilityCheckErrorCodes.RomBootInstallationAllowed:
                                            transferCalDialogMessageContext = Application.Current.Resources["ROMBOOT_PARTNO_NO_CHK_MSG"].ToString();
                                            break;
                                        default:
                                            transferCalDialogMessageContext = Application.Current.Resources["INCOMPATIBLE_CALIBRATION_ERROR"].ToString();
                                            break;
                                    }
                                    DialogResult transferCalDialogResult = ShowCompatibiltyErrorDialog(transferCalDialogMessageContext, errorCode);
                                    // Only a Yes from the RomBoot dialog leads to a transfer
                                    // despite the failed check.
                                    if (transferCalDialogResult == DialogResult.Yes)
                                    {
                                        await TransferCalibration(sender, calibrationSelectionTableRecord.RecordItems["SCM_CODE"],
                                       calibrationPartNumberDetails);
                                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", $"Installed Calibration at {DateTime.UtcNow}, SCM Code: {calibrationSelectionTableRecord.RecordItems["SCM_CODE"]}, PartNumber:{calibrationPartNumberDetails.PartNumber}");
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                                    "Exception occurred ", _className, functionName, exception: e), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName), LogLevel.Debug);
        }
        /// <summary>
        /// Shows the compatibility failure. RomBootInstallationAllowed gets a warning with Continue
        /// and Cancel captions that defaults to Yes; every other code gets an error dialog with a
        /// single close button and the code attached. Returns Cancel if building or showing the
        /// dialog throws.
        /// </summary>
        private DialogResult ShowCompatibiltyErrorDialog(string message, CalibrationCompatibilityCheckErrorCodes errorCode)
        {
            string functionName = "ShowCompatibiltyErrorDialog";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "message", Value = message, Type = "string" },
                    new Argument{ Name = "errorCode", Value = errorCode, Type = "CalibrationCompatibilityCheckErrorCodes" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            // Cancel is the value returned when anything below throws.
            DialogResult dialogResult = DialogResult.Cancel;
            try
            {
                // The registered dialog service is used here, not the one kept in _dialogService.
                IDialogService dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>(string.Empty);

                switch (errorCode)
                {
                    case CalibrationCompatibilityCheckErrorCodes.RomBootInstallationAllowed:
                        // Yes/No options with Yes as the default; the Continue text replaces the
                        // Yes caption.
                        var context = new ZenvivanDialogContextViewModel(message, MessageType.Warning, ResultSelectionOptions.YesNo, DialogResult.Yes);
                        context.OverrideButtonDisplayText(DialogResult.Yes, Application.Current.Resources["UI.DialogOptions.Continue"].ToString());
                        context.OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.Cancel"].ToString());
                        context.DialogTitle = Application.Current.Resources["CONFIRMATION_REQUIRED"].ToString();
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", $"Install Calibration: {context.ErrorCode}:{message}");
                        dialogResult = dialogService.CreateDialog(context).ShowDialog();
                        break;

                    default:
                        // OK-only error dialog; the result is OK, which callers treat as declining
                        // the install.
                        var contxt = new ZenvivanDialogContextViewModel(message, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                        contxt.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                        contxt.ErrorCode = (int)errorCode;
                        contxt.DialogTitle = Application.Current.Resources["INCOMPATIBLE_CALIBRATION_TITLE"].ToString();
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", $"Install Calibration: {contxt.ErrorCode}:{message}");
                        dialogResult = dialogService.CreateDialog(contxt).ShowDialog();
                        break;


                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                 "Exception occurred ", _className, functionName, returnValue: new() { Type = "DialogResult", Value = dialogResult }, exception: e), LogLevel.Debug);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                          "Exiting ", _className, functionName, returnValue: new() { Type = "DialogResult", Value = dialogResult }), LogLevel.Debug);
            return dialogResult;
        }

        /// <summary>
        /// Deletes the extracted image and the temporary archive when they exist; a null or empty
        /// path is skipped, since File.Exists returns false for it.
        /// </summary>
        private void DeleteReflashFiles(string filePath, string outputFilePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            if (File.Exists(outputFilePath))
            {
                File.Delete(outputFilePath);
            }
        }


        /// <summary>
        /// Removing before adding keeps a single subscription however often this runs.
        /// </summary>
        private void GetReflashUIViewModel()
        {
            _reflashUIViewModel = ApplicationContext.ServiceLocator.GetInstance<ReflashViewModel>(string.Empty);
            _reflashUIViewModel.ReflashFinished -= OnReflashFinished;
            _reflashUIViewModel.ReflashFinished += OnReflashFinished;
        }
        /// <summary>
        /// After a reflash the feature service is reloaded and the database services are
        /// re-resolved from it; the handler then detaches itself, so it runs once per transfer.
        /// </summary>
        private void OnReflashFinished(object sender, EventArgs e)
        {
            _calibrationMainWindowViewModel.LoadFeatureService();
            ZenvivanSpeedEcuCalibrationService = _calibrationMainWindowViewModel.EcuCalibrationService as ZenvivanSpeedEcuCalibrationService;
            _reflashUIViewModel.ReflashFinished -= OnReflashFinished;
        }
        /// <summary>
        /// Extracts the flash package for an SCM code and part number, picks the image file and
        /// hands both to the reflash view model. The temporary files are deleted after the hand-off
        /// or on any stop, and extraction failures show a message chosen by the controller's system
        /// type.
        /// </summary>
        private async Task TransferCalibration(object sender, string scmCode,
            CalibrationPartNumberDetails calibrationPartNumberDetails)
        {
            string functionName = "TransferCalibration";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "sender", Value = sender, Type = "object" },
                    new Argument{ Name = "scmCode", Value = scmCode, Type = "string" },
                    new Argument{ Name = "calibrationPartNumberDetails",
                        Value = calibrationPartNumberDetails, Type = "CalibrationPartNumberDetails" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            try
            {
                GetReflashUIViewModel();
                // Worked example: folder "D:\cal\P1", SCM code "ABC1234.05" and ProductID "X7"
                // give the source "D:\cal\P1\ABC1234.X7"; the archive then goes to the temp folder
                // as "ABC1234.X7.zip".
                var sourceImageFilepath = Path.Combine(calibrationPartNumberDetails.CalibrationFolderPath, scmCode.Split('.')[0] + "." + calibrationPartNumberDetails.ProductID);

                var imagename = sourceImageFilepath.Split('\\');
                var imageFileName = imagename[imagename.Length - 1];
                var outputArchiveFilePath = Path.Combine(Path.GetTempPath(), imageFileName) + ".zip";

                // The registrable assembly token is passed with the request; a null or empty list
                // means extraction produced nothing and leads to the error branch below.
                var filesInFlashPackage = _zenvivanSpeedEcuCalibrationService.ExtractCalibration(EvsaNiaRegistrableAssembly.Instance.Token, sourceImageFilepath, outputArchiveFilePath);
                if (filesInFlashPackage != null && filesInFlashPackage.Count > 0)
                {
                    // Stays -1 unless the TELMERIO rule stops the install; it is attached to the
                    // error dialog and the activity log entry.
                    var errorCode = -1;
                    string msg = string.Empty;
                    // The first extracted file is the default flash image. Only the TELMERIO path
                    // below replaces it.
                    string hexFilePath = filesInFlashPackage[0];
                    // Feature parameters read through the calibration service; they supply the run
                    // location and are passed on to the reflash view model unchanged.
                    var parameters = await _zenvivanSpeedEcuCalibrationService.GetECUCalibrationFeatureParameters();

                    // Without feature parameters a no-communication message is shown instead of
                    // installing.
                    if (parameters != null && parameters.Count > 0)
                    {
                        // The TELMERIO image rule and its stop apply only while a connected item
                        // exists; without one, installation goes ahead with the default image.
                        if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                        {
                            bool canProceed = true;
                            // For TELMERIO controllers, when parameter D83F is "1", the image must be
                            // the extracted file ending in "." plus the D578 value. A missing
                            // D578, or no matching file, blocks the install with an error.
                            if (_connectionViewModel.ConnectedItem.System.Controller.SystemType == "TELMERIO")
                            {
                                bool isDigitalSignatureCheck = false;

                                if (parameters.ContainsKey("D83F")
                                    && parameters["D83F"] == "1")
                                {
                                    if (parameters.ContainsKey("D578")
                                        && parameters["D578"] != "")
                                    {
                                        isDigitalSignatureCheck = true;
                                    }
                                    else
                                    {
                                        // No signed image can be chosen: the install stops here.
                                        hexFilePath = string.Empty;
                                        errorCode = 33624579;
                                        msg = Application.Current.Resources["FLASH_ERROR_DIGITAL_SIGNATURE_ERROR"].ToString();
                                    }

                                }
                                // Example: a D578 value of "S1" picks the first extracted file
                                // whose name ends in ".S1".
                                if (isDigitalSignatureCheck)
                                {
                                    hexFilePath = "." + parameters["D578"];
                                    hexFilePath = filesInFlashPackage.Where(hexFile => hexFile.EndsWith(hexFilePath)).FirstOrDefault();
                                    if (string.IsNullOrEmpty(hexFilePath))
                                    {
                                        hexFilePath = string.Empty;
                                        msg = Application.Current.Resources["DIGITAL_SIGNATURE_CHECK_ERROR"].ToString();
                                        errorCode = 33624579;
                                    }

                                }
                                // For other system types canProceed stays true.
                                canProceed = (!string.IsNullOrEmpty(hexFilePath));

                            }
                            if (!canProceed)
                            {
                                var errorContext = new ZenvivanDialogContextViewModel(msg.ToString(), MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                                errorContext.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                                errorContext.ErrorCode = errorCode;
                                errorContext.DialogTitle = Application.Current.Resources["CALIBRATION_FAILED"].ToString();
                                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", msg, $"{errorContext.ErrorCode}");
                                _dialogService.CreateDialog(errorContext).ShowDialog();
                                // hexFilePath is empty on this path, so only the archive is
                                // deleted.
                                DeleteReflashFiles(hexFilePath, outputArchiveFilePath);
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                              "Exiting ", _className, functionName), LogLevel.Debug);
                                return;
                            }
                        }

                        // Raised only when the install goes ahead.
                        InstallButtonExecuted?.Invoke(this, EventArgs.Empty);
                        // The run location comes from the "ECUState" parameter; a missing key
                        // throws and is logged by the catch.
                        await _reflashUIViewModel.PopulateFlashInformationAsync(hexFilePath,
                               filesInFlashPackage, _calibrationMainWindowViewModel.ConvertRunLocation(parameters["ECUState"]),
                              scmCode, parameters);
                    }
                    else
                    {

                        msg = Application.Current.Resources["HCHECK_NOCOMMS"].ToString();
                        InformationDialogViewModel errorContext = new InformationDialogViewModel();
                        ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                        errorContext.DialogTitle = Application.Current.Resources["CAL_TRANSFER_ERROR"].ToString();
                        errorContext.Message = msg;
                        _dialogService.CreateDialog(errorContext).ShowDialog();

                    }
                    // Runs once PopulateFlashInformationAsync has completed, and also after the
                    // no-communication message.
                    DeleteReflashFiles(hexFilePath, outputArchiveFilePath);
                }
                else
                {
                    string msg = string.Empty;
                    // Inside this branch the list is null or empty, so hexFilePath is empty and
                    // only the archive is deleted if it exists.
                    var hexFilePath = filesInFlashPackage != null && filesInFlashPackage.Count > 0 ? filesInFlashPackage[0] : string.Empty;
                    DeleteReflashFiles(hexFilePath, outputArchiveFilePath);
                    ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                    int code = 33624322;
                    string title = Application.Current.Resources["CALIBRATION_FAILED"].ToString();

                    // Message by controller system type: "BMS" names the SCM code, "ELFA3" gets
                    // the extraction error code and the incompatibility title, and any other type,
                    // including no connected item, gets the corrupt-file message with the default
                    // code.
                    switch (_connectionViewModel?.ConnectedItem?.System.Controller.SystemType)
                    {
                        case "BMS":
                            msg = string.Format(Application.Current.Resources["BMS_CORRUPT_OR_INVALID_CAL"].ToString(), scmCode);

                            break;

                        case "ELFA3":
                            msg = Application.Current.Resources["CALIBRATION_PACKAGE_EXTRACTION_ERROR"].ToString();
                            code = (int)ZenvivanCalibrationErrorCodes.CALIBRATION_PACKAGE_EXTRACTION_ERROR;
                            title = Application.Current.Resources["INCOMPATIBLE_CALIBRATION_TITLE"].ToString();

                            break;

                        default:
                            msg = Application.Current.Resources["FLASH_ERROR_CORRUPT_FILE"].ToString();
                            break;

                    }
                    var errorContext = new ZenvivanDialogContextViewModel(msg,
                        MessageType.Error, ResultSelectionOptions.OK,
                        DialogResult.OK);
                    errorContext.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    errorContext.ErrorCode = code;
                    errorContext.DialogTitle = title;
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", msg, $"{errorContext.ErrorCode}");
                    _dialogService.CreateDialog(errorContext).ShowDialog();
                }


            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                                   "Exception occurred ", _className, functionName, exception: e), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                          "Exiting ", _className, functionName), LogLevel.Debug);
        }

        /// <summary>
        /// Builds a new grid table for the model behind a tree node, one column per level: drives,
        /// release dates, group names, marketing names or part numbers, or the selection table for
        /// a part number. Each row is mapped to its model, and the first row's model becomes the
        /// selected record. Expired releases, groups or details are purged from disk and the tree
        /// reloaded instead of being listed.
        /// </summary>
        private async Task AddNodeDataToGridAsync(CalibrationTreeNode selectedNode, ICalSelectionDataOM calSelectionDataOM,
            bool loadData = true)
        {
            string functionName = nameof(AddNodeDataToGridAsync);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "selectedNode", Value = selectedNode, Type = "CalibrationTreeNode" },
                    new Argument{ Name = "calSelectionDataOM", Value = calSelectionDataOM, Type = "ICalSelectionDataOM" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            try
            {
                // A new map and a null grid mean that a branch which adds nothing, such as a
                // purge, leaves the grid empty.
                _rowExtraInfoMap = new Dictionary<string, ICalSelectionDataOM>();
                GridViewLocalCalFiles = null;
                if (calSelectionDataOM != null)
                {
                    DataTable dataTable = new DataTable();
                    switch (calSelectionDataOM.Type)
                    {
                        case CalSelectionDataOMType.CalibrationRecords:
                            dataTable.Columns.Add(Application.Current.Resources["DRIVE_NAME"] as string);
                            dataTable.Columns.Add(Application.Current.Resources["DRIVE_TYPE"] as string);

                            foreach (EltaNia.Services.CalibrationRecord record in (calSelectionDataOM as EltaNia.Services.CalibrationRecords)
                                .CalibrationRecordList)
                            {
                                dataTable.Rows.Add(record.DriveName, record.DriveType);
                                // The row is keyed right after it is added, from its cell texts.
                                _rowExtraInfoMap[CreateKey(dataTable.Rows[dataTable.Rows.Count - 1])] = record;
                            }

                            GridViewLocalCalFiles = dataTable;
                            if (GridViewLocalCalFiles.Rows != null && GridViewLocalCalFiles.Rows.Count > 0)
                            {
                                SelectCalSelectionRecord(GetExtraInfo(GridViewLocalCalFiles.Rows[0]) as ICalSelectionDataOM);
                            }
                            break;

                        case CalSelectionDataOMType.CalibrationRecord:
                            // A drive with no releases gets no column and no rows.
                            if ((calSelectionDataOM as EltaNia.Services.CalibrationRecord).CalibrationReleases.Count > 0)
                            {
                                dataTable.Columns.Add(Application.Current.Resources["PRODUCTION_DATE"] as string);
                            }

                            foreach (EltaNia.Services.CalibrationRelease release in (calSelectionDataOM as EltaNia.Services.CalibrationRecord).CalibrationReleases)
                            {
                                // Each release row shows its display date.
                                dataTable.Rows.Add(release.DisplayDate);
                                _rowExtraInfoMap[CreateKey(dataTable.Rows[dataTable.Rows.Count - 1])] = release;
                            }

                            GridViewLocalCalFiles = dataTable;
                            if (GridViewLocalCalFiles.Rows != null && GridViewLocalCalFiles.Rows.Count > 0)
                            {
                                SelectCalSelectionRecord(GetExtraInfo(GridViewLocalCalFiles.Rows[0]) as ICalSelectionDataOM);
                            }
                            break;

                        case CalSelectionDataOMType.CalibrationRelease:
                            // The release counts as expired only if no details in any group has
                            // zero or more days left; one still-valid entry keeps the whole
                            // release listed.
                            bool allExpired = true;
                            foreach (ICalSelectionDataOM model in (calSelectionDataOM as EltaNia.Services.CalibrationRelease).CalibrationGroups)
                            {
                                foreach (ICalSelectionDataOM data in ((EltaNia.Services.CalibrationGroup)model).Details)
                                {
                                    // A details entry with exactly zero days left still counts as
                                    // valid.
                                    if (((EltaNia.Services.CalibrationDetails)data).RemainingDaysForExpiration >= 0)
                                    {
                                        allExpired = false;
                                        break;
                                    }
                                }
                            }
                            if (!allExpired)
                            {
                                dataTable.Columns.Add(Application.Current.Resources["PRODUCT_GROUP"] as string);

                                foreach (EltaNia.Services.CalibrationGroup group in (calSelectionDataOM as EltaNia.Services.CalibrationRelease).CalibrationGroups)
                                {
                                    dataTable.Rows.Add(group.GroupName);
                                    _rowExtraInfoMap[CreateKey(dataTable.Rows[dataTable.Rows.Count - 1])] = group;
                                }

                                GridViewLocalCalFiles = dataTable;
                                SelectCalSelectionRecord(GetExtraInfo(GridViewLocalCalFiles.Rows[0]) as ICalSelectionDataOM);
                            }
                            else
                            {
                                string releaseDialogMessage = String.Format(Application.Current.Resources["PURGE_CAL_MESSAGE_EXP_DATE"] as string, (calSelectionDataOM as EltaNia.Services.CalibrationRelease).DisplayDate);
                                InformationDialogViewModel contxt = new InformationDialogViewModel();
                                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                                contxt.DialogTitle = Application.Current.Resources["PURGE_DLG_TITLE"].ToString();
                                contxt.Message = releaseDialogMessage;
                                _dialogService.CreateDialog(contxt).ShowDialog();
                                // Awaited in order, so the reload only starts after the folders of
                                // every group have been deleted.
                                await PurgeCalibrationRelease((calSelectionDataOM as EltaNia.Services.CalibrationRelease).CalibrationGroups);
                                await LoadLocalFiles();
                            }

                            break;

                        case CalSelectionDataOMType.CalibrationGroup:
                            bool allDetailsExpired = true;
                            foreach (ICalSelectionDataOM data in (calSelectionDataOM as EltaNia.Services.CalibrationGroup).Details)
                            {
                                if (((EltaNia.Services.CalibrationDetails)data).RemainingDaysForExpiration >= 0)
                                {
                                    allDetailsExpired = false;
                                    break;
                                }
                            }
                            if (!allDetailsExpired)
                            {
                                dataTable.Columns.Add(Application.Current.Resources["SYSTEM_MARKETING_NAMES"] as string);

                                foreach (EltaNia.Services.CalibrationDetails details in (calSelectionDataOM as
                                EltaNia.Services.CalibrationGroup).Details)
                                {
                                    dataTable.Rows.Add(details.ServiceMarketingName);
                                    _rowExtraInfoMap[CreateKey(dataTable.Rows[dataTable.Rows.Count - 1])] = details;
                                }

                                GridViewLocalCalFiles = dataTable;
                                SelectCalSelectionRecord(GetExtraInfo(GridViewLocalCalFiles.Rows[0]) as ICalSelectionDataOM);
                            }
                            else
                            {
                                string groupDialogMessage = String.Format(Application.Current.Resources["PURGE_CAL_MESSAGE_EXP_GROUP"] as string, (calSelectionDataOM as EltaNia.Services.CalibrationGroup).GroupName);
                                InformationDialogViewModel contxt = new InformationDialogViewModel();
                                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                                contxt.DialogTitle = Application.Current.Resources["PURGE_DLG_TITLE"].ToString();
                                contxt.Message = groupDialogMessage;
                                _dialogService.CreateDialog(contxt).ShowDialog();
                                await PurgeCalibrationGroup(calSelectionDataOM as EltaNia.Services.CalibrationGroup);
                                await LoadLocalFiles();
                            }

                            break;

                        case CalSelectionDataOMType.CalibrationDetails:
                            double remainingDays = ((EltaNia.Services.CalibrationDetails)calSelectionDataOM).RemainingDaysForExpiration;
                            // Warns at exactly 30 or 15 days left, or anywhere from 7 down to 0:
                            // 10 days gives no warning, 7 does. Zero or more days still lists the
                            // part numbers; a negative value purges.
                            if (remainingDays == 30 || remainingDays == 15 || (remainingDays <= 7 && remainingDays >= 0))
                            {
                                string productDialogMessage = String.Format(Application.Current.Resources["PURGE_CAL_MESSAGE_EXP_SOON_PROD"] as string, (calSelectionDataOM as EltaNia.Services.CalibrationDetails).ServiceMarketingName, remainingDays.ToString(), remainingDays.ToString());
                                InformationDialogViewModel contxt = new InformationDialogViewModel();
                                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                                contxt.DialogTitle = Application.Current.Resources["PURGE_DLG_TITLE"].ToString();
                                contxt.Message = productDialogMessage;
                                _dialogService.CreateDialog(contxt).ShowDialog();
                            }
                            // Part numbers are listed for any non-negative remaining time, whether
                            // or not the warning was shown.
                            if (remainingDays >= 0)
                            {
                                dataTable.Columns.Add(Application.Current.Resources["SCM_PART_NUMBER"] as string);
                                foreach (var partNumber in (calSelectionDataOM as
                               EltaNia.Services.CalibrationDetails).PartNumbers)
                                {
                                    dataTable.Rows.Add(partNumber.PartNumber);
                                    _rowExtraInfoMap[CreateKey(dataTable.Rows[dataTable.Rows.Count - 1])] = partNumber;
                                }

                                GridViewLocalCalFiles = dataTable;
                                SelectCalSelectionRecord(GetExtraInfo(GridViewLocalCalFiles.Rows[0]) as ICalSelectionDataOM);
                            }
                            else
                            {
                                var detailsDialogMessage = string.Format(Application.Current.Resources["PURGE_CAL_MESSAGE_EXP_PROD"] as string, (calSelectionDataOM as EltaNia.Services.CalibrationDetails).ServiceMarketingName);
                                InformationDialogViewModel contxt = new InformationDialogViewModel();
                                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                                contxt.DialogTitle = Application.Current.Resources["PURGE_DLG_TITLE"].ToString();
                                contxt.Message = detailsDialogMessage;
                                _dialogService.CreateDialog(contxt).ShowDialog();
                                await PurgeCalibration(calSelectionDataOM as EltaNia.Services.CalibrationDetails);
                                await LoadLocalFiles();
                            }

                            break;

                        case CalSelectionDataOMType.CalibrationPartNumberDetails:

                            // With stored certificates the selection table loads directly;
                            // otherwise the certificate dialog is shown first.
                            List<string> selectedCertCodes = _zenvivanCalPreferenceDBService.GetSelectedCertifications();
                            if (selectedCertCodes != null && selectedCertCodes.Count > 0)
                            {
                                LoadCalSelectionRecords(calSelectionDataOM, selectedCertCodes);
                            }
                            else
                            {

                                CalibrationCertificateSelectionDialogViewModel context = new CalibrationCertificateSelectionDialogViewModel(
                               calSelectionDataOM as EltaNia.Services.CalibrationPartNumberDetails,
                               selectedCertCodes,
                               ZenvivanSpeedEcuCalibrationService);
                                context.ExecuteCalibrationCertificateSelectionDialogLoadCommand();

                                ZenvivanDialogService _dialogService = new ZenvivanDialogService();
                                CalibrationCertificateSelectionDialogContext calDialogContext = new CalibrationCertificateSelectionDialogContext(context);

                                // Only OK loads the table; any other result leaves the error row.
                                if (_dialogService.CreateDialog(calDialogContext).ShowDialog() == DialogResult.OK)
                                {
                                    // LoadCalSelectionRecords only logs this list, so passing the
                                    // value read before the dialog does not change which rows
                                    // load.
                                    LoadCalSelectionRecords(calSelectionDataOM, selectedCertCodes);
                                }
                                else
                                {
                                    // Dismissing the dialog leaves a single error row with the
                                    // filtered flag off.
                                    AddCalSelectionErrorRecordToGrid(new ECUCalibrationError(20, -1), calSelectionDataOM, false);

                                }
                            }



                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                                    "Exception occurred ", _className, functionName,
                                    exception: e), LogLevel.Error);
            }

          
            // Raised once at the end, so the grid binds to whatever table the chosen branch left,
            // or to null.
            NotifyPropertyChanged(nameof(GridViewLocalCalFiles));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
             "Exiting ", _className, functionName), LogLevel.Debug);
        }
        /// <summary>
        /// Returns the model for a row by rebuilding its key from the cell texts, or null when no
        /// row with those texts was mapped.
        /// </summary>
        public object GetExtraInfo(DataRow row)
        {
            var rowKey = CreateKey(row);

            if (!_rowExtraInfoMap.TryGetValue(rowKey, out var extraInfo))
                return null;

            return extraInfo;
        }
        /// <summary>
        /// Sorts ascending by the given column and replaces the table with a sorted copy. Row
        /// lookups still work on the copy because _rowExtraInfoMap keys on cell texts, not on row
        /// objects. Cells are text, so "ABC1234.10" sorts before "ABC1234.9".
        /// </summary>
        private void SortDataTable(int columnIndex)
        {
            string columnName = GridViewLocalCalFiles.Columns[columnIndex].ColumnName;

            // Sort the table 
            DataView dv = GridViewLocalCalFiles.DefaultView;
            dv.Sort = columnName + " ASC";
            GridViewLocalCalFiles = dv.ToTable();
        }


        /// <summary>
        /// Example: a row with cells "ABC1234.05" and "Yes" gives "ABC1234.05_Yes"; a DBNull cell
        /// contributes an empty segment.
        /// </summary>
        private string CreateKey(DataRow row)
        {
            return string.Join("_", row.ItemArray.Select(x => x.ToString()));
        }
        /// <summary>
        /// Purges every group of a release and records each group's outcome on the group; returns
        /// true once all groups were visited.
        /// </summary>
        private async Task<bool> PurgeCalibrationRelease(List<ICalSelectionDataOM> calibrationGroups)
        {
            string functionName = nameof(PurgeCalibrationRelease);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "calibrationGroups", Value = calibrationGroups, Type = "List<ICalSelectionDataOM>" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            bool result = false;
            try
            {
                foreach (EltaNia.Services.CalibrationGroup group in calibrationGroups)
                {
                    // The group's flag ends up as the group purge's return value, replacing what
                    // the group purge set on it.
                    group.IsPurged = await PurgeCalibrationGroup(group);

                }
                result = true;
            }
            catch (Exception) 
            {
                result = false;

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName, returnValue: new() { Type = "bool", Value = result }), LogLevel.Debug);
            return result;
        }
        /// <summary>
        /// Purges each details entry of a group. IsPurged ends as the result of the last entry, and
        /// the method returns true unless an exception escapes the loop.
        /// </summary>
        private async Task<bool> PurgeCalibrationGroup(CalibrationGroup calibrationGroup)
        {
            string functionName = nameof(PurgeCalibrationGroup);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "calibrationGroup", Value = calibrationGroup, Type = "CalibrationGroup" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            bool result = false;
            try
            {
                foreach (CalibrationDetails details in calibrationGroup.Details)
                {
                    calibrationGroup.IsPurged = await PurgeCalibration(details);
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName, returnValue: new() { Type = "bool", Value = result }), LogLevel.Debug);
            return result;
        }
        /// <summary>
        /// Deletes a product folder on a thread-pool thread: the entries in its "cal" subfolder
        /// first, then the folder itself with everything below it, and marks the details purged. A
        /// missing folder still returns true; any exception returns false.
        /// </summary>
        private async Task<bool> PurgeCalibration(CalibrationDetails calibrationDetails)
        {
            string functionName = nameof(PurgeCalibration);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "calibrationDetails", Value = calibrationDetails, Type = "CalibrationDetails" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            bool result = false;
            try
            {
                result = await Task.Run(() =>
                {
                    if (Directory.Exists(calibrationDetails.ProductIDFolderPath))
                    {
                        string calibrationPartNumberPath = Path.Combine(calibrationDetails.ProductIDFolderPath, "cal");

                        if (Directory.Exists(calibrationPartNumberPath))
                        { 

                            var calFiles = Directory.GetFileSystemEntries(calibrationPartNumberPath);
                            foreach (var calFile in calFiles)
                            {
                                File.Delete(calFile);
                            }
                        }

                        // The recursive delete removes whatever the entry loop left below the
                        // folder.
                        Directory.Delete(calibrationDetails.ProductIDFolderPath, true);
                        calibrationDetails.IsPurged = true;
                    }

                    return true;
                });

            }
            catch (Exception)
            {
                result = false;

            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName, returnValue: new() { Type = "bool", Value = result }), LogLevel.Debug);
            return result;
        }
        /// <summary>
        /// Fills the grid from the local selection table of one part number. Column headers come
        /// from that table, with "ECMCodeExpr" shown under the localized SCM code label; rows are
        /// skipped by the available-only and active-only preferences, and each kept row becomes a
        /// CalibrationSelectionTableRecord keyed in _rowExtraInfoMap. The table is then sorted by
        /// its first column.
        /// </summary>
        private void LoadCalSelectionRecords(ICalSelectionDataOM calibrationPartNumberDetails, List<string> selectedCertificatesList)
        {
            string functionName = "LoadCalSelectionRecords";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "calibrationPartNumberDetails", Value = calibrationPartNumberDetails, Type = "ICalSelectionDataOM"  },
                    new Argument{ Name = "selectedCertificatesList", Value = selectedCertificatesList, Type = "List<string>"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            DataTable dataTable = new DataTable();
            int counter = 0;
            try
            {
                // Certificates are already selected and valid, so fetch the Cal Selection Table for the part number.
                EltaNia.Services.CalibrationSelectionResultTable calSelectionResultTable = _speedECUCalibrationLocalDBService.GetCalibrationSelectionResultTable(calibrationPartNumberDetails as CalibrationPartNumberDetails);

                //If there are records , then do segregation.
                if (calSelectionResultTable != null && calSelectionResultTable.TableRows.Count > 0)
                {

                    //Get the headers from the calSelectionResultTable
                    foreach (var headerItem in calSelectionResultTable.TableHeaders)
                    {
                        dataTable.Columns.Add(headerItem.Equals("ECMCodeExpr") ? Application.Current.Resources["SCM_CODE"] as string : headerItem);
                    }
                    GridViewLocalCalFiles = dataTable;

                    // Preferences hold "True" or "False" text; anything other than "True", in any
                    // case, counts as off.
                    bool shouldShowAvailableOnly = _zenvivanCalPreferenceDBService.FetchCalPreferenceByName("ShowAvailableCalibrationsOnly").Equals("True", StringComparison.InvariantCultureIgnoreCase);
                    bool shouldShowActiveOnly = _zenvivanCalPreferenceDBService.FetchCalPreferenceByName("ShowActiveCalibrationsOnly").Equals("True", StringComparison.InvariantCultureIgnoreCase);

                    //Record segregation
                    foreach (EltaNia.Services.CalibrationSelectionTableRow calibrationTableRecord in calSelectionResultTable.TableRows)
                    {
                        // Example: with available-only on, a row whose IsAvailable is false is
                        // dropped; with active-only on, a replaced row is dropped.
                        if (shouldShowAvailableOnly && !calibrationTableRecord.IsAvailable)
                        {
                            continue;
                        }

                        if (shouldShowActiveOnly && calibrationTableRecord.IsReplaced)
                        {
                            continue;
                        }

                        CalibrationSelectionTableRecord calibrationSelectionTableViewOM = new EltaNia.Services.CalibrationSelectionTableRecord(calibrationPartNumberDetails as CalibrationPartNumberDetails, calibrationTableRecord.IsAvailable, calibrationTableRecord.IsReplaced);
                        DataRow dataRow = dataTable.NewRow();
                        {
                            // Cells are copied by position, so the header list and each row's
                            // cells line up index by index.
                            for (int i = 0; i < calibrationTableRecord.TableRowCells.Count; i++)
                            {
                                dataRow[i] = calibrationTableRecord.TableRowCells[i];
                                // The record's item keys mirror the table headers, except that
                                // "ECMCodeExpr" is stored as "SCM_CODE", the key read by the
                                // install, replacement and history code.
                                calibrationSelectionTableViewOM.RecordItems.Add(calSelectionResultTable.TableHeaders[i].Equals("ECMCodeExpr") ? "SCM_CODE" : calSelectionResultTable.TableHeaders[i], calibrationTableRecord.TableRowCells[i]);
                            }
                        }
                        dataTable.Rows.Add(dataRow);
                        // counter follows the index of the row just added, since only kept rows
                        // are added. The map is not reset here, so keys from the previous grid
                        // stay next to the new ones.
                        _rowExtraInfoMap[CreateKey(dataTable.Rows[counter++])] = calibrationSelectionTableViewOM;
                        GridViewLocalCalFiles = dataTable;
                    }

                    if (_gridViewLocalCalFiles.Rows.Count > 0)
                    {
                        // The first kept row, before sorting, becomes the selected record.
                        SelectCalSelectionRecord(GetExtraInfo(dataTable.Rows[0]) as ICalSelectionDataOM);
                    }
                    else
                    {
                        // Within this branch the source table has rows, so the flag is true: every
                        // row was filtered out, and the error row gets the full menu so a filter
                        // can be switched off.
                        bool isFilterApplied = (calSelectionResultTable.TableRows.Count > 0);
                        TryInvokeActiveDispatcher(() =>
                        {
                            GridViewLocalCalFiles?.Rows.Clear();
                            GridViewLocalCalFiles?.Columns.Clear();
                        });

                        AddCalSelectionErrorRecordToGrid(new ECUCalibrationError(20, -1), calibrationPartNumberDetails, isFilterApplied);
                    }
                }
                else
                {
                    // No table or no rows: error row without the filtered flag, which offers
                    // certificate selection only.
                    AddCalSelectionErrorRecordToGrid(new ECUCalibrationError(20, -1), calibrationPartNumberDetails, false);
                }
                // Runs for the error table too, which has a single column.
                SortDataTable(0);
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                                    "Exception occurred ", _className, functionName,
                                    exception: e), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
             "Exiting ", _className, functionName), LogLevel.Debug);
        }
        /// <summary>
        /// Sets the enabled and checked states of the current menu items for the grid row at
        /// rowIndex; items are matched by their localized headers.
        /// </summary>
        private void ContextMenu_Popup(int rowIndex)
        {
            foreach (var item in ContextMenuItems)
            {
                if (item.Header.Equals(Application.Current.Resources["CAL_GRID_CONTEXT_MENU_0"] as string))
                {
                    if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                    {
                       
                        // Send is enabled only for an available selection row while a connected
                        // item exists, and IsSendToSCMEnabled mirrors the item's state.
                        if ((GetExtraInfo(_gridViewLocalCalFiles.Rows[rowIndex]) as EltaNia.Services.ICalSelectionDataOM).Type == CalSelectionDataOMType.CalibrationSelectionRecord &&
                            (GetExtraInfo(_gridViewLocalCalFiles.Rows[rowIndex]) as CalibrationSelectionTableRecord).IsCalibrationAvailable)
                        {
                            item.MenuItemIsEnabled = true;
                        }
                        else
                        {
                            item.MenuItemIsEnabled = false;
                        }
                    }
                    else
                    {
                        item.MenuItemIsEnabled = false;
                    }
                    IsSendToSCMEnabled = item.MenuItemIsEnabled;
                }

                else if (item.Header.Equals(Application.Current.Resources["CAL_GRID_CONTEXT_MENU_3"] as string))
                {
                    string driveName = _zenvivanCalPreferenceDBService.FetchCalPreferenceByName("DefaultDrive");
                    // Ticked when the stored default drive equals the selected drive record's
                    // name.
                    item.MenuItemIsChecked = driveName.Equals((_selectedCalSelectionRecord as EltaNia.Services.CalibrationRecord).DriveName);
                }
                else if (item.Header.Equals(Application.Current.Resources["CAL_GRID_CONTEXT_MENU_5"] as string))
                {
                    // Replacement lookup is enabled only for selection rows marked as replaced.
                    if ((GetExtraInfo(_gridViewLocalCalFiles.Rows[rowIndex]) as EltaNia.Services.ICalSelectionDataOM).Type == CalSelectionDataOMType.CalibrationSelectionRecord)
                    {
                        if ((GetExtraInfo(_gridViewLocalCalFiles.Rows[rowIndex]) as EltaNia.Services.CalibrationSelectionTableRecord).IsCalibrationReplaced)
                        {
                            item.MenuItemIsEnabled = true;
                        }
                        else
                        {
                            item.MenuItemIsEnabled = false;
                        }
                    }
                    else
                    {
                        item.MenuItemIsEnabled = false;
                    }


                }


                else if (item.Header.Equals(Application.Current.Resources["CAL_GRID_CONTEXT_MENU_6"] as string))
                {
                    string value = _zenvivanCalPreferenceDBService.FetchCalPreferenceByName("ShowActiveCalibrationsOnly");
                    // Case-insensitive comparison with "True", matching what the toggles store.
                    item.MenuItemIsChecked = value.Equals("True", StringComparison.CurrentCultureIgnoreCase);
                }
                else if (item.Header.Equals(Application.Current.Resources["CAL_GRID_CONTEXT_MENU_7"] as string))
                {
                    string value = _zenvivanCalPreferenceDBService.FetchCalPreferenceByName("ShowAvailableCalibrationsOnly");
                    item.MenuItemIsChecked = value.Equals("True", StringComparison.CurrentCultureIgnoreCase);
                }
            }
        }
        /// <summary>
        /// Replaces the grid with one error column and one row holding two joined resource texts.
        /// The row is not added to _rowExtraInfoMap; the error model carrying the parent part
        /// number and filter flag is set as the selected record directly.
        /// </summary>
        private void AddCalSelectionErrorRecordToGrid(ECUCalibrationError errorCode, ICalSelectionDataOM parentTag,
            bool isFilterApplied = false)
        {
            string functionName = "AddCalSelectionErrorRecordToGrid";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "errorCode", Value = errorCode, Type = "ECUCalibrationError" },
                    new Argument{ Name = "parentTag", Value = parentTag, Type = "ICalSelectionDataOM" },
                    new Argument{ Name = "isFilterApplied", Value = isFilterApplied, Type = "bool" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            DataTable dataTable = new DataTable();
            ICalSelectionDataOM calibrationSelectionRecordError = new EltaNia.Services.CalibrationSelectionRecordError(parentTag, isFilterApplied)
            { Error = errorCode };

            dataTable.Columns.Add(Application.Current.Resources["ERROR"] as string);
            // The null-conditional ToString yields null when the second key is missing, and string
            // concatenation treats null as empty.
            dataTable.Rows.Add((Application.Current.Resources["CAL_FEATURE_ERROR_0020_1"] as string) + Application.Current.Resources["CAL_FEATURE_ERROR_0020_2"]?.ToString());

            GridViewLocalCalFiles = dataTable;
            SelectCalSelectionRecord(calibrationSelectionRecordError);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName), LogLevel.Debug);
        }

        private string GetDriveTypeName(DriveType driveType)
        {
            switch (driveType)
            {
                case DriveType.Unknown:
                    return Application.Current.Resources["DRIVE_UNKNOWN"] as string;

                case DriveType.NoRootDirectory:
                    return Application.Current.Resources["DRIVE_NOROOTDIR"] as string;

                case DriveType.Removable:
                    return Application.Current.Resources["DRIVE_REMOVABLE"] as string;

                case DriveType.Fixed:
                    return Application.Current.Resources["DRIVE_FIXED"] as string;

                case DriveType.Network:
                    return Application.Current.Resources["DRIVE_NETWORK"] as string;

                case DriveType.CDRom:
                    return Application.Current.Resources["DRIVE_CDROM"] as string;

                case DriveType.Ram:
                    return Application.Current.Resources["DRIVE_RAM"] as string;

                default:
                    return Application.Current.Resources["DRIVE_UNKNOWN"] as string;
            }
        }
        /// <summary>
        /// Recursively builds the tree below a parent node for one model: drive record, release,
        /// group, details, part number. Children are built before their own node is attached to the
        /// parent, and each attachment also appends the parent to CalibrationTreeViewNodes. Only
        /// drive nodes get expansion callbacks here.
        /// </summary>
        private void PopulateTreeview(EltaNia.Services.ICalSelectionDataOM calSelectionDataOM, CalibrationTreeNode CalibrationTreeNode)
        {
            switch (calSelectionDataOM.Type)
            {

                case CalSelectionDataOMType.CalibrationRecord:
                    var record = calSelectionDataOM as EltaNia.Services.CalibrationRecord;
                    var driveNode = new CalibrationTreeNode(record.DriveName, calSelectionDataOM);

                    SubscribeNodeCallbacks(driveNode);
                    // A drive with no releases gets a placeholder child with null Data, which the
                    // click handlers ignore.
                    if (record.CalibrationReleases?.Count > 0)
                    {
                        foreach (EltaNia.Services.ICalSelectionDataOM model in record.CalibrationReleases)
                        {
                            PopulateTreeview(model, driveNode);
                        }
                    }
                    else
                    {
                        driveNode.Children.Add(
                            new CalibrationTreeNode(
                                Application.Current.Resources["NO_CALIBRATIONS_FOUND"].ToString(),
                                null
                                ));
                    }
                    TryInvokeActiveDispatcher(() =>
                    {
                        // Attached to the parent through the dispatcher once its subtree is
                        // complete.
                        CalibrationTreeNode.Children.Add(driveNode);
                        CalibrationTreeViewNodes.Add(CalibrationTreeNode);
                    });

                    break;

                case CalSelectionDataOMType.CalibrationRelease:
                    var release = calSelectionDataOM as EltaNia.Services.CalibrationRelease;
                    var releaseNode = new CalibrationTreeNode(release.DisplayDate, calSelectionDataOM);
                    foreach (EltaNia.Services.ICalSelectionDataOM model in release.CalibrationGroups)
                    {
                        PopulateTreeview(model, releaseNode);
                    }
                    TryInvokeActiveDispatcher(() =>
                    {
                        CalibrationTreeNode.Children.Add(releaseNode);
                        CalibrationTreeViewNodes.Add(CalibrationTreeNode);
                    });

                    break;

                case CalSelectionDataOMType.CalibrationGroup:
                    var group = calSelectionDataOM as EltaNia.Services.CalibrationGroup;
                    var groupNode = new CalibrationTreeNode(group.GroupName, calSelectionDataOM);
                    foreach (EltaNia.Services.ICalSelectionDataOM data in group.Details)
                    {
                        PopulateTreeview(data, groupNode);
                    }
                    TryInvokeActiveDispatcher(() =>
                    {
                        CalibrationTreeNode.Children.Add(groupNode);
                        CalibrationTreeViewNodes.Add(CalibrationTreeNode);
                    });

                    break;

                case CalSelectionDataOMType.CalibrationDetails:
                    var details = calSelectionDataOM as EltaNia.Services.CalibrationDetails;
                    var detailsNode = new CalibrationTreeNode(details.ServiceMarketingName, calSelectionDataOM);
                    // Part number entries are cast to the concrete type in the loop.
                    foreach (EltaNia.Services.CalibrationPartNumberDetails data in details.PartNumbers)
                    {
                        PopulateTreeview(data, detailsNode);
                    }
                    TryInvokeActiveDispatcher(() =>
                    {
                        CalibrationTreeNode.Children.Add(detailsNode);
                        CalibrationTreeViewNodes.Add(CalibrationTreeNode);
                    });

                    break;

                case CalSelectionDataOMType.CalibrationPartNumberDetails:
                    var partNumberDetails = calSelectionDataOM as EltaNia.Services.CalibrationPartNumberDetails;
                    var partNumberNode = new CalibrationTreeNode(partNumberDetails.PartNumber, calSelectionDataOM);
                    TryInvokeActiveDispatcher(() =>
                    {
                        CalibrationTreeNode.Children.Add(partNumberNode);
                        CalibrationTreeViewNodes.Add(CalibrationTreeNode);
                    });

                    break;

                default:
                    // An unlisted type aborts the whole load; LoadLocalFiles catches this and
                    // shows its error dialog.
                    throw new Exception("Invalid node type triggered while populating calibration seleciton.");
            }
        }

        /// <summary>
        /// Removing first keeps at most one OnNodeExpanded subscription per node from this class.
        /// </summary>
        private void SubscribeNodeCallbacks(CalibrationTreeNode node)
        {
            node.OnExpanded -= OnNodeExpanded;
            node.OnExpanded += OnNodeExpanded;
        }

        private void UnSubscribeNodeCallbacks(CalibrationTreeNode node)
        {
            node.OnExpanded -= OnNodeExpanded;
        }

        /// <summary>
        /// Checks the typed SCM code online, then looks for a local copy, and sets the message,
        /// Save and Install state from both answers. Each query runs on a worker thread while a
        /// modal progress dialog is open, and a continuation closes it. Returns true unless an
        /// exception escaped.
        /// </summary>
        private async Task<bool> SearchCalibration()
        {
            string functionName = nameof(SearchCalibration);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Entered ", _className, functionName), LogLevel.Debug);
            // Feature parameters are fetched first; their value is not used in this method.
            await _zenvivanSpeedEcuCalibrationService.GetECUCalibrationFeatureParameters();
            bool result = false;
            _successMsgIconVisibility = Visibility.Collapsed;
            try
            {
                // Codes shorter than seven characters are rejected before any query: "ABC123"
                // gives the orange invalid-code message.
                if (_textBoxSCMCode == "" || _textBoxSCMCode.Length < 7)
                {
                    ShowMessage(Application.Current.Resources["INVALID_SCM_CODE_PLEASE_VALIDATE_AND_RETRY"] as string, Brushes.Orange);
                }
                else
                {
                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                    InderterminateDeterminateViewModel searchContext = new InderterminateDeterminateViewModel("", MessageType.Information, DialogResult.None);
                    searchContext.DialogTitle = Application.Current.Resources["CAL_DWNLD_FEATURE_DIALOG_TITLE"].ToString();
                    searchContext.Message = Application.Current.Resources["SEARCHING_CALIBRATION"].ToString();
                    searchContext.IsIndeterminateProperty = true;
                    IDialog searchDialog = dialogService.CreateDialog(searchContext);
                    ZenvivanCalibrationUpdateCheckResultDataOM calRevisionUpdateResult = null;
                    Task<bool> searchTask = Task.Factory.StartNew(() =>
                    {
                        BaseServices.Services.ICalibrationDetailsContext calibrationDetailsContext = new ZenvivanCalibrationDetailsContext(_textBoxSCMCode, CalibrationSource.Online, ZenvivanCalibrationServers.TorlalorCalibrationOverWeb, "");
                        // Runs on a worker thread while the progress dialog is shown modally.
                        calRevisionUpdateResult = (ZenvivanCalibrationUpdateCheckResultDataOM)_zenvivanSpeedEcuCalibrationService.IsCalibrationRevisionAvailable(EvsaNiaRegistrableAssembly.Instance.Token, calibrationDetailsContext).Result;
                        return true;
                    });
                    // Setting Result closes the progress dialog. This continuation runs on the UI
                    // thread, so only once the modal dialog is open, and also when the query throws.
                    searchTask.ContinueWith(t => { searchContext.Result = DialogResult.OK; }, TaskScheduler.FromCurrentSynchronizationContext());
                    TryInvokeActiveDispatcher(() =>
                    {
                        searchDialog.ShowDialog();
                    });
                    try
                    {
                        await searchTask;
                    }
                    catch (Exception ex)
                    {
                        searchContext.Result = DialogResult.OK;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                            "Exception occurred ", _className, functionName, exception: ex), LogLevel.Error);
                    }

                    // Null when the query threw or returned null; that goes to the error branch,
                    // which then shows an empty orange message.
                    CalibrationUpdateCheckResultDataOM updateCheckResult = calRevisionUpdateResult;
                    if (updateCheckResult != null && updateCheckResult.Error == null)
                    {
                        string message = string.Empty;
                        SolidColorBrush foreColor = Brushes.White;
                        // Base code and revision are stored before the local lookup because that
                        // lookup searches by the base code.
                        _lastSearchedAndAvailableBaseSCMCode = updateCheckResult.AvailableRevisionCode.Split('.')[0];
                        _lastSearchedAndAvailableRevision = updateCheckResult.AvailableRevisionCode.Split('.')[1];

                        InderterminateDeterminateViewModel localSearchContext = new InderterminateDeterminateViewModel("", MessageType.Information, DialogResult.None);
                        localSearchContext.DialogTitle = Application.Current.Resources["CAL_DWNLD_FEATURE_DIALOG_TITLE"].ToString();
                        localSearchContext.Message = Application.Current.Resources["SEARCHING_CALIBRATION"].ToString();
                        localSearchContext.IsIndeterminateProperty = true;
                        IDialog localSearchDialog = dialogService.CreateDialog(localSearchContext);
                        ZenvivanLocalCalAvailabilityCheckResultDataOM localCalibrationAvailabilityResult = null;
                        Task<bool> localSearchTask = Task.Factory.StartNew(() =>
                        {
                            // Searches every location ("*") for any revision of the base code.
                            localCalibrationAvailabilityResult = _speedECUCalibrationLocalDBService.IsLocalCalibrationCopyAvailable("*", _lastSearchedAndAvailableBaseSCMCode).Result;
                            return true;
                        });
                        localSearchTask.ContinueWith(t => { localSearchContext.Result = DialogResult.OK; }, TaskScheduler.FromCurrentSynchronizationContext());
                        TryInvokeActiveDispatcher(() =>
                        {
                            localSearchDialog.ShowDialog();
                        });
                        try
                        {
                            await localSearchTask;
                        }
                        catch (Exception ex)
                        {
                            localSearchContext.Result = DialogResult.OK;
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                                "Exception occurred ", _className, functionName, exception: ex), LogLevel.Error);
                        }

                        // No local copy: a replacement revision gets an orange notice, otherwise a
                        // green found message worded by whether a connected item exists. Save is
                        // enabled in both cases.
                        if (localCalibrationAvailabilityResult == null || localCalibrationAvailabilityResult.Result == EltaNia.Services.Result.NotAvailable)
                        {
                            // updateCheckResult and calRevisionUpdateResult are the same object;
                            // RevisonCalType is read through the derived type.
                            if (updateCheckResult.IsRevisionAvailable && calRevisionUpdateResult.RevisonCalType == RevisonCalType.Replacement)
                            {
                                message = string.Format(Application.Current.Resources["REPLACEMENT_CAL_DWNLD_CHECK"] as string, _textBoxSCMCode, updateCheckResult.AvailableRevisionCode);
                                foreColor = Brushes.Orange;
                            }
                            else
                            {
                                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                                {
                                    message = string.Format(Application.Current.Resources["CAL_FOUND_CLICK_SAVE_OR_INSTALL"] as string, updateCheckResult.AvailableRevisionCode);
                                }
                                else
                                {
                                    message = string.Format(Application.Current.Resources["CAL_FOUND_CLICK_SAVE"] as string, updateCheckResult.AvailableRevisionCode);
                                }
                                foreColor = Brushes.Green;
                                _successMsgIconVisibility = Visibility.Visible;
                            }
                            _saveBtnEnable = true;
                        }
                        else if (int.Parse(_lastSearchedAndAvailableRevision) > int.Parse(localCalibrationAvailabilityResult.FileRevision))
                        {
                            // Online revision newer than the local one, compared as integers:
                            // online "07" against local "05" gives 7 > 5, so Save is enabled.
                            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                            {
                                message = string.Format(Application.Current.Resources["CAL_FOUND_CLICK_SAVE_OR_INSTALL"] as string, updateCheckResult.AvailableRevisionCode);
                            }
                            else
                            {
                                message = string.Format(Application.Current.Resources["CAL_FOUND_CLICK_SAVE"] as string, updateCheckResult.AvailableRevisionCode);
                            }
                            foreColor = Brushes.Green;
                            _successMsgIconVisibility = Visibility.Visible;
                            _saveBtnEnable = true;
                        }
                        else
                        {
                            // Local copy with the same or a newer revision: the orange message
                            // shows its code and path, and Save stays disabled.
                            message = string.Format(Application.Current.Resources["LOCA_CAL_FILE_FOUND"] as string, _textBoxSCMCode + "." + localCalibrationAvailabilityResult.FileRevision, localCalibrationAvailabilityResult.AvailableAtPath);
                            foreColor = Brushes.Orange;
                        }
                        // Set again from the same code, so the values do not change here.
                        _lastSearchedAndAvailableBaseSCMCode = updateCheckResult.AvailableRevisionCode.Split('.')[0];
                        _lastSearchedAndAvailableRevision = updateCheckResult.AvailableRevisionCode.Split('.')[1];
                        // Recorded only after a result came back, so CheckTextChanged hides these
                        // results once the text changes.
                        _searchedText = _textBoxSCMCode;
                        // Install is enabled in every result branch while the connected item is
                        // connected and its system type is not "CANY2".
                        if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null
                            && _connectionViewModel.ConnectedItem.IsConnected
                            && _connectionViewModel.ConnectedItem.System.Controller.SystemType != "CANY2")
                        {
                            _installBtnEnable = true;
                        }
                        ShowMessage(message, foreColor);
                    }
                    else
                    {
                        _lastSearchedAndAvailableBaseSCMCode = string.Empty;
                        _lastSearchedAndAvailableRevision = string.Empty;
                        string errorMessage = string.Empty;
                        if (updateCheckResult != null && updateCheckResult.Error != null
                            && updateCheckResult.Error.ErrorCode.ToString().Length > 4)
                        {
                            // Error codes with more than four decimal digits are shown as eight
                            // hex digits plus the failure reason: 12345 becomes "00003039".
                            // Shorter codes are shown as two mnemonic texts joined by ". ".
                            errorMessage = string.Format(Application.Current.Resources["CAL_FEATURE_ERROR"].ToString(),
                                updateCheckResult.Error.ErrorCode.ToString("X8"),
                                Application.Current.Resources[_calibrationMainWindowViewModel.GetErrorCodeMnemonic(updateCheckResult.Error.FailureReasonCode)].ToString());
                        }
                        else if (updateCheckResult != null && updateCheckResult.Error != null)
                        {
                            errorMessage = Application.Current.Resources[_calibrationMainWindowViewModel.GetErrorCodeMnemonic(updateCheckResult.Error.ErrorCode)].ToString()
                                + ". " + Application.Current.Resources[_calibrationMainWindowViewModel.GetErrorCodeMnemonic(updateCheckResult.Error.FailureReasonCode)].ToString();
                        }
                        _successMsgIconVisibility = Visibility.Collapsed;
                        ShowMessage(errorMessage, Brushes.Orange);
                    }
                    NotifyPropertyChanged(nameof(SaveBtnEnable));
                    NotifyPropertyChanged(nameof(InstallBtnEnable));
                    NotifyPropertyChanged(nameof(SuccessMsgIconVisibility));
                }
                result = true;
            }
            catch (Exception e)
            {
                // Failures are logged at Info level and the method returns false.
                MsgLogger.Instance.LogMeassage("Error in SearchCalibration(). Error:" + e.Message, LogLevel.Info);
            }
            TryInvokeActiveDispatcher(() =>
            {
                CloseDelayIndicator();
            });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName, returnValue: new() { Type = "bool", Value = result }), LogLevel.Debug);
            return result;
        }

        /// <summary>
        /// Downloads the last searched base code and revision. A failure clears the remembered
        /// search, disables both buttons and shows the error; success disables Save, shows a
        /// message worded by connection state and reloads the local tree quietly. Without a
        /// remembered search it only asks the user to search first.
        /// </summary>
        private async Task<bool> DownloadAndSaveCalFile()
        {
            string functionName = nameof(DownloadAndSaveCalFile);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Entered ", _className, functionName), LogLevel.Debug);
            bool result = false;
            if (_lastSearchedAndAvailableBaseSCMCode != string.Empty && _lastSearchedAndAvailableRevision != string.Empty)
            {
                TryInvokeActiveDispatcher(() =>
                {
                    ShowDelayIndicator(Application.Current.Resources["SYSTEM_MSG"].ToString(),
                        Application.Current.Resources["DOWNLOADING_CALS_FROM_SERVER"].ToString());
                });
                // The request carries the remembered base code and revision, where the search
                // passed the typed code and an empty revision.
                BaseServices.Services.ICalibrationDetailsContext calibrationDetailsContext = new ZenvivanCalibrationDetailsContext(_lastSearchedAndAvailableBaseSCMCode, CalibrationSource.Online, ZenvivanCalibrationServers.TorlalorCalibrationOverWeb, _lastSearchedAndAvailableRevision);
                DownloadCalibrationResultDataOM downloadResult = await _zenvivanSpeedEcuCalibrationService.DownloadCalibration(EvsaNiaRegistrableAssembly.Instance.Token, calibrationDetailsContext, null);
                // Only a result carrying an Error counts as failure.
                if (downloadResult != null && downloadResult.Error != null)
                {
                    TryInvokeActiveDispatcher(() =>
                    {
                        CloseDelayIndicator();
                    });
                    _lastSearchedAndAvailableBaseSCMCode = string.Empty;
                    _lastSearchedAndAvailableRevision = string.Empty;
                    _saveBtnEnable = false;
                    _installBtnEnable = false;
                    string errorMessage = string.Empty;
                    // Same error formatting as SearchCalibration.
                    if (downloadResult.Error.ErrorCode.ToString().Length > 4)
                    {
                        errorMessage = string.Format(Application.Current.Resources["CAL_FEATURE_ERROR"].ToString(),
                            downloadResult.Error.ErrorCode.ToString("X8"),
                            Application.Current.Resources[_calibrationMainWindowViewModel.GetErrorCodeMnemonic(downloadResult.Error.FailureReasonCode)].ToString());
                    }
                    else
                    {
                        errorMessage = Application.Current.Resources[_calibrationMainWindowViewModel.GetErrorCodeMnemonic(downloadResult.Error.ErrorCode)].ToString()
                            + ". " + Application.Current.Resources[_calibrationMainWindowViewModel.GetErrorCodeMnemonic(downloadResult.Error.FailureReasonCode)].ToString();
                    }
                    SuccessMsgIconVisibility = Visibility.Collapsed;
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", errorMessage);
                    ShowMessage(errorMessage, Brushes.Orange);
                }
                else
                {
                    // Install stays as the search left it, so an install can follow the download.
                    _saveBtnEnable = false;
                    string successMessage;
                    // Wording depends on IsConnected of the connection view model, while
                    // SearchCalibration tests ConnectedItem instead.
                    if (_connectionViewModel != null && _connectionViewModel.IsConnected)
                    {
                        successMessage = string.Format(Application.Current.Resources["CAL_DONWLOAD_SAVE_SUCCESS_MESSAGE"] as string, _textBoxSCMCode + "." + _lastSearchedAndAvailableRevision);
                    }
                    else
                    {
                        successMessage = string.Format(Application.Current.Resources["CAL_DONWLOAD_SAVE_SUCCESS_OFFLINE_MESSAGE"] as string, _textBoxSCMCode + "." + _lastSearchedAndAvailableRevision);
                    }
                    SuccessMsgIconVisibility = Visibility.Visible;
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Calibration", successMessage);
                    ShowMessage(successMessage, Brushes.Green);
                    result = true;
                    // Quiet reload, so the new file appears in the tree without switching the
                    // current view.
                    await LoadLocalFiles(false);
                }
                TryInvokeActiveDispatcher(() =>
                {
                    CloseDelayIndicator();
                });
            }
            else
            {
                _lastSearchedAndAvailableBaseSCMCode = string.Empty;
                _lastSearchedAndAvailableRevision = string.Empty;
                string message = Application.Current.Resources["PLEASE_SEARCH_CAL_TO_DWLD_N_SAVE"] as string;
                ShowMessage(message, Brushes.Orange);
            }
            NotifyPropertyChanged(nameof(SaveBtnEnable));
            NotifyPropertyChanged(nameof(InstallBtnEnable));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName, returnValue: new() { Type = "bool", Value = result }), LogLevel.Debug);
            return result;
        }

        /// <summary>
        /// Installs the searched calibration. With no local copy it downloads one and, on success,
        /// runs this command again so the saved copy is found and installed; with a local copy it
        /// goes straight to SelectLocalCalibrationAndInstall.
        /// </summary>
        private async void ExecuteInstallBtnCommand(object obj)
        {
            string functionName = "ExecuteInstallBtnCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "obj", Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            // Requires a remembered search, as the save command does.
            if (_lastSearchedAndAvailableBaseSCMCode != string.Empty && _lastSearchedAndAvailableRevision != string.Empty)
            {
                TryInvokeActiveDispatcher(() =>
                {
                    ShowDelayIndicator(Application.Current.Resources["CAL_DWNLD_FEATURE_DIALOG_TITLE"].ToString(),
                        Application.Current.Resources["SEARCHING_LOCAL_CALIBRATION"].ToString());
                });
                // Local lookup across every location by base code, with its own busy indicator
                // that is closed right after.
                ZenvivanLocalCalAvailabilityCheckResultDataOM localCalibrationAvailabilityResult = await _speedECUCalibrationLocalDBService.IsLocalCalibrationCopyAvailable("*", _lastSearchedAndAvailableBaseSCMCode);
                TryInvokeActiveDispatcher(() =>
                {
                    CloseDelayIndicator();
                });
                if (localCalibrationAvailabilityResult == null || localCalibrationAvailabilityResult.Result == EltaNia.Services.Result.NotAvailable)
                {
                    if (await DownloadAndSaveCalFile())
                    {
                        // The repeated call redoes the local lookup; a failed download has cleared
                        // the remembered search, so no repeat happens then.
                        ExecuteInstallBtnCommand(obj);
                    }
                }
                else
                {
                    await SelectLocalCalibrationAndInstall(obj, localCalibrationAvailabilityResult);
                }
            }
            else
            {
                string message = Application.Current.Resources["PLEASE_SEARCH_CAL_TO_DWLD_N_SAVE"] as string;
                ShowMessage(message, Brushes.Orange);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
              "Exiting ", _className, functionName), LogLevel.Debug);
        }

        /// <summary>
        /// Writes the message fields and raises their notifications. SuccessMsgIconVisibility is
        /// announced too, because callers set its field directly before calling.
        /// </summary>
        private void ShowMessage(string message, SolidColorBrush ForeColor)
        {
            _notificationPanelVisibility = Visibility.Visible;
            _labelErrorMessageVisibility = Visibility.Visible;
            _labelErrorMessage = message;
            _labelErrorMessageForeGround = ForeColor;
            NotifyPropertyChanged(nameof(LabelErrorMessageVisibility));
            NotifyPropertyChanged(nameof(LabelErrorMessage));
            NotifyPropertyChanged(nameof(LabelErrorMessageForeGround));
            NotifyPropertyChanged(nameof(NotificationPanelVisibility));
            NotifyPropertyChanged(nameof(SuccessMsgIconVisibility));
        }

        #region Dynamic UI Code

        public ICommand NodeSelectedCommand { get; }

        public ICommand MouseRightButtonDownCommand { get; }

        public ICommand MouseLeftButtonDownCommand { get; }

        /// <summary>
        /// Every assignment switches the panel back to the This PC view and unticks the online
        /// search button, announcing DisplayView as null and then as this so the content is
        /// rebuilt.
        /// </summary>
        public CalibrationTreeNode SelectedNode
        {
            get => selectedNode;
            set
            {
                SetPropertyValue(ref selectedNode, value, true);
                _currentView = Application.Current.Resources["THIS_PC"] as string;
                _displayView = null;
                NotifyPropertyChanged(nameof(DisplayView));
                _displayView = this;
                _findOnlineBtnIsChecked = false;
                NotifyPropertyChanged(nameof(DisplayView));
                NotifyPropertyChanged(nameof(CurrentView));
                NotifyPropertyChanged(nameof(FindOnlineBtnIsChecked));
            }
        }

        /// <summary>
        /// Records the node only; the grid is filled by the click and expand handlers.
        /// </summary>
        private void ExecuteOnNodeSelected(object SelectedItem)
        {
            SelectedNode = (CalibrationTreeNode)SelectedItem;
           
        }


        /// <summary>
        /// Left click on a tree node: select it, clear the grid and start filling it for the node's
        /// model. The fill is not awaited, so anything after its first await finishes after this
        /// handler returns; sending is turned off meanwhile.
        /// </summary>
        private void ExecuteMouseLeftButtonDownCommand(object obj)
        {
            string functionName = nameof(ExecuteMouseLeftButtonDownCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "obj", Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);
            }
           
            try
            {
                CalibrationTreeNode selectedNode = obj as CalibrationTreeNode;
                if (selectedNode == null)
                    return;

                SelectedNode = selectedNode;
                if (GridViewLocalCalFiles != null)
                {
                    TryInvokeActiveDispatcher(() =>
                    {
                        GridViewLocalCalFiles?.Rows.Clear();
                        GridViewLocalCalFiles?.Columns.Clear();
                    });
                    NotifyPropertyChanged(nameof(GridViewLocalCalFiles));
                }

                if (SelectedNode?.Data != null)
                {
                    // Discarded task; exceptions inside it are caught and logged by
                    // AddNodeDataToGridAsync itself.
                    _ = AddNodeDataToGridAsync(SelectedNode, SelectedNode.Data,false);
                }
                IsSendToSCMEnabled = false;
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                                "Exception occurred ", _className, functionName,
                                exception: e), LogLevel.Error);
            }
        }
        /// <summary>
        /// Raised by nodes subscribed through SubscribeNodeCallbacks, the root and drive nodes;
        /// fills the grid the same way as a left click.
        /// </summary>
        private void OnNodeExpanded(CalibrationTreeNode node)
        {
            string functionName = nameof(OnNodeExpanded);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "node", Value = node, Type = "CalibrationTreeNode" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            try
            {
                CalibrationTreeNode selectedNode = node;
                if (selectedNode == null)
                    return;
                SelectedNode = selectedNode;


                if (SelectedNode?.Data != null)
                {
                    if (GridViewLocalCalFiles != null)
                    {
                        TryInvokeActiveDispatcher(() =>
                        {
                            GridViewLocalCalFiles.Rows.Clear();
                            GridViewLocalCalFiles.Columns.Clear();
                        });
                    }
                    // Not awaited, as in the left-click handler.
                    _ = AddNodeDataToGridAsync(SelectedNode, SelectedNode.Data, true);
                }
                IsSendToSCMEnabled = false;
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                                "Exception occurred ", _className, functionName,
                                exception: e), LogLevel.Error);
            }
        }
        /// <summary>
        /// Right click on a tree node: select it, fill the grid, then make the node's own model the
        /// selected record, so the context menu and its states describe the clicked node. Item
        /// states are evaluated against grid row 0.
        /// </summary>
        private void ExecuteMouseRightButtonDownCommand(object obj)
        {
            string functionName = nameof(ExecuteMouseRightButtonDownCommand);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new()
                {
                    new Argument{ Name = "obj", Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
                                "Entered ", _className, functionName,
                                arguments), LogLevel.Debug);

            }
            try
            {
                NotifyPropertyChanged(nameof(SelectedNode));
                SelectedNode = (CalibrationTreeNode)obj;
                if (SelectedNode != null && SelectedNode.Data != null)
                {
                    ICalSelectionDataOM? selectionDataOM = SelectedNode.Data;
                    if (selectionDataOM != null)
                    {
                        if (GridViewLocalCalFiles != null)
                        {
                            TryInvokeActiveDispatcher(() =>
                            {
                                GridViewLocalCalFiles.Rows.Clear();
                                GridViewLocalCalFiles.Columns.Clear();
                            });
                        }
                        _ = AddNodeDataToGridAsync(SelectedNode, selectionDataOM);
                        // Runs after the grid fill has started; for most node types that fill
                        // already selected the first row's model, and this line replaces it with
                        // the node's own model.
                        SelectCalSelectionRecord(selectionDataOM);
                        GetContextMenu(selectionDataOM);
                        // Row 0 of the freshly filled grid supplies the row-based states such as
                        // send and replacement.
                        ContextMenu_Popup(0);
                    }
                }
                else
                {
                    TryInvokeActiveDispatcher(() =>
                    {
                        ContextMenuItems?.Clear();
                    });
                }
                IsSendToSCMEnabled = false;
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                                "Exception occurred ", _className, functionName,
                                exception: e), LogLevel.Error);
            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug,
               "Exiting ", _className, functionName), LogLevel.Debug);
        }

        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        /// <summary>
        /// Attached property for a TreeView: when set to true, left and right mouse presses select
        /// the item under the pointer before the TreeView handles them. A WPF TreeView does not
        /// select on right click by itself, so the context menu would otherwise act on the
        /// previously selected node.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool),
                typeof(CalibrationSelectionPanelViewModel), new PropertyMetadata(false, OnEnabledChanged));


        /// <summary>
        /// Only TreeView targets are wired; setting false removes both handlers.
        /// </summary>
        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TreeView tree)
            {
                if ((bool)e.NewValue)
                {
                    tree.PreviewMouseLeftButtonDown += OnPreviewMouseButtonDown;
                    tree.PreviewMouseRightButtonDown += OnPreviewMouseButtonDown;
                }
                else
                {
                    tree.PreviewMouseLeftButtonDown -= OnPreviewMouseButtonDown;
                    tree.PreviewMouseRightButtonDown -= OnPreviewMouseButtonDown;
                }
            }
        }

        /// <summary>
        /// Preview events reach the TreeView before the item handles the press, so the item is
        /// selected first.
        /// </summary>
        private static void OnPreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeView tree)
            {
                // look under the mouse:
                if (e.OriginalSource is FrameworkElement source)
                {
                    TreeViewItem item = GetParentTreeViewItem(source);
                    // Selecting the item updates the tree's selection, which the node commands
                    // then see.
                    if (item != null) item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element until a TreeViewItem or the top is
        /// reached; returns null when the press was outside any item.
        /// </summary>
        private static TreeViewItem? GetParentTreeViewItem(DependencyObject element)
        {
            while (element != null && !(element is TreeViewItem))
            {
                element = VisualTreeHelper.GetParent(element);
            }

            return element as TreeViewItem;
        }

        /// <summary>
        /// Clears the selected record, which also disables sending.
        /// </summary>
        public void ResetSelection()
        {
            SelectedCalSelectionRecord = null;
        }

        #endregion Dynamic UI Code
    }
}
