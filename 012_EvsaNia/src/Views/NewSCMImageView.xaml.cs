using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for NewSCMImageView.xaml
    /// </summary>
    public partial class NewSCMImageView : Window
    {
        public NewSCMImageView()
        {
            InitializeComponent();
        }
    }
}
