/*
 * Keeps one object per service key in a private dictionary and lets callers register, replace,
 * remove, look up and test for services, raising ServiceChanged after every Register and
 * UnRegister call. The generic overloads build a ServiceKey<TService> from the type and a string
 * key, then hand it to the IServiceKey overloads, so the dictionary's key equality decides what
 * counts as the same service. Register hands back a token holding the key it used. Only
 * RegisterDefault takes a lock, and because SyncBlock is static that lock is shared by every
 * locator instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
  /// <summary>
  /// Implements the service locator pattern.
  /// </summary>
  internal sealed class ServiceLocator : IServiceLocator
  {
    //************************************************************************
    /// <summary>
    /// Used to synchronize default service registrations.
    /// </summary>
    //************************************************************************
    private static readonly object SyncBlock = new object();

    //************************************************************************
    /// <summary>
    /// Holds all the service instances by key.
    /// </summary>
    //************************************************************************
    private readonly Dictionary<IServiceKey, object> services;
    #region Public Interface

    //************************************************************************
    /// <summary>
    /// Occurs when a service has changed.
    /// (See Applications.Core.IServiceLocator.ServiceChanged)
    /// </summary>
    //************************************************************************
    public event EventHandler<ServiceChangedEventArgs> ServiceChanged = delegate { };

    //************************************************************************
    /// <summary>
    /// Gets an instance of a service.
    /// (See Applications.Core.IServiceLocator.GetInstance{TService}(System.String))
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public TService GetInstance<TService>(string key = "") where TService : class
    {
#pragma warning disable 612,618
      // The as cast gives null both when nothing is registered, since GetInstance returns null
      // then, and when the stored object is not a TService.
      return this.GetInstance(new ServiceKey<TService>(key)) as TService;
#pragma warning restore 612,618
    }

    //************************************************************************
    /// <summary>
    /// Gets an instance of a service.
    /// (See Applications.Core.IServiceLocator.GetInstance(Applications.Core.IServiceKey))
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public object GetInstance(IServiceKey key)
    {
      // A key registered with a null instance also ends up returning null here, so null alone
      // cannot tell "absent" from "registered as null"; IsRegistered or TryGetInstance can.
      if (this.TryGetInstance(key, out object instance))
      {
        return instance;
      }

      return null;
    }

    //************************************************************************
    /// <summary>
    /// Registers a service.
    /// (See Applications.Core.IServiceLocator.Register``1(``0))
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public IServiceRegistrationToken Register<TService>(TService instance) where TService : class
    {
      // The empty string is the default key, the same one RegisterDefault checks and the one the
      // key parameters of GetInstance, IsRegistered and TryGetInstance default to.
      return this.Register<TService>(string.Empty, instance);
    }

    //************************************************************************
    /// <summary>
    /// Registers a service.
    /// (See Applications.Core.IServiceLocator.Register``1(System.String,``0))
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public IServiceRegistrationToken Register<TService>(string key, TService instance) where TService : class
    {
      IServiceKey serviceKey = new ServiceKey<TService>(key);
      ServiceChangeType changeType;
      // When the key is absent, TryGetValue leaves oldInstance null, so Added events carry a null
      // OldService.
      if (this.services.TryGetValue(serviceKey, out object oldInstance))
      {
        this.services[serviceKey] = instance;
        // Updated is reported even when the same instance is registered again under the same key.
        changeType = ServiceChangeType.Updated;
      }
      else
      {
        this.services.Add(serviceKey, instance);
        changeType = ServiceChangeType.Added;
      }

      // The event is raised after the dictionary has changed, so handlers that query the locator
      // already see the new instance.
      this.RaiseChangedEvent(changeType, serviceKey, oldInstance, instance);

      // A new token is made on every call; its Key is the value UnRegister expects.
      return new ServiceRegistrationToken(serviceKey);
    }

    //************************************************************************
    /// <summary>
    /// Removes a registered service.
    /// (See Applications.Core.IServiceLocator.UnRegister(Applications.Core.IServiceKey))
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public void UnRegister(IServiceKey serviceKey)
    {
      // For an unknown key, instance stays null and Remove does nothing, yet a Removed event is
      // still raised with null for both services.
      this.services.TryGetValue(serviceKey, out object instance);
      this.services.Remove(serviceKey);

      this.RaiseChangedEvent(ServiceChangeType.Removed, serviceKey, instance, null);
    }

    //************************************************************************
    /// <summary>
    /// Returns true when a service has been registered.
    /// (See Applications.Core.IServiceLocator.IsRegistered``1(System.String))
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public bool IsRegistered<TService>(string key = "") where TService : class
    {
#pragma warning disable 612,618
      return this.IsRegistered(new ServiceKey<TService>(key));
#pragma warning restore 612,618
    }

    //************************************************************************
    /// <summary>
    /// Returns true when a service has been registered.
    /// (See Applications.Core.IServiceLocator.IsRegistered(Applications.Core.IServiceKey))
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public bool IsRegistered(IServiceKey serviceKey)
    {
      return this.services.ContainsKey(serviceKey);
    }

    //************************************************************************
    /// <summary>
    /// Returns true if the instance is retrieved.
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public bool TryGetInstance(IServiceKey key, out object instance)
    {
      return this.services.TryGetValue(key, out instance);
    }

    //************************************************************************
    /// <summary>
    /// Returns true if the instance is retrieved.
    /// (See Applications.Core.IServiceLocator.TryGetInstance``1(System.String))
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public bool TryGetInstance<TService>(out TService instance, string key = "") where TService : class
    {
      // The out parameter must be assigned on every path, including the failure path.
      instance = null;

#pragma warning disable 612,618
      bool success = this.TryGetInstance(new ServiceKey<TService>(key), out object instanceObject);
#pragma warning restore 612,618

      if (success)
      {
        // If the stored object is not a TService, for example a string stored under a key for
        // another type, instance becomes null while the method still returns true.
        instance = instanceObject as TService;
      }

      return success;
    }
    #endregion

    #region Internal Interface

    //************************************************************************
    /// <summary>
    /// Registers a service instance within this locator if it has not already
    /// been registered.
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] internal void RegisterDefault<TService>(TService instance) where TService : class
    {
      // Checking and registering inside one lock stops two concurrent RegisterDefault calls for
      // the same type from both adding; Register and UnRegister called directly do not take this
      // lock.
      lock (ServiceLocator.SyncBlock)
      {
        IServiceKey serviceKey;

        {
          serviceKey = new ServiceKey<TService>(string.Empty);
        }

        // Any existing registration under the default key, explicit or default, wins; in that case
        // nothing is replaced and no event is raised.
        if (!this.IsRegistered(serviceKey))
        {
          // Register(instance) uses string.Empty as its key, matching the serviceKey checked just
          // above.
          this.Register(instance);
        }
      }
    }
    #endregion

    /// <summary>
    /// Raises the <see cref="ServiceChanged"/> event.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] private void RaiseChangedEvent(ServiceChangeType changeType, IServiceKey key, object oldService, object newService)
    {
      // Handlers run synchronously on the caller's thread, so an exception in one escapes from
      // Register or UnRegister after the dictionary has already been changed.
      this.ServiceChanged?.Invoke(this, new ServiceChangedEventArgs(changeType, key, oldService, newService));
    }

    #region Construction

    //************************************************************************
    /// <summary>
    /// Standard constructor
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public ServiceLocator()
    {
      // Each locator owns its own dictionary, so registrations are not shared between instances
      // even though the lock is.
      this.services = new Dictionary<IServiceKey, object>();
    }
    #endregion
  }
}
