/*
 * Window whose code-behind only loads the markup defined in its XAML.
 */
using System.Windows;

namespace EvsaNia.Views
{
    public partial class EULAView: Window
    {
        public EULAView()
        {
            InitializeComponent();
        }
    }
}
