using System;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
    /// <summary>
    /// Event class for when the active item changes
    /// </summary>
    public class ActiveItemChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Constructs a new <see cref="ActiveItemChangeEventArgs"/> instance
        /// </summary>
        /// <param name="oldActiveItem">The active item before change</param>
        /// <param name="newActiveItem">The new active item</param>
        public ActiveItemChangeEventArgs(IViewModel oldActiveItem, IViewModel newActiveItem)
        {
            // Both values are stored as given with no null check, so a handler may see null for
            // either, for example when nothing was active before the change.
            OldActiveItem = oldActiveItem;
            NewActiveItem = newActiveItem;
        }

        /// <summary>
        /// The previous active item before the change event
        /// </summary>
        public IViewModel OldActiveItem { get; private set; }

        /// <summary>
        /// The new active item
        /// </summary>
        public IViewModel NewActiveItem { get; private set; }
    }
}
