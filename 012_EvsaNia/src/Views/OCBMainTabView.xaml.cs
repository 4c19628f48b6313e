using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for OCBMainTabView.xaml
    /// </summary>
    public partial class OCBMainTabView : UserControl
    {
        /// <summary>
        /// Builds the element tree from the XAML before any named element is used.
        /// </summary>
        public OCBMainTabView()
        {
            InitializeComponent();
        }
    }
}
