using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for WorkorderProgressDialogView.xaml
    /// </summary>
    public partial class WorkorderProgressDialogView : UserControl
    {
        public WorkorderProgressDialogView()
        {
            InitializeComponent();
        }
    }
}
