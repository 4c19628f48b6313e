using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for BP74EMainView.xaml
    /// </summary>
    public partial class BP74EMainView : UserControl
    {
        /// <summary>
        /// Builds the control from its XAML; named elements in the markup exist only after
        /// InitializeComponent returns.
        /// </summary>
        public BP74EMainView()
        {
            InitializeComponent();
        }
    }
}
