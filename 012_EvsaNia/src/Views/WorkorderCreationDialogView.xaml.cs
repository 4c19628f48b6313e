using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for WorkorderCreationDialogView.xaml
    /// </summary>
    public partial class WorkorderCreationDialogView : UserControl
    {
        public WorkorderCreationDialogView()
        {
            InitializeComponent();
        }
    }
}
