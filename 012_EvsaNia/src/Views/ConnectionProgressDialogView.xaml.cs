using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for ConnectionProgressDialogView.xaml
    /// </summary>
    public partial class ConnectionProgressDialogView : UserControl
    {
        public ConnectionProgressDialogView()
        {
            InitializeComponent();
        }
    }
}
