using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for WorkorderImageCreationDialogView.xaml
    /// </summary>
    public partial class WorkorderImageCreationDialogView : UserControl
    {
        public WorkorderImageCreationDialogView()
        {
            InitializeComponent();
        }
    }
}
