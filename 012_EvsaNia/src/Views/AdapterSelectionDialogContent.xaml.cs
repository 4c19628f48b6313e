/*
 * Code-behind for a WPF user control with no logic of its own beyond building its XAML-defined
 * content when constructed.
 */
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for AdapterSelectionDialogContent.xaml
    /// </summary>
    public partial class AdapterSelectionDialogContent : UserControl
    {
        public AdapterSelectionDialogContent()
        {
            InitializeComponent();
        }
    }
}
