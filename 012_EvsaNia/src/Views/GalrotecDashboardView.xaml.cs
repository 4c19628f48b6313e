/*
 * WPF user control whose entire content is described by its XAML file.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public partial class GalrotecDashboardView : UserControl
    {
        public GalrotecDashboardView()
        {
            InitializeComponent();
        }
    }
}
