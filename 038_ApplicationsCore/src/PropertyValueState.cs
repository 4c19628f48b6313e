namespace Applications.Core
{
    /// <summary>
    /// Specifies if the set value is valid or not.
    /// </summary>
    public enum PropertyValueState
    {
        /// <summary>
        /// Unknown is zero, so it is the default value.
        /// </summary>
        Unknown = 0,
        Valid = 1,
        Error = 2,
    }
}
