/*
 * Moves keyboard focus onward once a ComboBox gets a non-null selection, so picking a value
 * advances to the next field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace EvsaNia.Behaviors
{
    public class ComboBoxSelectionChangedBehavior : Behavior<ComboBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
            }
        }

        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection leaves focus where it is. SelectionChanged is also raised for
            // changes made in code. The move starts from whichever element holds keyboard focus,
            // which need not be this ComboBox.
            if (this.AssociatedObject.SelectedItem != null)
            {
                var request = new TraversalRequest(FocusNavigationDirection.Next);
                if (Keyboard.FocusedElement is UIElement keyboardFocus)
                {
                    keyboardFocus.MoveFocus(request);
                }
            }
        }
    }
}
