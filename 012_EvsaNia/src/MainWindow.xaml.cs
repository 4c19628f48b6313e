/*
 * Code-behind for the main WPF window, whose constructor only loads its XAML-defined content.
 */
using System.Windows;

namespace EvsaNia
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // base content from xaml
        }
    }
}
