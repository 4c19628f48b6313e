/*
 * Chooses the calibration panel's data template by comparing the bound view model's CurrentView
 * with the application resource FIND_ONLINE. A match gives the online template and any other value
 * gives the local one, while items of another type go to the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.ViewModels
{
    public class CalibrationViewTemplateSelector : DataTemplateSelector
    {
        #region Local Calibration Templates

        public DataTemplate CalibrationSelectionLocalTemplate { get; set; }
        #endregion

        #region ONLINE View Template

        public DataTemplate OnlineCalSelectionTemplate { get; set; }
        #endregion
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            CalibrationSelectionPanelViewModel vm = item as CalibrationSelectionPanelViewModel;

            if (vm != null)
            {
                // Both operands are strings, so this compares text; a missing or non-string
                // resource becomes null and matches only a null CurrentView.
                if (vm.CurrentView == Application.Current.Resources["FIND_ONLINE"] as string)
                {
                    return OnlineCalSelectionTemplate;
                }
                return CalibrationSelectionLocalTemplate;
            }
            return base.SelectTemplate(item, container);
        }
    }
}
