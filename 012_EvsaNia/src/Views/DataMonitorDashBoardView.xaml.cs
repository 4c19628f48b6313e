/*
 * User control for a dashboard whose code-behind only loads the XAML layout.
 */
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public partial class DataMonitorDashBoardView : UserControl
    {
        public DataMonitorDashBoardView()
        {
            InitializeComponent();
        }
    }
}
