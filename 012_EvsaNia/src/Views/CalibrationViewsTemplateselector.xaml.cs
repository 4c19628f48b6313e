/*
 * Code-behind for a window; the constructor loads its XAML-defined content.
 */
using System.Windows;

namespace EvsaNia.Views;

public partial class CalibrationViewsTemplateselector : Window
{
    public CalibrationViewsTemplateselector()
    {
        InitializeComponent();
    }
}
