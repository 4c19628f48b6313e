/*
 * Sorts a DataGrid by one column at a time through the default collection view of its ItemsSource,
 * toggling the direction on each header click.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;

namespace EvsaNia.Behaviors
{
    public class DataGridSortingBehavior : Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Sorting += OnSorting;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Sorting -= OnSorting;
        }

        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the grid's built-in sort, so only the sort below is
            // applied.
            e.Handled = true;

            var view = CollectionViewSource.GetDefaultView(AssociatedObject.ItemsSource);
            if (view == null) return;

            // Clearing first keeps a single sort key, so clicking a second column drops the first.
            view.SortDescriptions.Clear();

            // Ascending becomes Descending, while Descending or unsorted (null) becomes Ascending,
            // so the first click on a column sorts it ascending.
            var direction = e.Column.SortDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;

            e.Column.SortDirection = direction;
            view.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, direction));
            view.Refresh();
        }
    }
}
