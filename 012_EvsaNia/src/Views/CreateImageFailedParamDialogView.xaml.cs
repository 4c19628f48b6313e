using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for CreateImageFailedParamDialogView.xaml
    /// </summary>
    public partial class CreateImageFailedParamDialogView : UserControl
    {
        public CreateImageFailedParamDialogView()
        {
            InitializeComponent();
        }
    }
}
