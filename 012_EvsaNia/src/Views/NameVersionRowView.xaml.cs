namespace EvsaNia.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NameVersionRowView.xaml
    /// </summary>
    public partial class NameVersionRowView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameVersionRowView"/> class.
        /// </summary>
        public NameVersionRowView() => InitializeComponent();
    }
}
