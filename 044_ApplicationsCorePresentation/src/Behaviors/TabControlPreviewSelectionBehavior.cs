/*
 * Takes over left mouse presses on the element it is attached to. Each press is marked handled in
 * the tunnelling phase, and when the element's DataContext is an ICollectionItemViewModel,
 * CanSelectionChangedTo(true) is called on it.
 */
using Applications.Core.Presentation.ObjectCollection.ViewModels;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Input;

namespace Applications.Core.Presentation.Behaviors
{    
    public class TabControlPreviewSelectionBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseLeftButtonDown += AssociatedObject_PreviewMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewMouseLeftButtonDown -= AssociatedObject_PreviewMouseLeftButtonDown;
        }

        private void AssociatedObject_PreviewMouseLeftButtonDown(object d, MouseButtonEventArgs e)
        {
            // Handling the preview event stops the normal mouse-down handling, so the control's
            // own selection on mouse down does not run; with any other DataContext the press does
            // nothing.
            e.Handled = true;
            var instance = AssociatedObject.DataContext as ICollectionItemViewModel;
            if (instance != null)
            {
                instance.CanSelectionChangedTo(true);
            }            
        }
    }
}
