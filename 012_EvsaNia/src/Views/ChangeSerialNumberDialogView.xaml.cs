using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for ChangeSerialNumberDialogView.xaml
    /// </summary>
    public partial class ChangeSerialNumberDialogView : UserControl
    {
        public ChangeSerialNumberDialogView()
        {
            InitializeComponent();
        }
    }
}
