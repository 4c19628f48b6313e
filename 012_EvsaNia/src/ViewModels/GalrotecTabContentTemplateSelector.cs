/*
 * WPF template selector that picks a tab's content template from the SupportedFeature ID of a
 * BaseGalrotecFeatureViewModel. The templates are properties set from XAML. An ID not in the
 * switch yields null, so the tab shows no content template. Items of any other type fall back to
 * the base selector.
 */
using Common.Models;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Chooses a tab's content template from its feature ID. The IDs mirror the switch in
    /// GalrotecDashboardViewModel.
    /// </summary>
    public class GalrotecTabContentTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TemperatureMonitorTabTemplate { get; set; }
        public DataTemplate SSASSBTabTemplate { get; set; }
        public DataTemplate SSBTabTemplate { get; set; }
        public DataTemplate FCCSystemTemplate { get; set; }
        public DataTemplate FCCConfigurationTemplate { get; set; }
        public DataTemplate OCBTemplate { get; set; }
        public DataTemplate ErrorTemplate { get; set; }
        public DataTemplate FCCStartUpTemplate { get; set; }
        public DataTemplate ServiceTemplate { get; set; }
        public DataTemplate SSGraphTemplate { get; set; }
        public DataTemplate FCPMDiagonosticsTemplate { get; set; }
        public DataTemplate SystemDiagonosticsTemplate { get; set; }
        public DataTemplate FCVMTemplate { get; set; }
        public DataTemplate DataLoggingTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The as-cast yields null for other item types, which are handed to the base selector.
            BaseGalrotecFeatureViewModel GalrotecTabItem = item as BaseGalrotecFeatureViewModel;


            if (GalrotecTabItem != null)
            {
                // SupportedFeature must be set on the tab, because a null value throws here.
                switch (GalrotecTabItem.SupportedFeature.Id)
                {
                    case "TEMPERATUREMONITOR":
                        return TemperatureMonitorTabTemplate;
                    case "FCCSTARTUP":
                        return FCCStartUpTemplate;
                    case "SERVICE":
                        return ServiceTemplate;
                    case "ERROR":
                        return ErrorTemplate;
                    case "SSAGRAPH":
                    // Both graph IDs share one template, matching the single SSGraphViewModel type
                    // the dashboard uses for them.
                    case "SSBGRAPH":
                        return SSGraphTemplate;
                    case "OCB":
                        return OCBTemplate;
                    case "FCCCONFIGURATION":
                        return FCCConfigurationTemplate;
                    case "SSA":
                    // SSA and SSB share SSASSBTabTemplate, matching the dashboard's single
                    // SSASSBViewModel type for both IDs.
                    case "SSB":
                        return SSASSBTabTemplate;
                    case "FCCSYSTEM":
                        return FCCSystemTemplate;
                    case "FCPMDIAGNOSTICS":
                        return FCPMDiagonosticsTemplate;
                    case "SYSTEMDIAGNOSTICS":
                        return SystemDiagonosticsTemplate;
                    case "FCVM":
                        return FCVMTemplate;
                    case "DATALOGGING":
                        return DataLoggingTemplate;
                    default:
                        return null;
                }

            }
            return base.SelectTemplate(item, container);
        }

    }
}
