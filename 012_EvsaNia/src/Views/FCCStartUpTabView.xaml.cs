using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for FCCStartUpTabView.xaml
    /// </summary>
    public partial class FCCStartUpTabView : UserControl
    {
        /// <summary>
        /// Builds the element tree from the XAML; named elements are null before it.
        /// </summary>
        public FCCStartUpTabView()
        {
            InitializeComponent();
        }
    }
}
