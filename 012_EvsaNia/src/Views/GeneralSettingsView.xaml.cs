using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for GeneralSettingsView.xaml
    /// </summary>
    public partial class GeneralSettingsView : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralSettingsView"/> class.
        /// </summary>
        public GeneralSettingsView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
