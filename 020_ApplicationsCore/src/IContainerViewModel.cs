/*
 * Describes a view model that owns selectable items, tracks an active item and announces active
 * item changes through two events.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Applications.Core
{
    public interface IContainerViewModel<T> where T : ICollectionItemViewModel
    {
        T ActiveItem { get; set; }

        /// <summary>
        /// Exposed read-only, so consumers cannot add or remove entries through it.
        /// </summary>
        ReadOnlyObservableCollection<T> ActiveItems { get; }

        Orientation ContentOrientation { get; set; }

        ObservableCollection<T> Items { get; }

        CollectionItemsSelectionMode SelectionMode { get; set; }

        event EventHandler<ActiveItemChangeEventArgs> ActiveItemChanged;

        event EventHandler<ActiveItemChangeEventArgs> ActiveItemChanging;
    }
}
