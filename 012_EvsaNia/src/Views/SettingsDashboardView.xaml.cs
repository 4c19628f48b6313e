/*
 * User control for the settings dashboard; its code-behind only initializes the components from
 * its XAML.
 */
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public partial class SettingsDashboardView : UserControl
    {
        public SettingsDashboardView()
        {
            this.InitializeComponent();
        }           
    }
}
