using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Applications.Core
{
    /// <summary>
    /// Represents node item of a TreeView with support to expand property and items property does not include root node per design.
    /// This item type cannot be serialized directly but it requires asset and user information that is available in the client side only,
    /// the item serialization will be handled manually from of the model item perspective. The design does not include serialization.
    /// </summary>
    public class TreeViewItemNode : CollectionItemViewModel, IExpandable
    {
        /// <inheritdoc />
        /// <summary>
        /// Event fired when node expaned state is changed.
        /// </summary>
        public event EventHandler IsExpandedChanged;

        bool isExpanded;
        /// <summary>
        /// Gets or sets a value indicating whether the tree node is expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                this.SetPropertyValue(ref this.isExpanded, value, true, $"{nameof(TreeViewItemNode)}.{nameof(this.IsExpanded)}");
                // The event is raised on every assignment, even when the value is unchanged,
                // because it is not tied to whether SetPropertyValue saw a difference.
                this.IsExpandedChanged(this, new EventArgs());
            }
        }

        ObservableCollection<TreeViewItemNode> items;
        public ObservableCollection<TreeViewItemNode> Items
        {
            get
            {
                return this.items;
            }
            private set
            {
                this.items = value;
            }
        }

        public TreeViewItemNode()
        {
            // eats all empty handlers so null checks are not needed
            this.IsExpandedChanged += delegate {};
            this.Items = new ObservableCollection<TreeViewItemNode>();            
            // The subscription is made once, in the constructor. The setter is private, so Items
            // cannot be swapped for a collection that lacks this handler.
            this.Items.CollectionChanged += this.OnItemsCollectionChanged;
        }

        void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            // Only Add and Remove reach the overridable hooks. Replace, Move and Reset, including
            // Clear, are not reported to OnItemsAdded or OnItemsRemoved.
            switch (eventArgs.Action)
            {
            case NotifyCollectionChangedAction.Add:
                this.OnItemsAdded(eventArgs.NewItems);
                break;
            case NotifyCollectionChangedAction.Remove:
                this.OnItemsRemoved(eventArgs.OldItems);
                break;
            }
        }

        /// <summary>
        /// The method handles addition of new items to the Items collection.
        /// </summary>
        /// <param name="newItems"></param>
        protected virtual void OnItemsAdded(IList newItems)
        {
            
        }

        /// <summary>
        /// The method handles removal of items from the Items collection.
        /// </summary>
        /// <param name="oldItems"></param>
        protected virtual void OnItemsRemoved(IList oldItems)
        {
            
        }
    }
}
