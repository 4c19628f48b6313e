using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for TemplateTransferFailedDialogView.xaml
    /// </summary>
    public partial class TemplateTransferFailedDialogView : UserControl
    {
        public TemplateTransferFailedDialogView()
        {
            InitializeComponent();
        }
    }
}
