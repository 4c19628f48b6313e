using Applications.Core.Presentation.Common.Templates;
using Applications.Core.Presentation.Common.Templates.Selectors;
using Microsoft.Xaml.Behaviors;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Applications.Core.Presentation.Behaviors
{
    /// <summary>
    /// This behaviour should be used instead of the DataGrid's SelectedItems property which is not bindable.
    /// The SelectedItems property should only be used to initialize the list of selected items and not to 
    /// retrieve the currently selected items.
    /// </summary>
    public class DataGridSelectedItemsBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// Registered with default metadata, so the binding mode is whatever the binding declares;
        /// a value written from the source only reaches the grid if it is read separately.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems), typeof(IList), typeof(DataGridSelectedItemsBehavior));
        public IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += DataGridSelectedItems_SelectionChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SelectionChanged -= DataGridSelectedItems_SelectionChanged;
            base.OnDetaching();
        }

        private void DataGridSelectedItems_SelectionChanged(object d, SelectionChangedEventArgs e)
        {
            // The sender is the grid the handler was attached to; the null checks keep a foreign
            // sender from throwing.
            var dataGrid = d as DataGrid;

            if (dataGrid != null && dataGrid.SelectedItems != null)
            {
                // A new collection is assigned on every change rather than mutating the old one,
                // so the binding sees a new reference and the target is notified; each snapshot
                // holds the grid's selection at that moment, and an empty selection yields an
                // empty collection, not null.
                this.SelectedItems = new ObservableCollection<object>(dataGrid.SelectedItems.Cast<object>());
            }
        }
    }
}
