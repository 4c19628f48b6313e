using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for WorkorderTemplateCreationDialogView.xaml
    /// </summary>
    public partial class WorkorderTemplateCreationDialogView : UserControl
    {
        public WorkorderTemplateCreationDialogView()
        {
            InitializeComponent();
        }
    }
}
