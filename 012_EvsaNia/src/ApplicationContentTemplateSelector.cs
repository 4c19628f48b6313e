/*
 * Picks the WPF data template for a tab's content by matching the name of the view model type that
 * the tab item declares. Each candidate template is a settable property, and a property left unset
 * is returned as null for its case. Every tab item with content that reaches this selector is also
 * written to the activity log as a feature selection, along with the tab's header text.
 */
using System.Windows;
using System.Windows.Controls;
using Applications.Core;
using EvsaNia.Presentation;
using EvsaNia.ViewModels;
namespace EvsaNia
{
    public class ApplicationContentTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Returned for content whose type name matches none of the cases below.
        /// </summary>
        public DataTemplate DefaultDataTemplate { get; set; }
        public DataTemplate ConnectionDataTemplate { get; set; }
        public DataTemplate DataplateDataTemplate { get; set; }
        public DataTemplate FaultsDataTemplate { get; set; }
        public DataTemplate DiagnosticsDataTemplate { get; set; }
        public DataTemplate ParametersDataTemplate { get; set; }
        public DataTemplate MonitoringDataTemplate { get; set; }
        public DataTemplate TestsDataTemplate { get; set; }
        public DataTemplate SpecialFeaturesDataTemplate { get; set; }
        public DataTemplate CalibrationDataTemplate { get; set; }
        public DataTemplate WorkOrderDataTemplate { get; set; }
        public DataTemplate AuditTrailDataTemplate { get; set; }
        public DataTemplate SettingsDataTemplate { get; set; }
        public DataTemplate NorledorDataTemplate { get; set; }
        public DataTemplate GalrotecDataTemplate { get; set; }
        public DataTemplate BP74EDataTemplate { get; set; }
        public DataTemplate HelpDataTemplate { get; set; }
        public DataTemplate BatteryDashboardDataTemplate { get; set; }
       
        /// <summary>
        /// Only TabMenuItemViewModel items with non-null Content go through the lookup; any other
        /// item falls through to the base class selection.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is TabMenuItemViewModel tabMenuItemViewModel && tabMenuItemViewModel.Content != null)
            {
                // The log entry is written before the lookup, so it is recorded even when the type
                // name matches no case.
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>().Log(nameof(ActivityUserAction.FeatureSelection), "Selected Feature:" + (item as TabMenuItemViewModel).Header.Text);

                // Matching uses the plain class name produced by nameof, with no namespace, and is
                // case-sensitive. For example, ViewModelType "FaultsViewModel" returns
                // FaultsDataTemplate, while "EvsaNia.FaultsViewModel" returns DefaultDataTemplate.
                switch (tabMenuItemViewModel.Content.ViewModelType)
                {
                    case nameof(ConnectionViewModel):
                        return ConnectionDataTemplate;
                    case nameof(DataplateViewModel):
                        return DataplateDataTemplate;
                    case nameof(SettingsViewModel):
                        return SettingsDataTemplate;
                    case nameof(ParametersViewModel):
                        return ParametersDataTemplate;
                    case nameof(FaultsViewModel):
                        return FaultsDataTemplate;
                    case nameof(AuditTrailViewModel):
                        return AuditTrailDataTemplate;
                    case nameof(MonitoringViewModel):
                        return MonitoringDataTemplate;
                    case nameof(DiagnosticsViewModel):
                        return DiagnosticsDataTemplate;
                    case nameof(NorledorViewModel):
                        return NorledorDataTemplate;
                    case nameof(GalrotecViewModel):
                        return GalrotecDataTemplate;
                    case nameof(CalibrationViewModel):
                        return CalibrationDataTemplate;
                    case nameof(WorkOrdersViewModel):
                        return WorkOrderDataTemplate;
                    case nameof(TestsViewModel):
                        return TestsDataTemplate;
                    case nameof(SpecialFeaturesViewModel):
                        return SpecialFeaturesDataTemplate;
                    case nameof(HelpViewModel):
                        return HelpDataTemplate;
                    case nameof(BatteryDashboardFeatureViewModel):
                        return BatteryDashboardDataTemplate;
                    case nameof(BP74EViewModel):
                        return BP74EDataTemplate;
                    default:
                        return DefaultDataTemplate;
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
