/*
 * Code-behind for a user control whose constructor does nothing beyond loading the layout and
 * bindings declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for ProgressBarView.xaml
    /// </summary>
    public partial class ProgressBarView : UserControl
    {
        public ProgressBarView()
        {
            this.InitializeComponent();
        }
    }
}
