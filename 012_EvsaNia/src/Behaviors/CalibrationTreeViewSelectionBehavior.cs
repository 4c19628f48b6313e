/*
 * Makes a TreeView select the item under the mouse on both left and right button presses. Setting
 * the attached Enabled flag to true hooks the tunnelling preview mouse-down events, and setting it
 * to false unhooks them. On each press the code walks up the visual tree from the element actually
 * hit to the nearest TreeViewItem and marks that item selected.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvsaNia.ViewModels;

namespace EvsaNia.Behaviors
{
    public class CalibrationTreeViewSelectionBehavior
    {
        /// <summary>
        /// Defaults to false. A change reacts only on a TreeView target; any other element ignores
        /// it.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached(
                "Enabled",
                typeof(bool),
                typeof(CalibrationSelectionPanelViewModel),
                new PropertyMetadata(false, OnEnabledChanged));

        public static bool GetEnabled(DependencyObject obj) => (bool)obj.GetValue(EnabledProperty);

        public static void SetEnabled(DependencyObject obj, bool value) => obj.SetValue(EnabledProperty, value);

        private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TreeView treeView)
            {
                if ((bool)e.NewValue)
                {
                    treeView.PreviewMouseLeftButtonDown += OnPreviewMouseButtonDown;
                    // Right presses are hooked too, so a right click selects the item it lands on,
                    // just as a left click does.
                    treeView.PreviewMouseRightButtonDown += OnPreviewMouseButtonDown;
                }
                else
                {
                    treeView.PreviewMouseLeftButtonDown -= OnPreviewMouseButtonDown;
                    treeView.PreviewMouseRightButtonDown -= OnPreviewMouseButtonDown;
                }
            }
        }

        private static void OnPreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TreeView treeView)
            {
                // Find the item under the mouse cursor
                var originalSource = e.OriginalSource as FrameworkElement;
                // A source that is not a FrameworkElement selects nothing.
                if (originalSource != null)
                {
                    // If the source is a child of a TreeViewItem, select the parent item (or itself if it's a leaf)
                    var item = GetParentTreeViewItem(originalSource);
                    if (item != null)
                    {
                        // The event is not marked handled, so the click still reaches the item and
                        // its children as usual.
                        item.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the element itself if it is already a TreeViewItem, otherwise the nearest
        /// TreeViewItem above it, or null at the top of the tree. A click inside a nested item
        /// therefore resolves to that innermost item, not to its parent.
        /// </summary>
        private static TreeViewItem GetParentTreeViewItem(DependencyObject element)
        {
            while (element != null && !(element is TreeViewItem))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            return element as TreeViewItem;
        }
    }
}
