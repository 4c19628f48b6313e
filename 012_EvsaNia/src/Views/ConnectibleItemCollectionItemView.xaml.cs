/*
 * Code-behind for a WPF user control whose constructor only loads its markup.
 */
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public partial class ConnectibleItemCollectionItemView : UserControl
    {
        public ConnectibleItemCollectionItemView()
        {
            InitializeComponent();
        }
    }
}
