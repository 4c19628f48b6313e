/*
 * Code-behind for a user control; the constructor loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace EvsaNia.Views;

public partial class SNRFailedParametersView : UserControl
{
    public SNRFailedParametersView()
    {
        InitializeComponent();
    }
}
