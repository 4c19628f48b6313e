using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for BP74ELogGraphView.xaml
    /// </summary>
    public partial class BP74ELogGraphView : UserControl
    {
        /// <summary>
        /// Builds the control from its XAML; named elements in the markup exist only after
        /// InitializeComponent returns.
        /// </summary>
        public BP74ELogGraphView()
        {
            InitializeComponent();
        }
    }
}
