/*
 * Two attached properties drive scrolling. EnableAutoScroll on a DataGrid subscribes to its
 * ItemsSource's CollectionChanged while the grid is loaded. On every change, a background-priority
 * dispatcher callback finds the grid showing that collection in any open window and scrolls the
 * grid's inner ScrollViewer to the end. ScrollIntoView on any FrameworkElement, when it turns
 * true, scrolls the nearest enclosing ScrollViewer so the element's top sits at the top of the
 * viewport. Both share the recursive visual-tree search helpers at the bottom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.Specialized;

namespace EvsaNia.Behaviors
{
    public static class DtsfStatusCardScrollBehavior
    {
        /// <summary>
        /// Only a DataGrid target reacts; on other elements the value is stored but does nothing.
        /// </summary>
        public static readonly DependencyProperty EnableAutoScrollProperty =
            DependencyProperty.RegisterAttached(
                "EnableAutoScroll", typeof(bool), typeof(DtsfStatusCardScrollBehavior),
                new PropertyMetadata(false, OnEnableAutoScrollChanged));

        public static void SetEnableAutoScroll(DependencyObject element, bool value)
        {
            element.SetValue(EnableAutoScrollProperty, value);
        }

        public static bool GetEnableAutoScroll(DependencyObject element)
        {
            return (bool)element.GetValue(EnableAutoScrollProperty);
        }

        public static readonly DependencyProperty ScrollIntoViewProperty =
            DependencyProperty.RegisterAttached(
                "ScrollIntoView", typeof(bool), typeof(DtsfStatusCardScrollBehavior),
                new PropertyMetadata(false, OnScrollIntoViewChanged));

        public static void SetScrollIntoView(DependencyObject element, bool value)
        {
            element.SetValue(ScrollIntoViewProperty, value);
        }

        public static bool GetScrollIntoView(DependencyObject element)
        {
            return (bool)element.GetValue(ScrollIntoViewProperty);
        }

        private static void OnEnableAutoScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataGrid dataGrid)) return;

            if ((bool)e.NewValue)
            {
                dataGrid.Loaded += DataGrid_Loaded;
                dataGrid.Unloaded += DataGrid_Unloaded;
            }
            else
            {
                dataGrid.Loaded -= DataGrid_Loaded;
                dataGrid.Unloaded -= DataGrid_Unloaded;
                // Turning the flag off while the grid is loaded also unhooks the collection here,
                // because the Unloaded handler that would otherwise do it has just been removed.
                if (dataGrid.ItemsSource is INotifyCollectionChanged collection)
                {
                    collection.CollectionChanged -= OnCollectionChanged;
                }
            }
        }

        private static void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // The collection is read from ItemsSource at load time, and OnCollectionChanged later
            // matches on that same instance.
            if (sender is DataGrid dataGrid && dataGrid.ItemsSource is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged += OnCollectionChanged;
            }
        }

        private static void DataGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is DataGrid dataGrid && dataGrid.ItemsSource is INotifyCollectionChanged collection)
            {
                collection.CollectionChanged -= OnCollectionChanged;
            }
        }

        private static void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Use Dispatcher to wait for UI layout to complete
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The handler is static and receives only the collection. The owning grid is
                // therefore found by searching every open window for a DataGrid whose ItemsSource
                // is that same instance.
                var dataGrid = FindAssociatedDataGrid(sender);
                if (dataGrid == null || dataGrid.Items.Count == 0) return;

                var lastItem = dataGrid.Items[dataGrid.Items.Count - 1];
                dataGrid.UpdateLayout(); // Ensure the layout is complete
                // The first ScrollViewer found in a depth-first search of the grid's visuals is
                // the one scrolled.
                var scrollViewer = FindDescendant<ScrollViewer>(dataGrid);
                scrollViewer?.ScrollToEnd();
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Reacts only to a change to true. Setting true again while it is already true raises no
        /// change, so the flag must return to false before it can scroll again.
        /// </summary>
        private static void OnScrollIntoViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element)) return;

            if ((bool)e.NewValue)
            {
                // Background priority lets pending layout settle first, so TranslatePoint reads
                // current positions.
                element.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var scrollViewer = FindAncestor<ScrollViewer>(element);
                        if (scrollViewer != null)
                        {
                            // Example: with VerticalOffset 100 and the element's top 40 px below
                            // the viewer's top, the viewer scrolls to 140. A negative Y scrolls
                            // upward.
                            var point = element.TranslatePoint(new Point(0, 0), scrollViewer);
                            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + point.Y);
                        }
                    }),
                    DispatcherPriority.Background);
            }
        }

        private static DataGrid FindAssociatedDataGrid(object itemsSource)
        {
            // Windows are searched in order and the first matching grid wins, so two grids bound
            // to the same collection resolve to the first one found.
            foreach (Window window in Application.Current.Windows)
            {
                var dataGrid = FindDescendant<DataGrid>(window, d => d.ItemsSource == itemsSource);
                if (dataGrid != null) return dataGrid;
            }
            return null;
        }

        /// <summary>
        /// Searches depth-first in pre-order: each child is tested before its own descendants, and
        /// earlier siblings' subtrees are searched before later ones. With no predicate, the first
        /// T found is returned.
        /// </summary>
        private static T FindDescendant<T>(DependencyObject root, Predicate<T> predicate = null) where T : DependencyObject
        {
            if (root == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is T typedChild && (predicate == null || predicate(typedChild)))
                {
                    return typedChild;
                }
                var descendant = FindDescendant(child, predicate);
                if (descendant != null) return descendant;
            }
            return null;
        }

        private static T FindAncestor<T>(DependencyObject child) where T : DependencyObject
        {
            // The search starts at the parent, so the element itself is never returned, even if it
            // is a T.
            child = VisualTreeHelper.GetParent(child);
            while (child != null)
            {
                if (child is T)
                    return (T)child;
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }
    }
}
