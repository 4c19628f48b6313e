using System;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
  /// <summary>
  /// Provides details about service changes.
  /// </summary>
  public class ServiceChangedEventArgs : EventArgs
  {
    //************************************************************************
    /// <summary>
    /// Gets the instance of the service before it changed. (Null if the
    /// service changeType is Added.)
    /// </summary>
    //************************************************************************
    public object OldService { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    //************************************************************************
    /// <summary>
    /// Gets the instance of the service after it has changed. (Null if the
    /// service changeType is Removed.)
    /// </summary>
    //************************************************************************
    public object NewService { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    //************************************************************************
    /// <summary>
    /// Gets the way the service changed.
    /// </summary>
    //************************************************************************
    public ServiceChangeType ChangeType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    //************************************************************************
    /// <summary>
    /// Gets the key of the modified service.
    /// </summary>
    //************************************************************************
    public IServiceKey ServiceKey { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    //************************************************************************
    /// <summary>
    /// Standard constructor
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public ServiceChangedEventArgs(ServiceChangeType changeType, IServiceKey key, object oldService, object newService)
    {
      // No argument is checked here; the locator passes a null old service for Added and a null
      // new service for Removed.
      this.OldService = oldService;
      this.NewService = newService;
      // Listeners should branch on ChangeType rather than on which service is null, because
      // Removed with an unknown key also has a null OldService.
      this.ChangeType = changeType;
      // This is the same key instance that was stored in the locator's dictionary.
      this.ServiceKey = key;
    }
  }
}
