namespace SelviTia.Interfaces
{
    /// <summary>
    /// Used internally by the library to gain access to internal methods not exposed to the
    /// user.
    /// </summary>
    interface IInternalSignalInfo
    {
        /// <summary>
        /// This interface is internal, so only this assembly can see these members.
        /// </summary>
        int Table { get; }
        int Item { get; }
        E_CLASS Class { get; }
    }
}
