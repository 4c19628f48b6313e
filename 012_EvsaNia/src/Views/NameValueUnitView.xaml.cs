namespace EvsaNia.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NameValueUnitView.xaml
    /// </summary>
    public partial class NameValueUnitView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameValueUnitView"/> class.
        /// </summary>
        public NameValueUnitView() => InitializeComponent();
    }
}
