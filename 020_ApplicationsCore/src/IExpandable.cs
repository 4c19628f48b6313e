/*
 * Exposes an expanded state and an event announcing its changes.
 */
using System;

namespace Applications.Core
{
    public interface IExpandable
    {
        bool IsExpanded { get; set; }

        event EventHandler IsExpandedChanged;
    }
}
