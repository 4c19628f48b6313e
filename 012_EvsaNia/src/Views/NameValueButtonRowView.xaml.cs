namespace EvsaNia.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NameValueButtonRowView.xaml
    /// </summary>
    public partial class NameValueButtonRowView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameValueButtonRowView"/> class.
        /// </summary>
        public NameValueButtonRowView() => InitializeComponent();
    }
}
