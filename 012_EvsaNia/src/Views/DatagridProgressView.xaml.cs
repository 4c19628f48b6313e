using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for DatagridProgressView.xaml
    /// </summary>
    public partial class DatagridProgressView : UserControl
    {
        public DatagridProgressView()
        {
            InitializeComponent();
        }
    }
}
