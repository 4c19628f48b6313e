using Applications.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for HelpTabView.xaml
    /// </summary>
    public partial class HelpTabView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HelpTabView"/> class.
        /// </summary>
        public HelpTabView()
        {
            InitializeComponent();
        }
    }
}
