using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for BP97HistogramView.xaml
    /// </summary>
    public partial class BP97HistogramView : UserControl
    {
        /// <summary>
        /// Builds the control from its XAML; named elements in the markup exist only after
        /// InitializeComponent returns.
        /// </summary>
        public BP97HistogramView()
        {
            InitializeComponent();
        }
    }
}
