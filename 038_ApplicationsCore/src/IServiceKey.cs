using System;

namespace Applications.Core
{
    /// <summary>
    /// Service key provides more consistent type safety
    /// </summary>
    public interface IServiceKey
    {
        /// <summary>
        /// Name of the key
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Full type name if any available
        /// </summary>
        string Type { get; }
    }

    /// <summary>
    /// Provides a <see cref="Type"/> instance for the service registration.
    /// </summary>
    public interface IServiceKey<T> : IServiceKey
    {
        /// <summary>
        /// <see cref="Type"/> instance of the registered service.
        /// </summary>
        Type TargetType { get; }
    }
}
