/*
 * Window whose code-behind only loads the markup declared in its XAML.
 */
using System.Windows;

namespace EvsaNia.Views
{
    public partial class ReleaseNotesView : Window
    {
        public ReleaseNotesView()
        {
            InitializeComponent();            
        }
    }
}
