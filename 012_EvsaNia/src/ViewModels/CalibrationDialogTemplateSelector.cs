/*
 * Chooses a WPF data template for calibration dialog content: one exact string item gets the
 * failed-parameters template, and anything else goes to the default selection.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.ViewModels;

public class CalibrationDialogTemplateSelector : DataTemplateSelector
{
    public DataTemplate FailedParametersTemplate { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // The match is exact and case-sensitive, so a null item or any other text falls through to
        // the base selector.
        if (item is string text && text == "Failed Parameters Dialog")
        {
            return FailedParametersTemplate;
        }
        return base.SelectTemplate(item, container);
    }
}
