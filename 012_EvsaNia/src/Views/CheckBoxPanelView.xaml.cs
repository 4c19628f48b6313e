using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for CheckBoxPanelView.xaml
    /// </summary>
    public partial class CheckBoxPanelView : UserControl
    {
        /// <summary>
        /// Builds the element tree from the XAML; named elements are null before it.
        /// </summary>
        public CheckBoxPanelView()
        {
            InitializeComponent();
        }
    }
}
