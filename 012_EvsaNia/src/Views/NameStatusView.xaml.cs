namespace EvsaNia.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NameStatusView.xaml
    /// </summary>
    public partial class NameStatusView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameStatusView"/> class.
        /// </summary>
        public NameStatusView() => InitializeComponent();
    }
}
