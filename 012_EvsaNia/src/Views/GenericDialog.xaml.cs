/*
 * Code-behind whose constructor only loads this user control's XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using EvsaNia.ViewModels;

namespace EvsaNia.Views
{
    public partial class GenericDialog : UserControl
    {
        public GenericDialog()
        {
            this.InitializeComponent();
        }
    }
}
