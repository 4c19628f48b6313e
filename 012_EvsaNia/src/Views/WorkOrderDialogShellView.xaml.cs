using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for WorkOrderDialogShellView.xaml
    /// </summary>
    public partial class WorkOrderDialogShellView : Window
    {
        public WorkOrderDialogShellView()
        {
            InitializeComponent();
        }
    }
}
