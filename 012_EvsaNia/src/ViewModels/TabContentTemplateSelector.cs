/*
 * Chooses the content template for each tab from the tab header and data link carried by a string
 * key/value pair. Before choosing, it tells the shared CommonViewModel to update its parameter
 * view models for that tab. Items of any other type, unknown headers and unmatched firmware links
 * fall back to the base selector.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace EvsaNia.ViewModels
{
    public class TabContentTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BmsDataTabTemplate { get; set; }
        public DataTemplate FirmwareUpdateTemplate { get; set; }
        public DataTemplate LibInfoTab { get; set; }
        public DataTemplate FirmwareVersionTemplate { get; set; }
        public DataTemplate LogGraphTemplate { get; set; }
        public DataTemplate UCDL6FirmwareUpdate { get; set; }
        public DataTemplate ModuleDataBMUTemplate { get; set; }
        public DataTemplate ModuleDataPMUTemplate { get; set; }
        public DataTemplate DiagnosticsTemplate { get; set; }
        public DataTemplate PackDataTemplate { get; set; }
        public DataTemplate TempsBMUTemplate { get; set; }
        public DataTemplate ErrorTabTemplate { get; set; }
        public CommonViewModel commonVM;
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The view model is looked up again on every call from the main window's resources
            // under the key "commanVM". FindResource throws if the key is absent, and the cast
            // throws if the resource is of another type.
            commonVM = (CommonViewModel)Application.Current.MainWindow.FindResource("commanVM");
            if (item is KeyValuePair<string, string>)
            {
                KeyValuePair<string, string> tabInfo = (KeyValuePair<string, string>)item;
                string tabHeader = tabInfo.Value;
                string dataLink = tabInfo.Key;
                // This runs for every key/value item before the header is matched, so it happens
                // even when no template is found.
                commonVM.UpdateParameterVMs(tabHeader, dataLink);
                switch (tabHeader)
                {
                    case "BMS Tab":
                        return BmsDataTabTemplate;
                    case "Firmware Update":
                        // DL 3 and DL 5 share one template, while DL 6 uses the same template as
                        // the Bootloader Update tab; any other link breaks out of the switch to
                        // the base selector.
                        if (dataLink == "BMC (DL 3)")
                        {
                            return FirmwareUpdateTemplate;
                        }
                        else if (dataLink == "Pack/s (DL 5)")
                        {
                            return FirmwareUpdateTemplate;
                        }
                        else if (dataLink == "BMU (DL 6)")
                        {
                            return UCDL6FirmwareUpdate;
                        }
                        break;
                    case "Diagnostics":
                        return DiagnosticsTemplate;
                    case "Lib Info Tab":
                        return LibInfoTab;
                    case "Firmware Version":
                        return FirmwareVersionTemplate;
                    case "Log Graph":
                        return LogGraphTemplate;
                    case "Module Data - BMU":
                        return ModuleDataBMUTemplate;
                    case "Module Data - PMU":
                        return ModuleDataPMUTemplate;
                    case "Bootloader Update":
                        return UCDL6FirmwareUpdate;
                    case "Pack Data":
                        return PackDataTemplate;
                    case "Errors":
                        return ErrorTabTemplate;
                    case "Temps - BMU":
                        return TempsBMUTemplate;
                }
            }
            
            return base.SelectTemplate(item, container);

        }
    }
}
