/*
 * Lists whether a container allows one selected item or several.
 */
using System;

namespace Applications.Core
{
    public enum CollectionItemsSelectionMode
    {
        Single,
        Multiple
    }
}
