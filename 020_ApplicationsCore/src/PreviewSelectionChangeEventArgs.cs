using System;

namespace Applications.Core
{
    /// <inheritdoc />
    /// <summary>
    /// Represents an event argument class containing selection changing logic representation. Descendant controls can override a selection changing using this class.
    /// If the <see cref="P:Applications.Core.PreviewSelectionChangeEventArgs.Handled" /> variable is set to true, it stops the selection changing of a descendant control.
    /// When a selection change should take place, it must be set to its false value.
    /// </summary>
    public class PreviewSelectionChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates true or false value. When the value is true, a descendant control stops a selection change. When false, a selection change occurs.
        /// </summary>
        public bool Handled { get; set; }
    }
}
