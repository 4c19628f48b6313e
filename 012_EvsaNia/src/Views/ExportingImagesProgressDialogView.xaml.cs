using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for ExportingImagesProgressDialogView.xaml
    /// </summary>
    public partial class ExportingImagesProgressDialogView : UserControl
    {
        public ExportingImagesProgressDialogView()
        {
            InitializeComponent();
        }
    }
}
