/*
 * Scrolls a DataGrid to its last row whenever its observable items collection changes. Setting the
 * attached property true on an ItemsControl subscribes OnItemsChanged to its current ItemsSource,
 * and again on each TargetUpdated event. The handler receives only the collection, so it queues
 * work on the dispatcher that searches the main window's visual tree through FindVisualChild for
 * the DataGrid bound to that collection, then scrolls to that grid's last item.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvsaNia.Behaviors
{
    public static class AutoScrollBehavior
    {
        /// <summary>
        /// Defaults to false. The change callback ignores elements that are not ItemsControl and
        /// does nothing when the value becomes false.
        /// </summary>
        public static readonly DependencyProperty EnableAutoScrollProperty =
            DependencyProperty.RegisterAttached(
                "EnableAutoScroll",
                typeof(bool),
                typeof(AutoScrollBehavior),
                new PropertyMetadata(false, OnEnableAutoScrollChanged));

        public static void SetEnableAutoScroll(DependencyObject element, bool value)
        {
            element.SetValue(EnableAutoScrollProperty, value);
        }

        public static bool GetEnableAutoScroll(DependencyObject element)
        {
            return (bool)element.GetValue(EnableAutoScrollProperty);
        }

        private static void OnEnableAutoScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var itemsControl = d as ItemsControl;
            if (itemsControl == null)
                return;

            if ((bool)e.NewValue)
            {
                // Track when ItemsSource changes
                if (itemsControl.ItemsSource is INotifyCollectionChanged observable)
                {
                    observable.CollectionChanged += OnItemsChanged;
                }

                // TargetUpdated is raised only for bindings with NotifyOnTargetUpdated set, which
                // lets a replaced ItemsSource also get the handler.
                itemsControl.TargetUpdated += (s, ev) =>
                {
                    if (itemsControl.ItemsSource is INotifyCollectionChanged observable2)
                    {
                        observable2.CollectionChanged += OnItemsChanged;
                    }
                };
            }
        }

        private static void OnItemsChanged(object d, NotifyCollectionChangedEventArgs e)
        {
            // The sender d is the changed collection itself, and it is matched against each grid's
            // ItemsSource below. Application.Current may be null, in which case nothing is queued.
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                var window = Application.Current?.MainWindow;
                if (window == null)
                    return;

                // Find the DataGrid whose ItemsSource changed
                var dataGrid = FindVisualChild<DataGrid>(window, d1 => d1.ItemsSource == d);
                // An empty grid is skipped, since Items[Count - 1] would otherwise ask for index
                // -1.
                if (dataGrid != null && dataGrid.Items.Count > 0)
                {
                    var lastItem = dataGrid.Items[dataGrid.Items.Count - 1];
                    dataGrid.ScrollIntoView(lastItem);

                    // Force a layout pass
                    dataGrid.UpdateLayout();
                }
            }));
        }

        /// <summary>
        /// The search is depth-first and pre-order: each child is tested before its descendants,
        /// and the first match in child order wins. A null predicate accepts any T, and a null root
        /// returns null.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject d, Predicate<T> predicate = null)
            where T : DependencyObject
        {
            if (d == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);
                if (child is T match && (predicate == null || predicate(match)))
                    return match;

                var result = FindVisualChild<T>(child, predicate);
                if (result != null)
                    return result;
            }

            return null;
        }
    }
}
