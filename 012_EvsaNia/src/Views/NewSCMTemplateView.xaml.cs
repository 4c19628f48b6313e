using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for NewSCMTemplateView.xaml
    /// </summary>
    public partial class NewSCMTemplateView : Window
    {
        public NewSCMTemplateView()
        {
            InitializeComponent();
        }
    }
}
