/*
 * Dialog user control whose code-behind only loads its XAML layout.
 */
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public partial class SaveGroupDialog : UserControl
    {
        public SaveGroupDialog()
        {
            this.InitializeComponent();
        }
    }
}
