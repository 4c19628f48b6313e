using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for CalibrationHistoryDialogView.xaml
    /// </summary>
    public partial class CalibrationHistoryDialogView : Window
    {
        public CalibrationHistoryDialogView()
        {
            InitializeComponent();
        }
    }
}
