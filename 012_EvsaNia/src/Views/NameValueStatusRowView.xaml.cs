namespace EvsaNia.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NameValueStatusRowView.xaml
    /// </summary>
    public partial class NameValueStatusRowView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameValueStatusRowView"/> class.
        /// </summary>
        public NameValueStatusRowView() => InitializeComponent();
    }
}
