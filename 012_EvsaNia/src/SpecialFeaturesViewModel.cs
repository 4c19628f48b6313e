/*
 * Builds one tab per special-feature test reported by the connected system, loading them the first
 * time the tab is selected while a connection is up. OnIsSelectedChanged reads the serial number
 * on the dispatcher, opens a progress dialog and starts a background task. That task asks the
 * system's feature service for the available tests and wraps each in a DiagnosticTestViewModel
 * whose initial sections are sorted into title, footer and body items. Collection changes go back
 * through the dispatcher, and the task sets the dialog context's Result when it finishes.
 * ConnectionViewModel_ConnectionChanged undoes all of this on any status other than Connected, so
 * the next selection loads again. _activeSFServices is shared between the task and the handler
 * under a lock.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using EltaNia.Services.DTSF;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace EvsaNia
{
    public class SpecialFeaturesViewModel : TabControlViewModel<CollectionItemViewModel>
    {
        #region Private Fields
        /// <summary>
        /// True once a load has finished without an exception; cleared by the connection handler,
        /// so it gates loading to once per connection.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Taken from the service locator, or a ZenvivanDialogService when the locator has none.
        /// </summary>
        private IDialogService _dialogService;
        /// <summary>
        /// Stays null if the locator has no instance; then no connection events are received and
        /// OnIsSelectedChanged never loads anything.
        /// </summary>
        private IConnectionViewModel _connectionViewModel;
        private bool _hasItems;
        /// <summary>
        /// Set in the load task's finally block from Items.Count, so it also reflects a failed or
        /// empty load.
        /// </summary>
        public bool HasItems { get => _hasItems; set => SetPropertyValue(ref _hasItems, value); }

        private string _className = "SpecialFeaturesViewModel";
        #endregion Private Fields


        #region Public Constructor 
        public SpecialFeaturesViewModel()
        {
            string MethodName = "SpecialFeaturesViewModel";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Function, "Entered ", _className, MethodName, null, null, null), LogLevel.Function);

            // The ConnectionChanged subscription is made only when the lookup succeeds.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out var connectionViewModel, ""))
            {
                _connectionViewModel = connectionViewModel;
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectionChanged;
            }

            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out var service, ""))
            {
                _dialogService = service;
            }

            // Covers a failed lookup as well as a null instance, so _dialogService is never null
            // after construction.
            if (_dialogService == null)
            {
                _dialogService = new ZenvivanDialogService();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Function, "Exiting ", _className, MethodName, null, null, null), LogLevel.Function);

        }
        #endregion Public Constructor 
       
        /// <summary>
        /// The "as string" cast gives null if the resource is missing or not a string.
        /// </summary>
        public string DTSFSFNotEnabledMsg => System.Windows.Application.Current.Resources["NO_SF_AVAILABLE"] as string;    

        /// <summary>
        /// Computed on every read with no change notification; empty string when there is no
        /// connection view model or no connected item.
        /// </summary>
        public string SelectedSystem { 
            get
            {
                var system = string.Empty;
                if (_connectionViewModel != null 
                    && _connectionViewModel.ConnectedItem != null)
                {
                    system = _connectionViewModel.ConnectedItem.System.Title;
                }

                return system;
            }
        }

        private bool _isSerialNumberApplicable;
        /// <summary>
        /// True only when the controller's SystemIdentifiers contain a "SerialNumber" key; reset to
        /// false on disconnect.
        /// </summary>
        public bool IsSerialNumberApplicable  { get => _isSerialNumberApplicable; set => SetPropertyValue(ref _isSerialNumberApplicable, value); }

        public string _selectedSystem;
        /// <summary>
        /// Holds only services whose ReadInitialState returned non-null; filled from the background
        /// task and drained on disconnect, both under a lock on this list.
        /// </summary>
        private readonly List<IDTSFService> _activeSFServices = new List<IDTSFService>();
        private string _serialNumber;
        /// <summary>
        /// Stays null unless the "SerialNumber" identifier is a ParameterValue.
        /// </summary>
        public string SerialNumber
        {
            get => _serialNumber;
            private set => SetPropertyValue(ref _serialNumber, value);
        }

        #region Protected Methods

        /// <summary>
        /// Loads only when the tab becomes selected, it is not yet initialized, and the connected
        /// item reports IsConnected; every other case just runs the base handler.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string MethodName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Function))
            {
                List<Argument> argList = new List<Argument>
                {
                    new Argument { Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Function, "Entered ", _className, MethodName, argList, null, null), LogLevel.Function);
            }

            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);

                if (!_isInitialized)
                {
                    if (currentIsSelectedValue)
                    {
                        if (_connectionViewModel != null)
                        {
                            if (_connectionViewModel.ConnectedItem != null
                                && _connectionViewModel.ConnectedItem.IsConnected)
                            {
                                TryInvokeActiveDispatcher(() =>
                                {
                                    // Comparing with true turns a null from any missing link in
                                    // the chain into false.
                                    IsSerialNumberApplicable = _connectionViewModel.ConnectedItem?.System?.Controller?.SystemIdentifiers?.ContainsKey("SerialNumber") == true;
                                    // Cleared first so a value read from an earlier system does
                                    // not survive when the new one has no serial number.
                                    SerialNumber = null;
                                    if (IsSerialNumberApplicable)
                                    {
                                        _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.TryGetValue("SerialNumber", out var item);
                                        if (item is ParameterValue parameterValueItem)
                                        {
                                            SerialNumber = parameterValueItem.Value?.ToString();
                                        }
                                    }
                                });

                                var message = System.Windows.Application.Current.Resources[@"READSCMDATA"].ToString();
                                // The dialog is indeterminate because the number of tests is not
                                // known until the feature service answers.
                                var progressDialogContext = new ProgressDialogContextViewModel(message, MessageType.OK_HelpClose, ResultSelectionOptions.None, DialogResult.Cancel);
                                progressDialogContext.IsIndeterminate = true;
                                var progressDialog = _dialogService.CreateDialog(progressDialogContext);
                                // The feature queries run off the UI thread; each change to Items
                                // or ActiveItem inside is passed through
                                // TryInvokeActiveDispatcher.
                                Task.Run(async () =>
                                {
                                    try
                                    {
                                        TryInvokeActiveDispatcher(() =>
                                        {                                    
                                            Items.Clear();
                                        });
                                        // Its return value is not used; it is called before the
                                        // feature service lookup below.
                                        _connectionViewModel.ConnectedItem.System.SystemService.GetSupportedFeatures();
                                        // If the "SPECIALFEATURES" service is missing or not an
                                        // IDTSFContainerService, no tabs are added and HasItems
                                        // ends up false.
                                        if (_connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("SPECIALFEATURES") is IDTSFContainerService specialFeatureSystem)
                                        {
                                            foreach (var diagnosticTest in specialFeatureSystem.GetAvailableDTSFs())
                                            {
                                                var diagnosticTestViewModel = new DiagnosticTestViewModel { DisplayName = diagnosticTest.Name, ViewModelType = "DiagnosticTestViewModel" };
                                                diagnosticTestViewModel.AttachProperty("AutomationId", diagnosticTest.Id);
                                          
                                                // A test whose service is null, or whose initial
                                                // state is null, still gets a tab, only without
                                                // sections, and is never added to _activeSFServices,
                                                // so it is not shut down on disconnect.
                                                var sfService = specialFeatureSystem.GetService(diagnosticTest.Id);
                                                diagnosticTestViewModel.Service = sfService;

                                                if (sfService != null)
                                                {
                                                    var initial = sfService.ReadInitialState();
                                                    if (initial != null)
                                                    {
                                                        lock (_activeSFServices)
                                                        {
                                                            _activeSFServices.Add(sfService);
                                                        }
                                                        // Sections go in their given order: Info becomes
                                                        // Title, Footer becomes Footer, and every other type
                                                        // is added to Items; with two Info sections the
                                                        // later one wins.
                                                        foreach (var element in initial.Sections)
                                                        {
                                                            var displayElement = new DisplayElementViewModel<EltaNia.Models.Feature.DTSF.DTSFFeatureSection>
                                                            {
                                                                DisplayOrder = element.DisplayOrder,
                                                                DisplayControlType = element.Type.ToString(),
                                                                ViewModelType = "DisplayElementViewModel",
                                                                Content = element
                                                            };

                                                            if (element.Type == EltaNia.Models.Feature.DTSF.DTSFFeatureSectionType.Info)
                                                            {
                                                                    diagnosticTestViewModel.Title = displayElement;
                                                            }
                                                            else if (element.Type == EltaNia.Models.Feature.DTSF.DTSFFeatureSectionType.Footer)
                                                            {
                                                                diagnosticTestViewModel.Footer = displayElement;
                                                            }
                                                            else
                                                            {
                                                                diagnosticTestViewModel.Items.Add(displayElement);
                                                            }
                                                        }
                                                        // Runs before the dispatched tab creation below
                                                        // reads DisplayName, so the tab header shows the
                                                        // resource text.
                                                        if (initial.Id.Equals("EVCCID"))
                                                        {
                                                            diagnosticTestViewModel.DisplayName = System.Windows.Application.Current.Resources[@"EVCCID"].ToString();
                                                        }
                                                    }
                                                }
                                                TryInvokeActiveDispatcher(() =>
                                                {
                                                    Items.Add(new TabMenuItemViewModel
                                                    {
                                                        IsEnabled = true,
                                                        Content = diagnosticTestViewModel,
                                                        Header = new TabMenuHeaderViewModel { Text = diagnosticTestViewModel.DisplayName },
                                                        ViewModelType = "TabMenuItemViewModel"
                                                    });
                                                });
                                            }
                                            // Selects the first tab; for example, three tests
                                            // found gives Items.Count 3 and ActiveItem becomes the
                                            // first test's tab.
                                            if (0 < Items.Count)
                                            {
                                                TryInvokeActiveDispatcher(() =>
                                                {
                                                    ActiveItem = Items[0];
                                                });
                                            }
                                        }
                                        // Reached only without an exception; on failure the error
                                        // is logged, _isInitialized stays false, and selecting the
                                        // tab again retries the load.
                                        _isInitialized = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        MsgLogger.Instance.Log(ex, LogLevel.Error);
                                    }
                                    finally
                                    {
                                        // Runs on success and failure alike, so an exception after
                                        // two tabs were added still leaves HasItems true.
                                        HasItems = 0 < Items.Count;
                                        // The dialog context's Result is set only after this short
                                        // wait.
                                        await Task.Delay(100);
                                        progressDialogContext.Result = DialogResult.Cancel;
                                    }
                                    return true;
                                });
                                // Called after the task has started, so the loading work runs
                                // while the dialog is shown.
                                progressDialog.ShowDialog();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the synchronous part are logged and not rethrown, so the exit
                // log line below still runs.
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Function, "Exiting ", _className, MethodName, null, null, null), LogLevel.Function);

        }

        private void ConnectionViewModel_ConnectionChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            string MethodName = "ConnectionViewModel_ConnectionChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Function))
            {
                var argList = new List<Argument>
                {
                    new Argument { Name = "sender", Value = sender, Type = "object" },
                    new Argument { Name = "e", Value = e, Type = "ConnectionStatusChangedEventArgs" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Function, "Entered ", _className, MethodName, argList, null, null), LogLevel.Function);
            }

            // Any status other than Connected tears down the loaded services and tabs.
            if (ViewModels.ConnectionStatus.Connected != e.CurrentStatus)
            {
                lock (_activeSFServices)
                {
                    foreach (var service in _activeSFServices)
                    {
                        try
                        {
                            // Each service is shut down on its own and exceptions are discarded,
                            // so one failing Shutdown does not stop the rest.
                            service?.Shutdown();
                        }
                        catch
                        {
                        }
                    }
                    // Emptied inside the same lock so a later disconnect does not shut the same
                    // services down again.
                    _activeSFServices.Clear();
                }

                TryInvokeActiveDispatcher(() =>
                {
                    Items.Clear();
                    ActiveItem = null;
                    // Reset on the dispatcher together with the tab list, so the next selection
                    // while connected loads everything again.
                    _isInitialized = false;
                    IsSerialNumberApplicable = false;
                });
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Function, "Exiting ", _className, MethodName, null, null, null), LogLevel.Function);
        }

        #endregion Protected Methods
    }
}
