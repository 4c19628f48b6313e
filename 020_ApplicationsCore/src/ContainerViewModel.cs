/*
 * Keeps a list of selectable items, tracks which of them are selected and which one is active, and
 * can split the list into pages. Changes to Items reach OnItemsCollectionChanged, which attaches
 * or detaches two handlers per item and, when paginated, rebuilds the pages. An item's
 * PreviewSelectionChanged makes it the ActiveItem, unless the current active item refuses to be
 * deselected. The ActiveItem setter then flips IsSelected on the old and new items, and each
 * item's IsSelectedChanged updates the buffer behind ActiveItems. Selection changes pass through
 * OnValidateProperty, where subclasses can veto a new active item and where switching to Single
 * mode deselects every other item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Common;

namespace Applications.Core
{
    [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
    public partial class ContainerViewModel<T> : CollectionItemViewModel, IContainerViewModel<T>
        where T : ICollectionItemViewModel
    {
        private bool isPaginated;

        public bool IsPaginated
        {
            get { return this.isPaginated; }
            set
            {
                this.SetPropertyValue(ref this.isPaginated, value);
                // Only turning pagination on rebuilds the pages; setting false leaves Pages and
                // CurrentPageItems as they were.
                if (value)
                {
                    this.BuildPages(this.ItemsPerPage);
                }
            }
        }

        public event EventHandler<ActiveItemChangeEventArgs> ActiveItemChanging;

        public event EventHandler<ActiveItemChangeEventArgs> ActiveItemChanged;

        /// <summary>
        /// The list itself is never replaced, because the constructor's CollectionChanged
        /// subscription is bound to this instance.
        /// </summary>
        public ObservableCollection<T> Items { get; private set; }

        private CollectionItemsSelectionMode selectionMode;

        public CollectionItemsSelectionMode SelectionMode
        {
            get { return this.selectionMode; }
            set { this.SetPropertyValue(ref this.selectionMode, value); }
        }

        private T activeItem;

        public T ActiveItem
        {
            get { return this.activeItem; }
            // Every change here runs ActiveItemChanging, then validation, then the IsSelected
            // updates, then ActiveItemChanged, in that order.
            set
            {
                var current = this.activeItem;
                try
                {
                    var eventArgs = new ActiveItemChangeEventArgs(current, value);
                    // ActiveItemChanging is raised before validation, so its handlers also see
                    // changes that are then rejected.
                    this.ActiveItemChanging(this, eventArgs);
                    var validationResult = this.SetPropertyValue(ref this.activeItem, value);
                    // A null result from validation counts as acceptance, the same as a valid one.
                    if (validationResult == null || validationResult.IsValid)
                    {
                        // In Single mode the old item is deselected before the new one is
                        // selected, so the buffer behind ActiveItems ends up holding only the new
                        // item.
                        if (current != null && this.SelectionMode == CollectionItemsSelectionMode.Single)
                        {
                            current.IsSelected = false;
                        }

                        if (value != null)
                        {
                            value.IsSelected = true;
                        }

                        this.ActiveItemChanged(this, eventArgs);
                    }
                }
                catch (Exception exception)
                {
                    // Any exception, including one thrown by an event handler, is logged and not
                    // rethrown, so callers of the setter never see it.
                    MsgLogger.Instance.Log(exception, LogLevel.Error);
                }
            }
        }

        /// <summary>
        /// Backs the read-only ActiveItems view and is changed only by the selection and removal
        /// handlers.
        /// </summary>
        private readonly ObservableCollection<T> selectedItemsBuffer;

        /// <summary>
        /// Records every item that has been given handlers, because a Reset event carries no
        /// OldItems to detach them from.
        /// </summary>
        private readonly List<T> trackedItems = new List<T>();

        public ReadOnlyObservableCollection<T> ActiveItems { get; private set; }

        private Orientation contentOrientation;

        public Orientation ContentOrientation
        {
            get { return this.contentOrientation; }
            set { this.SetPropertyValue(ref this.contentOrientation, value); }
        }

        public ContainerViewModel()
        {
            // Empty handlers let the ActiveItem setter raise both events without a null check.
            this.ActiveItemChanging = (sender, eventArgs) => { };
            this.ActiveItemChanged = (sender, eventArgs) => { };

            this.selectedItemsBuffer = new ObservableCollection<T>();

            //Pagination stuffs
            this.currentPageItemsBuffer = new ObservableCollection<T>();
            // The field is set directly because the ItemsPerPage setter calls BuildPages, which
            // reads Items, and Items has not been created yet at this point.
            this.itemsPerPage = 10;
            this.pagesBuffer = new ObservableCollection<PageIndexViewModel>();

            //As the caller will be able to add/remove items from the collection at any point, we subscribe to the
            //change notification event of the collection.
            this.Items = new ObservableCollection<T>();
            this.ActiveItems = new ReadOnlyObservableCollection<T>(this.selectedItemsBuffer);
            this.Items.CollectionChanged += this.OnItemsCollectionChanged;
            this.Pages = new ReadOnlyObservableCollection<PageIndexViewModel>(this.pagesBuffer);
            this.pagesBuffer.CollectionChanged += this.OnPageCollectionChanged;
            this.CurrentPageItems = new ReadOnlyObservableCollection<T>(this.currentPageItemsBuffer);
            this.MoveToNextPageCommand = new RelayCommand(
                this.ExecuteMoveToNextPage,
                this.RelayDestinationPageAvailability);
            this.MoveToPreviousPageCommand = new RelayCommand(
                this.ExecuteMoveToPreviousPage,
                this.RelayOriginPageAvailability);
        }

        [SuppressMessage("ReSharper", "SwitchStatementMissingSomeCases")]
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            // Add, Remove and Reset are handled; Replace and Move leave subscriptions,
            // selection and pages as they are.
            switch (eventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    this.OnItemsAdded(eventArgs.NewItems);
                    if (this.IsPaginated)
                    {
                        this.BuildPages(this.ItemsPerPage);
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A copy is passed because OnItemsRemoved removes each entry from
                    // trackedItems, and changing a list while enumerating it throws.
                    this.OnItemsRemoved(new List<T>(this.trackedItems));
                    if (this.IsPaginated)
                    {
                        this.BuildPages(this.ItemsPerPage);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    this.OnItemsRemoved(eventArgs.OldItems);
                    if (this.IsPaginated)
                    {
                        this.BuildPages(this.ItemsPerPage);
                    }

                    break;
            }
        }

        [SuppressMessage("ReSharper", "ExcessiveIndentation")]
        protected virtual void OnItemsAdded(IList newItems)
        {
            foreach (var item in newItems)
            {
                // Entries of any other type are skipped and are never tracked.
                if (!(item is T))
                {
                    continue;
                }

                var addedItem = (T) item;
                addedItem.PreviewSelectionChanged += this.OnItemPreviewSelectionChanged;
                this.trackedItems.Add(addedItem);

                if (this.SelectionMode == CollectionItemsSelectionMode.Single)
                {
                    // This happens before IsSelectedChanged is attached, so clearing an incoming
                    // item's selection does not reach the ActiveItems buffer.
                    addedItem.IsSelected = false;
                }

                addedItem.IsSelectedChanged += this.OnItemIsSelectedChanged;
            }
        }

        [SuppressMessage("ReSharper", "ExcessiveIndentation")]
        private void OnItemPreviewSelectionChanged(object sender, PreviewSelectionChangeEventArgs eventArgs)
        {
            // A preview from the item that is already active is ignored.
            if (sender is T && sender != (object) this.activeItem)
            {
                var proposedSelection = (T) sender;
                // The active item may veto its own deselection; in that case ActiveItem stays as
                // it is.
                if (this.ActiveItem != null && !this.ActiveItem.CanSelectionChangedTo(false))
                {
                    return;
                }

                this.ActiveItem = (T) sender;
                this.NotifyPropertyChanged(() => this.ActiveItem);
            }
        }

        [SuppressMessage("ReSharper", "ExcessiveIndentation")]
        private void OnItemIsSelectedChanged(object sender, EventArgs eventArgs)
        {
            if (!(sender is T))
            {
                return;
            }

            var selectedItem = (T) sender;
            // In Single mode the buffer is emptied on every change. For example, if A is active
            // and B becomes active, A's deselection clears the buffer and B's selection adds B,
            // which leaves [B].
            if (this.SelectionMode == CollectionItemsSelectionMode.Single)
            {
                this.selectedItemsBuffer.Clear();
            }
            else if (!selectedItem.IsSelected)
            {
                // In Multiple mode a deselected item is removed on its own, so the other selected
                // items stay in the buffer.
                this.selectedItemsBuffer.Remove(selectedItem);
            }

            if (selectedItem.IsSelected)
            {
                this.selectedItemsBuffer.Add(selectedItem);
            }

            this.NotifyPropertyChanged(() => this.ActiveItems);
        }

        protected virtual void OnItemsRemoved(IList oldItems)
        {
            var isSelectedItemsChanged = false;
            foreach (var item in oldItems)
            {
                if (!(item is T))
                {
                    continue;
                }

                var removedItem = (T) item;
                // Both handlers are detached on removal, so a removed item can no longer change
                // ActiveItems.
                removedItem.PreviewSelectionChanged -= this.OnItemPreviewSelectionChanged;
                removedItem.IsSelectedChanged -= this.OnItemIsSelectedChanged;
                this.trackedItems.Remove(removedItem);
                this.selectedItemsBuffer.Remove(removedItem);
                // The flag is set for any removed item of type T, even one that was not selected,
                // so ActiveItems is announced on every such removal.
                isSelectedItemsChanged = true;
                if (ReferenceEquals(removedItem, this.ActiveItem))
                {
                    // This goes through the setter, so the Changing and Changed events fire with
                    // null as the new item.
                    this.ActiveItem = default(T);
                }
            }

            if (isSelectedItemsChanged)
            {
                this.NotifyPropertyChanged(() => this.ActiveItems);
            }
        }

        protected virtual ValidationResult OnActiveItemChanging(
            ICollectionItemViewModel current,
            ICollectionItemViewModel proposed)
        {
            return new ValidationResult(null);
        }

        protected virtual void OnActiveItemChanged(ICollectionItemViewModel current)
        {
        }

        protected override ValidationResult OnValidateProperty(string propertyName, object currentValue,
                                                               object proposedValue)
        {
            ValidationResult validationResult;
            if (propertyName == Common.PropertySupport.ExtractPropertyName(() => this.ActiveItem))
            {
                // ActiveItem validation is handed to the OnActiveItemChanging hook, which
                // subclasses override to reject a new active item.
                validationResult = this.OnActiveItemChanging(
                    currentValue as ICollectionItemViewModel,
                    proposedValue as ICollectionItemViewModel);
            }
            else if (propertyName == Common.PropertySupport.ExtractPropertyName(() => this.SelectionMode))
            {
                if (!(currentValue is CollectionItemsSelectionMode && proposedValue is CollectionItemsSelectionMode))
                {
                    // If either value is not a selection mode, null is returned, which the
                    // ActiveItem setter treats as acceptance.
                    return null;
                }

                var currentMode = (CollectionItemsSelectionMode) currentValue;
                var proposedMode = (CollectionItemsSelectionMode) proposedValue;
                validationResult = new ValidationResult(null);
                if (CollectionItemsSelectionMode.Multiple == currentMode
                    && proposedMode == CollectionItemsSelectionMode.Single)
                {
                    // This runs during validation, while SelectionMode is still Multiple, so each
                    // deselection removes only that item from the buffer and the active item stays
                    // selected.
                    this.UnselectItemsExceptActive();
                }
            }
            else
            {
                validationResult = base.OnValidateProperty(propertyName, currentValue, proposedValue);
            }

            return validationResult;
        }

        private void UnselectItemsExceptActive()
        {
            var activeItem = this.ActiveItem;
            // Items is walked rather than trackedItems, so only the current members are
            // deselected.
            foreach (var item in this.Items)
            {
                if (!ReferenceEquals(activeItem, item))
                {
                    item.IsSelected = false;
                }
            }

            this.NotifyPropertyChanged(() => this.ActiveItems);
        }

        protected override void OnPropertyChangeNotified(PropertyChangedEventArgs eventArgs)
        {
            base.OnPropertyChangeNotified(eventArgs);
            if (eventArgs.PropertyName == PropertySupport.ExtractPropertyName(() => this.ActiveItem))
            {
                // Subclasses get OnActiveItemChanged after every ActiveItem change notification,
                // and the value they receive is the new active item.
                this.OnActiveItemChanged(this.ActiveItem);
            }
        }
    }
}
