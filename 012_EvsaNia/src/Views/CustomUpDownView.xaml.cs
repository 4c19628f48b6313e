namespace EvsaNia.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CustomUpDownView.xaml
    /// </summary>
    public partial class CustomUpDownView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomUpDownView"/> class.
        /// </summary>
        public CustomUpDownView() => InitializeComponent();
    }
}
