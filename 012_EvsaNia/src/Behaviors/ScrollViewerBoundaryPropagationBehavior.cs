/*
 * Lets the mouse wheel pass from a nested ScrollViewer to an outer one once the attached Enable
 * property is set to true, which hooks PreviewMouseWheel on the element. On each wheel event the
 * handler finds two viewers: the nearest ScrollViewer at or above the element, and the nearest one
 * above the wheel's original source. If they differ and the inner one is already at its limit in
 * the wheel's direction, the event is handled and the outer one scrolls instead. Both searches
 * walk up parents through FindAncestorScrollViewer and GetParent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EvsaNia.Behaviors
{
    /// <summary>
    /// Allows the mouse wheel to scroll the parent ScrollViewer when the inner
    /// child ScrollViewer is already at its scroll boundary.
    /// </summary>
    public class ScrollViewerBoundaryPropagationBehavior
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached(
                "Enable",
                typeof(bool),
                typeof(ScrollViewerBoundaryPropagationBehavior),
                new PropertyMetadata(false, OnEnableChanged));

        public static bool GetEnable(DependencyObject obj) => (bool)obj.GetValue(EnableProperty);
        public static void SetEnable(DependencyObject obj, bool value) => obj.SetValue(EnableProperty, value);

        /// <summary>
        /// WPF calls this only when the value actually changes, so setting true twice does not add
        /// the handler twice; targets that are not UIElements are ignored.
        /// </summary>
        private static void OnEnableChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is UIElement uiElement)
            {
                if ((bool)args.NewValue)
                    uiElement.PreviewMouseWheel += OnPreviewMouseWheel;
                else
                    uiElement.PreviewMouseWheel -= OnPreviewMouseWheel;
            }
        }

        private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is DependencyObject uiElement))
                return;

            // The search starts at the element itself, so an element that is itself a ScrollViewer
            // serves as its own outer viewer.
            var parentScrollViewer = FindAncestorScrollViewer(uiElement);
            if (parentScrollViewer == null)
                return;

            var source = e.OriginalSource as DependencyObject;
            if (source == null)
                return;

            var childScrollViewer = FindAncestorScrollViewer(source);
            if (childScrollViewer == null || ReferenceEquals(childScrollViewer, parentScrollViewer))
                return;

            // The half-unit tolerance absorbs fractional offsets: offset 199.6 with
            // ScrollableHeight 200 counts as the bottom. A viewer with nothing to scroll counts as
            // both top and bottom, so every wheel turn over it goes to the outer viewer.
            bool atTop = childScrollViewer.VerticalOffset <= 0.5;
            bool atBottom = childScrollViewer.VerticalOffset >= childScrollViewer.ScrollableHeight - 0.5;

            bool scrollingDown = e.Delta < 0;
            bool scrollingUp = e.Delta > 0;

            if ((scrollingDown && atBottom) || (scrollingUp && atTop))
            {
                e.Handled = true;
                // One 120-unit notch moves 16 units: Delta -120 gives a step of -16, which raises
                // the outer offset by 16. Marking the event handled keeps the inner viewer from
                // also acting on it.
                double scrollStep = (e.Delta / 120.0) * 16.0;
                parentScrollViewer.ScrollToVerticalOffset(parentScrollViewer.VerticalOffset - scrollStep);
            }
        }

        private static ScrollViewer FindAncestorScrollViewer(DependencyObject dependencyObject)
        {
            while (dependencyObject != null)
            {
                if (dependencyObject is ScrollViewer scrollViewer)
                    return scrollViewer;

                dependencyObject = GetParent(dependencyObject);
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject dependencyObject)
        {
            if (dependencyObject is Visual || dependencyObject is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(dependencyObject);

            return LogicalTreeHelper.GetParent(dependencyObject);
        }
    }
}
