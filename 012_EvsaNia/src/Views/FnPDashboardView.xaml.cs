/*
 * Dashboard user control whose only logic switches a button's content between the up-arrow and
 * down-arrow glyphs from application resources on each click.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public partial class FnPDashboardView : UserControl
    {
        public FnPDashboardView()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The sender is cast to Button, and the new content is the string form of the chosen
            // resource.
            Button button = sender as Button;
            if (button.Content == App.Current.Resources["UI.TextElement.FontIcons.UpwardArrow"])
            {
                button.Content = App.Current.Resources["UI.TextElement.FontIcons.DownwardArrow"].ToString();
            }
            else
            {
                button.Content = App.Current.Resources["UI.TextElement.FontIcons.UpwardArrow"].ToString();
            }
        }
    }
    
}
