/*
 * Dashboard that builds one tab view model per feature the service reports, and runs monitoring
 * only for the selected tab. The constructor looks up the connection view model, creates a shared
 * GalrotecService and then builds the tabs. Each tab gets its SupportedFeature first and then the
 * shared service. The first tab is selected when at least one is built. The SelectedTab setter
 * stops the old tab's monitoring service and starts the new one's, both looked up by the tab's
 * GalrotecFeature ID.
 */
using EvsaNia.Services.NonTorlalor.Galrotec;
using FendeDex.Services.Feature;
using Applications.Core;
using Common;
using Common.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvsaNia.ViewModels
{
    public class GalrotecDashboardViewModel : ViewModel
    {
        #region Fields

        private IConnectionViewModel _connectionViewModel;

        private BaseGalrotecFeatureViewModel selectedTab;

        private ObservableCollection<BaseGalrotecFeatureViewModel> tabHeaders;

        private string _className = "GalrotecDashboardViewModel";

        #endregion Fields

        #region Constructure

        public GalrotecDashboardViewModel()
        {
            string methodName = "GalrotecDashboardViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, null, null), LogLevel.Trace);

            // If no connection view model is registered, the field stays null and SelectedSyStem
            // returns an empty string.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel vm))
            {
                _connectionViewModel = vm;
            }

            // The service must exist before GetGalrotecSupportedFeature runs, because that method
            // queries it and hands it to every tab.
            galrotecService = new GalrotecService();

            TabHeaders = new ObservableCollection<BaseGalrotecFeatureViewModel>();

            GetGalrotecSupportedFeature();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, null), LogLevel.Trace);
        }
        #endregion Constructure

        #region Property

        public GalrotecService galrotecService { get; set; }
        public string SelectedSyStem
        {
            get
            {
                string selectedSystem = string.Empty;

                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                {
                    // Reads the title of the connected system. The value is computed on each get,
                    // so no change notification is raised when the connection changes.
                    selectedSystem = _connectionViewModel.ConnectedItem.System.Title;
                }

                return selectedSystem;
            }
        }

        public BaseGalrotecFeatureViewModel SelectedTab
        {
            get
            {
                return selectedTab;
            }
            set
            {
                // The old tab's GalrotecFeature must be non-null, because its ID locates the
                // monitoring service to stop. Assigning the same tab again stops its monitoring
                // and then restarts it.
                if (selectedTab != null)
                {
                    ((IGalrotecFeatureService)galrotecService.GetFeatureService(selectedTab.GalrotecFeature.ID)).MonitoringService.Stop();

                }

                SetPropertyValue(ref selectedTab, value);

                // A null assignment only stops the previous tab. Otherwise the new tab's
                // monitoring service is started with the argument 1000.
                if (selectedTab != null)
                {
                    ((IGalrotecFeatureService)galrotecService.GetFeatureService(selectedTab.GalrotecFeature.ID)).MonitoringService.Start(1000);

                }

            }
        }

        public ObservableCollection<BaseGalrotecFeatureViewModel> TabHeaders
        {
            get
            {
                return tabHeaders;
            }
            set
            {
                SetPropertyValue(ref tabHeaders, value);
            }
        }
        #endregion Property

        #region Method
        private void GetGalrotecSupportedFeature()
        {
            string methodName = "GetGalrotecSupportedFeature";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, null, null), LogLevel.Trace);
            // The feature list comes from the shared service, so that service must exist before
            // this runs.
            List<SupportedFeature> supportedFeatureList = galrotecService.GetSupportedFeature();

            // IDs not listed in the switch leave the view model null and produce no tab.
            foreach (SupportedFeature supportedFeature in supportedFeatureList)
            {
                BaseGalrotecFeatureViewModel BaseGalrotecFeatureViewModel = null;

                // These IDs must match the ones in GalrotecTabContentTemplateSelector. Otherwise a
                // tab is created but has no content template.
                switch (supportedFeature.Id)
                {
                    case "TEMPERATUREMONITOR":
                        BaseGalrotecFeatureViewModel = new TemperatureMonitorViewModel();
                        break;
                    case "FCCSTARTUP":
                        BaseGalrotecFeatureViewModel = new FCCStartUpViewModel();
                        break;
                    case "SERVICE":
                        BaseGalrotecFeatureViewModel = new ServiceTabViewModel();
                        break;
                    case "ERROR":
                        BaseGalrotecFeatureViewModel = new ErrorMainViewModel();
                        break;
                    case "SSAGRAPH":
                    // Both graph IDs share one view model type. Each ID still gets its own
                    // instance and tab.
                    case "SSBGRAPH":
                        BaseGalrotecFeatureViewModel = new SSGraphViewModel();
                        break;
                    case "OCB":
                        BaseGalrotecFeatureViewModel = new OCBViewModel();
                        break;
                    case "FCCCONFIGURATION":
                        BaseGalrotecFeatureViewModel = new FCCConfigurationViewModel();
                        break;
                    case "SSA":
                    case "SSB":
                        BaseGalrotecFeatureViewModel = new SSASSBViewModel();
                        break;
                    case "FCCSYSTEM":
                        BaseGalrotecFeatureViewModel = new FCCSystemViewModel();
                        break;
                    case "FCPMDIAGNOSTICS":
                        BaseGalrotecFeatureViewModel = new FCPMViewModel();
                        break;
                    case "SYSTEMDIAGNOSTICS":
                        BaseGalrotecFeatureViewModel = new SystemDiagonosticsViewModel();
                        break;
                    case "FCVM":
                        BaseGalrotecFeatureViewModel = new FCVMViewModel();
                        break;
                    case "DATALOGGING":
                        BaseGalrotecFeatureViewModel = new DataLoggingViewModel();
                        break;
                }

                if (BaseGalrotecFeatureViewModel != null)
                {
                    // SupportedFeature is set before galrotecService, so the initial-state read
                    // inside its setter uses the service the tab created in its own constructor.
                    // Only later calls use the shared one.
                    BaseGalrotecFeatureViewModel.SupportedFeature = supportedFeature;
                    BaseGalrotecFeatureViewModel.galrotecService = galrotecService;

                    TabHeaders.Add(BaseGalrotecFeatureViewModel);
                }

            }

            // Selecting the first tab here starts its monitoring as soon as the dashboard is
            // built.
            if (TabHeaders != null && TabHeaders.Count > 0)
            {
                SelectedTab = TabHeaders[0];

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, null), LogLevel.Trace);
        }

        #endregion Method

    }
}
