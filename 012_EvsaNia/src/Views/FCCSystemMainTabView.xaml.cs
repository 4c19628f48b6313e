/*
 * Minimal code-behind: the constructor loads the XAML markup, which defines everything this user
 * control shows.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for FCCSystemMainTabView.xaml
    /// </summary>
    public partial class FCCSystemMainTabView : UserControl
    {
        public FCCSystemMainTabView()
        {
            InitializeComponent();
        }
    }
}
