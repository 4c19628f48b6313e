using System;

namespace Applications.Core
{
    /// <summary>
    /// Basic service locator interface
    /// </summary>
    public interface IServiceLocator
    {
        /// <summary>
        /// An event that fires when a service is changed. Provides information of the key, change and service instance.
        /// </summary>
        event EventHandler<ServiceChangedEventArgs> ServiceChanged;

        /// <summary>
        /// Registers a service with the key constructed from service type
        /// </summary>
        IServiceRegistrationToken Register<T>(T instance)
            where T : class;

        /// <summary>
        /// Registers a service with default key
        /// </summary>
        IServiceRegistrationToken Register<T>(string key, T instance)
            where T : class;

        /// <summary>
        /// Checks if service is registered with the given <paramref name="serviceKey"/>
        /// </summary>
        bool IsRegistered(IServiceKey serviceKey);

        /// <summary>
        /// Checks if service is registered with the given <paramref name="key"/>
        /// </summary>
        bool IsRegistered<T>(string key = "")
            where T : class;

        /// <summary>
        /// Gets registered instance of type <typeparamref name="T"/> with the given <paramref name="key"/>
        /// </summary>
        T GetInstance<T>(string key = "")
            where T : class;

        /// <summary>
        /// Gets registered instance with the registered <paramref name="key"/> or null if not found
        /// </summary>
        object GetInstance(IServiceKey key);

        /// <summary>
        /// Gets registered instance with the registered <paramref name="key"/> or null if not found,
        /// returns true if a service instance was found.
        /// </summary>
        /// <param name="key">Service key</param>
        /// <param name="instance">If service found this instance is set to registered instance, otherwise it's set to null</param>
        bool TryGetInstance(IServiceKey key, out object instance);

        /// <summary>
        /// Gets registered instance of type <typeparamref name="T"/> with the given <paramref name="key"/> or
        /// returns null if instance doesn't exist.
        /// </summary>
        /// <param name="instance">If service found this instance is set to registered instance, otherwise it's set to null</param>
        bool TryGetInstance<T>(out T instance, string key = "")
            where T : class;

        /// <summary>
        /// Removes the service with the given key from the ServiceLocator
        /// </summary>
        void UnRegister(IServiceKey serviceKey);
    }
}
