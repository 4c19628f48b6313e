using System.Windows.Controls;
namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for IxdalinCertificateSFView.xaml
    /// </summary>
    public partial class IxdalinCertificateSFView : UserControl
    {
        /// <summary>
        /// Builds the control from its XAML; named elements in the markup exist only after
        /// InitializeComponent returns.
        /// </summary>
        public IxdalinCertificateSFView()
        {
            InitializeComponent();
        }
    }
}
