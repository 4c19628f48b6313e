/*
 * User control whose code-behind does nothing beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public partial class FaultsDashboardView : UserControl
    {
        public FaultsDashboardView()
        {
            this.InitializeComponent();
        }
    }
}
