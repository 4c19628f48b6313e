/*
 * Extends a content-control editing behavior so that only one instance is in edit mode at a time
 * and the caret lands at the end of the editor's text. When a click may switch a control into its
 * editing template, any other instance currently editing is first sent back to its normal
 * template. A queued dispatcher callback then places the caret in the first focusable element if
 * that element is a TextBox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Applications.Core.Presentation.Behaviors;

namespace EvsaNia.Behaviors
{
    public class FnPContentControlEditingModeBehavior : ContentControlEditingModeBehavior
    {
        /// <summary>
        /// Static, so this value is shared by every instance of the behavior in the application.
        /// </summary>
        private static bool _isInEditMode;
        /// <summary>
        /// The instance most recently allowed into edit mode. It is only replaced here, at the end
        /// of AssociatedObject_CanSetEditingTemplate.
        /// </summary>
        private static FnPContentControlEditingModeBehavior _currentEditingBehaviour;
        
        protected override void AssociatedObject_OnLostFocus(object sender, RoutedEventArgs e)
        {
            _isInEditMode = false;
        }

        protected override bool AssociatedObject_CanSetEditingTemplate(object sender, MouseButtonEventArgs e)
        {
            if (_currentEditingBehaviour != null && _currentEditingBehaviour != this)
            {
                _currentEditingBehaviour.ExitEditMode();  
            }
            
            // Loaded priority runs after queued data-binding and render work, so the editing
            // template's elements can be found by then.
            AssociatedObject.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                // If the first focusable element is not a TextBox, the cast gives null and the
                // caret is left alone. Example: Text "12.5" puts the caret at index 4.
                var textBox = FindFirstFocusableElement(AssociatedObject) as TextBox;
                
                if(textBox != null)
                    textBox.CaretIndex = textBox.Text?.Length ?? 0;
            }));
            
            _currentEditingBehaviour = this;
            // The switch into the editing template is always allowed.
            return true;
        }

        private void ExitEditMode()
        {
            // Template and IsInEditModeProperty come from the base class. This restores the
            // non-editing template and clears the edit flag on the instance being replaced.
            AssociatedObject.ContentTemplate = Template;
            SetValue(IsInEditModeProperty, false);
        }
        
        private static UIElement FindFirstFocusableElement(DependencyObject parent)
        {
            if (parent == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is UIElement uiChild && uiChild.Focusable && uiChild.IsEnabled && uiChild.IsVisible)
                {
                    return uiChild;
                }

                var focusable = FindFirstFocusableElement(child);
                if (focusable != null)
                {
                    return focusable;
                }
            }

            return null;
        }
    }
}
