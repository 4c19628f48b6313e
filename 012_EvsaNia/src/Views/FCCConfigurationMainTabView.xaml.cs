/*
 * Code-behind for a WPF user control whose layout and content are all declared in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for FCCConfigurationMainTabView.xaml
    /// </summary>
    public partial class FCCConfigurationMainTabView : UserControl
    {
        public FCCConfigurationMainTabView()
        {
            InitializeComponent();
        }
    }
}
