/*
 * Builds and drives the main window's view model. The constructor creates shared view models,
 * registers them with the service locator and fills the tab strip with thirteen persistent tabs.
 * It also subscribes to connection, reflash, language, window-closing and tooltip events. On each
 * connection change, ConnectionViewModel_ConnectedItemChanged enables, hides, adds or removes tabs
 * according to the connected controller's SystemType, System.Id and run location, then picks the
 * tab to show. Reflash start and finish temporarily disable most tabs and later restore their
 * stored state. _persistentTabs, keyed by each tab's ViewModelType, and _allTimeEnabledTabs are
 * the state these handlers share.
 */
using EvsaNia.Common;
using EvsaNia.Presentation;
using EvsaNia.Properties;
using EvsaNia.ViewModels;
using Applications.Core;
using Common;
using Common.Models;
using CyvoDex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvsaNia
{
    /// <summary>
    /// Defines the <see cref="MainWindowViewModel" />
    /// </summary>
    public class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// Defines the _className
        /// </summary>
        private string _className = "MainWindowViewModel";

        /// <summary>
        /// Gets or sets the TitlebarTopAppContent
        /// </summary>
        public ViewModel TitlebarTopAppContent { get; set; } = new ViewModel();

        /// <summary>
        /// Gets the ApplicationContent
        /// </summary>
        public ApplicationContentViewModel ApplicationContent
        {
            // Backed by _applicationContent, which the constructor sets before any tab is built
            // and before the connection event is subscribed, so every handler finds it set.
            get
            {
                return _applicationContent;
            }

            // The setter is private, so code outside this class cannot swap the content object; it
            // can still change Items and ActiveItem on the object it gets.
            private set
            {
                _applicationContent = value;
            }
        }

        /// <summary>
        /// Gets the StatusBar information. It is exposed as ViewModel instead of StatusbarViewModel to remove the
        /// dependency of the status bar on the EvsaNia application, so that the main window can be reused.
        /// </summary>
        public ViewModel Status { get; private set; }

        /// <summary>
        /// Gets the content dialog view model
        /// </summary>
        public EmbeddedDialogViewModel ContentDialogViewModel { get; private set; }

        /// <summary>
        /// Defines the _persistentTabs
        /// </summary>
        private Dictionary<string, TabMenuItemViewModel> _persistentTabs = new Dictionary<string, TabMenuItemViewModel>();

        /// <summary>
        /// Defines the _allTimeEnabledTabs
        /// </summary>
        private readonly List<TabMenuItemViewModel> _allTimeEnabledTabs = new List<TabMenuItemViewModel>();

        /// <summary>
        /// Gets or sets a value indicating whether IsResizeGripVisible
        /// </summary>
        public bool IsResizeGripVisible { get; set; } = true;

        /// <summary>
        /// Defines the _reflashViewModel
        /// </summary>
        private ReflashViewModel _reflashViewModel;

        /// <summary>
        /// Defines the _dialogService
        /// </summary>
        private IDialogService _dialogService;

        /// <summary>
        /// Defines the _defaultTabMenuItem
        /// </summary>
        private TabMenuItemViewModel _defaultTabMenuItem;
        /// <summary>
        /// One AdapterViewModel instance is created in the constructor and registered, so later
        /// lookups of AdapterViewModel through the service locator return this same object.
        /// </summary>
        private AdapterViewModel _adapterViewModel;
        /// <summary>
        /// Serves both as the Connection tab's content and as the source of ConnectionChanged. It
        /// must exist before PreparePersistentTabMenuItems runs, because that method puts it
        /// straight into the first tab.
        /// </summary>
        private ConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Its Items hold every tab, both persistent and per-connection. Its ActiveItem is the tab
        /// on screen, which the connection handler and ImportExternalFile both change.
        /// </summary>
        private ApplicationContentViewModel _applicationContent;
        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindowViewModel"/> class.
        /// </summary>
        public MainWindowViewModel()
        {
            // Each logging method here writes an Entered line and an Exiting line through
            // BuildLogMsg. The constructor has no arguments to log, so the argument list, return
            // value and exception passed are all null.
            string functionName = "MainWindowViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Entered ", this._className, functionName, (List<global::Common.Models.Argument>)null, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);

            // subscribe to language changed event
            App.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            // If no IDialogService is registered yet, _dialogService stays null.
            // MainWindow_Closing calls it on every close attempt without a check, so a dialog
            // service must be registered before this constructor runs.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out IDialogService DS, string.Empty))
            {
                this._dialogService = DS;
            }
            
            // Registering the instance makes it the one any later lookup of AdapterViewModel
            // receives.
            _adapterViewModel = new AdapterViewModel();
            ApplicationContext.ServiceLocator.Register<AdapterViewModel>(_adapterViewModel);
            // The content object is assigned before PreparePersistentTabMenuItems fills its Items
            // and before any event handler is attached. Handlers that read
            // ApplicationContent.Items therefore never see it unset.
            ApplicationContentViewModel applicationContentViewModel = new ApplicationContentViewModel();
            this.ApplicationContent = applicationContentViewModel;

            // ViewModelType is set because the tab logic switches on it. "ConnectionViewModel" is
            // also the _persistentTabs key the constructor uses to find this tab and the
            // disconnect path uses to keep it.
            _connectionViewModel = new ConnectionViewModel()
            {
                ViewModelType = "ConnectionViewModel"
            };
            // Registered under the interface IConnectionViewModel, not the concrete type, so a
            // lookup must ask for the interface to get this instance.
            ApplicationContext.ServiceLocator.Register<IConnectionViewModel>(_connectionViewModel);
            // Every ConnectionChanged event runs ConnectionViewModel_ConnectedItemChanged, which
            // recomputes enabled state, visibility and the active tab for the whole tab strip.
            _connectionViewModel.ConnectionChanged += new EventHandler<ConnectionStatusChangedEventArgs>
                (ConnectionViewModel_ConnectedItemChanged);

            // The dialog view model is registered under the name "MainWindow", its TargetViewArea.
            // A lookup of EmbeddedDialogViewModel must pass that same name to get this instance.
            EmbeddedDialogViewModel contentDialogViewModel = new EmbeddedDialogViewModel();
            contentDialogViewModel.TargetViewArea = "MainWindow";
            ContentDialogViewModel = contentDialogViewModel;
            ApplicationContext.ServiceLocator.Register<EmbeddedDialogViewModel>(contentDialogViewModel.TargetViewArea, contentDialogViewModel);

            // Fills _persistentTabs and ApplicationContent.Items with the thirteen tabs and
            // returns the Connection tab. That tab becomes the fallback shown whenever no
            // preferred tab applies.
            this._defaultTabMenuItem = this.PreparePersistentTabMenuItems(applicationContentViewModel);

            // Connection, Settings and Help are looked up by key and collected in
            // _allTimeEnabledTabs. After every connection change these three are forced back to
            // enabled and visible, whatever the controller branch set. A missing key leaves that
            // tab out of the list without error.
            if (this._persistentTabs.TryGetValue("ConnectionViewModel", out TabMenuItemViewModel value))
            {
                this._allTimeEnabledTabs.Add(value);
            }

            if (this._persistentTabs.TryGetValue("SettingsViewModel", out TabMenuItemViewModel tabMenuItemViewModel))
            {
                this._allTimeEnabledTabs.Add(tabMenuItemViewModel);
            }

            if (this._persistentTabs.TryGetValue("HelpViewModel", out TabMenuItemViewModel tabMenuItemViewModel2))
            {
                this._allTimeEnabledTabs.Add(tabMenuItemViewModel2);
            }

            // The Connection tab is the first tab shown, before any connection event arrives.
            applicationContentViewModel.ActiveItem = this._defaultTabMenuItem;
            // The status bar is registered as StatusbarViewModel but exposed through Status only
            // as ViewModel. This class therefore casts it back whenever it sets the connection
            // text.
            StatusbarViewModel statusbar = new StatusbarViewModel();
            // This registered WorkOrderDashboardViewModel is the instance the connection handler,
            // ImportExternalFile and MainWindow_Closing later fetch with an empty name.
            ApplicationContext.ServiceLocator.Register<WorkOrderDashboardViewModel>(new WorkOrderDashboardViewModel());
            ApplicationContext.ServiceLocator.Register<StatusbarViewModel>(statusbar);
            this.Status = (ViewModel)statusbar;
            ((StatusbarViewModel)this.Status).ConnectionStatus = Convert.ToString(Application.Current.Resources["EQUIPMENTDISCONNECTED"]);
            // Application.Current.MainWindow must already be set when this constructor runs, since
            // the Closing subscription dereferences it.
            Application.Current.MainWindow.Closing += MainWindow_Closing;

            // A reflash view model that is already registered is wired up here. If it is
            // registered later, OnServiceLocatorServiceChanged handles that key and wires it up
            // instead.
            if (ApplicationContext.ServiceLocator.TryGetInstance<ReflashViewModel>(out ReflashViewModel reflashViewModel, string.Empty))
            {
                this._reflashViewModel = reflashViewModel;
                this.UpdateReflashEventHandlers();
            }

            // RegisterClassHandler attaches OnAnyToolTipOpened to the Opened event of every
            // ToolTip in the application, not only those in this window. WPF offers no way to
            // remove a class handler.
            EventManager.RegisterClassHandler(typeof(ToolTip),
            ToolTip.OpenedEvent, new RoutedEventHandler(OnAnyToolTipOpened));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Exiting ", this._className, functionName, (List<global::Common.Models.Argument>)null, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);
        }

        /// <summary>
        /// <JA>
        /// サービスに変更があった際に呼び出される処理
        /// </JA>
        /// </summary>
        /// <param name="sender">
        /// The sender
        /// </param>
        /// <param name="eventArgs">
        /// The eventArgs <see cref="ServiceChangedEventArgs"/>
        /// </param>
        protected override void OnServiceLocatorServiceChanged(object sender, ServiceChangedEventArgs eventArgs)
        {
            // The argument list is built only when INFO logging is enabled, which keeps the call
            // cheap otherwise. The Exiting line at the end is written without that check.
            string functionName = "OnServiceLocatorServiceChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.LOG_INFO))
            {
                List<global::Common.Models.Argument> methodArguments =
                        new List<global::Common.Models.Argument>()
                        {
                        new global::Common.Models.Argument()
                        {
                        Name = "sender",
                        Value = sender,
                        Type = "object",
                        },
                        new global::Common.Models.Argument()
                        {
                        Name = "eventArgs",
                        Value = eventArgs,
                        Type = "ServiceChangedEventArgs",
                        }
                        };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Entered ", this._className, functionName, methodArguments, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);
            }

            // The base handler runs first; this override then reacts only to the ReflashViewModel
            // key.
            base.OnServiceLocatorServiceChanged(sender, eventArgs);

            // The key is built like the constructor's lookup, with type ReflashViewModel and the
            // same string.Empty name, so only that registration leads to a rewire. A null
            // eventArgs is ignored.
            if (eventArgs != null && eventArgs.ServiceKey.Equals(new ServiceKey<ReflashViewModel>(string.Empty)))
            {
                // The as cast yields null when the new service is not a ReflashViewModel. In that
                // case UpdateReflashEventHandlers subscribes nothing and OnReflashStateUpdate
                // skips its tab changes.
                this._reflashViewModel = (eventArgs.NewService as ReflashViewModel);
                this.UpdateReflashEventHandlers();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Exiting ", this._className, functionName, (List<global::Common.Models.Argument>)null, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);
        }

        /// <summary>
        /// The OnAnyToolTipOpened
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/></param>
        private void OnAnyToolTipOpened(object sender, RoutedEventArgs e)
        {
            // A sender that is not a ToolTip, or a ToolTip with no PlacementTarget, is left as it
            // is.
            if (sender is ToolTip toolTip)
            {
                UIElement target = toolTip.PlacementTarget;
                if (target != null)
                {
                    // Check if the mouse is over the element
                    if (!target.IsMouseOver)
                    {
                        // A tooltip that opened while the pointer is not over its target is closed
                        // at once, so tooltips stay up only for the element under the mouse.
                        toolTip.IsOpen = false;
                    }
                }
            }
        }

        /// <summary>
        /// The UpdateReflashEventHandlers
        /// </summary>
        private void UpdateReflashEventHandlers()
        {
            // Unsubscribing before subscribing keeps exactly one subscription per event, even when
            // this runs twice for the same instance. Removing a handler that was never added does
            // nothing.
            if (this._reflashViewModel != null)
            {
                this._reflashViewModel.ReflashStarted -= OnReflashStateUpdate;
                this._reflashViewModel.ReflashFinished -= OnReflashStateUpdate;
                this._reflashViewModel.ReflashStarted += OnReflashStateUpdate;
                this._reflashViewModel.ReflashFinished += OnReflashStateUpdate;
            }
        }

        /// <summary>
        /// The OnReflashStateUpdate
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void OnReflashStateUpdate(object sender, EventArgs e)
        {
            // Both ReflashStarted and ReflashFinished arrive here. Which event fired is not taken
            // from the arguments; it is derived from IsReflashInProgress at the moment of the
            // call.
            string functionName = nameof(OnReflashStateUpdate);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.LOG_INFO))
            {
                List<global::Common.Models.Argument> methodArguments =
                        new List<global::Common.Models.Argument>()
                        {
                        new global::Common.Models.Argument()
                        {
                        Name = "sender",
                        Value = sender,
                        Type = "object",
                        },
                        new global::Common.Models.Argument()
                        {
                        Name = "e",
                        Value = e,
                        Type = "EventArgs",
                        }
                        };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Entered ", this._className, functionName, methodArguments, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);
            }

            // Without a reflash view model, the event only produces the Entered and Exiting log
            // lines.
            if (this._reflashViewModel != null)
            {
                // If IsReflashInProgress is false when the event arrives, the pass is treated as a
                // finish and stored states are restored; if it is true, the pass is treated as a
                // start.
                bool isReflashComplete = !this._reflashViewModel.IsReflashInProgress;
                // The builder collects a single log line for the whole pass, for example
                // "ReflashState: Started | Tab: 'Faults' - Enabled to Disabled ; ". It is written
                // once at DEBUG level after the loop.
                StringBuilder stateLogBuilder = new StringBuilder();

                string reflashState = isReflashComplete ? "Finished" : "Started";
                stateLogBuilder.Append("ReflashState: " + reflashState + " | ");

                // Disable or enable all TabMenuItemViewModel objects except for calibration and connection tab during reflash.
                foreach (object item in this.ApplicationContent.Items)
                {
                    // Only tab items are changed, and each is recognised by Content.ViewModelType.
                    // A tab whose content is replaced behaves the same here as long as the new
                    // content carries the same ViewModelType.
                    if (item is TabMenuItemViewModel tabMenuItemViewModel)
                    {
                        /* FX - Since, Tab is added to UI XML, it will not be directly access the ApplicationContent items here.
                            * so handling with ViewModelType initialized to each of the tab.
                            */
                        string enableString = tabMenuItemViewModel.IsEnabled ? "Enabled" : "Disabled";

                        //FX : Code fix for adding log for Tab Name.
                        stateLogBuilder.Append("Tab: '" + tabMenuItemViewModel.Header.Text + "' - " + enableString);

                        switch (tabMenuItemViewModel.Content.ViewModelType)
                        {
                            // Calibration and Connection are forced enabled on both start and
                            // finish, and no previous state is stored for them.
                            case "CalibrationViewModel":
                            case "ConnectionViewModel":
                                // During reflash, Calibration and Connection tab must be available.
                                tabMenuItemViewModel.IsEnabled = true;
                                break;
                            default:
                                // On finish, each tab gets back the IsEnabled value stored when
                                // the reflash started; a tab with no stored value keeps its
                                // current state. Example: Faults, enabled before the start, is
                                // stored as true, disabled during the reflash and re-enabled on
                                // finish. A tab that was already disabled stays disabled.
                                if (isReflashComplete)
                                {
                                    // If reflash is complete, restore previous enabled state (if applicable for tab).
                                    if (tabMenuItemViewModel.TryGetAttachedPropertyValue("PreviousTabEnabledState", out bool restoreEnabledState))
                                    {
                                        tabMenuItemViewModel.IsEnabled = restoreEnabledState;
                                    }
                                }
                                else
                                {
                                    // During reflash, disable UI element for user interaction (if applicable for tab).
                                    // 現在の有効状態を記録しておき、タスク完了時に復帰する
                                    tabMenuItemViewModel.TrySetAttachedPropertyValue("PreviousTabEnabledState", tabMenuItemViewModel.IsEnabled, addIfNotExist: true);   // each reflash stores its own state
                                    // isReflashComplete is false in this branch, so this disables
                                    // the tab. Only IsEnabled changes here; Visibility is not
                                    // recomputed, so a tab that was visible stays visible while
                                    // disabled.
                                    tabMenuItemViewModel.IsEnabled = isReflashComplete;
                                }
                                break;
                        }

                        // FX : Code fix for adding log for Tab IsEnabled to IsDisabled.
                        enableString = tabMenuItemViewModel.IsEnabled ? "Enabled" : "Disabled";
                        stateLogBuilder.Append(" to " + enableString + " ; ");
                    }
                }

                // Written at DEBUG level, once per event, after all tabs have been processed.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_DEBUG, stateLogBuilder.ToString(), _className, functionName, (List<global::Common.Models.Argument>)null, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_DEBUG);

                // Asks WPF to re-evaluate CanExecute on commands, so controls bound to commands
                // reflect the new enabled states without waiting for the next input event.
                CommandManager.InvalidateRequerySuggested();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Exiting ", this._className, functionName, (List<global::Common.Models.Argument>)null, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);
        }

        /// <summary>
        /// The PreparePersistentTabMenuItems
        /// </summary>
        /// <param name="applicationContentViewModel">The applicationContentViewModel<see cref="ApplicationContentViewModel"/></param>
        /// <returns>The <see cref="TabMenuItemViewModel"/></returns>
        private TabMenuItemViewModel PreparePersistentTabMenuItems(ApplicationContentViewModel applicationContentViewModel)
        {
            // Each header's text and icon come from application resources, read once here; only
            // the Help header is refreshed later on a language change. The Connection tab's
            // content is the shared _connectionViewModel rather than a new object.
            var connectionTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = true,
                Visibility = Visibility.Visible,
                DisplayOrder = 10,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-CONNECTION"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.Connection"])
                },
                Content = _connectionViewModel
            };

            // Tabs that need a connected controller start disabled and collapsed, and the
            // connection handler enables them per controller. Controller tabs added on connect use
            // DisplayOrder 11, which places them between Connection (10) and this Dataplate tab
            // (20).
            var dataplateTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = false,
                Visibility = Visibility.Collapsed,
                DisplayOrder = 20,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-DATAPLATE"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.DataPlate"])
                },
                Content = new DataplateViewModel() { ViewModelType = "DataplateViewModel" }
            };

            var faultsTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = false,
                Visibility = Visibility.Collapsed,
                DisplayOrder = 30,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-FAULTS"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.Faults"])
                },
                Content = new FaultsViewModel() { ViewModelType = "FaultsViewModel" }
            };

            var parametersTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = false,
                Visibility = Visibility.Collapsed,
                DisplayOrder = 40,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-FEATURESANDPARAMETERS"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.Parameter"])
                },
                Content = new ParametersViewModel() { ViewModelType = "ParametersViewModel" }
            };

            var monitoringTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = false,
                Visibility = Visibility.Collapsed,
                DisplayOrder = 50,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-MONITORING"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.Monitoring"])

                },
                Content = new MonitoringViewModel() { ViewModelType = "MonitoringViewModel" }
            };

            var testsTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = false,
                Visibility = Visibility.Collapsed,
                DisplayOrder = 60,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-TESTS"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.Tests"])
                },
                Content = new TestsViewModel() { ViewModelType = "TestsViewModel" }
            };

            var specialFeaturesTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = false,
                Visibility = Visibility.Collapsed,
                DisplayOrder = 70,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-SPECIALFEATURES"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.SpecialFeature"])
                },
                Content = new SpecialFeaturesViewModel() { ViewModelType = "SpecialFeaturesViewModel" }
            };

            // Calibration starts enabled and visible, as do Connection, Work Orders, Settings and
            // Help. Five of the thirteen tabs are therefore usable before any connection.
            var calibrationTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = true,
                Visibility = Visibility.Visible,
                DisplayOrder = 80,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-CALIBRATIONS"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.Calibration"])
                },
                Content = new CalibrationViewModel() { ViewModelType = "CalibrationViewModel" }
            };

            // Several connection branches later replace this content with a fresh
            // WorkOrdersViewModel that has the same ViewModelType.
            var workOrdersTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = true,
                Visibility = Visibility.Visible,
                DisplayOrder = 90,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-WORKORDERS"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.WorkOrder"])
                },
                Content = new WorkOrdersViewModel() { ViewModelType = "WorkOrdersViewModel" }
            };

            var auditTrailTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = false,
                Visibility = Visibility.Collapsed,
                DisplayOrder = 100,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-AUDITTRAIL"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.AuditTrail"])
                },
                Content = new AuditTrailViewModel() { ViewModelType = "AuditTrailViewModel" }
            };

            // The battery dashboard has DisplayOrder 110 but is appended to Items last, after
            // Settings (120) and Help (130), so its list position and DisplayOrder disagree.
            var batteryDashboardTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = false,
                Visibility = Visibility.Collapsed,
                DisplayOrder = 110,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-BATTERYDASHBOARD"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.BatteryDashboard"])
                },
                Content = new BatteryDashboardFeatureViewModel() { ViewModelType = "BatteryDashboardFeatureViewModel" }
            };

            var settingsTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = true,
                Visibility = Visibility.Visible,
                DisplayOrder = 120,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-SETTINGS"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.Setting"])
                },
                Content = new SettingsViewModel() { ViewModelType = "SettingsViewModel" }
            };

            var helpTabMenuItem = new TabMenuItemViewModel()
            {
                IsEnabled = true,
                Visibility = Visibility.Visible,
                DisplayOrder = 130,
                Header = new TabMenuHeaderViewModel
                {
                    Text = Convert.ToString(Application.Current.Resources["TAB-HELP"]),
                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.Help"])
                },
                Content = new HelpViewModel() { ViewModelType = "HelpViewModel" }
            };
            // Each key equals the ViewModelType set on that tab's content; the disconnect path
            // relies on this to tell persistent tabs from tabs added per connection.
            // Dictionary.Add throws on a duplicate key, so this method can run only once per
            // instance.
            this._persistentTabs.Add("ConnectionViewModel", connectionTabMenuItem);
            this._persistentTabs.Add("DataplateViewModel", dataplateTabMenuItem);
            this._persistentTabs.Add("FaultsViewModel", faultsTabMenuItem);
            this._persistentTabs.Add("ParametersViewModel", parametersTabMenuItem);
            this._persistentTabs.Add("MonitoringViewModel", monitoringTabMenuItem);
            this._persistentTabs.Add("TestsViewModel", testsTabMenuItem);
            this._persistentTabs.Add("SpecialFeaturesViewModel", specialFeaturesTabMenuItem);
            this._persistentTabs.Add("CalibrationViewModel", calibrationTabMenuItem);
            this._persistentTabs.Add("WorkOrdersViewModel", workOrdersTabMenuItem);
            this._persistentTabs.Add("AuditTrailViewModel", auditTrailTabMenuItem);
            this._persistentTabs.Add("SettingsViewModel", settingsTabMenuItem);
            this._persistentTabs.Add("HelpViewModel", helpTabMenuItem);
            this._persistentTabs.Add("BatteryDashboardFeatureViewModel", batteryDashboardTabMenuItem);
            // The connection handler walks Items in this order. When several tabs set preferredTab
            // in one pass, the one later in this list wins.
            applicationContentViewModel.Items.Add(connectionTabMenuItem);
            applicationContentViewModel.Items.Add(dataplateTabMenuItem);
            applicationContentViewModel.Items.Add(faultsTabMenuItem);
            applicationContentViewModel.Items.Add(parametersTabMenuItem);
            applicationContentViewModel.Items.Add(monitoringTabMenuItem);
            applicationContentViewModel.Items.Add(testsTabMenuItem);
            applicationContentViewModel.Items.Add(specialFeaturesTabMenuItem);
            applicationContentViewModel.Items.Add(calibrationTabMenuItem);
            applicationContentViewModel.Items.Add(workOrdersTabMenuItem);
            applicationContentViewModel.Items.Add(auditTrailTabMenuItem);
            applicationContentViewModel.Items.Add(settingsTabMenuItem);
            applicationContentViewModel.Items.Add(helpTabMenuItem);
            applicationContentViewModel.Items.Add((CollectionItemViewModel)batteryDashboardTabMenuItem);
            // The Connection tab is returned and stored by the constructor as _defaultTabMenuItem.
            return connectionTabMenuItem;
        }

        /// <summary>
        /// The ConnectionViewModel_ConnectedItemChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="eventArgs">The eventArgs<see cref="ConnectionStatusChangedEventArgs"/></param>
        private void ConnectionViewModel_ConnectedItemChanged(object sender, ConnectionStatusChangedEventArgs eventArgs)
        {
            // preferredTab holds the tab to show after the update. isWorkOrderModeReset records
            // that Work Orders got new content while enabled. isControllerHandled records that a
            // connected controller was found, which skips the disconnect cleanup.
            TabMenuItemViewModel preferredTab = null;
            bool isWorkOrderModeReset = false;
            bool isControllerHandled = false;
            string functionName = "ConnectionViewModel_ConnectedItemChanged";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.LOG_INFO))
            {
                List<global::Common.Models.Argument> methodArguments =
                        new List<global::Common.Models.Argument>()
                        {
                        new global::Common.Models.Argument()
                        {
                        Name = "sender",
                        Value = sender,
                        Type = "object",
                        },
                        new global::Common.Models.Argument()
                        {
                        Name = "eventArgs",
                        Value = eventArgs,
                        Type = "ConnectionStatusChangedEventArgs",
                        }
                        };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Entered ", this._className, functionName, methodArguments, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);
            }
            // Only a Connected status with a non-null item, System and Controller reaches the
            // per-controller branches. Anything else, including a null eventArgs, falls through to
            // the disconnect cleanup below.
            if (eventArgs != null && eventArgs.CurrentStatus == ViewModels.ConnectionStatus.Connected)
            {
                var currentConnectedItem = eventArgs.CurrentItem;
                if (currentConnectedItem != null && currentConnectedItem.System != null)
                {
                    var controller = currentConnectedItem.System.Controller;
                    if (controller != null)
                    {
                        isControllerHandled = true;
                        // The run location is read once here and consulted only by the ELFA3,
                        // GEN45 and TELMERIO/CYLADOR/MSCM branches.
                        var runLocation = currentConnectedItem.CurrentRunLocation;
                        // SystemType is tested against each branch in turn, and the final else
                        // makes sure exactly one branch runs. For NORLEDOR every item, persistent
                        // or not, is disabled and collapsed, then a controller tab is appended.
                        // The all-time loop later restores Connection, Settings and Help.
                        if (ControllerViewModelFactory.NORLEDOR == controller.SystemType)
                        {
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                item.IsEnabled = false;
                                UpdateVisibility(item);
                            }

                            // A new tab is added on each NORLEDOR connect. It is removed only on the
                            // disconnect path, which drops every tab whose type is not a
                            // persistent key.
                            var norledorTabMenuItem = new TabMenuItemViewModel
                            {
                                IsEnabled = currentConnectedItem.IsEnabled,
                                DisplayOrder = 11,
                                Header = new TabMenuHeaderViewModel
                                {
                                    Text = eventArgs.CurrentItem.System.Title,
                                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.Norledor_Galrotec"])
                                },
                                Content = new NorledorViewModel() { ViewModelType = "NorledorViewModel" }
                            };
                            // UpdateVisibility is not called for the new tab. Its IsEnabled
                            // mirrors the connected item's IsEnabled, and it becomes the preferred
                            // tab.
                            this.ApplicationContent.Items.Add(norledorTabMenuItem);
                            preferredTab = norledorTabMenuItem;
                        }
                        else if ("CANY2" == controller.SystemType)
                        {
                            // Only Calibration (always) and Special Features (when connected) are
                            // enabled, and Special Features is preferred even when it ends up
                            // disabled. UpdateVisibility runs only inside the type check here, so
                            // any item that is not a tab keeps its visibility.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        case "CalibrationViewModel":
                                            tabMenuItem.IsEnabled = true;
                                            break;
                                        case "SpecialFeaturesViewModel":
                                            tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                            preferredTab = tabMenuItem;
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                    }

                                    UpdateVisibility(item);
                                }
                            }
                        }
                        else if (ControllerViewModelFactory.BP74E == controller.SystemType)
                        {
                            // As with NORLEDOR, every item is disabled and collapsed before a
                            // controller tab may be added.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                item.IsEnabled = false;
                                UpdateVisibility(item);
                            }

                            // If SystemViewModel is not a BP74EViewModel, no tab is added and
                            // preferredTab stays null. The Connection tab is then shown and the
                            // status bar is set to the disconnected text, even though the status
                            // is Connected.
                            BP74EViewModel bp74eViewModel = eventArgs.CurrentItem.SystemViewModel as BP74EViewModel;
                            if (bp74eViewModel != null)
                            {
                               // Unlike the NORLEDOR and GALROTEC tabs, the content is the
                               // connected item's own view model, so its ViewModelType is whatever
                               // that object carries. Whether the disconnect path removes this tab
                               // depends on that value not being a persistent key.
                               var bp74eTabMenuItem = new TabMenuItemViewModel
                                {
                                    IsEnabled = currentConnectedItem.IsEnabled,
                                    DisplayOrder = 11,
                                    Header = new TabMenuHeaderViewModel
                                    {
                                    Text = currentConnectedItem.System.Title,
                                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.Norledor_Galrotec"])
                                    },
                                    Content = bp74eViewModel
                                };
                            this.ApplicationContent.Items.Add(bp74eTabMenuItem);
                            preferredTab = bp74eTabMenuItem;
                            }
                        }
                        else if (ControllerViewModelFactory.GALROTEC == controller.SystemType)
                        {
                            // Same pattern as NORLEDOR: every item is disabled and collapsed, then
                            // a tab with DisplayOrder 11 and a new GalrotecViewModel is appended
                            // and preferred.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                item.IsEnabled = false;
                                UpdateVisibility(item);
                            }

                            var galrotecTabMenuItem = new TabMenuItemViewModel
                            {
                                IsEnabled = currentConnectedItem.IsEnabled,
                                DisplayOrder = 11,
                                Header = new TabMenuHeaderViewModel
                                {
                                    Text = currentConnectedItem.System.Title,
                                    IconText = Convert.ToString(Application.Current.Resources["UI.TextElement.FontIcons.CmiMobile.Norledor_Galrotec"])
                                },
                                Content = new GalrotecViewModel() { ViewModelType = "GalrotecViewModel" }
                            };
                            this.ApplicationContent.Items.Add(galrotecTabMenuItem);
                            preferredTab = galrotecTabMenuItem;
                        }
                        else if ("ELFA3" == controller.SystemType)
                        {
                            // Tabs depend on System.Id and run location. Example: for Id ELFA3_1
                            // running standalone, Calibration is enabled and preferred, Parameters
                            // is off and Work Orders on because of the Id, and Faults and
                            // Monitoring are off because they need the hosted cloud.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        case "CalibrationViewModel":
                                            if (currentConnectedItem.System.Id.Equals("ELFA3_0"))
                                            {
                                                tabMenuItem.IsEnabled = false;
                                            }
                                            else
                                            {
                                                tabMenuItem.IsEnabled = true;
                                                if (RunLocation.Standalone == runLocation)
                                                {
                                                    preferredTab = tabMenuItem;
                                                }
                                            }
                                            break;
                                        case "DataplateViewModel":
                                            // Dataplate is changed only on the hosted cloud. In
                                            // any other run location its IsEnabled stays as the
                                            // previous pass left it, and UpdateVisibility then
                                            // follows that value.
                                            if (RunLocation.USHostedCloud == runLocation)
                                            {
                                                tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                                preferredTab = tabMenuItem;
                                            }
                                            break;
                                        case "MonitoringViewModel":
                                        case "FaultsViewModel":
                                            tabMenuItem.IsEnabled = (currentConnectedItem.IsConnected) && (RunLocation.USHostedCloud == runLocation);
                                            break;
                                        case "ParametersViewModel":
                                            if (currentConnectedItem.System.Id.Equals("ELFA3_1"))
                                            {
                                                tabMenuItem.IsEnabled = false;
                                            }
                                            else
                                            {
                                                tabMenuItem.IsEnabled = (currentConnectedItem.IsConnected) && (RunLocation.USHostedCloud == runLocation);
                                            }
                                            break;
                                        case "WorkOrdersViewModel":
                                            if ((currentConnectedItem.System.Id.Equals("ELFA3_1")))
                                            {
                                                tabMenuItem.IsEnabled = true;
                                                tabMenuItem.Content = new WorkOrdersViewModel() { ViewModelType = "WorkOrdersViewModel" };
                                                // Work Orders was just enabled, so this check always
                                                // sets isWorkOrderModeReset for ELFA3_1.
                                                if (item.IsEnabled)
                                                {
                                                    isWorkOrderModeReset = true;
                                                }
                                            }
                                            else
                                            {
                                                tabMenuItem.IsEnabled = false;
                                            }
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                    }
                                }

                                // Here UpdateVisibility runs for every item, including any that
                                // are not tabs.
                                UpdateVisibility(item);
                            }
                        }
                        else if ("GEN45" == controller.SystemType)
                        {
                            // The bitwise & on bools below gives the same result as && but
                            // evaluates both sides. Example: hosted cloud with a comm type other
                            // than AENET5_0 enables Dataplate (preferred), Monitoring, Parameters,
                            // Special Features, Faults, Tests, Work Orders and Calibration.
                            // Standalone leaves only Calibration, which is then preferred.
                            bool isConnectedUsCloud = (RunLocation.USHostedCloud == runLocation);
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        case "CalibrationViewModel":
                                            if (RunLocation.Standalone == runLocation)
                                            {
                                                preferredTab = item as TabMenuItemViewModel;
                                            }
                                            tabMenuItem.IsEnabled = true;
                                            break;
                                        case "DataplateViewModel":
                                            tabMenuItem.IsEnabled = (currentConnectedItem.IsConnected) & isConnectedUsCloud;
                                            if (RunLocation.USHostedCloud == runLocation)
                                            {
                                                preferredTab = tabMenuItem;
                                            }
                                            break;
                                        case "MonitoringViewModel":
                                        case "ParametersViewModel":
                                        case "SpecialFeaturesViewModel":
                                        case "FaultsViewModel":
                                            tabMenuItem.IsEnabled = (currentConnectedItem.IsConnected) & isConnectedUsCloud;
                                            break;
                                        case "TestsViewModel":
                                            item.IsEnabled = (currentConnectedItem.IsConnected) & isConnectedUsCloud
                        & (controller.CommType != CommServices.Services.Comms.CommType.AENET5_0);
                                            break;
                                        case "WorkOrdersViewModel":
                                            item.IsEnabled = isConnectedUsCloud;
                                            // Work Orders gets a new content object on every GEN45
                                            // connect, even when it ends up disabled; the reset
                                            // flag is set only when it is enabled.
                                            tabMenuItem.Content = new WorkOrdersViewModel() { ViewModelType = "WorkOrdersViewModel" };
                                            if (item.IsEnabled)
                                            {
                                                isWorkOrderModeReset = true;
                                            }
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                    }
                                }

                                UpdateVisibility(item);
                            }
                        }
                        else if ("BMS" == controller.SystemType)
                        {
                            // Here the default case enables every tab not listed, including
                            // Connection, Faults, Parameters, Monitoring, Special Features,
                            // Settings and Help, whenever the item is connected. Dataplate follows
                            // IsConnected and is preferred.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        // Work Orders is always enabled for BMS, so the reset flag
                                        // is always set on a BMS connect.
                                        case "WorkOrdersViewModel":
                                            item.IsEnabled = true;
                                            tabMenuItem.Content = new WorkOrdersViewModel() { ViewModelType = "WorkOrdersViewModel" };
                                            if (item.IsEnabled)
                                            {
                                                isWorkOrderModeReset = true;
                                            }
                                            break;

                                        case "AuditTrailViewModel":
                                        case "BatteryDashboardFeatureViewModel":
                                            tabMenuItem.IsEnabled = false;
                                            break;

                                        case "CalibrationViewModel":
                                            tabMenuItem.IsEnabled = true;
                                            break;

                                        case "DataplateViewModel":
                                            tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                            preferredTab = tabMenuItem;
                                            break;
                                        case "TestsViewModel":
                                            // Tests needs a connected item and a comm type other
                                            // than AENET5_0.
                                            item.IsEnabled = (currentConnectedItem.IsConnected) && (controller.CommType != CommServices.Services.Comms.CommType.AENET5_0);
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                            break;
                                    }
                                }

                                UpdateVisibility(item);
                            }
                        }
                        else if ("ZENVAZA" == controller.SystemType)
                        {
                            // Only Calibration (always) and Dataplate (when connected, and
                            // preferred) are enabled. Every other tab is disabled, Connection
                            // included until the all-time loop re-enables it.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        case "CalibrationViewModel":
                                            tabMenuItem.IsEnabled = true;
                                            break;
                                        case "DataplateViewModel":
                                            tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                            preferredTab = tabMenuItem;
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                    }
                                }

                                UpdateVisibility(item);
                            }
                        }
                        else if (("TELMERIO" == controller.SystemType)
                            || ("CYLADOR" == controller.SystemType)
                            || ("MSCM" == controller.SystemType))
                        {
                            // Each tab first takes the hosted-cloud flag, and the switch then
                            // overrides it for some types. Example: TELMERIO on the hosted cloud
                            // enables Monitoring, Parameters, Faults, Audit Trail, Work Orders,
                            // Special Features, Tests (unless AENET5_0), Dataplate (preferred) and
                            // Calibration. MSCM standalone enables only Calibration, which is
                            // preferred.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    // For TELMERIO, CYLADOR & MSCM, there is no separate method available,
                                    // to identify whether it is US (Cloud/Hosted) or Standalone.
                                    // But, mostly all the tabs will be disabled in Standalone mode.
                                    // So enabling the tab on US (Cloud/Hosted) only.
                                    tabMenuItem.IsEnabled = (RunLocation.USHostedCloud == runLocation);

                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        case "MonitoringViewModel":
                                        case "ParametersViewModel":
                                        // None of the tabs built in PreparePersistentTabMenuItems
                                        // has this ViewModelType. The four types in this group
                                        // keep the hosted-cloud flag set just above.
                                        case "DiagnosticsViewModel":
                                        case "FaultsViewModel":
                                            break;
                                        case "AuditTrailViewModel":
                                            // Only TELMERIO gets the audit trail, and only on the
                                            // hosted cloud.
                                            item.IsEnabled = ("TELMERIO" == controller.SystemType)
                                                && (RunLocation.USHostedCloud == runLocation);
                                            break;
                                        case "WorkOrdersViewModel":
                                            // Work orders are enabled for TELMERIO whatever the run
                                            // location. CYLADOR and MSCM get new content too, but the
                                            // tab stays disabled.
                                            item.IsEnabled = ("TELMERIO" == controller.SystemType);
                                            tabMenuItem.Content = new WorkOrdersViewModel() { ViewModelType = "WorkOrdersViewModel" };
                                            if (item.IsEnabled)
                                            {
                                                isWorkOrderModeReset = true;
                                            }
                                            break;
                                        case "CalibrationViewModel":
                                            // On the hosted cloud Calibration keeps the enabled
                                            // value from the first assignment and is not
                                            // preferred. In standalone it is enabled here and
                                            // becomes the preferred tab.
                                            if (RunLocation.Standalone == runLocation)
                                            {
                                                preferredTab = item as TabMenuItemViewModel;
                                                tabMenuItem.IsEnabled = true;
                                            }
                                            break;
                                        case "SpecialFeaturesViewModel":
                                            item.IsEnabled = ("MSCM" != controller.SystemType)
                                                && (RunLocation.USHostedCloud == runLocation);
                                            // Special Features here, and Tests below, get new
                                            // content objects on every connect of these three
                                            // types, whatever their enabled state.
                                            tabMenuItem.Content = new SpecialFeaturesViewModel() { ViewModelType = "SpecialFeaturesViewModel" };
                                            break;
                                        case "TestsViewModel":
                                            // CYLADOR never gets Tests. Others need the hosted cloud
                                            // and a comm type other than AENET5_0.
                                            item.IsEnabled = ("CYLADOR" != controller.SystemType)
                                                && (RunLocation.USHostedCloud == runLocation)
                                                && (controller.CommType != CommServices.Services.Comms.CommType.AENET5_0);
                                            tabMenuItem.Content = new TestsViewModel() { ViewModelType = "TestsViewModel" };
                                            break;
                                        case "DataplateViewModel":
                                            tabMenuItem.IsEnabled = RunLocation.USHostedCloud == runLocation;
                                            if (RunLocation.USHostedCloud == runLocation)
                                            {
                                                preferredTab = item as TabMenuItemViewModel;
                                            }
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                    }
                                }

                                UpdateVisibility(item);
                            }
                        }
                        else if ("VCCU" == controller.SystemType)
                        {
                            // Only Special Features can be enabled (when connected), and it is
                            // preferred. CHARGE_CONTROL_UNIT_1 below applies the same rules.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        case "AuditTrailViewModel":
                                        case "WorkOrdersViewModel":
                                        case "CalibrationViewModel":
                                        case "TestsViewModel":
                                        case "MonitoringViewModel":
                                        case "ParametersViewModel":
                                        case "DiagnosticsViewModel":
                                        case "FaultsViewModel":
                                        case "DataplateViewModel":
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                        case "SpecialFeaturesViewModel":
                                            tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                            preferredTab = tabMenuItem;
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                    }
                                }

                                UpdateVisibility(item);
                            }
                        }
                        else if (ControllerViewModelFactory.CHARGE_CONTROL_UNIT_1 == controller.SystemType)
                        {
                            // Identical rules to VCCU: every tab but Special Features is disabled,
                            // and Special Features follows IsConnected and is preferred.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        case "AuditTrailViewModel":
                                        case "WorkOrdersViewModel":
                                        case "CalibrationViewModel":
                                        case "TestsViewModel":
                                        case "MonitoringViewModel":
                                        case "ParametersViewModel":
                                        case "DiagnosticsViewModel":
                                        case "FaultsViewModel":
                                        case "DataplateViewModel":
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                        case "SpecialFeaturesViewModel":
                                            tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                            preferredTab = tabMenuItem;
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                    }
                                }

                                UpdateVisibility(item);
                            }
                        }
                        else if ("GTIS5" == controller.SystemType)
                        {
                            // Example: any Id starting with GTIS5_ELFA3_V3_2 turns Calibration
                            // off, makes Faults and Work Orders follow IsConnected, and prefers
                            // Faults. GTIS5_FUSION gets no tab enabled by this switch, and other
                            // unlisted Ids get only Calibration.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        case "TestsViewModel":
                                        case "MonitoringViewModel":
                                        case "ParametersViewModel":
                                        case "DiagnosticsViewModel":
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                        case "SpecialFeaturesViewModel":
                                            // GTIS5 tabs are chosen by system Id. GTIS5_LORNETIA gets
                                            // Special Features, Audit Trail, Faults and Dataplate,
                                            // and ids starting with GTIS5_ELFA3_V3_2 get Faults
                                            // and Work Orders.
                                            if (currentConnectedItem.System.Id.Equals("GTIS5_LORNETIA"))
                                            {
                                                tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                            }
                                            else
                                            {
                                                tabMenuItem.IsEnabled = false;
                                            }
                                            break;
                                        case "CalibrationViewModel":
                                            tabMenuItem.IsEnabled = true;
                                            // Calibration is enabled first and then turned off for
                                            // the FUSION Id and the ELFA3_V3_2 prefix.
                                            if (currentConnectedItem.System.Id.Equals("GTIS5_FUSION") || currentConnectedItem.System.Id.StartsWith("GTIS5_ELFA3_V3_2"))
                                            {
                                                tabMenuItem.IsEnabled = false;
                                            }
                                            break;
                                        case "AuditTrailViewModel":
                                            if (currentConnectedItem.System.Id.Equals("GTIS5_LORNETIA"))
                                            {
                                                tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                            }
                                            else
                                            {
                                                tabMenuItem.IsEnabled = false;
                                            }
                                            break;
                                        case "FaultsViewModel":
                                            if (currentConnectedItem.System.Id.Equals("GTIS5_LORNETIA") || currentConnectedItem.System.Id.StartsWith("GTIS5_ELFA3_V3_2"))
                                            {
                                                tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                                // For ELFA3_V3_2 ids Faults is the start tab. For
                                                // LORNETIA, Dataplate below sets the preferred tab.
                                                if (currentConnectedItem.System.Id.StartsWith("GTIS5_ELFA3_V3_2"))
                                                {
                                                    preferredTab = tabMenuItem;
                                                }
                                            }
                                            else
                                            {
                                                tabMenuItem.IsEnabled = false;
                                            }
                                            break;
                                        case "DataplateViewModel":
                                            if (currentConnectedItem.System.Id.Equals("GTIS5_LORNETIA"))
                                            {
                                                tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                                preferredTab = tabMenuItem;
                                            }
                                            else
                                            {
                                                tabMenuItem.IsEnabled = false;
                                            }
                                            break;
                                        case "WorkOrdersViewModel":
                                            if (currentConnectedItem.System.Id.StartsWith("GTIS5_ELFA3_V3_2"))
                                            {
                                                tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                                tabMenuItem.Content = new WorkOrdersViewModel() { ViewModelType = "WorkOrdersViewModel" };
                                                // IsEnabled was just set from IsConnected, so the
                                                // reset flag is set only when the item is connected.
                                                if (item.IsEnabled)
                                                {
                                                    isWorkOrderModeReset = true;
                                                }
                                            }
                                            else
                                            {
                                                tabMenuItem.IsEnabled = false;
                                            }
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                    }
                                }

                                UpdateVisibility(item);
                            }
                        }
                        else if (ControllerViewModelFactory.ACCESSORY_INVERTOR == controller.SystemType)
                        {
                            // Only Faults is enabled, without checking IsConnected, and it is
                            // preferred.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        case "AuditTrailViewModel":
                                        case "WorkOrdersViewModel":
                                        case "CalibrationViewModel":
                                        case "TestsViewModel":
                                        case "MonitoringViewModel":
                                        case "ParametersViewModel":
                                        case "DiagnosticsViewModel":
                                        case "SpecialFeaturesViewModel":
                                        case "DataplateViewModel":
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                        case "FaultsViewModel":
                                            tabMenuItem.IsEnabled = true;
                                            preferredTab = item as TabMenuItemViewModel;
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                    }
                                }

                                UpdateVisibility(item);
                            }
                        }
                        else if (ControllerViewModelFactory.COOLANTHEATER == controller.SystemType)
                        {
                            // Every tab but Special Features is disabled; Special Features follows
                            // IsConnected and is preferred.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        case "SpecialFeaturesViewModel":
                                            tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                            preferredTab = tabMenuItem;
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                    }
                                }
                                UpdateVisibility(item);
                            }
                        }
                        else if (ControllerViewModelFactory.NEXUS == controller.SystemType)
                        {
                            // The battery dashboard follows IsConnected and is preferred. The
                            // default case also enables Connection, Settings and Help when
                            // connected, since they are the only tabs not listed.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                if (item is TabMenuItemViewModel tabMenuItem)
                                {
                                    switch (tabMenuItem.Content.ViewModelType)
                                    {
                                        case "AuditTrailViewModel":
                                        case "WorkOrdersViewModel":
                                        case "CalibrationViewModel":
                                        case "TestsViewModel":
                                        case "MonitoringViewModel":
                                        case "ParametersViewModel":
                                        case "DiagnosticsViewModel":
                                        case "SpecialFeaturesViewModel":
                                        case "DataplateViewModel":
                                        case "FaultsViewModel":
                                            tabMenuItem.IsEnabled = false;
                                            break;
                                        case "BatteryDashboardFeatureViewModel":
                                            tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                            preferredTab = tabMenuItem;
                                            break;
                                        default:
                                            tabMenuItem.IsEnabled = currentConnectedItem.IsConnected;
                                            break;
                                    }
                                }

                                UpdateVisibility(item);
                            }
                        }
                        else
                        {
                            // For an unmatched SystemType every item is disabled and collapsed and
                            // no tab is preferred. After the shared steps the Connection tab is
                            // shown and the status bar reads disconnected.
                            foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                            {
                                item.IsEnabled = false;
                                UpdateVisibility(item);
                            }
                        }
                    }
                }
            }

            // Reached on disconnect and whenever a Connected event lacks an item, System or
            // Controller.
            if (!isControllerHandled)
            {
                // Tabs whose ViewModelType is not a _persistentTabs key, such as the NORLEDOR and
                // GALROTEC tabs, are gathered here. They are removed after the loop, so Items is
                // not changed while it is being enumerated.
                List<TabMenuItemViewModel> nonPersistentTabMenuItems = new List<TabMenuItemViewModel>();

                foreach (CollectionItemViewModel item in this.ApplicationContent.Items)
                {
                    if (item is TabMenuItemViewModel tabMenuItem)
                    {
                        // TryGetValue with a discard serves only as a membership test on the tab's
                        // ViewModelType.
                        if (!this._persistentTabs.TryGetValue(tabMenuItem.Content.ViewModelType, out TabMenuItemViewModel _))
                        {
                            nonPersistentTabMenuItems.Add(tabMenuItem);
                        }

                        tabMenuItem.IsEnabled = false;

                        // In the disconnected state Connection is enabled and preferred,
                        // Calibration, Work Orders and Settings are enabled, and everything else
                        // is disabled. Help is turned back on by the all-time loop below.
                        switch (tabMenuItem.Content.ViewModelType)
                        {
                            case "ConnectionViewModel":
                                tabMenuItem.IsEnabled = true;
                                preferredTab = tabMenuItem;
                                break;
                            case "CalibrationViewModel":
                            case "WorkOrdersViewModel":
                            case "SettingsViewModel":
                                tabMenuItem.IsEnabled = true;
                                break;
                            default:
                                tabMenuItem.IsEnabled = false;
                                break;
                        }
                    }

                    UpdateVisibility(item);
                }

                foreach (TabMenuItemViewModel tabMenuItem in nonPersistentTabMenuItems)
                {
                    // Only per-connection tabs are removed, so the persistent tabs built in the
                    // constructor stay in Items.
                    this.ApplicationContent.Items.Remove(tabMenuItem);
                }
            }

            // In case of reset, services are already initialized,
            // where it is not required, so initializing with null.
            RefreshServices();

            // Keep all time enabled TabMenuItems inside Enabled state.
            foreach (var alltimeEnabledTabs in this._allTimeEnabledTabs)
            {
                // Runs after every branch, so Connection, Settings and Help are always enabled and
                // visible after a connection change. Example: the ZENVAZA branch disables
                // Connection through its default case, and this loop turns it back on.
                alltimeEnabledTabs.IsEnabled = true;
                UpdateVisibility(alltimeEnabledTabs);
            }

            // On USHosted Connect when WorkOrderMode preference is set to true
            // then set WorkOrderMode to true.
            if (isWorkOrderModeReset)
            {
                // This is the dashboard registered in the constructor. HandleWorkOrderMode runs
                // once per event when any branch set the flag.
                WorkOrderDashboardViewModel workOrderDashboardViewModel = ApplicationContext.ServiceLocator.GetInstance<WorkOrderDashboardViewModel>(string.Empty);
                workOrderDashboardViewModel.HandleWorkOrderMode();
            }

            // A preferred tab is used only while the connection view model still has a
            // ConnectedItem. Otherwise the Connection tab is shown, so a disconnect lands on the
            // Connection tab either way.
            if (preferredTab != null && _connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
            {
                this.ApplicationContent.ActiveItem = preferredTab;
            }
            else
            {
                this.ApplicationContent.ActiveItem = this._defaultTabMenuItem;

                // The disconnected status text is set only on this fallback path and only if a
                // StatusbarViewModel is registered; a successful connect does not touch the status
                // here.
                if (ApplicationContext.ServiceLocator.TryGetInstance<StatusbarViewModel>(out StatusbarViewModel statusbarViewModel, string.Empty))
                {
                    statusbarViewModel.ConnectionStatus = Convert.ToString(Application.Current.Resources["EQUIPMENTDISCONNECTED"]);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Exiting ", this._className, functionName, (List<global::Common.Models.Argument>)null, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);
        }

        /// <summary>
        /// The UpdateVisibility
        /// </summary>
        /// <param name="item">The item<see cref="CollectionItemViewModel"/></param>
        private static void UpdateVisibility(CollectionItemViewModel item)
        {
            // Visibility mirrors IsEnabled: an enabled item is Visible, a disabled one is
            // Collapsed rather than Hidden, so it takes no layout space.
            item.Visibility = item.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The SetPreferredAdapter
        /// </summary>
        public void SetPreferredAdapter()
        {
            string functionName = "SetPreferredAdapter";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Entered ", this._className, functionName, (List<global::Common.Models.Argument>)null, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);

            // The adapter dialog is shown through a new ZenvivanDialogService rather than
            // _dialogService. ShowDialog blocks until the dialog closes, and its result is not
            // read.
            var preferredAdapterInputwindow = new DatalinkAdapterSelectionViewModel(string.Empty, MessageType.Information, ResultSelectionOptions.OK, DialogResult.OK);
            preferredAdapterInputwindow.DialogTitle = Application.Current.Resources["SELECTADAPTER"].ToString();

            var dialogService = new ZenvivanDialogService();
            var dialog = dialogService.CreateDialog(preferredAdapterInputwindow);
            dialog.ShowDialog();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Exiting ", this._className, functionName, (List<global::Common.Models.Argument>)null, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);
        }

        /// <summary>
        /// The ImportExternalFile
        /// </summary>
        /// <param name="filePath">The filePath<see cref="string"/></param>
        public async void ImportExternalFile(string filePath)
        {
            string functionName = "ImportExternalFile";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.LOG_INFO))
            {
                List<global::Common.Models.Argument> methodArguments =
                        new List<global::Common.Models.Argument>()
                        {
                        new global::Common.Models.Argument()
                        {
                        Name = "filePath",
                        Value = filePath,
                        Type = "string",
                        }
                        };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Entered ", this._className, functionName, methodArguments, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);
            }

            // The extension is lower-cased, so "Job.ADT" and "job.adt" both match ".adt". The name
            // without extension, "Job", goes into the activity log text.
            string fileExtension = System.IO.Path.GetExtension(filePath).ToLower();
            string fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
            WorkOrderDashboardViewModel workorderViewModel = ApplicationContext.ServiceLocator.GetInstance<WorkOrderDashboardViewModel>(string.Empty);
            if (workorderViewModel != null)
            {
                // Initialize is called before the path is checked, so it runs even when the path
                // is empty, missing or has another extension.
                workorderViewModel.Initialize();
            }

            // The Work Orders tab is made active before the import starts and stays active even
            // when nothing gets imported.
            var tabWorkOrders = this.ApplicationContent.Items.OfType<TabMenuItemViewModel>()
                .FirstOrDefault(item =>
                item.Content.ViewModelType == "WorkOrdersViewModel");
            if (tabWorkOrders != null)
            {
                this.ApplicationContent.ActiveItem = tabWorkOrders;
            }

            // The existence check and the import run in a task started with Task.Factory.StartNew,
            // and the Exiting line is written after that task ends. Because this method is async
            // void, its caller does not wait for the import.
            await Task.Factory.StartNew(() =>
            {
                // Nothing is imported when the path is null, empty or names no existing file. Only
                // the .adt and .adi extensions lead to an import.
                if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                {
                    MsgLogger.Instance.LogMeassage(filePath, LogLevel.LOG_DEBUG);
                    switch (fileExtension)
                    {
                        // Each import first logs a ToolLaunched activity, then hands the path to
                        // the work order dashboard: .adt as a template, .adi as an image.
                        case ".adt":
                            var logger = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty);
                            logger.Log("ToolLaunched", "Tool launched - ADT SCM Template " + fileName, (string)null);
                            workorderViewModel.ImportExternalTemplate(filePath);
                            break;
                        case ".adi":
                            var logger2 = ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty);
                            logger2.Log("ToolLaunched", "Tool launched - ADT SCM Image " + fileName, (string)null);
                            workorderViewModel.ImportExternalImage(filePath);
                            break;
                        default:
                            break;
                    }
                }
            });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Exiting ", this._className, functionName, (List<global::Common.Models.Argument>)null, (global::Common.Models.ReturnValue)null, (Exception)null), LogLevel.LOG_INFO);
        }

        /// <summary>
        /// The MainWindow_Closing
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="CancelEventArgs"/></param>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Unsent FNP changes are checked only while a connected item reports IsConnected and
            // an FNPDashBoardViewModel is registered. This happens before the confirmation dialog,
            // so it runs even if the user then cancels.
            if (_connectionViewModel.ConnectedItem != null && _connectionViewModel.ConnectedItem.IsConnected)
            {
                if (ApplicationContext.ServiceLocator.TryGetInstance<FNPDashBoardViewModel>(out FNPDashBoardViewModel fnpDashBoardViewModel, string.Empty))
                {
                    fnpDashBoardViewModel.CheckAndHandleUnsentFnpChanges();
                }
            }

            // The confirmation dialog is built and shown on every close attempt, including
            // attempts the user then cancels.
            var confirmationWindowViewModel = new ZenvivanDialogContextViewModel(Application.Current.Resources["STOP_DIAGNOSTICS"] as string, MessageType.Information, ResultSelectionOptions.YesNoCancel, DialogResult.Canceled);
            confirmationWindowViewModel.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();

            DialogResult dialogResult = this._dialogService.CreateDialog(confirmationWindowViewModel).ShowDialog();

            MetadataServices.Models.Preference workOrderModePreference;
            // The WorkOrderMode preference is read on every close attempt; a missing or non-bool
            // value (a fresh profile has none) counts as off.
            EvsaNia.Common.GlobalData.UserPreferences.Preferences.TryGetValue("WorkOrderMode", out workOrderModePreference);
            var workOrderViewModel = ApplicationContext.ServiceLocator.GetInstance<WorkOrderDashboardViewModel>(string.Empty);
            // A null preference gives a null value, which TryParse rejects, so work order mode is
            // off. Example: "True" or "true" turns it on, while "1" leaves it off.
            var isWorkOrderMode = bool.TryParse(workOrderModePreference?.Value, out bool woMode) && woMode;

            // A disconnect image is added to the work order only for an TELMERIO controller in work
            // order mode, while connected, and only when the user answered Yes.
            if (isWorkOrderMode && _connectionViewModel != null
                && this._connectionViewModel.IsConnected
                && DialogResult.Yes == dialogResult
                && ("TELMERIO" == _connectionViewModel.ConnectedItem.System.Controller.SystemType)
                && workOrderViewModel != null)
            {
                workOrderViewModel.AddImageCommand.Execute(WorkOrderImageType.Disconnect);
            }

            // Only Cancel keeps the window open; Yes and No both end the application through
            // Application.Current.Shutdown, after the disconnect image step above.
            if (dialogResult == DialogResult.Canceled)
            {
                e.Cancel = true;
            }
            else
            {
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// The RefreshServices
        /// </summary>
        private void RefreshServices()
        {
            // Clears the calibration window's EcuCalibrationService after every connection change,
            // if a CalibrationMainWindowViewModel is registered.
            if (ApplicationContext.ServiceLocator.TryGetInstance<CalibrationMainWindowViewModel>(out var calibrationMainWindowViewModel,
                   string.Empty))
            {
                if (calibrationMainWindowViewModel != null)
                {
                    calibrationMainWindowViewModel.EcuCalibrationService = null;
                }
            }
        }

        /// <summary>
        /// Handles Language changed event from App
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Instance_LanguageChangedEvent(object sender, EventArgs e)
        {
            string functionName = "Instance_LanguageChangedEvent";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.LOG_INFO))
            {
                List<global::Common.Models.Argument> methodArguments =
                         new List<global::Common.Models.Argument>()
                         {
                            new global::Common.Models.Argument()
                            {
                                Name = "sender",
                                Value = sender,
                                Type = "object",
                            },
                            new global::Common.Models.Argument()
                            {
                                Name = "e",
                                Value = e,
                                Type = "EventArgs",
                            }
                         };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Entered ",
                    _className, functionName, methodArguments, null, null), LogLevel.LOG_INFO);
            }

            // Only the Help tab header is re-read from resources when the language changes; the
            // other tabs keep the text loaded when they were built.
            if (_persistentTabs != null
                && _persistentTabs.TryGetValue("HelpViewModel", out TabMenuItemViewModel tabMenuItemViewModel))
            {
                tabMenuItemViewModel.Header.Text = Convert.ToString(Application.Current.Resources["TAB-HELP"]);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LOG_INFO, "Exiting ",
               this._className, functionName, null, null, null), LogLevel.LOG_INFO);
        }
        /// <summary>
        /// Starts as a plain ViewModel, like TitlebarTopAppContent. Both have public setters, and
        /// this class does not reassign either one after initialization.
        /// </summary>
        public Applications.Core.ViewModel TitlebarBottomAppContent { get; set; } = new Applications.Core.ViewModel();
    }
}
