/*
 * Code-behind for a WPF user control; its constructor only loads the XAML markup that defines its
 * content.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for SystemDiagonosticsTabView.xaml
    /// </summary>
    public partial class SystemDiagonosticsTabView : UserControl
    {
        public SystemDiagonosticsTabView()
        {
            InitializeComponent();
        }
    }
}
