/*
 * Replaces the DataGrid's own column sorting with sorting done by the view model. Every sort
 * request is marked handled. When the DataContext implements ISortableCollectionViewModel, the
 * column key is passed to ApplySort, and the column's arrow is then set from the view's first sort
 * description.
 */
using EvsaNia.ViewModels;
using Microsoft.Xaml.Behaviors;
using System.Linq;
using System.Windows.Controls;

namespace EvsaNia.Behaviors
{
    public class DataGridSortBehavior : Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            AssociatedObject.Sorting += OnSorting;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Sorting -= OnSorting;
        }

        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;

            if (AssociatedObject.DataContext is ISortableCollectionViewModel vm)
            {
                // Falls back to the header text when the column has no SortMemberPath.
                string column = e.Column.SortMemberPath;
                if (string.IsNullOrEmpty(column))
                {
                    column = e.Column.Header?.ToString();
                }

                vm.ApplySort(column);
                
                // When the view has no sort description, FirstOrDefault gives a default
                // SortDescription whose Direction is Ascending.
                e.Column.SortDirection = vm.SortView.SortDescriptions.FirstOrDefault().Direction;
            }
        }
    }
}
