/*
 * Code-behind whose only work is loading the control's XAML layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views.Torlalor.DML
{
    /// <summary>
    /// Interaction logic for DMLGraphDashboard.xaml
    /// </summary>
    public partial class DMLGraphDashboard : UserControl
    {
        public DMLGraphDashboard()
        {
            InitializeComponent();
        }
    }
}
