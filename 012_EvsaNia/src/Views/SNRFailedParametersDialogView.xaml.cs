/*
 * Code-behind for a WPF user control; it only builds its XAML content in the constructor.
 */
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for SNRFailedParametersDialogView.xaml
    /// </summary>
    public partial class SNRFailedParametersDialogView : UserControl
    {
        public SNRFailedParametersDialogView()
        {
            InitializeComponent();
        }
    }
}
