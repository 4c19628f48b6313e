using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for BP74EPackDataDialogView.xaml
    /// </summary>
    public partial class BP74EPackDataDialogView : UserControl
    {
        public BP74EPackDataDialogView()
        {
            InitializeComponent();
        }
    }
}
