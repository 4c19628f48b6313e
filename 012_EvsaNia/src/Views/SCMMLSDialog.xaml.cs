using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for SCMMLSDialog.xaml
    /// </summary>
    public partial class SCMMLSDialog : Window
    {
        public SCMMLSDialog()
        {
            InitializeComponent();
        }
    }
}
