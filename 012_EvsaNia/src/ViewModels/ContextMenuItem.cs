/*
 * Bindable state for one context menu entry: its caption and whether it is enabled, checkable and
 * checked. Each setter goes through the base class's SetPropertyValue with the property name as a
 * literal, so renaming a property means updating its string too.
 */
namespace EvsaNia.ViewModels
{
    public class ContextMenuItem : SystemFeatureViewModel
    {
        private string _header;
        /// <summary>
        /// Entries start enabled, while checked and checkable start false.
        /// </summary>
        private bool _menuItemIsEnabled = true;
        private bool _menuItemIsChecked;
        private bool _menuItemIsCheckable;


        public string Header
        {
            get => _header;
            set => SetPropertyValue(ref _header, value, true, "Header");
        }

        public bool MenuItemIsEnabled
        {
            get => _menuItemIsEnabled;
            set => SetPropertyValue(ref _menuItemIsEnabled, value, true, "MenuItemIsEnabled");
        }

        public bool MenuItemIsChecked
        {
            get => _menuItemIsChecked;
            set => SetPropertyValue(ref _menuItemIsChecked, value, true, "MenuItemIsChecked");
        }

        public bool MenuItemIsCheckable
        {
            get => _menuItemIsCheckable;
            set => SetPropertyValue(ref _menuItemIsCheckable, value, true, "MenuItemIsCheckable");
        }
    }

}
