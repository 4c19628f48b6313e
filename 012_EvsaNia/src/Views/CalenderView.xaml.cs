/*
 * Code-behind for a user control whose constructor only loads the layout and bindings declared in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using EvsaNia.ViewModels;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for CalenderView.xaml
    /// </summary>
    public partial class CalenderView : UserControl
    {
        public CalenderView()
        {
            this.InitializeComponent();
        }       
    }
}
