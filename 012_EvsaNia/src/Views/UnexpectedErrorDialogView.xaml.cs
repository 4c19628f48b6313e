/*
 * Code-behind for a user control whose constructor only loads its XAML-declared layout.
 */
using System.Windows;
using System.Windows.Controls;
using EvsaNia.ViewModels;

namespace EvsaNia.Views
{
    public partial class UnexpectedErrorDialogView : UserControl
    {
        public UnexpectedErrorDialogView()
        {
            this.InitializeComponent();
        }
    }
}
