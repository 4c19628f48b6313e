namespace EvsaNia.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NameValueButtonToggleRowView.xaml
    /// </summary>
    public partial class NameValueButtonToggleRowView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameValueButtonToggleRowView"/> class.
        /// </summary>
        public NameValueButtonToggleRowView() => InitializeComponent();
    }
}
