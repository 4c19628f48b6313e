/*
 * Shows one tab per diagnostic test of the connected system. When the tab becomes selected while a
 * system is connected, it reads the controller's serial number on the dispatcher and starts a
 * background task behind a progress dialog. The task clears the tabs and asks the system's
 * "DIAGNOSTICSTESTS" feature service for its available tests. For each test it builds a
 * DiagnosticTestViewModel whose sections are split into title, footer and body, then adds the tab
 * on the dispatcher. Services whose initial state was read are kept in a locked list. When the
 * connection status leaves Connected, ConnectionChanged drains that list, shuts those services
 * down and clears the tabs.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace EvsaNia
{
    public class TestsViewModel : TabControlViewModel<CollectionItemViewModel>
    {
        #region ctor
        public TestsViewModel()
        {
            string methodName = "TestsViewModel";
            // _className already holds its value here because field initializers run before the
            // constructor body.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName), LogLevel.Trace);

            IConnectionViewModel connMgr;
            // Without a registered connection service, no handler is attached and
            // OnIsSelectedChanged never loads tests, because its connection checks fail.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out connMgr))
            {
                _connectionViewModel = connMgr;
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectionChanged;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName), LogLevel.Trace);
        }
        #endregion

        #region Fields
        private bool _isInitialized;
        private bool _hasItems;
        /// <summary>
        /// Assigned only in the constructor, so it stays null for the object's lifetime if the
        /// locator had no connection service.
        /// </summary>
        private readonly IConnectionViewModel _connectionViewModel;
        public string _selectedSystem;
        private string _className = "TestsViewModel";
        /// <summary>
        /// Shared by the background loading task, which adds to it, and by ConnectionChanged, which
        /// drains it; both take a lock on the list itself.
        /// </summary>
        private List<IDTSFService> _activeDTServices = new List<IDTSFService>();
        private bool _isSerialNumberApplicable;
        private string _serialNumber;

        #endregion

        #region Properties

        /// <summary>
        /// Updated after every load attempt from the tab count, including when loading failed.
        /// </summary>
        public bool HasItems
        {
            get
            {
                return _hasItems;
            }
            set
            {
                SetPropertyValue(ref _hasItems, value);
            }
        }

        /// <summary>
        /// Looked up from resources on every read; the "as" cast yields null if the resource is
        /// missing or not a string.
        /// </summary>
        public string DTSFSFNotEnabledMsg
        {
            get { return Application.Current.Resources["NO_DT_AVAILABLE"] as string; }
        }

        /// <summary>
        /// Computed on each read: the connected system's title, or an empty string when there is no
        /// connection service or no connected item.
        /// </summary>
        public string SelectedSystem
        {
            get
            {
                string value = string.Empty;
                if (_connectionViewModel != null &&
                    _connectionViewModel.ConnectedItem != null)
                {
                    value = _connectionViewModel.ConnectedItem.System.Title;
                }
                return value;
            }
        }

        public bool IsSerialNumberApplicable
        {
            get { return _isSerialNumberApplicable; }
            set { SetPropertyValue(ref _isSerialNumberApplicable, value); }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            // Written only by the selection logic, from the controller's "SerialNumber"
            // identifier.
            private set { SetPropertyValue(ref _serialNumber, value); }
        }
        #endregion // Properties

        #region Event Overrides
        /// <summary>
        /// Loads the test tabs each time the tab becomes selected while a connected item reports
        /// IsConnected; deselection only runs the base logic.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string methodName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var parameters = new List<Argument>()
                {
                    new Argument(){ Name="currentIsSelectedValue", Value=currentIsSelectedValue, Type="bool" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, parameters), LogLevel.Trace);
            }

            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                if (currentIsSelectedValue &&
                    _connectionViewModel != null &&
                    _connectionViewModel.ConnectedItem != null &&
                    _connectionViewModel.ConnectedItem.IsConnected)
                {
                    // The serial number properties are updated on the UI dispatcher because they
                    // are bound to the view.
                    TryInvokeActiveDispatcher(() =>
                    {
                        if (_connectionViewModel != null &&
                            _connectionViewModel.ConnectedItem != null &&
                            _connectionViewModel.ConnectedItem.System != null &&
                            _connectionViewModel.ConnectedItem.System.Controller != null &&
                            _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers != null &&
                            _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.ContainsKey("SerialNumber"))
                        {
                            IsSerialNumberApplicable = true;
                            object sn;
                            // The key's presence was checked above, so the return value is not
                            // needed; a value that is not a ParameterValue, or has a null Value,
                            // leaves SerialNumber null.
                            _connectionViewModel.ConnectedItem.System.Controller.SystemIdentifiers.TryGetValue("SerialNumber", out sn);
                            SerialNumber = (sn as ParameterValue)?.Value?.ToString();
                        }
                        else
                        {
                            IsSerialNumberApplicable = false;
                            SerialNumber = null;
                        }
                    });

                    // A new dialog service is created for each load rather than taken from the
                    // service locator.
                    ZenvivanDialogService dialogSev = new ZenvivanDialogService();
                    ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(Application.Current.Resources["READSCMDATA"].ToString(), MessageType.Alert, ResultSelectionOptions.OK, DialogResult.NA) { ShowProgress = true, IsProgressIndeterminate = true };
                    var dialog = dialogSev.CreateDialog(dialogContext);

                    // The lambda returns true, so this is a Task<bool> whose result is not read;
                    // errors inside are caught and logged within the task.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            TryInvokeActiveDispatcher(() =>
                            {
                                // Items is bound to the view, so clearing and adding go through
                                // the dispatcher instead of running on this worker thread.
                                Items.Clear();
                            });

                            // If the feature service is missing or is not an
                            // IDTSFContainerService, no tabs are built and HasItems ends up false.
                            IDTSFContainerService dtsfContainer = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("DIAGNOSTICSTESTS") as IDTSFContainerService;
                            if (dtsfContainer != null)
                            {
                                foreach (var supportedTest in dtsfContainer.GetAvailableDTSFs())
                                {
                                    var diagnosticTestViewModel = new DiagnosticTestViewModel()
                                    {
                                        DisplayName = supportedTest.Name,
                                        ViewModelType = "DiagnosticTestViewModel"
                                    };
                                    // The test's id is attached as AutomationId so each tab's
                                    // content can be told apart by id.
                                    diagnosticTestViewModel.AttachProperty("AutomationId", supportedTest.Id);
                                    var dtsfService = dtsfContainer.GetService(supportedTest.Id);
                                    diagnosticTestViewModel.Service = dtsfService;
                                    // A test without a service still gets a tab, but with no
                                    // title, footer or sections.
                                    if (dtsfService != null)
                                    {
                                        // Only services that return an initial state are recorded
                                        // in the active list, so only those are shut down on
                                        // disconnect.
                                        DTSFFeature dtsfFeature = dtsfService.ReadInitialState();
                                        if (dtsfFeature != null)
                                        {
                                            // Add to active DT instances
                                            lock (_activeDTServices) { _activeDTServices.Add(dtsfService); }

                                            foreach (DTSFFeatureSection section in dtsfFeature.Sections)
                                            {
                                                DisplayElementViewModel<DTSFFeatureSection> displayElementVM = new DisplayElementViewModel<DTSFFeatureSection>()
                                                {
                                                    DisplayOrder = section.DisplayOrder,
                                                    DisplayControlType = section.Type.ToString(),
                                                    ViewModelType = "DisplayElementViewModel",
                                                    Content = section
                                                };

                                                // If a feature has several Title or Footer sections,
                                                // each overwrites the previous one, so the last one
                                                // wins.
                                                if (section.Type == DTSFFeatureSectionType.Title)
                                                {
                                                    diagnosticTestViewModel.Title = displayElementVM;
                                                }
                                                else if (section.Type == DTSFFeatureSectionType.Footer)
                                                {
                                                    diagnosticTestViewModel.Footer = displayElementVM;
                                                }
                                                else
                                                {
                                                    // Other sections keep the source order; DisplayOrder
                                                    // is copied for the view to use.
                                                    diagnosticTestViewModel.Items.Add(displayElementVM);
                                                }
                                            }
                                        }
                                    }
                                    TryInvokeActiveDispatcher(() =>
                                    {
                                        Items.Add(new TabMenuItemViewModel()
                                        {
                                            IsEnabled = true,
                                            Content = diagnosticTestViewModel,
                                            Header = new TabMenuHeaderViewModel()
                                            {
                                                Text = diagnosticTestViewModel.DisplayName
                                            },
                                            ViewModelType = "TabMenuItemViewModel"
                                        });
                                    });
                                }
                                // The first tab becomes active once all tests have been added;
                                // with no tests, ActiveItem is left as it was.
                                if (0 < Items.Count)
                                {
                                    ActiveItem = Items[0];
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure stops the loop at the failing test; tabs added before it
                            // stay, and the exception is logged, not rethrown.
                            MsgLogger.Instance.Log(ex, LogLevel.Error);
                        }
                        finally
                        {
                            // Runs on both success and failure: with 3 tabs HasItems is true, with
                            // 0 it is false, and a null Items also gives false because the lifted
                            // comparison with null is false.
                            HasItems = 0 < Items?.Count;
                            // Set in finally so the progress dialog's context receives a result
                            // even when loading throws.
                            dialogContext.Result = DialogResult.OK;
                        }
                        return true;
                    });
                    // Shown on the calling thread after the task has started, so the task may
                    // already be running or finished when the dialog opens.
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Errors from the synchronous part, such as a missing resource key, are logged and
                // not rethrown to the caller.
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName), LogLevel.Trace);
        }

        private void ConnectionViewModel_ConnectionChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            string methodName = "ConnectionViewModel_ConnectionChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var parameters = new List<Argument>()
                {
                    new Argument(){ Name="sender", Value=sender, Type="object" },
                    new Argument(){ Name="e", Value=e, Type="ConnectionStatusChangedEventArgs" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, parameters), LogLevel.Trace);
            }

            // Any status other than Connected tears down the loaded tests; a Connected status
            // leaves everything as it is.
            if (e.CurrentStatus != ViewModels.ConnectionStatus.Connected)
            {
                // Shut down the active DT services
                List<IDTSFService> services;
                lock (_activeDTServices)
                {
                    // The list is copied and cleared under the lock, and Shutdown runs outside it,
                    // so a loading task waiting to add a service is not blocked by slow shutdowns.
                    services = new List<IDTSFService>(_activeDTServices);
                    // Clear active items
                    _activeDTServices.Clear();
                }
                foreach (var service in services)
                {
                    // Each shutdown is isolated: an exception from one service is swallowed so the
                    // remaining services are still shut down.
                    try
                    {
                        if (service != null)
                        {
                            service.Shutdown();
                        }
                    }
                    catch { }
                }

                // Only the applicability flag is reset here; SerialNumber keeps its last value
                // until the next load.
                TryInvokeActiveDispatcher(() =>
                {
                    Items.Clear();
                    IsSerialNumberApplicable = false;
                });
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName), LogLevel.Trace);
        }
        #endregion
    }
}
