using System.Windows;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for SnapshotView.xaml
    /// </summary>
    public partial class SnapshotView : Window
    {
        public SnapshotView()
        {
            InitializeComponent();
        }
    }
}
