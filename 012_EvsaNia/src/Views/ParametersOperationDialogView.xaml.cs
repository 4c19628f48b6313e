using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for ParametersOperationDialogView.xaml
    /// </summary>
    public partial class ParametersOperationDialogView : UserControl
    {
        public ParametersOperationDialogView()
        {
            InitializeComponent();
        }
    }
}
