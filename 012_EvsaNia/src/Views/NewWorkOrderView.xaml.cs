using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for NewWorkOrderView.xaml
    /// </summary>
    public partial class NewWorkOrderView : Window
    {
        public NewWorkOrderView()
        {
            InitializeComponent();
        }
    }
}
