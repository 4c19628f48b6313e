/*
 * Pressing Return inside the attached element drops focus from it entirely.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace EvsaNia.Behaviors
{
    public class FrameworkElementFocusRestoreInErrorStateBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            // KeyDown is the bubbling event, so a Return already handled by a child control does
            // not reach this handler.
            AssociatedObject.KeyDown += AssociatedObject_KeyDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.KeyDown -= AssociatedObject_KeyDown;

            base.OnDetaching();
        }

        private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Remove keyboard focus
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(AssociatedObject), null);
                // Logical focus in the scope is cleared as well as keyboard focus, so focus is not
                // restored to the element when its focus scope becomes active again.
                Keyboard.ClearFocus();
            }
        }
    }
}
