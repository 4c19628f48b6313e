using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for ParametersPostWriteDialogView.xaml
    /// </summary>
    public partial class ParametersPostWriteDialogView : UserControl
    {
        public ParametersPostWriteDialogView()
        {
            InitializeComponent();
        }
    }
}
