namespace EvsaNia.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NameValueView.xaml
    /// </summary>
    public partial class NameValueView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameValueView"/> class.
        /// </summary>
        public NameValueView() => InitializeComponent();
    }
}
