namespace EvsaNia.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NameButtonLabelView.xaml
    /// </summary>
    public partial class NameButtonLabelView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NameButtonLabelView"/> class.
        /// </summary>
        public NameButtonLabelView() => InitializeComponent();
    }
}
