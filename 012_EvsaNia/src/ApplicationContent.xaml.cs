using System.Windows.Controls;
namespace EvsaNia
{
    /// <summary>
    /// Interaction logic for ApplicationContent.xaml
    /// </summary>
    public partial class ApplicationContent : UserControl
    {
        /// <summary>
        /// Builds the controls declared in ApplicationContent.xaml.
        /// </summary>
        public ApplicationContent()
        {
            InitializeComponent();
        }
    }
}
