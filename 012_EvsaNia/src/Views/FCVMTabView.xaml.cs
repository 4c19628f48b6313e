using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for FCVMTabView.xaml
    /// </summary>
    public partial class FCVMTabView : UserControl
    {
        /// <summary>
        /// Builds the element tree from the XAML before any named element is used.
        /// </summary>
        public FCVMTabView()
        {
            InitializeComponent();
        }
    }
}
