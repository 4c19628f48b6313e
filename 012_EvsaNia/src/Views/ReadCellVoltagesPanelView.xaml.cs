namespace EvsaNia.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ReadCellVoltagesPanelView.xaml
    /// </summary>
    public partial class ReadCellVoltagesPanelView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadCellVoltagesPanelView"/> class.
        /// </summary>
        public ReadCellVoltagesPanelView() => InitializeComponent();
    }
}
