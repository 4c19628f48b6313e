/*
 * Shows or hides one DataGrid column, chosen by its header text, from a bindable ColumnVisibility
 * value. A change to ColumnVisibility is queued onto the grid's dispatcher. The grid's Loaded
 * event applies the current value again, so a value set before the columns exist still takes
 * effect once the grid loads.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace EvsaNia.Behaviors
{
    public class ColumnVisibilityBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// Compared with each column header's ToString() by exact, case-sensitive equality. A null
        /// or empty value makes UpdateColumnVisibility do nothing.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderProperty =
            DependencyProperty.Register(nameof(ColumnHeader), typeof(string), typeof(ColumnVisibilityBehavior));

        public static readonly DependencyProperty ColumnVisibilityProperty =
            DependencyProperty.Register(nameof(ColumnVisibility), typeof(Visibility), typeof(ColumnVisibilityBehavior),
                new PropertyMetadata(Visibility.Visible, OnVisibilityChanged));

        public string ColumnHeader
        {
            get => (string)GetValue(ColumnHeaderProperty);
            set => SetValue(ColumnHeaderProperty, value);
        }

        public Visibility ColumnVisibility
        {
            get => (Visibility)GetValue(ColumnVisibilityProperty);
            set => SetValue(ColumnVisibilityProperty, value);
        }

        private static void OnVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A change that arrives before the behavior is attached is skipped here and picked up
            // later by the Loaded handler.
            if (d is ColumnVisibilityBehavior behavior && behavior.AssociatedObject != null)
            {
                behavior.AssociatedObject.Dispatcher.InvokeAsync(() => behavior.UpdateColumnVisibility());
            }
        }

        private void UpdateColumnVisibility()
        {
            if (AssociatedObject == null || string.IsNullOrEmpty(ColumnHeader)) return;

            foreach (var column in AssociatedObject.Columns)
            {
                // Only the first column whose header text matches is changed. A header that is not
                // a string matches only if its ToString() equals the text.
                if (column.Header?.ToString() == ColumnHeader)
                {
                    column.Visibility = ColumnVisibility;
                    break;
                }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Loaded can fire more than once, and each time it reapplies the current value.
            AssociatedObject.Loaded += (s, e) => UpdateColumnVisibility();
        }
    }
}
