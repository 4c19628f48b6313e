namespace Applications.Core
{
    /// <summary>
    /// Defines how services might be changed
    /// </summary>
    public enum ServiceChangeType
    {
        /// <summary>
        /// Unknown is zero, the default when no change kind is set.
        /// </summary>
        Unknown,
        Added,
        Removed,
        Updated,
        Modified = Updated,
        Replaced = Updated,
        Restored = Added
    }
}
