using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for SSGraphView.xaml
    /// </summary>
    public partial class SSGraphView : UserControl
    {
        /// <summary>
        /// Builds the element tree from the XAML before any named element is used.
        /// </summary>
        public SSGraphView()
        {
            InitializeComponent();
        }
    }
}
