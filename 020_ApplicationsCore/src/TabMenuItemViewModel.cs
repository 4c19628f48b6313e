using Applications.Core;
using System.ComponentModel;

namespace Applications.Core
{
    /// <summary>
    /// Represents the content part in a pair ( <seealso cref="TabMenuHeaderViewModel"/> , <seealso cref="TabMenuItemViewModel"/> ).<br/>
    /// A <see cref="TabMenu"/> control works only with items derived from class <see cref="TabMenuItemViewModel"/>.
    /// </summary>
    public class TabMenuItemViewModel : CollectionItemViewModel
    {
        string Id_;
        TabMenuHeaderViewModel header;
        CollectionItemViewModel content;

        /// <summary>
        /// Unique identifier of a <see cref="TabMenuItemViewModel"/> element.
        /// </summary>
        public string Id
        {
            get
            {
                return this.Id_;
            }
            set
            {
                // Id is set with false as the third argument, like UserInteractionCount, unlike
                // the other public properties.
                this.SetPropertyValue(ref this.Id_, value, false, $"{nameof(TabMenuItemViewModel)}.{nameof(this.Id)}");
            }
        }

        /// <summary>
        /// Header element of a content element handled by this class.
        /// It can be defined as a DataTemplate with a control that derives from <see cref="TabMenuHeaderViewModel"/>
        /// </summary>
        public TabMenuHeaderViewModel Header
        {
            get
            {
                return this.header;
            }
            set
            {
                this.SetPropertyValue(ref this.header, value, true, $"{nameof(TabMenuItemViewModel)}.{nameof(this.Header)}");
            }
        }

        /// <summary>
        /// It can be declared as a WPFEntities namespace control item or as a DataTemplate with a control that derives from <see cref="TabMenuItemViewModel"/>
        /// </summary>
        public CollectionItemViewModel Content
        {
            get
            {
                return this.content;
            }
            set
            {
                // Unlike Header, assigning Content raises no change notification. A binding to
                // Content will not refresh when it is replaced after the binding reads it.
                this.content = value;
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Overrides the default behavior of a <see cref="TreeView"/> item. Notifies when a property value changes.
        /// </summary>
        /// <param name="eventArgs">An event data object that knows which property changed.</param>
        protected override void OnPropertyChangeNotified(PropertyChangedEventArgs eventArgs)
        {
            // The base notification runs first, so its handling is done before the state is pushed
            // to the children.
            base.OnPropertyChangeNotified(eventArgs);
            // Enabled and selected state flow one way, from this item to its header and content.
            // Changing them on the header or content directly does not come back here.
            switch (eventArgs.PropertyName)
            {
                case nameof(this.IsEnabled):
                    // Header and content are both optional, so each is checked for null before the
                    // state is copied.
                    if (this.Header != null)
                    {
                        this.Header.IsEnabled = this.IsEnabled;
                    }
                    if (this.Content != null)
                    {
                        this.Content.IsEnabled = this.IsEnabled;
                    }
                    break;
                case nameof(this.IsSelected):
                    if (this.Header != null)
                    {
                        this.Header.IsSelected = this.IsSelected;
                    }
                    if (this.Content != null)
                    {
                        this.Content.IsSelected = this.IsSelected;
                    }
                    break;
            } 
        }

        /// <summary>
        /// Overrides the behavior of the change notification for properties <see cref="TreeViewItemViewModel.IsSelected"/>.
        /// </summary>
        /// <param name="proposedIsSelectedValue"></param>
        /// <returns></returns>
        protected override bool OnCanSelectionChangedTo(bool proposedIsSelectedValue)
        {
            // When content exists, it alone decides whether the selection may change, and the base
            // rule is skipped. Without content, the base rule applies.
            if (this.Content != null)
            {
                return this.Content.CanSelectionChangedTo(proposedIsSelectedValue);
            }

            return base.OnCanSelectionChangedTo(proposedIsSelectedValue);
        }
    }
}
