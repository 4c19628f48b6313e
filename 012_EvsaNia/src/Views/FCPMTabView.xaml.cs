using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for FCPMTabView.xaml
    /// </summary>
    public partial class FCPMTabView : UserControl
    {
        /// <summary>
        /// Builds the element tree from the XAML before any named element is used.
        /// </summary>
        public FCPMTabView()
        {
            InitializeComponent();
        }
    }
}
