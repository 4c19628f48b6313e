/*
 * Code-behind for a user control; its TextChanged handler scrolls the sending text box to its end
 * so the newest text stays in view.
 */
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for BP74EBootloaderReflasher.xaml
    /// </summary>
    public partial class BP74EBootloaderReflasher : UserControl
    {
        public BP74EBootloaderReflasher()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textbox = sender as TextBox;
            textbox?.ScrollToEnd();
        }
    }
}
