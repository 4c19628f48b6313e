/*
 * Decides when an FnPElement's text box may commit and give up focus. Enumeration parameters
 * always may; other values may only when the text is non-blank and not exactly "-"; any other
 * DataContext blocks it. Example: " - " passes because it is not exactly "-".
 */
using System.Windows.Controls;
using EltaNia.Models.Feature;
using Common;

namespace EvsaNia.Behaviors
{
    public class FnPPreventFocusLossIfEmptyBehavior : PreventFocusLossIfEmptyBehavior
    {
        protected override bool CanCommit()
        {
            if (AssociatedObject?.DataContext is FnPElement element)
            {
                if (element.Parameter?.DataType == ValueDataType.Enumeration)
                {
                    return true;
                }
                
                if (!string.IsNullOrWhiteSpace(AssociatedObject?.Text))
                {
                    return AssociatedObject?.Text != "-";
                }
                return false;
            }

            return false;
        }
    }
}
