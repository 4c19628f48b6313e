/*
 * Runs the Norledor dashboard: it reads the current connection and builds one tab view model for
 * each supported feature of the connected subsystem. Whichever tab is selected gets its feature
 * service monitoring. The constructor resolves the connection from the service locator and creates
 * one NorledorService, which every tab except the accessory inverters tab shares. It fills
 * TabHeaders and then selects the first tab. Changing SelectedTab stops the old tab's feature
 * service before starting the new one's. A command opens a diagnostics guide file or reports that
 * the file is absent.
 */
using Applications.Core;
using Common;
using System;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Common.Models;
using System.Security.Principal;
using System.Collections.Generic;
using System.Linq;
using TorveTro.Services.Feature;
using System.Windows;
using System.IO;
using EvsaNia.Services.NonTorlalor.Norledor;
using System.Diagnostics;
using TorveTro.Services;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Norledor Main window view model
    /// </summary>
    public class NorledorDashBoardViewModel : ViewModel
    {

        #region Private Members
        /// <summary>
        /// Null when the service locator has no IConnectionViewModel. In that case no tabs are
        /// built and SelectedSyStem returns an empty string.
        /// </summary>
        private IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Class name passed to BuildLogMsg in the trace lines.
        /// </summary>
        private string _className = "NorledorDashBoardViewModel";
        private BaseNorledorFeatureViewModel selectedTab;
        private ObservableCollection<BaseNorledorFeatureViewModel> tabHeaders;
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters: the service and TabHeaders must exist before GetNorledorSupportedFeature
        /// adds tabs and selects the first one.
        /// </summary>
        public NorledorDashBoardViewModel()
        {
            #region Method Member
            string methodName = "NorledorDashBoardViewModel";
            #endregion
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, methodName), Applications.Core.LogLevel.TRACE);
            // Looks the connection view model up with an empty key. A failed lookup raises no
            // error but leaves the dashboard without tabs.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel connectionModel, ""))
            {
                _connectionViewModel = connectionModel;
            }
            norledorService = new NorledorService();
            TabHeaders = new ObservableCollection<BaseNorledorFeatureViewModel>();
            // CanExecute_DiagnosticsGuide always returns true, so the command is always
            // executable.
            DiagnosticsGuideCommand = new RelayCommand(Execute_DiagnosticsGuide, CanExecute_DiagnosticsGuide);
            GetNorledorSupportedFeature();
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, methodName), Applications.Core.LogLevel.TRACE);
        }

        /// <summary>
        /// Builds the tab list for the connected subsystem type; nothing is added unless the
        /// connection is a Norledor configurator and the system type is Norledor's.
        /// </summary>
        private void GetNorledorSupportedFeature()
        {
            #region Method Members
            string methodName = "GetNorledorSupportedFeature";
            #endregion
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, methodName), Applications.Core.LogLevel.TRACE);
            if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
            {
                NorledorControllerConnectionConfigurator norledorControllerConnection = _connectionViewModel.ConnectedItem.ConnectionConfigurator as NorledorControllerConnectionConfigurator;
                if (norledorControllerConnection != null && _connectionViewModel.ConnectedItem.System.Controller.SystemType == ControllerViewModelFactory.NORLEDOR)
                {
                    // The supported features are fetched once and then filtered by subsystem type.
                    // Each branch below creates tabs only for the IDs it lists, so a feature with
                    // any other ID gets no tab.
                    List<SupportedFeature> norledorSupportedFeature = norledorService.GetSupportedFeature();

                    // The commissioning and accessories branches keep the order the service
                    // returned. Only the power electronics branch sorts.
                    if (norledorControllerConnection.SelectedSystem.SubSystemType == NorledorSubSystemType.Commissioning)
                    {
                        foreach (SupportedFeature supportedFeature in norledorSupportedFeature)
                        {
                            BaseNorledorFeatureViewModel model = null;

                            switch (supportedFeature.Id)
                            {
                                case "COMMISSIONING":
                                    model = new CommissioningTabViewModel { norledorService = norledorService, SupportedFeature = supportedFeature };
                                    break;
                            }
                            if (model != null)
                            {
                                TabHeaders.Add(model);
                            }
                        }
                    }

                    if (norledorControllerConnection.SelectedSystem.SubSystemType == NorledorSubSystemType.PowerElectronicsSystem)
                    {
                        // Tabs follow DisplayOrder, so features with DisplayOrder 3, 1 and 2
                        // become the first, second and third tab in the order 1, 2, 3. OrderBy is
                        // stable, so equal values keep the service's order.
                        foreach (SupportedFeature supportedFeature in norledorSupportedFeature.OrderBy(x => x.DisplayOrder))
                        {
                            BaseNorledorFeatureViewModel model = null;

                            switch (supportedFeature.Id)
                            {
                                case "BMSSYSTEM":
                                    model = new BMSSystemTabViewModel { norledorService = norledorService, SupportedFeature = supportedFeature };
                                    break;
                                case "BMSPACK1":
                                // Both BMS pack IDs create the same view model class, and the
                                // instances differ only in the SupportedFeature passed in. The
                                // template selector also maps both IDs to one template.
                                case "BMSPACK2":
                                    model = new BMSPackTabViewModel { norledorService = norledorService, SupportedFeature = supportedFeature };
                                    break;
                                    case "DCDCCONVERTER":
                                    model = new DCToDCConverterTabViewModel { norledorService = norledorService, SupportedFeature = supportedFeature };
                                    break;
                                case "DCFC":
                                    model = new DCToFCTabViewModel { norledorService = norledorService, SupportedFeature = supportedFeature };
                                    break;
                                case "EM2":
                                    model = new EM2TabViewModel { norledorService = norledorService, SupportedFeature = supportedFeature };
                                    break;
                                    case "ONBOARDCHARGER":
                                    model = new OnBoardChargerTabViewModel { norledorService = norledorService, SupportedFeature = supportedFeature };
                                    break;
                            }
                            if (model != null)
                            {
                                TabHeaders.Add(model);
                            }
                        }
                    }
                    
                    if(norledorControllerConnection.SelectedSystem.SubSystemType == NorledorSubSystemType.Accessories)
                    {
                        foreach (SupportedFeature supportedFeature in norledorSupportedFeature)
                        {
                            BaseNorledorFeatureViewModel model = null;

                            switch (supportedFeature.Id)
                            {
                                // The ID is spelled "ACCESSORTINVERTERS" here and in the template
                                // selector, and the two must stay identical for the tab to get its
                                // template.
                                case "ACCESSORTINVERTERS":
                                    // This tab gets no norledorService, unlike the others.
                                    model = new AccessoryInvertersTabViewModel { SupportedFeature = supportedFeature };
                                    break;
                            }
                            if (model != null)
                            {
                                TabHeaders.Add(model);
                            }
                        }

                    }

                    // Selecting the first tab goes through the SelectedTab setter, which starts
                    // that tab's monitoring. With no tabs nothing is selected and no service is
                    // started.
                    if (TabHeaders != null)
                    {
                        if (TabHeaders.Count > 0)
                        {
                            this.SelectedTab = TabHeaders[0];
                        }
                    }

                }
            }
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, methodName), Applications.Core.LogLevel.TRACE);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Created once in the constructor and handed to the tabs. SelectedTab uses it to look up
        /// each tab's feature service by the tab's SelectedFeature.ID.
        /// </summary>
        public NorledorService norledorService { get; set; }

        /// <summary>
        /// Computed on each read: the connected system's Title, or an empty string when there is no
        /// connection or no connected item.
        /// </summary>
        public string SelectedSyStem
        {
            get
            {
                string selectedSystem = string.Empty;
                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                {
                    selectedSystem = _connectionViewModel.ConnectedItem.System.Title;
                }
                return selectedSystem;
            }

        }
        public BaseNorledorFeatureViewModel SelectedTab
        {
            get
            {
                return this.selectedTab;
            }
            set
            {
                // The outgoing tab's service is stopped before the field is overwritten, because
                // after SetPropertyValue the old tab is no longer held here. Assigning the current
                // tab again stops and then restarts its service, and assigning null only stops it.
                if(selectedTab != null)
                {
                    // The cast throws if the feature service is not a NorledorFeatureService, and
                    // a null service makes the call throw.
                    NorledorFeatureService service = (NorledorFeatureService)norledorService.GetFeatureService(selectedTab.SelectedFeature.ID);
                    service.StopMonitoring();
                }
                SetPropertyValue<BaseNorledorFeatureViewModel>(ref this.selectedTab, value,true);
                if(selectedTab != null)
                {
                    NorledorFeatureService service = (NorledorFeatureService)norledorService.GetFeatureService(selectedTab.SelectedFeature.ID);
                    // The service receives this view model's Dispatcher before StartMonitoring is
                    // called.
                    service.Dispatcher = Dispatcher;
                    service.StartMonitoring();
                }
            }
        }

        public ObservableCollection<BaseNorledorFeatureViewModel> TabHeaders
        {
            get
            {
                return this.tabHeaders;
            }
            set
            {
                SetPropertyValue(ref this.tabHeaders, value, true);
            }
        }

        public ICommand DiagnosticsGuideCommand { get; set; }

        #endregion

        #region Command Methods
        /// <summary>
        /// Method to open Norledor diagnostic guide doc
        /// </summary>
        /// <param name="obj"></param>
        private void Execute_DiagnosticsGuide(object obj)
        {
            #region Method member
            string methodName = "Execute_DiagnosticsGuide";
            #endregion
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.TRACE))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = nameof(obj), Value = obj, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, methodName, argList: args), Applications.Core.LogLevel.TRACE);
            }

            // The guide path is fixed: the machine-wide common application data folder combined
            // with a set relative path to the PDF.
            var destinationPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RallatecSolutionsLtd\\TorlalorServiceDiagnostics\\Manuals\\BES CM0904 EV104B - Errors And Actions.pdf");
            // If the file exists, Process.Start is given its path. Otherwise a message box shows
            // texts from the application resources. A missing resource key becomes an empty string
            // through Convert.ToString rather than throwing.
            if (File.Exists(destinationPath))
                Process.Start(destinationPath);
            else
            {
                MessageBox.Show(Convert.ToString(Application.Current.Resources["DIAGNOSTIC_GUIDE_NOT_AVAILABLE"]), Convert.ToString(Application.Current.Resources["SystemMessage"]), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, methodName), Applications.Core.LogLevel.TRACE);
        }

        private bool CanExecute_DiagnosticsGuide(object obj)
        {
            return true;
        }

        #endregion
    }
}
