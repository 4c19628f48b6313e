/*
 * Exposes a selected state with a change event and a separate preview selection event.
 */
using System;

namespace Applications.Core
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }

        event EventHandler IsSelectedChanged;

        event EventHandler<PreviewSelectionChangeEventArgs> PreviewSelectionChanged;
    }
}
