using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for CertificateDialogView.xaml
    /// </summary>
    public partial class CertificateDialogView : UserControl
    {
        public CertificateDialogView()
        {
            InitializeComponent();
        }
    }
}
