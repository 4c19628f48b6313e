namespace Applications.Core
{
    /// <summary>
    /// Indicates service registration
    /// </summary>
    public interface IServiceRegistrationToken
    {
        /// <summary>
        /// The key the service was stored under; pass it to UnRegister.
        /// </summary>
        IServiceKey Key { get; }
    }
}
