using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for CheckBoxTabView.xaml
    /// </summary>
    public partial class CheckBoxTabView : UserControl
    {
        public CheckBoxTabView()
        {
            InitializeComponent();
        }
    }
}
