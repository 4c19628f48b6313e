namespace EvsaNia.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NameRowView.xaml
    /// </summary>
    public partial class NameRowView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameRowView"/> class.
        /// </summary>
        public NameRowView() => InitializeComponent();
    }
}
