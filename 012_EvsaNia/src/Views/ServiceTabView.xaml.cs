using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for ServiceTabView.xaml
    /// </summary>
    public partial class ServiceTabView : UserControl
    {
        public ServiceTabView()
        {
            InitializeComponent();
        }
        private void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Each generated column gets the same 2* weight, so four generated columns each take a
            // quarter of the star space.
            e.Column.Width = new DataGridLength(2, DataGridLengthUnitType.Star);
        }
    }
}
