using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for WorkorderModeDialogView.xaml
    /// </summary>
    public partial class WorkorderModeDialogView : UserControl
    {
        public WorkorderModeDialogView()
        {
            InitializeComponent();
        }
    }
}
