using System.ComponentModel;

namespace EvsaNia.Behaviors
{
    /// <summary>
    /// Defines the contract for ViewModels that expose a single sortable collection.
    /// </summary>
    public interface ISortableCollectionViewModel
    {
        ICollectionView SortView { get; }
        /// <summary>
        /// Sorts SortView by the named column.
        /// </summary>
        void ApplySort(string columnName);
    }
}
