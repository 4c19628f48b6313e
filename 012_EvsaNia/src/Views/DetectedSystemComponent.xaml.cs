/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace EvsaNia.Views
{
    public partial class DetectedSystemComponent : UserControl
    {
        public DetectedSystemComponent()
        {
            InitializeComponent();
        }
    }
}
