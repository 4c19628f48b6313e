using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for CalibrationCertificateSelectionDialogView.xaml
    /// </summary>
    public partial class CalibrationCertificateSelectionDialogView : UserControl
    {
        public CalibrationCertificateSelectionDialogView()
        {
            InitializeComponent();
        }
    }
}
